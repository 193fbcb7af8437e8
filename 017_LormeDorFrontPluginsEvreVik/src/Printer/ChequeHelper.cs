using System;
using System.Globalization;
using System.Xml.Linq;
using LormeDor.Front.Plugins.EvreVik.WebApiClient.GiftCardDTO;
using Resto.Front.Api;

namespace LormeDor.Front.Plugins.EvreVik.Printer
{
    /// <summary>
    /// The gift-card slip printed after a redemption, with the lines of the kiosk's "giftcard" template: the masked
    /// card, the transaction and reference numbers, the merchant, the card's balance and its expiry date.
    /// </summary>
    public static class ChequeHelper
    {
        /// <summary>
        /// expireDate must be eight digits, year then month then day; anything else throws
        /// FormatException, which is not caught here.
        /// </summary>
        public static void PrintCheque(ReconciliationRecord record, string expireDate)
        {
            var printer = PluginContext.Operations.TryGetReceiptChequePrinter(false);
            if (printer == null)
            {
                PluginContext.Log.Warn("No receipt printer: the gift card slip is not printed.");
                return;
            }

            // The date is parsed only after a printer is found, so with no printer a bad date goes
            // unnoticed.
            var expire = DateTime.ParseExact(expireDate, "yyyyMMdd", CultureInfo.InvariantCulture);
            var document = new XElement("doc",
                new XElement("center", "GIFT CARD"),
                new XElement("np"),
                new XElement("center", "CARD NO: " + record.Gencode + record.CardNumber.Remove(record.CardNumber.Length - 5) + "*****"),
                new XElement("center", "TRANSACTION NO: " + record.TransactionNumber),
                new XElement("center", "REFERENCE NO: " + record.ReferenceNumber),
                new XElement("center", "MERCHANT ID: " + Properties.Settings.Default.GiftMerchantId),
                new XElement("center", "AMOUNT: " + record.Amount + " " + record.Currency),
                new XElement("center", "CARD BALANCE: " + record.Balance + " " + record.Currency),
                new XElement("center", "EXPIRY DATE: " + expire.ToString("MM/dd/yyyy", CultureInfo.CreateSpecificCulture("en-US"))),
                new XElement("np"));

            PluginContext.Operations.Print(printer, document, false);
        }
    }
}
