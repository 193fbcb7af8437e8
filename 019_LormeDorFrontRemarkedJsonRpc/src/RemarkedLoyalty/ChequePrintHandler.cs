/*
 * Appends loyalty transaction text and a QR code to printed bill and cash cheques. Both printing
 * notifications read the order's "AddedTransactionId" external data, deserialize it as a
 * Transaction and build the same markup with GetChequeBody; bill cheques receive it in AfterFooter
 * and cash cheques in AfterCheque. Missing data or a null Cheque returns an empty cheque object,
 * while an exception is logged and returns null.
 */
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Transaction;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using System;
using System.Reactive.Disposables;
using System.Xml.Linq;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty
{
    public class ChequePrintHandler : IDisposable
    {
        private readonly CompositeDisposable _subscribers;
    
        public ChequePrintHandler()
        {
            _subscribers = new CompositeDisposable
            {
                PluginContext.Notifications.CashChequePrinting
                    .Subscribe(CashChequePrinted),
                PluginContext.Notifications.BillChequePrinting
                    .Subscribe(BillChequePrinted)
            };
        }

        /// <summary>
        /// Mirrors CashChequePrinted except that the markup goes into AfterFooter.
        /// </summary>
        public BillCheque BillChequePrinted(Guid orderId)
        {
            try
            {
                BillCheque cheque = new BillCheque();
                var order = PluginContext.Operations.GetOrderById(orderId);

                // The external data holds the whole Transaction as JSON, not only an id.
                var externalData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "AddedTransactionId");
                if (string.IsNullOrEmpty(externalData))
                {
                    PluginContext.Log.Info($"Extended bill check information for order {order.Id} {order.Number} will not be printed, because external data is empty");
                    return cheque;
                }

                var chequeData = JsonConvert.DeserializeObject<Transaction>(externalData);
                if (chequeData.Cheque is null)
                {
                    PluginContext.Log.Info($"Extended bill check information for order {order.Id} {order.Number} will not be printed, because get null while trying deserialize cheque data");
                    return cheque;
                }

                var xMessage = GetChequeBody(chequeData, order);

                cheque.AfterFooter = xMessage;
                return cheque;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got exception in BillChequePrinted", e);
                // Returns null here, unlike the empty cheque returned when there is simply no
                // data.
                return null;
            }
        }

        public CashCheque CashChequePrinted(Guid orderId)
        {
            try
            {
                CashCheque cheque = new CashCheque();
                var order = PluginContext.Operations.GetOrderById(orderId);

                var externalData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "AddedTransactionId");
                if (string.IsNullOrEmpty(externalData))
                {
                    PluginContext.Log.Info($"Extended cash check information for order {order.Id} {order.Number} will not be printed, because external data is empty");
                    return cheque;
                }

                var chequeData = JsonConvert.DeserializeObject<Transaction>(externalData);
                if (chequeData.Cheque is null)
                {
                    PluginContext.Log.Info($"Extended cash check information for order {order.Id} {order.Number} will not be printed, because get null while trying deserialize cheque data");
                    return cheque;
                }

                var xMessage = GetChequeBody(chequeData, order);

                cheque.AfterCheque = xMessage;
                return cheque;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got exception in CashChequePrinted", e);
                return null;
            }
        }

        /// <summary>
        /// Builds a doc element that has an np element before and after the text, one center
        /// element per line of Text split on '\n', and a small qrcode when Qr is non-empty.
        /// Example: Text "A\nB" with Qr "Q" gives np, center A, center B, np, qrcode Q.
        /// </summary>
        private static XElement GetChequeBody(Transaction chequeData, IOrder order)
        {
            XElement xMessage = new XElement("doc");
            xMessage.Add(new XElement("np"));
            if (!string.IsNullOrEmpty(chequeData.Cheque.Text))
            {
                var chequeRows = chequeData.Cheque.Text.Split('\n');
                foreach (string line in chequeRows)
                {
                    xMessage.Add(new XElement("center", line));
                }
            }
            xMessage.Add(new XElement("np"));
            if (!string.IsNullOrEmpty(chequeData.Cheque.Qr))
            {
                xMessage.Add(new XElement("qrcode", new XAttribute("size", "small"), chequeData.Cheque.Qr));
            }
            PluginContext.Log.Info($"Get check markup to order id: {order.Id} number: {order.Number}");
            // Logs the full markup so the printed content can be checked.
            PluginContext.Log.Info(xMessage.ToString());
            return xMessage;
        }

        public void Dispose()
        {
            _subscribers?.Dispose();
        }
    }
}
