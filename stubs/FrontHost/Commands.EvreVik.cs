// Stand-in for the cash-desk host program (not the real one): a card swiped or a barcode scanned on the order edit
// screen, the order's type and the Z report (017 and the plugins after it).
using System;
using System.Linq;

namespace FrontHost
{
    public partial class Commands
    {
        [Command("swipe", "<track>: a card is swiped on the order edit screen of the current order")]
        private void Swipe(string track)
        {
            var order = Current;
            var taken = false;
            _host.Interactive(() => taken = _host.CardSwiped(order, track));
            _host.Print(taken ? "[HOST] a plugin took the card" : "[HOST] no plugin took the card");
        }

        [Command("barcode", "<code>: a barcode is scanned on the order edit screen of the current order")]
        private void Barcode(string code)
        {
            var order = Current;
            var taken = false;
            _host.Interactive(() => taken = _host.BarcodeScanned(order, code));
            _host.Print(taken ? "[HOST] a plugin took the barcode" : "[HOST] no plugin took the barcode");
        }

        [Command("ordertype", "[name]: sets the current order's type (no argument: lists the order types)")]
        private void OrderType(string name)
        {
            if (name.Length == 0)
            {
                foreach (var type in _host.OrderTypes)
                    _host.Print($"  order type {type.Name}");
                return;
            }
            Current.OrderTypeEntity = _host.OrderTypes.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException($"no order type '{name}'");
            _host.Print($"[HOST] order #{Current.Number} type {Current.OrderTypeEntity.Name}");
        }

        [Command("zreport", "prints the Z report (the plugins are told before and after), then the cash session closes")]
        private void ZReport(string _)
        {
            _host.Interactive(() => _host.ZReport());
        }
    }
}
