using System;
using System.Linq;
using LormeDor.Common.Cache;
using LormeDor.Front.Plugin.SmartKiosk.Socket;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace LormeDor.Plugin.Front.SmartKiosk.iiko
{
    /// <summary>
    /// The host payment system "SST" of the payments taken on the kiosk (its card terminal; joined from 015
    /// JsonRPC/iiko/SstPaymentProcessor.cs). The kiosk has taken the money when addPayment adds the payment, so
    /// paying only checks that the order's kiosk data is known (addPayment cached it). Returning it asks the kiosk that took it (the
    /// cached Tid) to refund ("ReturnPayment" with the cached refund data); the kiosk answers with PaymentReturned.
    /// </summary>
    public class SstPaymentProcessor : IPaymentProcessor
    {
        private readonly SerializableCache<Guid, KioskOrderСache> _orderCache;

        public SstPaymentProcessor(ref SerializableCache<Guid, KioskOrderСache> orderCache)
        {
            _orderCache = orderCache;
        }

        public string PaymentSystemKey => "SST";
        public string PaymentSystemName => "SST kiosk";

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) { }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) { }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) =>
            PaySilently(sum, order, paymentItem, transactionId, pointOfSale, cashier, printer, context);

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            if (order == null || !_orderCache.TryGetById(order.Id, out _))
                throw new InvalidOperationException("SST payments are taken on the kiosk only");
            PluginContext.Log.Info($"SST payment {sum} of order #{order.Number} taken on the kiosk");
        }

        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context) => true;

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) =>
            ReturnPaymentSilently(sum, orderId, paymentTypeId, transactionId, pointOfSale, cashier, printer, context);

        /// <summary>Asks the kiosk that took the payment to refund it; refused when that kiosk is not connected.</summary>
        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            if (orderId == null || !_orderCache.TryGetById(orderId.Value, out var cached))
                throw new InvalidOperationException("No kiosk payment is known for this order");
            var connection = RPCServer.Clients.Where(c => c.Value.Item2 == cached.Tid).Select(c => (Guid?)c.Key).FirstOrDefault()
                ?? throw new InvalidOperationException($"Kiosk {cached.KioskRefundData?.Code} is not connected");
            RPCServer.NotifyClient(connection, "ReturnPayment", cached.KioskRefundData).Wait();
            PluginContext.Log.Info($"Refund of {sum} asked from the kiosk for order {orderId}");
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
