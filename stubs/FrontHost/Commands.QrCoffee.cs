// Stand-in for the cash-desk host program (not the real one): closing an order (its cash cheque prints), product
// sizes, kiosk payments with additional data and the host's custom data (003 and the plugins after it).
using System;
using System.Linq;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Host;

namespace FrontHost
{
    public partial class Commands
    {
        [Command("close", "closes the current order: its cash cheque prints, then the order is Closed")]
        private void Close(string _)
        {
            _host.CloseOrder(Current);
            Show("");
        }

        [Command("size", "<size name>: sets the size of the current order's last item (from its product's scale)")]
        private void Size(string name)
        {
            var item = Current.ItemList.LastOrDefault() ?? throw new InvalidOperationException("the order has no items");
            item.SizeEntity = item.ProductEntity.ScaleEntity?.Sizes.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException($"{item.ProductEntity.Name} has no size '{name}'");
            _host.Print($"[HOST] {item.ProductEntity.Name} x{item.Amount} size {item.SizeEntity.Name}");
        }

        [Command("kioskpay", "[data]: pays the current order's sum with the kiosk's payment type, with the data as its additional data")]
        private void KioskPay(string data)
        {
            var type = _host.PaymentTypes.FirstOrDefault(t => t.Kind == PaymentTypeKind.Kiosk)
                ?? throw new InvalidOperationException("the host has no payment type of kind Kiosk");
            var payment = _host.AddPayment(Current, type, Current.ResultSum, data.Length == 0 ? null : data);
            _host.Print($"[HOST] payment {type.Name} {payment.Sum}" + (data.Length == 0 ? "" : $" data '{data}'"));
        }

        [Command("customdata", "[key]: shows the host's custom data (all keys, or one value)")]
        private void CustomData(string key)
        {
            foreach (var entry in _host.CustomData.Where(e => key.Length == 0 || e.Key == key))
                _host.Print($"  {entry.Key} = {entry.Value}");
        }
    }
}
