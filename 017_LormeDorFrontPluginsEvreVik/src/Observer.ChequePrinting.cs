using System;
using System.Xml.Linq;
using LormeDor.Front.Plugins.EvreVik.WebApiClient;
using LormeDor.Front.Plugins.EvreVik.WebApiClient.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Cheques;

namespace LormeDor.Front.Plugins.EvreVik
{
    internal partial class Observer
    {
        /// <summary>
        /// While the order's cash cheque prints: sends the order to the efood service (with the attached Share card and
        /// the redeemed gift card; a failed send is queued and resent later) and adds the invoice number and, for a
        /// Share member, the card and the points earned under the cheque.
        /// </summary>
        private CashCheque OnCashChequePrinting(Guid orderId)
        {
            try
            {
                var order = PluginContext.Operations.GetOrderById(orderId);
                var sstInfo = order.TryGetSSTPaymentInfoFromOrder();

                string card = null;
                if (_checkinCache.TryGetById(orderId, out var checkin) || _purchaseCache.TryGetById(orderId, out checkin))
                    card = checkin.CardInfo;
                string giftCard = null;
                if (_giftcardreconciliationCache.TryGetById(orderId, out var gift))
                    giftCard = gift.Gencode + gift.CardNumber.Remove(gift.CardNumber.Length - 5) + "*****";

                string pointsEarned = null;
                try
                {
                    pointsEarned = SolvimexApiClient.SetStatus(order, card, giftCard: giftCard)?.data?.points_earned;
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"The order {order.Number} was not sent to efood: {ex.Message}");
                }

                var invoiceNumber = $"60{Properties.Settings.Default.ApiStoreKey}{Converter.GetApiTerminalId(order, sstInfo)}" +
                                    $"{GenerateChequeNumber(order.Number)}{order.OpenTime.ToString("yyMMddHHmm")}";
                var afterCheque = new XElement("doc", new XElement("np"), new XElement("center", $"INVOICE NO: {invoiceNumber}"));
                if (card != null)
                {
                    var masked = card.Length > 7 ? card.Substring(0, 2) + new string('*', card.Length - 7) + card.Substring(card.Length - 5) : card;
                    afterCheque.Add(new XElement("center", $"CARD NO: {masked}"));
                    if (!string.IsNullOrEmpty(pointsEarned))
                        afterCheque.Add(new XElement("center", $"POINTS EARNED: {pointsEarned}"));
                }

                return new CashCheque { AfterCheque = afterCheque };
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got error while printing the cash cheque", ex);
                return null;
            }
        }
    }
}
