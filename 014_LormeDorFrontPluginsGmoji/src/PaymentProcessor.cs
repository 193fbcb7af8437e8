/*
 * Makes Gmoji coupons an external payment type. CollectData gathers coupons for an order by
 * scanner or manual entry plus a four-digit PIN, OnPaymentAdded redeems them through the API
 * client and sets the payment item sum, and Pay checks the entered sum against what was redeemed.
 * State passes between these calls through two static dictionaries keyed by order id and shared by
 * every instance: Payments holds collected coupons with PINs, SpendedJipons holds coupons already
 * redeemed. OnPaymentAdded fails without a Payments entry, and Pay fails without a SpendedJipons
 * entry. Returns always throw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using LormeDor.Devices.KeyboardListener;
using LormeDor.Front.Plugins.Gmoji.ApiClient;
using LormeDor.Front.Plugins.Gmoji.Properties;
using Resto.Front.Api.V4;
using Resto.Front.Api.V4.Data.Orders;
using Resto.Front.Api.V4.Data.Payments;
using Resto.Front.Api.V4.Data.Security;
using Resto.Front.Api.V4.Data.View;
using Resto.Front.Api.V4.Exceptions;
using Resto.Front.Api.V4.Extensions;
using Resto.Front.Api.V4.UI;
using SharpRaven;
using SharpRaven.Data;

using IViewManager = Resto.Front.Api.V4.UI.IViewManager;

namespace LormeDor.Front.Plugins.Gmoji
{
    /// <summary>
    /// Класс для работы с купонами Gmoji как с оплатами
    /// </summary>
    internal sealed class PaymentProcessor : MarshalByRefObject, IExternalPaymentProcessor, IDisposable
    {
        /// <summary>
        /// Хранит купоны, привязанные к заказу.
        /// </summary>
        private static readonly Dictionary<Guid, List<GmojiPayment>> Payments = new Dictionary<Guid, List<GmojiPayment>>(32);

        /// <summary>
        /// Хранит джипоны, уже использованные для оплаты.
        /// </summary>
        private static readonly Dictionary<Guid, List<Jipon>> SpendedJipons = new Dictionary<Guid, List<Jipon>>(32);
        
        /// <summary>
        /// Wait limit for a scan in milliseconds, as WaitOne takes it: 20 * 1000 = 20000, i.e. 20
        /// seconds before the collect loop gives up on the scanner.
        /// </summary>
        private const int ScanTimeout = 20 * 1000;
        private readonly GmojiApiClient _client;
        private readonly RavenClient _raven;
        private readonly KeyboardListener _listener;
        /// <summary>
        /// Signalled by ScanReceived and waited on by CollectData; being auto-reset, each Set
        /// releases one wait and the event then returns to unsignalled.
        /// </summary>
        private readonly AutoResetEvent _scanReceived = new AutoResetEvent(false);
        /// <summary>
        /// Code for the current collect pass, written either from manual input or by ScanReceived;
        /// cleared to empty at the start of each pass.
        /// </summary>
        private string _currentCode = string.Empty;

        /// <summary>
        /// Ключ типа оплаты Gmoji
        /// </summary>
        public string PaymentSystemKey { get; } = "Gmoji";

        /// <summary>
        /// Название типа оплаты Gmoji
        /// </summary>
        public string PaymentSystemName { get; } = "Gmoji";

        /// <summary>
        /// Конструкор плагина для работыы с купонами в качестве оплаты
        /// </summary>
        /// <param name="listener">Устройство, считывающее код джипона со сканера</param>
        /// <param name="client">Клиент джипонов</param>
        /// <param name="raven">Клиент Sentry</param>
        /// <exception cref="ArgumentNullException">Значения аргументов не могут быть равны null</exception>
        public PaymentProcessor(KeyboardListener listener, GmojiApiClient client, RavenClient raven)
        {
            if (listener == null)
                throw new ArgumentNullException("listener");
            if (client == null)
                throw new ArgumentNullException("client");
            if (raven == null)
                throw new ArgumentNullException("raven");
            _listener = listener;
            _client = client;
            _raven = raven;
        }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        public void Dispose()
        {
            // Only the listener is disposed here; the static dictionaries keep their data after
            // this instance is gone.
            _listener.Dispose();
        }

        /// <summary>
        /// Добавляет купон от Gmoji к заказу
        /// </summary>
        /// <param name="orderId">Id заказа</param>
        /// <param name="paymentTypeId">Тип оплаты</param>
        /// <param name="cashier">Кассир</param>
        /// <param name="printer"></param>
        /// <param name="viewManager"></param>
        /// <param name="context"></param>
        /// <param name="progressBar"></param>
        /// <exception cref="PaymentActionFailedException">Ошибка при работе со списком купонов Gmoji</exception>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar)
        {      
            PluginContext.Log.Info(string.Format("Добавляется оплата Gmoji в заказ {0}...", orderId));
            // Each CollectData call starts the order with an empty coupon list, dropping coupons
            // collected earlier but not yet redeemed; redeemed coupons in SpendedJipons are left
            // untouched.
            if (Payments.Remove(orderId))
                PluginContext.Log.Info(string.Format("Из заказа {0} удалены предыдущие купоны", orderId));
            Payments.Add(orderId, new List<GmojiPayment>());

            if (SpendedJipons.ContainsKey(orderId))
            {
                if (SpendedJipons[orderId].Count!=0)
                {
                   
                    PluginContext.Log.Info(string.Format("Заказ {0} уже содержит погашенные купоны",orderId));
                    // The cashier sees the total price of coupons already redeemed for this order,
                    // with their codes one per line, and may stop; answering No returns without
                    // collecting and leaves the empty list created above. Example: redeemed prices
                    // 300 and 200 show a sum of 500.
                    if (!viewManager.ShowYesNoPopup(string.Format("Заказ уже содержит погашенные купоны на сумму {0} р.\nДобавить еще?\n", SpendedJipons[orderId].Sum(p=>p.Product.Price)),
                                                    string.Format("{0}", string.Join("\n",SpendedJipons[orderId].Select(p=>p.Code)))))
                        return;
                }
            }
            

            progressBar.ChangeMessage("Просканируйте Gmoji...");
            // The chooser index selects the input path: 0 is the scanner, 1 is manual entry, and
            // -1 means the popup was cancelled, which aborts collection with an exception.
            var enterMode = viewManager.ShowChooserPopup("Выберите способ ввода",
                                                          new List<string> {"Сканер", "Ручной ввод"});
            
            if(enterMode==-1){
                PluginContext.Log.Warn("Пользователь отменил выбор способа ввода штрихкода. Операция отменена.");
                throw new PaymentActionFailedException("Не выбран способ ввода");
            }

            // Each pass adds at most one coupon, and the loop repeats while the cashier answers
            // Yes to adding another. A PaymentActionFailedException thrown inside leaves both the
            // loop and CollectData, but coupons added in earlier passes stay in Payments.
            do
            {
                PluginContext.Log.Info("Начато чтение нового Gmoji...");
                _currentCode = string.Empty;
                try
                {
                    // Manual path: the typed digits become the search code directly, and a null
                    // result means the input popup was cancelled.
                    if (enterMode == 1)
                    {
                        var input = (INumericStringInputResult)viewManager.ShowExtendedNumericInputPopup("Введите последние 4 цифры номера Gmoji",
                                                                              "",
                                                                              new ExtendedInputSettings{EnableNumericString = true});
                        if (input == null)
                        {
                            PluginContext.Log.Warn("Пользователь отменил ввод номера Gmoji. Операция отменена");
                            throw new PaymentActionFailedException("Не введен номер Gmoji!");
                        }
                        _currentCode = input.NumericString;
                    }

                    // Scanner path: listener input and any leftover signal are cleared before
                    // subscribing, so only a scan made after this point releases the wait below.
                    // The handler is detached again in finally on every pass.
                    if(enterMode==0)
                    {
                        _listener.Reset();
                        _scanReceived.Reset();
                        _listener.NewText += ScanReceived;
                    }
                    // For manual entry the code is already known, so the wait is skipped by
                    // short-circuit; for the scanner this blocks up to ScanTimeout, and false
                    // means no scan arrived, which the else branch turns into an error.
                    if (enterMode==1 || _scanReceived.WaitOne(ScanTimeout))
                    {
                        PluginContext.Log.Info(string.Format("Считан код {0} Идет запрос на поиск Gmoji...", _currentCode));
                        // The search may return several coupons for one code; an empty result ends
                        // collection with an error rather than starting another pass.
                        var jipons = _client.FindJipons(_currentCode);
                        if (jipons.IsEmpty())
                        {
                            PluginContext.Log.Warn("Не найдены Gmoji по коду");
                            throw new PaymentActionFailedException("Не найдены активные Gmoji по штрихкоду!");
                        }
                        // The cashier picks one coupon with the first result preselected; a null
                        // choice means the chooser was cancelled, and it is rejected only after
                        // the duplicate check below.
                        var jiponToSpend = viewManager.ShowChooserPopup("Выберите верный код", jipons,
                                                                        jipon =>
                                                                        string.Format("{0}\n{1}", jipon.Code,
                                                                                      jipon.Product.Name),
                                                                        jipons.First());


                        bool askForPin = true;
                        // A coupon already in this order's list is not added twice: No keeps the
                        // existing entry and skips the PIN prompt, Yes removes the old entry so it
                        // is replaced together with a new PIN.
                        if (jiponToSpend != null && Payments[orderId].Exists(p => p.Jipon.Code == jiponToSpend.Code))
                        {
                            PluginContext.Log.Info(string.Format("К заказу {0} уже привязан Gmoji {1}", orderId, jiponToSpend.Code));
                            if (!viewManager.ShowYesNoPopup("Gmoji уже добавлен в заказ", string.Format("{0}\nСменить пин-код?", jiponToSpend.Code)))
                                askForPin = false;
                            else
                                Payments[orderId].RemoveAll(p=>p.Jipon.Code==jiponToSpend.Code);
                        }

                        if (askForPin)
                        {
                            // A null choice always reaches this point, because askForPin only
                            // turns false for a non-null coupon that is already in the list.
                            if (jiponToSpend == null)
                            {
                                PluginContext.Log.Warn("Пользователь отменил выбор Gmoji из списка. Операция отменена");
                                throw new PaymentActionFailedException("Не выбран Gmoji!");
                            }
                            // An inactive coupon stops the whole collection rather than moving on
                            // to another pass.
                            if (!jiponToSpend.IsActive())
                            {
                                PluginContext.Log.Warn("Gmoji не активен. Операция отменена");
                                throw new PaymentActionFailedException("Gmoji не активен! Операция недоступна.");
                            }
                            PluginContext.Log.Info("Начат запрос пин-кода Gmoji.");
                            INumberInputResult input;
                            // Re-prompts until the whole number lies in 1000..9999, e.g. 999 or
                            // 10000 ask again; cancelling returns null, which ends this loop and
                            // is rejected just after.
                            do
                            {
                                input =
                                    (INumberInputResult)viewManager.ShowInputPopup(
                                        string.Format("{0}\n{1}\nВведите пин Gmoji (4 цифры)", jiponToSpend.Code,
                                                      jiponToSpend.Product.Name), InputTypes.Whole);
                            } while (input != null && (input.Number < 1000 || input.Number > 9999));
                            if (input == null)
                            {
                                PluginContext.Log.Warn("Пользователь отменил ввод пин-кода Gmoji. Операция отменена");
                                throw new PaymentActionFailedException("Не введен пин код Gmoji!");
                            }
                            PluginContext.Log.Info("Введен пин Gmoji.");

                            // The PIN is stored as its invariant-culture digit string, e.g. 1234
                            // becomes "1234", and is sent later by OnPaymentAdded when the coupon
                            // is redeemed.
                            var payment = new GmojiPayment(orderId, jiponToSpend,
                                                           input.Number.ToString(CultureInfo.InvariantCulture));
                            Payments[orderId].Add(payment);
                            PluginContext.Log.Info(string.Format("К заказу {0} успешно привязан Gmoji {1}", orderId, jiponToSpend.Id));
                        }
                    }
                    else
                    {
                        PluginContext.Log.Warn("Gmoji не был просканирован за таймаут чтения.");
                        throw new PaymentActionFailedException("Gmoji не был просканирован!");
                    }
                }
                catch (WebException ex)
                {
                    PluginContext.Log.Error("Ошибка при запросе к серверу gmoji", ex);
                    // An HTTP error status (ProtocolError) comes with a response: its body is
                    // attached to the exception data under "response", sent to Sentry and logged
                    // before failing. Other web failures only get the no-connection message.
                    if (ex.Status == WebExceptionStatus.ProtocolError)
                    {
                        using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                        {
                            var responseText = reader.ReadToEnd();
                            ex.Data.Add("response", responseText);
                            _raven.Capture(new SentryEvent(ex));
                            PluginContext.Log.Warn(string.Format("Ответ от сервера:{0}", responseText));
                        }

                        throw new PaymentActionFailedException("Серверу не удалось обработать запрос.");
                    }
                    throw new PaymentActionFailedException("Нет связи с сервером.");
                }
                finally
                {
                    // Runs on every pass, including the manual path where nothing was subscribed;
                    // removing a handler that is not attached has no effect.
                    _listener.NewText -= ScanReceived;
                }


            } while (viewManager.ShowYesNoPopup("Добавить еще один Gmoji?", null));
        }

        /// <summary>
        /// Вызывается при оплате
        /// </summary>
        /// <param name="sum">Сумма оплаты</param>
        /// <param name="orderId">Id заказа</param>
        /// <param name="paymentTypeId">Тип оплаты</param>
        /// <param name="transactionId">Id транзакции</param>
        /// <param name="cashier">Кассир</param>
        /// <param name="printer"></param>
        /// <param name="viewManager"></param>
        /// <param name="context"></param>
        /// <param name="progressBar"></param>
        /// <exception cref="PaymentActionFailedException">Оплата Gmoji невозможна</exception>
        public void Pay(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar)
        {
            // Pay calls no server; it only checks the sum against coupons that OnPaymentAdded has
            // already redeemed.
            PluginContext.Log.Info("Начата оплата заказа.");
            if (!orderId.HasValue)
            {
                PluginContext.Log.Warn("Order Id was null");
                throw new PaymentActionFailedException();
            }

            // Fails when OnPaymentAdded has stored no redeemed coupons for this order.
            if (!SpendedJipons.TryGetValue(orderId.Value, out var jipons))
            {
                PluginContext.Log.Warn("Не найдены погашенные Gmoji к заказу.");
                throw new PaymentActionFailedException("Не найдены погашенные Gmoji к заказу");
            }
            // The entered sum may not exceed the redeemed price total: coupons of 300 and 200
            // allow up to 500, so 600 is refused while 500 or less passes.
            var jiponSum = jipons.Sum(p => p.Product.Price);
            if (sum > jiponSum)
            {
                PluginContext.Log.Warn("Сумма оплаты превысила стоимость Gmoji(изменена кассиром)");
                throw new PaymentActionFailedException("Сумма оплаты превышает стоимость Gmoji");
            }
            // A successful payment clears the order's redeemed list, so a later CollectData for
            // the same order no longer reports those coupons.
            SpendedJipons.Remove(orderId.Value);
        }

        /// <summary>
        /// Метод экстренной отмены оплаты
        /// </summary>
        /// <param name="sum">Сумма оплаты</param>
        /// <param name="orderId">Id заказа</param>
        /// <param name="paymentTypeId">Тип оплаты</param>
        /// <param name="transactionId">Id транзакции</param>
        /// <param name="cashier">Кассир</param>
        /// <param name="printer"></param>
        /// <param name="viewManager"></param>
        /// <param name="context"></param>
        /// <param name="progressBar"></param>
        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar)
        {
            
        }

        /// <summary>
        /// Метод, выполняющийся при возврате купона
        /// </summary>
        /// <param name="sum">Сумма возврата</param>
        /// <param name="orderId">Id заказа</param>
        /// <param name="paymentTypeId">Тип оплаты</param>
        /// <param name="transactionId">Id транзакции</param>
        /// <param name="cashier">Кассир</param>
        /// <param name="printer"></param>
        /// <param name="viewManager"></param>
        /// <param name="context"></param>
        /// <param name="progressBar"></param>
        /// <exception cref="InvalidOperationException">Вернуть купон Gmoji нельзя.</exception>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar)
        {
            // Returns are logged and then always refused with an InvalidOperationException.
            PluginContext.Log.Warn("Была произведена попытка возврата купона.");
            throw new InvalidOperationException("Возвраты купонов Gmoji запрещены!");
        }

        /// <summary>
        /// Действия, выполняющиеся при добавлении оплаты Gmoji к заказу.
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="paymentItem">Оплата с Gmoji</param>
        /// <param name="cashier">Кассир</param>
        /// <param name="operationService">Сервис для внесения изменений в платеж</param>
        /// <param name="printer"></param>
        /// <param name="viewManager"></param>
        /// <param name="context"></param>
        /// <param name="progressBar"></param>
        /// <exception cref="PaymentActionFailedException">Gmoji привязаны не были или не привязался</exception>
        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context, IProgressBar progressBar)
        {
           
            // Needs the list created by CollectData for this order; without it there is nothing to
            // redeem.
            if (!Payments.TryGetValue(order.Id, out var payments))
            {
                PluginContext.Log.Warn("Не найдены привязанные Gmoji к заказу.");
                throw new PaymentActionFailedException("Не найдены привязанные Gmoji к заказу");
            }
            var spendedJipons = new List<Jipon>();
            // Each coupon is redeemed separately: a failure is logged, with the server response
            // sent to Sentry for HTTP errors, and the loop moves on, so the remaining coupons are
            // still redeemed.
            foreach (var payment in payments)
            {
                try
                {
                    // The coupon returned by the server, not the collected one, is stored as
                    // redeemed, and its product price is what the sums below use.
                    var spendedJipon = _client.SpendJipon(payment.Jipon, payment.Pin);
                    PluginContext.Log.Info(string.Format("Оплата Gmoji {0} успешно проведена",payment.Jipon.Code));
                    spendedJipons.Add(spendedJipon);
                }
                catch (WebException ex)
                {
                    PluginContext.Log.Error(string.Format("Ошибка при запросе к серверу gmoji. Gmoji {0} не погашен", payment.Jipon.Code), ex);
                    if (ex.Status == WebExceptionStatus.ProtocolError)
                    {
                        using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                        {
                            var responseText = reader.ReadToEnd();
                            ex.Data.Add("response", responseText);
                            _raven.Capture(new SentryEvent(ex));
                            PluginContext.Log.Warn(string.Format("Ответ от сервера:{0}", responseText));
                        }
                    }

                }
                catch
                {
                    PluginContext.Log.Warn(string.Format("Gmoji {0} не погашен", payment.Jipon.Code));
                }
            }

            // Newly redeemed coupons are appended to those from earlier additions for the same
            // order, so the sum below is set from the whole list, not only from this call's
            // coupons.
            if (SpendedJipons.ContainsKey(order.Id))
                SpendedJipons[order.Id].AddRange(spendedJipons);
            else
                SpendedJipons.Add(order.Id, spendedJipons);

            SetPaymentSum(order, paymentItem, operationService, SpendedJipons[order.Id]);

            // Coupons whose code is missing from this call's redeemed list are reported with their
            // PINs in one exception; by then the sum has already been set for those that did go
            // through.
            var jiponsNotSpended = payments.Where(p => !spendedJipons.Select(x => x.Code).Contains(p.Jipon.Code));
            if (jiponsNotSpended.Count() > 0)
            {                
                throw new PaymentActionFailedException("Некоторые Gmoji не погашены. Возможно введен некорректный пин.\n" + string.Join("\n",jiponsNotSpended.Select(p =>  string.Format("{0} (PIN: {1})", p.Jipon.Code, p.Pin))));
            }
        }

        /// <summary>
        /// Отключает ограничение времени жизни удаленного объекта
        /// </summary>
        /// <returns></returns>
        public override object InitializeLifetimeService()
        {
            // Returning null gives this remoting object an unlimited lease, so the lifetime
            // service does not release it after a period of inactivity.
            return null;
        }

        /// <summary>
        /// Меняет сумму в заказе
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="paymentItem">Gmoji в чеке</param>
        /// <param name="operationService"> Сервис внесения изменений в заказ</param>
        /// <param name="jiponsToSpend"> Список Gmoji за оплату которых считается сумма</param>
        /// <exception cref="ArgumentNullException">Значения аргументов не могут быть равны null</exception>
        private static void SetPaymentSum(IOrder order, IPaymentItem paymentItem, IOperationService operationService, List<Jipon> jiponsToSpend)
        {
            if (order == null)
                throw new ArgumentNullException("order");
            if (paymentItem == null)
                throw new ArgumentNullException("paymentItem");
            if (operationService == null)
                throw new ArgumentNullException("operationService");
            if (jiponsToSpend == null)
                throw new ArgumentNullException("jiponsToSpend");
            // The sum is the smaller of the order total and the redeemed price total: an order of
            // 500 with coupons 300 + 400 = 700 gives 500, while an order of 800 with the same
            // coupons gives 700.
            decimal sum = (order.ResultSum < jiponsToSpend.Sum(p=>p.Product.Price)) ? order.ResultSum : jiponsToSpend.Sum(p => p.Product.Price);
            PluginContext.Log.Info(string.Format("Производится замена суммы у заказа {0} (guid:{1}) сумма:{2}",order.Number,order.Id,sum));
            // Changing the sum needs credentials from GetCredentials, which authenticates with the
            // PIN from the plugin settings.
            operationService.ChangePaymentItemSum(sum, null, null, paymentItem,
                                                  order, operationService.GetCredentials());
        }

        /// <summary>
        /// Событие получения нового Gmoji с кассы
        /// </summary>
        private void ScanReceived(object sender, NewStringEventArgs e)
        {
            // The code is stored before the event is set, so CollectData reads the new code once
            // its WaitOne returns.
            _currentCode = e.Text;
            _scanReceived.Set();
        }
    }
}
