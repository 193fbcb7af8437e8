/*
 * Implements the external payment system that lets an order be paid with loyalty bonuses.
 * CollectData asks the cashier how to identify the guest: by phone number, by scanned code, or by
 * the card already linked. It then fetches the user through the web API client, checks that the
 * card is active and its balance covers the order, and stores the card in the check-in cache. Pay
 * refuses partial sums, takes the card from that cache and registers the spending once per order,
 * recording it in the payments cache. Refunds are always refused, and OnPaymentAdded forces the
 * payment item to the full order sum.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;
using System.Threading;
using LormeDor.Devices.KeyboardListener;
using LormeDor.Front.Plugins.Welrelio.Cache;
using LormeDor.Front.Plugins.Welrelio.Models;
using LormeDor.Front.Plugins.Welrelio.Properties;
using LormeDor.Front.Plugins.Welrelio.UI;
using LormeDor.Front.Plugins.Welrelio.WebApiClient;
using LormeDor.Front.Plugins.Welrelio.WebApiClient.Dto;
using JetBrains.Annotations;
using Resto.Front.Api.V4;
using Resto.Front.Api.V4.Data.Orders;
using Resto.Front.Api.V4.Data.Payments;
using Resto.Front.Api.V4.Data.Security;
using Resto.Front.Api.V4.Exceptions;
using Resto.Front.Api.V4.Extensions;
using Resto.Front.Api.V4.UI;

namespace LormeDor.Front.Plugins.Welrelio
{
    internal sealed class PaymentProcessor : MarshalByRefObject, IExternalPaymentProcessor
    {
        /// <summary>
        /// Upper bound on how long the scanner branch of CollectData blocks waiting for a code
        /// before it cancels.
        /// </summary>
        private static readonly TimeSpan MaxWait = TimeSpan.FromSeconds(10);

        private readonly IOrderCheckinCache _checkinCache;
        private readonly IPaymentsCache _paymentsCache;
        private readonly KeyboardListener _keyboardListener;
        /// <summary>
        /// Signalled by ChangeCurrentQr when a valid code arrives; because it resets automatically,
        /// each successful wait consumes one signal.
        /// </summary>
        private readonly AutoResetEvent _qrReceived;

        /// <summary>
        /// The last accepted scanned code, written by ChangeCurrentQr and read only after the wait
        /// succeeds.
        /// </summary>
        private string _qrCode;

        /// <summary>
        /// Only the check-in cache is null-checked; the other two dependencies are stored as given.
        /// </summary>
        public PaymentProcessor([NotNull] IOrderCheckinCache checkinCache, IPaymentsCache paymentsCache, KeyboardListener keyboardListener)
        {
            if (checkinCache == null)
                throw new ArgumentNullException(nameof(checkinCache));

            _checkinCache = checkinCache;
            _paymentsCache = paymentsCache;
            _keyboardListener = keyboardListener;
            _qrReceived = new AutoResetEvent(false);
        }


        #region IExternalPaymentProcessor
        public string PaymentSystemKey { get; } = "Welrelio";
        public string PaymentSystemName { get; } = "Welrelio Loyalty API";

        public void Dispose()
        {
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar)
        {
            var order = PluginContext.Operations.GetOrderById(orderId);

            PluginContext.Log.Info($"Начат сбор данных для заказа {order.Number}");

            User user = null;

            List<string> items = new List<string>
            {
                "Номер телефона",
                "Штрих-код"
            };
            // The third choice is offered only when the order already has a linked card, so the
            // FromCache branch can rely on GetById succeeding. The popup returns the index of the
            // chosen item and the branches compare it with PaymentAction values, so the order of
            // this list must match those values; any other index falls through to the final cancel
            // branch.
            if (_checkinCache.Contains(orderId))
            {
                items.Add("Использовать уже привязанную карту");
            }

            //  diplay selection dialog
            int selectedItemIndex = viewManager.ShowChooserPopup(
                title: "Выберите способ ввода",
                items: items,
                timeoutSeconds: -1,
                buttonWidth: ButtonWidth.Normal);

            //  process selected item
            if (selectedItemIndex == (int)PaymentAction.ByPhoneNumber)
            {
                string phoneNumber;
                // TryReadPhone returns false when the cashier cancels the entry.
                var result = Buttons.TryReadPhone(viewManager, out phoneNumber);

                //  user cancel operation, do nothing
                if (!result)
                {
                    PluginContext.Log.Warn("Пользователь не ввел номер телефона. Операция отменена");
                    throw new PaymentActionFailedException("Операция прервана пользователем");
                }

                try
                {
                    // With SendSMS on, CheckUserPhone is used and the secret word it returns is
                    // verified below; otherwise the user is looked up by phone with no code step.
                    user = Settings.Default.SendSMS ? WelrelioWebApiClient.CheckUserPhone(phoneNumber) : WelrelioWebApiClient.GetUserByPhone(phoneNumber);

                    if (user == null)
                    {
                        PluginContext.Log.Warn("Телефон не зарегистрирован в системе лояльности. Операция отменена");
                        throw new PaymentActionFailedException("Телефон не зарегистрирован в системе лояльности");
                    }

                    if (Settings.Default.SendSMS)
                    {
                        // Repeats until the entered word matches: a wrong word (false) prompts
                        // again, and a cancelled prompt (null) aborts the payment.
                        while (true)
                        {
                            bool? succsesSecretWord = Buttons.CheckSecretWord(viewManager, user.SecretWord);

                            //  user cancel operation, do nothing
                            if (succsesSecretWord == null)
                            {
                                PluginContext.Log.Warn("Пользователь не ввел пин-код. Операция отменена");
                                throw new PaymentActionFailedException("Операция прервана пользователем");
                            }

                            //  success codeword
                            if (succsesSecretWord == true)
                                break;
                        }
                    }
                }
                catch (WebException ex)
                {
                    //  Нет связи с сервером лояльности
                    PluginContext.Log.Warn("Нет связи с сервером. Операция прервана");
                    // Only WebException is translated here; a PaymentActionFailedException thrown
                    // inside the try passes through unchanged.
                    throw new PaymentActionFailedException("Нет связи с сервером. Оплата невозможна!");
                }
            }
            else if (selectedItemIndex == (int)PaymentAction.ByScanner)
            {
                // The listener buffer and the event are reset before subscribing, so leftover
                // input or an earlier signal cannot satisfy this wait.
                _keyboardListener.Clear();
                _qrReceived.Reset();
                _keyboardListener.NewText += ChangeCurrentQr;

                //  user scan qr
                progressBar.ChangeMessage("Просканируйте QR код...");
                // Blocks this thread for up to MaxWait while the listener raises NewText; false
                // means no nine-digit code arrived in time.
                if (!_qrReceived.WaitOne(MaxWait))
                {
                    // The handler is detached on both the timeout path and the success path, so a
                    // later scan cannot signal a future wait.
                    _qrCode = null;
                    _keyboardListener.NewText -= ChangeCurrentQr;
                    PluginContext.Log.Warn("Пользователь не просканировал штрих-код. Операция отменена");
                    throw new PaymentActionFailedException("Штрих-код не просканирован");
                }

                _keyboardListener.NewText -= ChangeCurrentQr;

                try
                {
                    user = WelrelioWebApiClient.GetUserByAccountNumber(_qrCode);

                    if (user == null)
                    {
                        PluginContext.Log.Warn("Карта не зарегистрирована в системе лояльности");
                        throw new PaymentActionFailedException("Карта не зарегистрирована в системе лояльности");
                    }
                }
                catch (WebException ex)
                {
                    //  Нет связи с сервером лояльности
                    PluginContext.Log.Warn("Нет связи с сервером. Операция прервана");
                    throw new PaymentActionFailedException("Нет связи с сервером. Оплата невозможна!");
                }
            }
            else if (selectedItemIndex == (int)PaymentAction.FromCache)
            {
                // The user is fetched again by the cached account number, so the status and
                // balance checked below are current rather than the values stored at check-in.
                user = WelrelioWebApiClient.GetUserByAccountNumber(_checkinCache.GetById(orderId).AccountNumber);
            }
            else
            {
                PluginContext.Log.Warn("Пользователь не выбрал способ ввода. Операция отменена");
                throw new PaymentActionFailedException("Операция прервана пользователем");
            }

            var card = new LoyaltyCard(user);

            if (card.Status != CardStatus.Active)
            {
                PluginContext.Log.Warn("Оплата невозможна. Карта не активна.");
                throw new PaymentActionFailedException("Оплата невозможна. Карта не активна.\n" + card.ToString());
            }

            // The card is linked to the order before the balance check, so it stays available
            // through the cached choice even when the balance turns out to be insufficient.
            _checkinCache.AddOrUpdate(orderId, new LoyaltyCard(user));

            // The comparison is strictly greater: with an order total of 500 and a balance of 450
            // the payment is refused, while a balance of exactly 500 passes.
            if (order.ResultSum > card.Balance)
            {
                PluginContext.Log.Warn($"Оплата невозможна. Недостаточно бонусов для оплаты заказа. Баланс гостя: {card.Balance:F}");
                throw new PaymentActionFailedException("Недостаточно бонусов для оплаты заказа.\n" + card.ToString());
            }

            // Reaching this point without an exception lets data collection complete; the message
            // only informs the cashier.
            UiCaller.ShowMessageBox("Заказ может быть оплачен бонусами.\n" + card.ToString());
        }

        public void Pay(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar)
        {
            PluginContext.Log.Info("Начат процесс оплаты заказа");
            // orderId is nullable in this interface, and a payment without an order cannot be
            // matched to a linked card.
            if (!orderId.HasValue)
            {
                PluginContext.Log.Error("Заказ не существует(orderId = null)");
                throw new PaymentActionFailedException("Заказ не существует.");
            }

            var order = PluginContext.Operations.GetOrderById(orderId.Value);

            // Any sum below the order total is rejected, for example a total of 1200 paid with
            // 1000; a sum equal to or above the total passes.
            if (order.ResultSum > sum)
            {
                PluginContext.Log.Warn($"Обнаружена попытка провести частичную оплату в заказе {order.Number}");
                throw new PaymentActionFailedException("Частичная оплата запрещена!");
            }

            ILoyaltyCard card;
            // The card comes from the check-in cache filled by CollectData or restored from its
            // file, not from a new lookup.
            if (!_checkinCache.TryGetById(orderId.Value, out card))
            {
                PluginContext.Log.Warn("Оплата невозможна. К заказу не привязана карта гостя.");
                throw new PaymentActionFailedException("Оплата невозможна. К заказу не привязана карта гостя.");
            }

            // The spending is registered once an order: paying again after an earlier payment
            // was cancelled or retried keeps the spending already registered.
            if (_paymentsCache.Contains(orderId.Value))
                return;

            try
            {
                // The order is fetched again only for its number, which is sent together with the
                // current time, the sum and the configured terminal id.
                WelrelioWebApiClient.RegisterSpending(card.AccountNumber, DateTime.Now, sum, PluginContext.Operations.GetOrderById(orderId.Value).Number, Settings.Default.TerminalId);
            }
            catch (ApiException ex)
            {
                // Both API and connection failures become PaymentActionFailedException, so callers
                // see one exception type carrying a cashier-facing message.
                PluginContext.Log.Error("API ошибка при проведении платежа", ex);
                throw new PaymentActionFailedException("Ошибка запроса к серверу(обратитесь в службу поддержки)");
            }
            catch (WebException ex)
            {
                PluginContext.Log.Error("Ошибка при проведении платежа. Отсутствует связь с сервером.", ex);
                throw new PaymentActionFailedException("Отсутствует связь с сервером. Невозможно произвести платеж.");
            }

            // Recorded only after the server has accepted the spending, so a failed request leaves
            // the order eligible for another attempt.
            _paymentsCache.Add(orderId.Value, new LoyaltyPayment(orderId.Value, sum, card));
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar)
        {
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar)
        {
            // Every refund request is rejected with an exception.
            throw new InvalidOperationException("Возвраты запрещены.");
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar)
        {
            // Adding this payment type to an order without a linked card is refused.
            if (!_checkinCache.Contains(order.Id))
            {
                throw new PaymentActionFailedException("Оплата невозможна. К заказу не привязана карта гостя.");
            }

            var loyaltyCard = _checkinCache.GetById(order.Id);
            PluginContext.Log.Info($"Производится замена суммы у заказа {order.Number} (guid:{order.Id}) сумма:{order.ResultSum}");
            // Sets the payment item's amounts to the order total, so the bonus payment always
            // covers the whole order whatever amount was entered.
            operationService.ChangePaymentItemSum(order.ResultSum, order.ResultSum, order.ResultSum, paymentItem, order, Extensions.GetCredentials(operationService));
        }


        /// <summary>
        /// Returning null gives this remoting object an unlimited lease, so the proxy held across
        /// the app domain boundary is not collected when the default lease runs out.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
        #endregion

        /// <summary>
        /// Runs when the listener raises NewText. Only text of exactly nine digits is accepted:
        /// 123456789 signals the wait, while 12345678 or text containing letters is ignored and the
        /// wait continues.
        /// </summary>
        private void ChangeCurrentQr(object sender, NewStringEventArgs e)
        {
            Regex regexItem = new Regex("^[0-9]{9}$");
            if (regexItem.IsMatch(e.Text))
            {
                _qrCode = e.Text;
                _qrReceived.Set();
            }
        }
    }
}
