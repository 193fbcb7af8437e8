// Stand-in for the cash-desk host program (not the real one): a cash payment of the host's own (no payment system)
// and deleting an order (013 and the plugins after it that follow closed and deleted orders).
using System;
using System.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace FrontHost
{
    public partial class Commands
    {
        [Command("cash", "[sum]: adds a cash payment to the current order (default: the rest of the order's sum)")]
        private void Cash(string sum)
        {
            var type = _host.PaymentTypes.FirstOrDefault(t => t.Kind == PaymentTypeKind.Cash && t.IsEnabled)
                ?? throw new InvalidOperationException("the host has no payment type of kind Cash");
            var order = Current;
            var value = sum.Length > 0 ? decimal.Parse(sum, System.Globalization.CultureInfo.InvariantCulture)
                : order.ResultSum - order.PaymentList.Sum(p => p.Sum);
            var payment = _host.AddPayment(order, type, value, null);
            _host.OrderChanged(order);
            _host.Print($"[HOST] payment {type.Name} {payment.Sum}");
        }

        [Command("delete", "deletes the current order")]
        private void Delete(string _)
        {
            var order = Current;
            if (order.Status == OrderStatus.Closed || order.Status == OrderStatus.Deleted)
                throw new InvalidOperationException($"Order {order.Number} is {order.Status} and cannot be deleted");
            order.Status = OrderStatus.Deleted;
            _host.OrderChanged(order);
            _host.Print($"[HOST] order #{order.Number} deleted");
        }
    }
}
