/*
 * External payment system that links a loyalty client and an optional bonus amount to an order,
 * then sends the order to the loyalty API when the payment is made. The host calls CollectData
 * first, which identifies the client by card swipe or by a QR code from the keyboard listener and
 * builds checkinToAdd. OnPaymentAdded then sets the payment sum to the chosen bonus and stores the
 * checkin in the cache shared with the plugin. Pay sends the order with that checkin and removes
 * it. Because checkinToAdd is a single instance field, each payment depends on this
 * CollectData-then-OnPaymentAdded order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using LormeDor.Devices.KeyboardListener;
using LormeDor.Front.Plugins.AzsLoyalty.Cache;
using LormeDor.Front.Plugins.AzsLoyalty.WebApiClient;
using LormeDor.Front.Plugins.AzsLoyalty.WebApiClient.Dto;
using LormeDor.Front.UI;
using JetBrains.Annotations;
using Resto.Front.Api.V6;
using Resto.Front.Api.V6.Data.Orders;
using Resto.Front.Api.V6.Data.Organization;
using Resto.Front.Api.V6.Data.Payments;
using Resto.Front.Api.V6.Data.Security;
using Resto.Front.Api.V6.Data.View;
using Resto.Front.Api.V6.Exceptions;
using Resto.Front.Api.V6.Extensions;
using Resto.Front.Api.V6.UI;
using Math = System.Math;

namespace LormeDor.Front.Plugins.AzsLoyalty
{
    /// <summary>
    /// Derives from MarshalByRefObject so the host can call it by reference across
    /// application-domain boundaries.
    /// </summary>
    internal sealed class PaymentProcessor : MarshalByRefObject, IExternalPaymentProcessor
    {
        public string PaymentSystemKey { get; } = "Azs Loyalty";
        public string PaymentSystemName { get; } = "Azs Loyalty API Payment";

        private readonly OrderCheckinCache _checkinCache;
        private readonly KeyboardListener _keyboardListener;


        /// <summary>
        /// Enables the card slider so the input dialog can return a CardInputDialogResult with the
        /// swiped track.
        /// </summary>
        private readonly ExtendedInputDialogSettings _cardInputSettings = new ExtendedInputDialogSettings() { EnableCardSlider = true };
        /// <summary>
        /// Chooser indexes matter: CollectData treats 0 as card input and 1 as QR input, and any
        /// other result cancels.
        /// </summary>
        private List<string> _authOptions = new List<string> { "По карте", "По Qr  коду" };

        /// <summary>
        /// Set by ChangeCurrentQr and awaited in CollectData for at most _maxWait, ten seconds;
        /// auto-reset so each wait needs a fresh scan.
        /// </summary>
        private readonly AutoResetEvent _qrReceived;
        private static readonly TimeSpan _maxWait = TimeSpan.FromSeconds(10);
        private string _qrCode;
        /// <summary>
        /// Filled by CollectData and consumed by OnPaymentAdded; it is reset to null at the start
        /// of each CollectData.
        /// </summary>
        private OrderCheckin checkinToAdd;
        public PaymentProcessor(KeyboardListener keyboardListener, OrderCheckinCache checkinCache)
        {
            PluginContext.Log.Info("Initializing Payment Processor");
            _keyboardListener = keyboardListener;

            _qrReceived = new AutoResetEvent(false);
            _checkinCache = checkinCache;
            PluginContext.Log.Info("Payment Processor is initialized");

        }

        public void CollectData(
            Guid orderId,
            Guid paymentTypeId,
            [NotNull] IUser cashier,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context,
            IProgressBar progressBar)
        {
            Thread.Sleep(1);
            checkinToAdd = null;
            var order = PluginContext.Operations.TryGetOrderById(orderId);
            if (order == null)
                throw new PaymentActionFailedException("Не удалось получить заказ (Order == null)");
            ApiClient client = null;
            // An order already holding a cached checkin reuses it; declining removes the cached
            // checkin and cancels the payment.
            if (_checkinCache.Contains(orderId))
            {
                var result = viewManager.ShowYesNoPopup("К заказу уже привязан гость", "Продолжить работу с данным гостем?");
                if (!result)
                {
                    if (_checkinCache.Contains(orderId))
                        _checkinCache.Delete(orderId);
                    throw new PaymentActionCancelledException();
                }
                if (!_checkinCache.TryGetById(orderId, out checkinToAdd))
                {
                    throw new PaymentActionFailedException("Не удалось получить предыдущего гостя");
                }
            }
            else
            {
                switch (viewManager.ShowChooserPopup("Выберите метод авторизации клиента", _authOptions))
                {
                    case 0:
                        {
                            var cardInputDialogResult = viewManager.ShowExtendedInputDialog("Проведите карту клиента", "", _cardInputSettings) as CardInputDialogResult;

                            if (cardInputDialogResult == null)
                            {
                                throw new PaymentActionCancelledException();
                            }

                            try
                            {
                                client = AzsApiClient.GetClientById(cardInputDialogResult.Track2);
                            }
                            catch (WebException)
                            {
                                throw new PaymentActionFailedException("Не удалось получить данного клиента из программы лояльности");
                            }

                            break;
                        }
                    case 1:
                        {
                            // Clearing the listener and resetting the event first keeps stale
                            // keyboard input or an earlier signal from ending this wait at once.
                            _keyboardListener.Clear();
                            _qrReceived.Reset();
                            _keyboardListener.NewText += ChangeCurrentQr;
                            progressBar.ChangeMessage("Просканируйте QR код...");
                            // On timeout the handler is detached and the payment fails; on success
                            // it is detached too, so later keyboard input cannot overwrite
                            // _qrCode.
                            if (!_qrReceived.WaitOne(_maxWait))
                            {
                                _qrCode = null;
                                _keyboardListener.NewText -= ChangeCurrentQr;
                                PluginContext.Log.Warn("Пользователь не просканировал Qr код. Операция отменена");
                                throw new PaymentActionFailedException("Qr код не просканирован");
                            }
                            _keyboardListener.NewText -= ChangeCurrentQr;

                            try
                            {
                                // Only WebException is turned into a payment failure; any other
                                // exception from the lookup propagates unchanged.
                                client = AzsApiClient.GetClientById(_qrCode);
                            }
                            catch (WebException)
                            {
                                throw new PaymentActionFailedException("Не удалось получить данного клиента из программы лояльности");
                            }

                            break;
                        }
                    default:
                        throw new PaymentActionCancelledException();

                }
                var bonusMessage = new StringBuilder();
                foreach (var wallet in client.BonusWallets)
                {
                    bonusMessage.AppendLine(wallet.Class.Name);
                    bonusMessage.AppendLine(wallet.Value.ToString());
                    bonusMessage.AppendLine();
                }
                MessagePopup.ShowPopup(bonusMessage.ToString(), client.FirstName + " " + client.LastName);
                // The checkin starts with only the client code, so declining bonuses or having no
                // eligible wallet gives a checkin with Bonus 0.
                checkinToAdd = new OrderCheckin
                {
                    ClientCode = client.Code
                };
                var useBonus = viewManager.ShowYesNoPopup("", "Использовать бонусы ?");
                if (useBonus)
                {
                    // Only money-type wallets holding at least 1 are offered; with a single one it
                    // is used without asking.
                    var menuOptions = client.BonusWallets.Where(w => w.Value >= 1 && w.Class.Type == BonusType.Money).Select(w => w.Class.Name).ToList();
                    if (menuOptions.Any())
                    {
                        ApiWallet wallet = null;
                        var chosenItem = 0;
                        var newBonus = 0;
                        if (menuOptions.Count > 1)
                        {
                            chosenItem = viewManager.ShowChooserPopup("Выберите счёт списания бонусов", menuOptions);
                            // Cancelling the wallet choice returns with checkinToAdd already
                            // holding the client code and no bonus.
                            if (chosenItem == -1) return;
                        }

                        // The wallet is found by class name, so if two wallets share a name the
                        // first one is used.
                        wallet = client.BonusWallets.FirstOrDefault(w => w.Class.Name == menuOptions[chosenItem]);
                        // Example: order ResultSum 120 and wallet value 80 give a cap of 80;
                        // entering 100 shows the warning and asks again, entering 60 is accepted.
                        decimal maxBonus = Math.Min(order.ResultSum, wallet.Value);
                        do
                        {
                            var innerPointInputResult = viewManager.ShowInputDialog(
                                             $"Введите количество бонусов, {maxBonus} - максимальное количество бонусов",
                                             InputDialogTypes.NaturalNumber) as NumberInputDialogResult;
                            // Closing the dialog counts as 0 bonuses, which is within the cap and
                            // ends the loop.
                            if (innerPointInputResult == null)
                                newBonus = 0;
                            else
                                newBonus = innerPointInputResult.Number;
                            if (newBonus > maxBonus)
                                MessagePopup.ShowPopup("Введите сумму заново", $"{maxBonus} - максимальное количество бонусов для списания");
                        } while (newBonus > maxBonus);

                        checkinToAdd.WalletId = wallet.Id;
                        checkinToAdd.Bonus = newBonus;
                    }
                }
            }
        }

        public void OnPaymentAdded(
            IOrder order,
            IPaymentItem paymentItem,
            IUser cashier,
            IOperationService operations,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context,
            IProgressBar progressBar)
        {
            if (checkinToAdd != null)
            {
                int bonus = checkinToAdd.Bonus;
                // Sets the new payment item's sum to the bonus using the PIN credentials from
                // Extensions, then records the item id so ObserverCallback can track later changes
                // to it.
                operations.ChangePaymentItemSum((decimal)bonus, bonus, bonus, paymentItem, order,
                    operations.GetCredentials());
                checkinToAdd.PaymentId = paymentItem.Id;
                _checkinCache.AddOrUpdate(order.Id, checkinToAdd);
            }
            else
                throw new PaymentActionFailedException("Что - то пошло не так...");
        }

        public void Pay(
            decimal sum,  
            Guid? orderId,
            Guid paymentTypeId,
            Guid transactionId, 
            IPointOfSale pointOfSale,
            IUser cashier, 
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context,
            IProgressBar progressBar)
        {
            PluginContext.Log.Info("Начат процесс оплаты заказа");
            if (!orderId.HasValue)
            {
                PluginContext.Log.Error("Заказ не существует (orderId = null)");
                throw new PaymentActionFailedException("Заказ не существует.");
            }
            var order = PluginContext.Operations.GetOrderById(orderId.Value);
            
            // A cached checkin is required; it is removed only after AddOrder succeeds, so a
            // failed send leaves it cached and reports the failure with the exception's message.
            if (_checkinCache.Contains(order.Id))
            {
                try
                {
                    var checkin = _checkinCache.GetById(order.Id);
                    AzsApiClient.AddOrder(order, checkin, cashier);
                    _checkinCache.Delete(order.Id);
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error("Got Error while trying to add purchase", ex);
                    PluginContext.Log.Error(ex.StackTrace);
                    throw new PaymentActionFailedException(ex.Message);
                }
            }
            else
            {
                PluginContext.Log.Warn("Оплата невозможна. К заказу не привязан чекин.");
                throw new PaymentActionFailedException("Оплата невозможна. К заказу не привязан гость.");
            }
        }

        public void EmergencyCancelPayment(
            decimal sum, 
            Guid? orderId, 
            Guid paymentTypeId, 
            Guid transactionId, 
            IPointOfSale pointOfSale,
            IUser cashier, 
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context,
            IProgressBar progressBar)
        {
        }

        public void ReturnPayment(
            decimal sum, 
            Guid? orderId, 
            Guid paymentTypeId, 
            Guid transactionId, 
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context,
            IProgressBar progressBar)
        {
        }

        public bool OnPreliminaryPaymentEditing(
            [NotNull] IOrder order, 
            [NotNull] IPaymentItem paymentItem, 
            [NotNull] IUser cashier,
            [NotNull] IOperationService operationService,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context,
            IProgressBar progressBar)
        {
            // Every preliminary edit of this payment type is rejected by throwing.
            throw new PaymentActionFailedException();
        }

        public void Dispose()
        {
            //nothing to dispose here
        }

        public void ReturnPaymentWithoutOrder(
            decimal sum, 
            Guid paymentTypeId, 
            [NotNull] IPointOfSale pointOfSale,
            [NotNull] IUser cashier,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IProgressBar progressBar)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Runs on the keyboard listener's event while CollectData waits; storing the text before
        /// Set ensures the waiting thread reads the new code.
        /// </summary>
        void ChangeCurrentQr(object sender, NewStringEventArgs e)
        {
            _qrCode = e.Text;
            _qrReceived.Set();
        }
    }
}
