// Stand-in for the cash-desk host program (not the real one): paying with a plugin's payment type, returning,
// the cash desk's screens and closing the cash session (010, 014 and the payment plugins after them).
using System;
using System.Globalization;
using System.Linq;
using Resto.Front.Api.Host;

namespace FrontHost
{
    public partial class Commands
    {
        /// <summary>While a cashier's action waits, `scan <text>` lines are typed on the scanner.</summary>
        static Commands() => FrontHostState.Scanner = Scanner.Type;

        [Command("pay", "[<payment system> [sum]]: adds a payment of the plugin's payment system to the current order (no argument: lists the systems and the order's payments)")]
        private void Pay(string args)
        {
            var parts = args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                foreach (var processor in _host.PaymentProcessors)
                    _host.Print($"  payment system {processor.PaymentSystemKey} ({processor.PaymentSystemName})");
                if (_current != null)
                    foreach (var payment in _current.PaymentList)
                        _host.Print($"  payment {payment.PaymentType?.Name} {payment.Sum} {payment.Status}");
                return;
            }
            var order = Current;
            // The last word is the sum when it is a number: a payment system's key may hold spaces.
            var last = 0m;
            var numeric = parts.Length > 1 && decimal.TryParse(parts[parts.Length - 1], NumberStyles.Number, CultureInfo.InvariantCulture, out last);
            decimal? sum = numeric ? last : (decimal?)null;
            var key = string.Join(" ", parts, 0, numeric ? parts.Length - 1 : parts.Length);
            try
            {
                _host.Interactive(() => _host.AddPluginPayment(order, key, sum));
            }
            finally
            {
                foreach (var payment in order.PaymentList)
                    _host.Print($"  payment {payment.PaymentType?.Name} {payment.Sum} {payment.Status}");
            }
        }

        [Command("payorder", "pays the current order: each plugin payment is paid by its system, then the order closes")]
        private void PayOrder(string _)
        {
            var order = Current;
            _host.Interactive(() => _host.PayOrder(order));
            Show("");
        }

        [Command("refund", "returns the current (closed) order's plugin payments through their systems")]
        private void Refund(string _)
        {
            var order = Current;
            _host.Interactive(() => _host.ReturnPluginPayments(order));
        }

        [Command("screen", "<edit|pay|other>: the cash desk shows the current order's edit or pay screen, or another screen")]
        private void Screen(string kind)
        {
            object screen;
            switch (kind)
            {
                case "edit": screen = new OrderScreenV4(Current); break;
                case "pay": screen = new OrderPayScreenV4(Current); break;
                case "other": screen = new OtherScreenV4(); break;
                default: throw new ArgumentException("usage: screen <edit|pay|other>");
            }
            _host.Print($"[HOST] screen {kind}");
            _host.Interactive(() => _host.Notifications.ScreenChangedSubject.OnNext((Resto.Front.Api.Data.Screens.IScreen)screen));
        }

        [Command("closesession", "closes the cash session (the plugins are told)")]
        private void CloseSession(string _)
        {
            _host.Interactive(() => _host.CloseCafeSession());
        }
    }
}
