// Stand-in for the cash-desk host (not the real program): the receipt printer and its printed documents, payments
// with additional data and closing an order, with the notifications the host sends on the way.
using System;
using System.Linq;
using System.Xml.Linq;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.Host
{
    public partial class FrontHostState
    {
        /// <summary>Name of the host terminal's receipt printer; null: the terminal has none.</summary>
        public string ReceiptPrinterName { get; set; } = "Receipt printer";
        public string CompanyName { get; set; } = "Main company";

        public PaymentItem AddPayment(Order order, PaymentType type, decimal sum, string additionalData)
        {
            var payment = new PaymentItem
            {
                Id = Guid.NewGuid(), Sum = sum, PaymentType = type,
                AdditionalDataEntity = additionalData == null ? null : new PaymentAdditionalData { Data = additionalData }
            };
            order.PaymentList.Add(payment);
            return payment;
        }

        /// <summary>Closes the order as the cash desk does: the cash cheque prints (its printing handlers run), then the order is Closed.</summary>
        public void CloseOrder(Order order)
        {
            if (order.Status == OrderStatus.Closed || order.Status == OrderStatus.Deleted)
                throw new InvalidOperationException($"Order {order.Number} is {order.Status} and cannot be closed");
            Notifications.CashChequePrinting.Raise(order.Id);
            Print($"[PRINT {ReceiptPrinterName}] cash cheque of order #{order.Number}, sum {order.ResultSum}");
            order.Status = OrderStatus.Closed;
            order.CloseTime = DateTime.Now;
            OrderChanged(order);
        }

        /// <summary>Prints a document in doc markup: each element a line, np an empty line, qrcode the code in brackets.</summary>
        public void PrintDocument(string printerName, XElement document)
        {
            Print($"[PRINT {printerName}]");
            foreach (var element in document.Elements())
            {
                var qr = element.DescendantsAndSelf("qrcode").FirstOrDefault();
                Print("| " + (element.Name == "np" ? "" : qr != null ? $"[QR {qr.Value}]" : element.Value));
            }
        }
    }
}
