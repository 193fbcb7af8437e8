/*
 * Builds the extra loyalty block printed on the bill and cash cheques of an order. Both public
 * methods load the order and read the loyalty transaction JSON stored in its external data under
 * LoyaltyProvider.TransactionId. When that transaction carries cheque data, they attach a markup
 * document built by GetChequeBody. A missing transaction or missing cheque data gives an empty
 * cheque object, while any exception is logged and gives null.
 */
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Transaction;

using Newtonsoft.Json;

using Resto.Front.Api;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Orders;

using System;
using System.Xml.Linq;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty
{
    public static class ChequePrintHelpper
    {
        public static BillCheque BillChequePrinted(Guid orderId)
        {
            try
            {
                // The empty cheque is what the early exits return, so nothing extra is printed
                // when the order has no loyalty data.
                var result = new BillCheque();

                var order = PluginContext.Operations.GetOrderById(orderId);
                var orderTransaction = PluginContext.Operations.TryGetOrderExternalDataByKey(order, LoyaltyProvider.TransactionId);

                if (string.IsNullOrEmpty(orderTransaction))
                {
                    return result;
                }

                var existingOrderTransaction = JsonConvert.DeserializeObject<Transaction>(orderTransaction);

                // A stored transaction may carry no cheque data, and then there is nothing to
                // print.
                if (existingOrderTransaction.Cheque == null)
                {
                    return result;
                }

                var chequeBody = GetChequeBody(existingOrderTransaction);

                // On a bill cheque the loyalty block goes after the footer.
                result.AfterFooter = chequeBody;

                return result;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got exception in BillChequePrinted", ex);
                // Null, rather than an empty cheque, is what the caller gets after a failure.
                return null;
            }
        }

        public static CashCheque CashChequePrinted(Guid orderId)
        {
            try
            {
                var result = new CashCheque();

                var order = PluginContext.Operations.GetOrderById(orderId);
                var orderTransaction = PluginContext.Operations.TryGetOrderExternalDataByKey(order, LoyaltyProvider.TransactionId);

                if (string.IsNullOrEmpty(orderTransaction))
                {
                    return result;
                }

                var existingOrderTransaction = JsonConvert.DeserializeObject<Transaction>(orderTransaction);

                if (existingOrderTransaction.Cheque == null)
                {
                    return result;
                }

                var chequeBody = GetChequeBody(existingOrderTransaction);

                // On a cash cheque the loyalty block goes after the cheque itself.
                result.AfterCheque = chequeBody;

                return result;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got exception in CashChequePrinted", ex);
                return null;
            }
        }

        private static XElement GetChequeBody(Transaction chequeData)
        {
            // The layout is an np element, the centred text if present, a second np element, then
            // a small QR code if present. For example, a cheque with text but no Qr gives a doc
            // containing np, center, np.
            var chequeBody = new XElement("doc");

            chequeBody.Add(new XElement("np"));

            if (!string.IsNullOrEmpty(chequeData.Cheque.Text))
            {
                chequeBody.Add(new XElement("center", chequeData.Cheque.Text));
            }

            chequeBody.Add(new XElement("np"));

            if (!string.IsNullOrEmpty(chequeData.Cheque.Qr))
            {
                chequeBody.Add(new XElement("qrcode", new XAttribute("size", "small"), chequeData.Cheque.Qr));
            }

            return chequeBody;
        }
    }

}
