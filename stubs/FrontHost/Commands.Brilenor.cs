// Stand-in for the cash-desk host program (not the real one): going to the payment screen (the plugins are told before
// it shows) and the host's emergency cancel of processed plugin payments (018 and the plugins after it).
using System;
using System.Linq;
using Resto.Front.Api.Data.Payments;

namespace FrontHost
{
    public partial class Commands
    {
        [Command("topay", "the cashier goes from the current order to the payment screen (the plugins are told first)")]
        private void ToPay(string _)
        {
            var order = Current;
            _host.Print("[HOST] screen pay");
            _host.Interactive(() => _host.NavigateToPaymentScreen(order));
            Show("");
        }

        [Command("cancelpay", "the host cancels the current order's processed plugin payments (emergency cancel, e.g. the fiscal register failed)")]
        private void CancelPay(string _)
        {
            var order = Current;
            foreach (var payment in order.PaymentList.Where(p => p.Status == PaymentStatus.Processed).ToList())
            {
                var processor = _host.PaymentProcessors.FirstOrDefault(p => p.PaymentSystemKey == payment.PaymentType?.PaymentSystemKey);
                if (processor == null)
                    continue;
                _host.Interactive(() => processor.EmergencyCancelPayment(payment.Sum, order.Id, payment.PaymentType.Id, Guid.NewGuid(), null,
                    _host.Users.First(), _host.Operations.TryGetReceiptChequePrinter(false), _host.Operations.ViewManager, null));
                payment.Status = PaymentStatus.Storned;
                _host.Print($"[HOST] payment {payment.PaymentType.Name} {payment.Sum} cancelled");
            }
        }
    }
}
