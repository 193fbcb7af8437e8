/*
 * Plugin entry point that builds the shared keyboard listener, checkin cache and purchase cache.
 * It hands them to the payment processor, the buttons, the order change subscriber and the
 * floating window, collecting their disposables in one CompositeDisposable. It also checks the
 * license through _raven every 12 hours and on each cafe session closing, disposing everything
 * when the license expires. Unhandled and unobserved exceptions are forwarded to the error tracker
 * with terminal details attached.
 */
using System;
using System.Reactive.Disposables;
using LormeDor.Devices.KeyboardListener;
using Resto.Front.Api.V5;
using Resto.Front.Api.V5.Attributes;
using LormeDor.Front.Plugins.Brilenor.Cache;
using System.Windows;
using System.Threading;
using LormeDor.RavenLicensing;
using System.Threading.Tasks;
using SharpRaven.Data;
using Resto.Front.Api.V5.Extensions;
using Resto.Front.Api.V5.UI;
using ApiException = LormeDor.Front.Plugins.Brilenor.WebApiClient.Dto.ApiException;

namespace LormeDor.Front.Plugins.Brilenor
{
    [PluginLicenseModuleId(21016318)]
    public class Tseh85Plugin : IFrontPlugin
    {
        /// <summary>
        /// Periodic license check, rescheduled by OnCafeSessionClosing.
        /// </summary>
        private Timer _checkLicenseTimer;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        /// <summary>
        /// Built from the configured license setting; its ravenClient also sends the exceptions
        /// captured by the handlers below.
        /// </summary>
        private LicenseProvider _raven = new LicenseProvider(Properties.Settings.Default.SentryLicense);

        public Tseh85Plugin()
        {
            _raven.LicenseExpired += LicenseExpiredEventHandler;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            TimerCallback timerCallback = new TimerCallback(TimerCallback);
            // 43200000 ms is 12 hours, used as both the first delay and the period.
            int autoEventTimeSpan = 43200000;
            _checkLicenseTimer = new Timer(timerCallback, null, autoEventTimeSpan, autoEventTimeSpan);

            var cafeSessionClosingSubscription = PluginContext.Notifications.SubscribeOnCafeSessionClosing(OnCafeSessionClosing);

            // These instances are shared, so the payment processor, the window and the buttons all
            // see the same scans and cached checkins.
            var _keyboardListener = new KeyboardListener();
            var _checkinCache = new OrderCheckinCache();
            var _purchaseCache = new PurchaseCache();

            var paymentProcessor = new PaymentProcessor(_checkinCache, _purchaseCache, _keyboardListener);

            var paymentProcessorApp = new AppPaymentProcessor();
            // Registration errors, including license restrictions, are only logged, so startup
            // continues without that payment type.
            try
            {
                _subscriptions.Add(PluginContext.Operations.RegisterPaymentSystem(paymentProcessor));
                _subscriptions.Add(PluginContext.Operations.RegisterPaymentSystem(paymentProcessorApp));
            }
            catch (Resto.Front.Api.V5.Exceptions.LicenseRestrictionException licEx)
            {
                PluginContext.Log.Error(licEx.Message);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message);
            }

            var buttons = new Buttons(_keyboardListener);
            _subscriptions.Add(buttons);

            var orderChangedSubscriber = new OrderChangedSubscriber(_checkinCache, _purchaseCache, 
                                                                    ref paymentProcessor, ref paymentProcessorApp);
            _subscriptions.Add(orderChangedSubscriber);

            var window = new UI.FloatingWindow(_checkinCache, _keyboardListener);
            _subscriptions.Add(window);

            // A network failure while syncing the shop id is ignored; an API error is shown to the
            // cashier. In both cases startup continues.
            try
            {
                WebApiClient.Tseh85WebApiClient.SyncShopId();
            }
            catch (System.Net.WebException wex)
            {
            }
            catch (ApiException aex)
            {
                PluginContext.Operations.AddErrorMessage(aex.Error);
            }

            PluginContext.Log.Info("Плагин Цех85 запущен");
        }

        private void TimerCallback(object o)
        {
            //Проверяем лицензию каждые 12 часов
            PluginContext.Log.Info("Прошло 12 часов, проверяем лицензию");

            _raven.CheckLicenseStatus();
        }

        /// <summary>
        /// Expiry disposes all subscriptions, releasing the payment system registrations and the
        /// components added to _subscriptions while the plugin object itself stays loaded.
        /// </summary>
        private void LicenseExpiredEventHandler(object sender, LormeDor.RavenLicensing.LicenseExpiredEvent e)
        {
            PluginContext.Log.Error($"Лицензионное ограничение!");
            PluginContext.Log.Error($"DSN: {e.DSN}, Reason: {e.reason}");
            PluginContext.Operations.AddErrorMessage($"Лицензионное ограничение!");
            Dispose();
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
        }

        /// <summary>
        /// Checks the license whenever a session closes and restarts the 12-hour period from that
        /// moment, so the next timed check comes 12 hours after the close.
        /// </summary>
        private void OnCafeSessionClosing(IReceiptPrinter receiptPrinter, IProgressBar progressBar)
        {
            //Проверяем лицензию при закрытии любой кассовой смены
            PluginContext.Log.Info("Закрытие кассовой смены, проверяем лицензию");

            _raven.CheckLicenseStatus();

            //Перезапускаем таймер проверки
            PluginContext.Log.Info("Перезапускаем таймер проверки");

            _checkLicenseTimer.Change(43200000, 43200000);
        }

        /// <summary>
        /// Tags the exception with the restaurant, the terminal group name and id, and the
        /// configured info, then sends it through _raven's client.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            PluginContext.Log.Error("Unobserver exception in task scheduler", e.Exception);
            e.Exception.Data.Add("CompanyName", PluginContext.Operations.GetHostRestaurant().CompanyName);
            e.Exception.Data.Add("TerminalsGroupName", PluginContext.Operations.GetHostTerminalsGroup().Name);
            e.Exception.Data.Add("TerminalsGroupID", PluginContext.Operations.GetHostTerminalsGroup().Id);
            e.Exception.Data.Add("AdditionalInformation", Properties.Settings.Default.SentryInfo);
            e.Exception.Data.Add("ExceptionType", "TaskScheduler_UnobservedTaskException");
            _raven.ravenClient.Capture(new SentryEvent(e.Exception));
        }

        /// <summary>
        /// Applies the same tagging and capture as the task handler to exceptions that reach the
        /// app domain, casting ExceptionObject to Exception at each use.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            PluginContext.Log.Error("Unhandled exception in app domain", e.ExceptionObject as Exception);
            (e.ExceptionObject as Exception).Data.Add("CompanyName", PluginContext.Operations.GetHostRestaurant().CompanyName);
            (e.ExceptionObject as Exception).Data.Add("TerminalsGroupName", PluginContext.Operations.GetHostTerminalsGroup().Name);
            (e.ExceptionObject as Exception).Data.Add("TerminalsGroupID", PluginContext.Operations.GetHostTerminalsGroup().Id);
            (e.ExceptionObject as Exception).Data.Add("AdditionalInformation", Properties.Settings.Default.SentryInfo);
            (e.ExceptionObject as Exception).Data.Add("ExceptionType", "CurrentDomain_UnhandledException");
            _raven.ravenClient.Capture(new SentryEvent(e.ExceptionObject as Exception));
        }
    }
}
