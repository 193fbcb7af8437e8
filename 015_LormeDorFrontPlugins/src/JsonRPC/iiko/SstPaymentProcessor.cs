using System;
using System.Linq;
using System.Threading.Tasks;
using LormeDor.Common.Cache;
using LormeDor.Front.Plugins.JsonRPC.Services;
using LormeDor.Front.Plugins.RPC.JSON.Socket;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace LormeDor.Front.Plugins.JsonRPC.iiko
{
    /// <summary>
    /// The host payment system of the payments taken on the kiosk (its card terminal). Paying records the kiosk's
    /// payment data in the return cache (by order); returning it asks the kiosk that took it to refund the card
    /// ("ReturnPayment"), which then answers with PaymentReturned.
    /// </summary>
    public class SstPaymentProcessor : IPaymentProcessor
    {
        /// <summary>Order id → (a return was asked for, the kiosk's payment data).</summary>
        private readonly SerializableCache<Tuple<bool, SSTPaymentInfo>> _returnCache;

        public SstPaymentProcessor(ref SerializableCache<Tuple<bool, SSTPaymentInfo>> returnCache)
        {
            _returnCache = returnCache;
        }

        public string PaymentSystemKey => "SST";
        public string PaymentSystemName => "SST kiosk";

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) { }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) { }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) =>
            PaySilently(sum, order, paymentItem, transactionId, pointOfSale, cashier, printer, context);

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            var data = (paymentItem.AdditionalData as ExternalPaymentItemAdditionalData)?.CustomData;
            if (string.IsNullOrEmpty(data))
                throw new InvalidOperationException("SST payments are taken on the kiosk only");
            _returnCache.AddOrUpdate(order.Id, Tuple.Create(false, JsonConvert.DeserializeObject<SSTPaymentInfo>(data)));
            PluginContext.Log.Info($"SST payment {sum} of order #{order.Number} recorded");
        }

        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context) => true;

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) =>
            ReturnPaymentSilently(sum, orderId, paymentTypeId, transactionId, pointOfSale, cashier, printer, context);

        /// <summary>Asks the kiosk that took the payment to refund it; refused when that kiosk is not connected.</summary>
        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            if (orderId == null || !_returnCache.TryGetById(orderId.Value, out var entry))
                throw new InvalidOperationException("No kiosk payment is known for this order");
            var connection = RPCServer.Clients
                .Where(c => c.Value.Item2 != null && ConfigStorage.GetConfigById(c.Value.Item2.Value)?.Code == entry.Item2.SSTCode)
                .Select(c => (Guid?)c.Key).FirstOrDefault()
                ?? throw new InvalidOperationException($"Kiosk {entry.Item2.SSTCode} is not connected");
            _returnCache.AddOrUpdate(orderId.Value, Tuple.Create(true, entry.Item2));
            Task.Run(async () => await RPCServer.NotifyClient(connection, "ReturnPayment",
                new { orderId, sum, entry.Item2.TransactionData })).Wait();
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) =>
            ReturnPaymentSilently(sum, orderId, paymentTypeId, transactionId, pointOfSale, cashier, printer, context);

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context) =>
            ReturnPaymentSilently(sum, orderId, paymentTypeId, transactionId, pointOfSale, cashier, printer, context);

        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) { }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) => false;

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager) =>
            throw new InvalidOperationException("SST payments are returned with their order only");
    }
}
