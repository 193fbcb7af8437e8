/*
 * Implements an external payment type that pays an order with loyalty points tied to a guest's
 * card. CollectData identifies the guest, either from a checkin already cached for the order or
 * from a code scanned through the keyboard listener. It then asks how many points to spend, checks
 * the purchase with the web API and stores the checkin in the shared cache. OnPaymentAdded sets
 * the payment item's sum to those points, and Pay registers the purchase, recording it in the
 * purchase cache that the cancel and return paths later read. The scan handoff relies on _qrCode
 * and the _qrReceived event shared between CollectData and ChangeCurrentQr.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.V5;
using Resto.Front.Api.V5.Data.Organization;
using Resto.Front.Api.V5.Data.Orders;
using Resto.Front.Api.V5.Data.Payments;
using Resto.Front.Api.V5.Data.Security;
using Resto.Front.Api.V5.Data.View;
using Resto.Front.Api.V5.Exceptions;
using Resto.Front.Api.V5.Extensions;
using Resto.Front.Api.V5.UI;
using LormeDor.Devices.KeyboardListener;
using LormeDor.Front.Plugins.Brilenor.WebApiClient;
using LormeDor.Front.Plugins.Brilenor.WebApiClient.Dto;
using ApiException = LormeDor.Front.Plugins.Brilenor.WebApiClient.Dto.ApiException;
using System.Threading;
using LormeDor.Front.Plugins.Brilenor.Cache;
using System.Net;

namespace LormeDor.Front.Plugins.Brilenor
{
    public sealed class PaymentProcessor : MarshalByRefObject, IExternalPaymentProcessor
    {
        /// <summary>
        /// Per-order checkins shared with other plugin components; CollectData writes them, and Pay
        /// and OnPaymentAdded refuse to proceed without one.
        /// </summary>
        private readonly OrderCheckinCache _checkinCache;

        private readonly KeyboardListener _keyboardListener;

        /// <summary>
        /// Purchases recorded by Pay, keyed by order id; this is the only source the cancel and
        /// return paths consult.
        /// </summary>
        private readonly PurchaseCache _purchaseCache;

        /// <summary>
        /// Created unsignaled; ChangeCurrentQr sets it when an accepted code arrives and
        /// CollectData waits on it, and auto-reset lets one Set release exactly one wait.
        /// </summary>
        private readonly AutoResetEvent _qrReceived;

        /// <summary>
        /// Upper bound on how long CollectData blocks waiting for a scan before failing the
        /// operation.
        /// </summary>
        private static readonly TimeSpan MaxWait = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Last accepted scan, written by ChangeCurrentQr before it signals _qrReceived, so
        /// CollectData reads it only after a successful wait.
        /// </summary>
        private string _qrCode;

        public string PaymentSystemKey => "Цех85";

        public string PaymentSystemName => "Brilenor Loyalty API";

        public PaymentProcessor(OrderCheckinCache checkinCache, PurchaseCache purchaseCache, KeyboardListener keyboardListener)
        {
            if (checkinCache == null)
            {
                throw new ArgumentNullException(nameof(checkinCache));
            }

            _checkinCache = checkinCache;
            _keyboardListener = keyboardListener;
            _purchaseCache = purchaseCache;
            _qrReceived = new AutoResetEvent(false);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Gathers the guest and the points to spend before payment; on success the order has a
        /// checkin in the cache with PointsToSpend set, and failures are reported by throwing
        /// PaymentActionFailedException.
        /// </summary>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar)
        {
            IOrder order = PluginContext.Operations.GetOrderById(orderId);
            PluginContext.Log.Info($"Начат сбор данных для заказа {order.Number}");
            InfoResponse clientInfo = null;
            OrderCheckin orderCheckin = new OrderCheckin();
            // A cached checkin means a card is already linked to this order, so the cashier
            // chooses to reuse or unlink it instead of scanning again.
            if (_checkinCache.Contains(orderId))
            {
                List<string> chooseList = new List<string> { "Использовать привязанную карту", "Удалить привязанную карту" };
                int index = viewManager.ShowChooserPopup("Выберите способ ввода", chooseList, -1, ButtonWidth.Smaller);

                switch (index)
                {
                    case 0: // использовать привязанную карту
                        // Client info is fetched again by the stored client id so the balance
                        // shown in the points prompt is current.
                        orderCheckin = _checkinCache.GetById(orderId);
                        try
                        {
                            clientInfo = Tseh85WebApiClient.GetClientInfo(orderCheckin.ClientInfo.Id);
                        }
                        catch (WebException ex)
                        {
                            PluginContext.Log.Warn("Нет связи с сервером. Операция прервана");
                            throw new PaymentActionFailedException("Нет связи с сервером. Оплата невозможна!");
                        }
                        catch (ApiException ex)
                        {
                            throw new PaymentActionFailedException(ex.Error);
                        }
                        break;
                    case 1: // удалить привязанную карту
                        // Returns without throwing. The linked checkin is removed from the cache.
                        _checkinCache.Delete(orderId);
                        orderCheckin = null;
                        return;
                    default: // НАЖАТИЕ КРЕСТИКА, ЛИБО ВООБЩЕ ДРУГОЕ ЗНАЧЕНИЕ
                        PluginContext.Log.Warn("Пользователь не выбрал способ ввода. Операция отменена");
                        throw new PaymentActionFailedException("Операция прервана пользователем");
                }
            }
            else
            {
                // Leftover listener text and any stale signal are cleared before subscribing, so
                // only a scan made after this prompt can satisfy the wait.
                _keyboardListener.Clear();
                _qrReceived.Reset();
                _keyboardListener.NewText += ChangeCurrentQr;
                progressBar.ChangeMessage("Просканируйте QR код...");

                // Blocks this thread for up to MaxWait; on timeout the handler is detached and the
                // stored code dropped before failing.
                if (!_qrReceived.WaitOne(MaxWait))
                {
                    _qrCode = null;
                    _keyboardListener.NewText -= ChangeCurrentQr;
                    PluginContext.Log.Warn("Пользователь не просканировал штрих-код. Операция отменена");
                    throw new PaymentActionFailedException("Штрих-код не просканирован");
                }
                // Detached on success too, so later scans cannot overwrite _qrCode.
                _keyboardListener.NewText -= ChangeCurrentQr;

                try
                {
                    // The full scanned text, uppercased by ChangeCurrentQr, is the lookup key; a
                    // null reply means the card is unknown.
                    clientInfo = Tseh85WebApiClient.GetClientInfo(_qrCode);
                    if (clientInfo == null)
                    {
                        PluginContext.Log.Warn("Карта не зарегистрирована в системе лояльности");
                        throw new PaymentActionFailedException("Карта не зарегистрирована в системе лояльности");
                    }
                    orderCheckin.ClientInfo = clientInfo;
                }
                catch (WebException ex)
                {
                    PluginContext.Log.Warn("Нет связи с сервером. Операция прервана");
                    throw new PaymentActionFailedException("Нет связи с сервером. Оплата невозможна!");
                }
                catch (ApiException ex)
                {
                    throw new PaymentActionFailedException(ex.Error);
                }
            }

            // Points stay 0 when the order sum is not positive, and no input is requested.
            int points = 0;
            if (order.FullSum > 0)
            {
                // Repeats until the entry fits both the balance and the order sum. Example:
                // balance 300, sum 250, entering 280 prompts again and 200 is accepted. A
                // dismissed popup leaves points at its previous value, so dismissing the first
                // prompt exits with 0.
                do
                {
                    var res = viewManager.ShowInputPopup($"Бонусов на счету: {clientInfo.Points}", InputTypes.NaturalNumberInput) as INumberInputResult;
                    if (res != null)
                    {
                        points = res.Number;
                    }
                }
                while (points > clientInfo.Points || points > order.FullSum);
            }

            orderCheckin.PointsToSpend = points;

            // The server checks the purchase before the checkin is stored; any nonzero Result
            // aborts with the server's message and the cache is left unchanged.
            ApiCheckResponse apiCheckResponse = Tseh85WebApiClient.CheckPurchase(orderCheckin.ClientInfo.Id, orderCheckin.PointsToSpend, order, orderCheckin.ClientInfo.OrderFlag);
            if (apiCheckResponse.Result != 0)
                throw new PaymentActionFailedException(apiCheckResponse.ErrorMessage);
            _checkinCache.AddOrUpdate(orderId, orderCheckin);
        }

        /// <summary>
        /// Registers the purchase with the web API using the cached checkin. The result code
        /// decides whether the purchase is recorded locally, the points are reset for another
        /// attempt, or the checkin is dropped.
        /// </summary>
        public void Pay(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pos, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar)
        {
            PluginContext.Log.Info("Начат процесс оплаты заказа");
            if (!orderId.HasValue)
            {
                PluginContext.Log.Error("Заказ не существует (orderId = null)");
                throw new PaymentActionFailedException("Заказ не существует.");
            }
            IOrder order = PluginContext.Operations.GetOrderById(orderId.Value);
            OrderCheckin orderCheckin;
            if (!_checkinCache.TryGetById(orderId.Value, out orderCheckin))
            {
                PluginContext.Log.Warn("Оплата невозможна. К заказу не привязана карта гостя.");
                throw new PaymentActionFailedException("Оплата невозможна. К заказу не привязана карта гостя.");
            }
            ApiResponse result = Tseh85WebApiClient.AddPurchase(orderCheckin.ClientInfo.Id, orderCheckin.PointsToSpend, order, orderCheckin.ClientInfo.OrderFlag);
            // Result 0: recorded so that cancel or return can reverse it later.
            if (result.Result == 0)
            {
                _purchaseCache.Add(orderId.Value, new Purchase { ClientId = orderCheckin.ClientInfo.Id, Points = orderCheckin.PointsToSpend, Price = order.FullSum });
            }
            else if (result.Result == -1)
            {
                // Result -1: when points were to be spent, they are zeroed and saved and the
                // payment fails, so a repeated attempt only accrues points. With zero points the
                // purchase is recorded and the payment goes through with a warning.
                if (orderCheckin.PointsToSpend != 0)
                {
                    orderCheckin.PointsToSpend = 0;
                    _checkinCache.AddOrUpdate(orderId.Value, orderCheckin);
                    throw new PaymentActionFailedException("Соединение с интернетом отсутствует, возможно только накопление баллов.");
                }
                else
                {
                    _purchaseCache.Add(orderId.Value, new Purchase { ClientId = orderCheckin.ClientInfo.Id, Points = orderCheckin.PointsToSpend, Price = order.FullSum });
                    PluginContext.Operations.AddWarningMessage("Соединение с интернетом отсутствует, баллы за заказ будут начислены после восстановления соединения.");
                }
            } else if (result.Result == 8 || result.Result == 9)
            {
                // Results 8 and 9 keep the checkin but reset spending to 0 before failing, so the
                // next attempt spends no points.
                if (orderCheckin.PointsToSpend != 0)
                {
                    orderCheckin.PointsToSpend = 0;
                    _checkinCache.AddOrUpdate(orderId.Value, orderCheckin);
                }
                throw new PaymentActionFailedException(result.ErrorMessage);
            }
            else
            {
                // Any other result unlinks the card from the order, so the next CollectData has to
                // scan again.
                _checkinCache.Delete(orderId.Value);
                throw new PaymentActionFailedException(result.ErrorMessage);
            }
        }

        /// <summary>
        /// Reverses a purchase that Pay recorded on this terminal by cancelling it on the server by
        /// client id. The cache entry is removed only on Result 0. A missing entry is reported as a
        /// payment made from another terminal, and an absent order id is refused outright.
        /// </summary>
        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pos, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar)
        {
            if (orderId != null)
            {
                if (_purchaseCache.Contains(orderId.Value))
                {
                    var purchase = _purchaseCache.GetById(orderId.Value);

                    var result = Tseh85WebApiClient.CancelPurchase(purchase.ClientId);
                    switch (result.Result)
                    {
                        case 0:
                            _purchaseCache.Delete(orderId.Value);
                            return;
                        default:
                            throw new InvalidOperationException($"Не удалось совершить возврат ({result.ErrorMessage})");
                    }
                }
                throw new PaymentActionFailedException("Данный заказ был оплачен с другой кассы, совершите возврат с неё");
            }
            throw new InvalidOperationException("Возвраты по данному заказу запрещены.");
        }

        /// <summary>
        /// Same steps as EmergencyCancelPayment: cancel on the server via the recorded purchase,
        /// then drop it from the purchase cache only when Result is 0.
        /// </summary>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pos, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar)
        {
            if (orderId != null)
            {
                if (_purchaseCache.Contains(orderId.Value))
                {
                    var purchase = _purchaseCache.GetById(orderId.Value);

                    var result = Tseh85WebApiClient.CancelPurchase(purchase.ClientId);
                    switch (result.Result)
                    {
                        case 0:
                            _purchaseCache.Delete(orderId.Value);
                            return;
                        default:
                            throw new InvalidOperationException($"Не удалось совершить возврат ({result.ErrorMessage})");
                    }
                }
                throw new PaymentActionFailedException("Данный заказ был оплачен с другой кассы, совершите возврат с неё");
            }
            throw new InvalidOperationException("Возвраты по данному заказу запрещены.");
        }

        /// <summary>
        /// Without a checkin, this deletes product items whose category name matches the filter
        /// string and always cancels adding the payment, even when nothing was deleted. With a
        /// checkin, it sets the payment item's sum to the checkin's PointsToSpend.
        /// </summary>
        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operations, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar)
        {
            // Попытка удаления Промо товаров, если нет чекина/////
            if(!_checkinCache.Contains(order.Id))
            {
                // Items are copied into lists first, so deleting from the order does not disturb
                // the enumeration.
                List<IOrderRootItem> orderRootItems = order.Items.ToList();
                List<IOrderProductItem> promoItems = orderRootItems.Where(i => i is IOrderProductItem).Select(i => i as IOrderProductItem).Where(p => p.Product.Category?.Name == "Промо").ToList();
                PluginContext.Log.Info("В заказе нет чекина, начинаем процесс удаления Промо товаров ");
                foreach (var item in promoItems)
                {
                    PluginContext.Log.Info($"Удаление {item.Product.Name}");
                    operations.DeleteOrderItem(order, item, operations.GetCredentials());
                    // The order is reloaded after each deletion so the next call works on its
                    // current state rather than on the snapshot passed in.
                    order = operations.GetOrderById(order.Id); // Получаем актуальный заказ
                }
                PluginContext.Log.Info("Закончен процесс удаления Промо товаров");
                if (promoItems.Any())
                {
                    System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                    promoItems.ForEach(p => stringBuilder.AppendLine(p.Product.Name));
                    LormeDor.Front.UI.MessagePopup.ShowPopup($"Гость не может принять участие в данной акции.\nПозиции: {stringBuilder.ToString()} будут удалены из заказа.", "Внимание!!!");
                }
                throw new PaymentActionCancelledException();
            }

            OrderCheckin orderCheckin = _checkinCache.GetById(order.Id);

            int pointsToSpend = orderCheckin.PointsToSpend;

            // The same value goes to all three sum arguments, so the payment equals the points
            // chosen in CollectData; for example, 150 points make a payment of 150.
            operations.ChangePaymentItemSum(pointsToSpend, pointsToSpend, pointsToSpend, paymentItem, order, operations.GetCredentials());
        }

        /// <summary>
        /// Always throws, so preliminary editing of this payment type is refused.
        /// </summary>
        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar)
        {
            throw new OperationCanceledException();
        }

        /// <summary>
        /// Returning null gives this remoting object an unlimited lifetime, so the host's proxy to
        /// it does not expire.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Accepts text whose first 36 characters parse as a Guid, which is the length of its
        /// hyphenated form, and which either ends there or has '.' at index 36. Anything else is
        /// ignored and the wait continues. On a match, the whole text, not just the Guid, is stored
        /// uppercased before the event is signalled.
        /// </summary>
        private void ChangeCurrentQr(object sender, NewStringEventArgs e)
        {
            if (e.Text.Length >= 36)
            {
                if (e.Text.Length >= 37 && e.Text[36] != '.') return;
                string key = e.Text.Substring(0, 36);

                if (Guid.TryParse(key, out Guid guidResult))
                {
                    PluginContext.Log.Info($"Считана строка {e.Text}");
                    _qrCode = e.Text.ToUpper();
                    _qrReceived.Set();
                }
            }
        }
    }
}
