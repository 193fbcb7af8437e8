/*
 * Entry point that wires the plugin together when it is constructed. The constructor starts a
 * dedicated WPF UI thread and hooks process-wide handlers that report unhandled exceptions to
 * Sentry. It then builds the check-in cache, the payments cache and the keyboard listener, shares
 * them between the payment processor and the subscribers, and registers the payment system.
 * Everything registered goes into one composite disposable, which Dispose releases after shutting
 * the UI thread down.
 */
using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using LormeDor.Devices.KeyboardListener;
using LormeDor.Front.Plugins.Welrelio.Cache;
using LormeDor.Front.Plugins.Welrelio.Properties;
using JetBrains.Annotations;
using Resto.Front.Api.V4;
using Resto.Front.Api.V4.Attributes;
using Resto.Front.Api.V4.Data.Common;
using Resto.Front.Api.V4.Exceptions;
using SharpRaven;
using SharpRaven.Data;

namespace LormeDor.Front.Plugins.Welrelio
{
    [PluginLicenseModuleId(21016318)]
    [UsedImplicitly]
    public class WelrelioPlugin : IFrontPlugin
    {
        /// <summary>
        /// Holds the payment-system registration and the three subscribers, so disposing it
        /// releases all of them in one call.
        /// </summary>
        private readonly CompositeDisposable _subcriptions = new CompositeDisposable();
        /// <summary>
        /// The three-second timeout keeps reporting from inside an exception handler from blocking
        /// for long.
        /// </summary>
        private readonly RavenClient _raven = new RavenClient(Settings.Default.Sentry_Address) { Timeout = TimeSpan.FromSeconds(3) };

        public WelrelioPlugin()
        {
            // Started first so that Application.Current and its dispatcher exist before any
            // component that shows UI is created.
            InitializeUiDispatcher();
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            IOrderCheckinCache checkinCache = new OrderCheckinCache();
            IPaymentsCache paymentsCache = new PaymentsCache();
            KeyboardListener keyboardListener = new KeyboardListener(KeyConverter.KEY.ENTER);

            // The one listener instance is shared with Buttons, so both components see the same
            // scanner input.
            IExternalPaymentProcessor externalPaymentProcessor = new PaymentProcessor(checkinCache, paymentsCache, keyboardListener);
            try
            {
                // A registration failure, including a license restriction, is only logged; the
                // subscribers below are still created.
                _subcriptions.Add(PluginContext.Operations.RegisterPaymentSystem(externalPaymentProcessor));
            }
            catch (LicenseRestrictionException e)
            {
                PluginContext.Log.Error(e.Message);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message);
            }

            _subcriptions.Add(new PayScreenSubscriber(checkinCache));
            _subcriptions.Add(new Buttons(checkinCache, keyboardListener));
            _subcriptions.Add(new OrderClosedSubscriber(checkinCache, paymentsCache));

            PluginContext.Log.Info("Плагин пельмения запущен");
        }

        public void Dispose()
        {
            ShutdownUiDispatcher();
            _subcriptions.Dispose();
        }

        private static void InitializeUiDispatcher()
        {
            using (var uiThreadStartedSignal = new ManualResetEvent(false))
            {
                var uiThread = new Thread(() =>
                {
                    // OnExplicitShutdown keeps the application running after its windows close,
                    // until ShutdownUiDispatcher stops the dispatcher.
                    var app = new Application {ShutdownMode = ShutdownMode.OnExplicitShutdown};

                    StartupEventHandler startupHandler = null;
                    
                    // The handler removes itself after signalling; it is declared as null first so
                    // the lambda can refer to its own variable.
                    startupHandler = (s, e) =>
                    {
                        uiThreadStartedSignal.Set();
                        app.Startup -= startupHandler;
                    };

                    app.Startup += startupHandler;

                    app.Run();
                });

                // WPF requires its UI thread to run in a single-threaded apartment.
                uiThread.SetApartmentState(ApartmentState.STA);
                uiThread.Start();
                // Blocks the constructor until Startup has run on the new thread; the signal
                // object is disposed only after this wait returns.
                uiThreadStartedSignal.WaitOne();

            }
        }

        private static void ShutdownUiDispatcher()
        {
            if (Application.Current == null) return;

            // Shutdown is invoked on the dispatcher and its thread joined, so the UI thread has
            // ended before the subscriptions are disposed.
            Application.Current.Dispatcher.InvokeShutdown();
            Application.Current.Dispatcher.Thread.Join();
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            PluginContext.Log.Error("Unobserver exception in task scheduler", e.Exception);
            // Host restaurant and terminal group details are attached to the exception data so the
            // Sentry event identifies the terminal it came from.
            e.Exception.Data.Add("CompanyName", PluginContext.Operations.GetHostRestaurant().CompanyName);
            e.Exception.Data.Add("TerminalsGroupName", PluginContext.Operations.GetHostTerminalsGroup().Name);
            e.Exception.Data.Add("TerminalsGroupID", PluginContext.Operations.GetHostTerminalsGroup().Id);
            e.Exception.Data.Add("AdditionalInformation", Settings.Default.Sentry_AdditionalInformation);
            e.Exception.Data.Add("ExceptionType", "TaskScheduler_UnobservedTaskException");
            _raven.Capture(new SentryEvent(e.Exception));
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Applies the same enrichment as the task handler but with a different ExceptionType,
            // so events from the two sources can be told apart.
            PluginContext.Log.Error("Unhandled exception in app domain", (Exception)e.ExceptionObject);
            ((Exception)e.ExceptionObject).Data.Add("CompanyName", PluginContext.Operations.GetHostRestaurant().CompanyName);
            ((Exception)e.ExceptionObject).Data.Add("TerminalsGroupName", PluginContext.Operations.GetHostTerminalsGroup().Name);
            ((Exception)e.ExceptionObject).Data.Add("TerminalsGroupID", PluginContext.Operations.GetHostTerminalsGroup().Id);
            ((Exception)e.ExceptionObject).Data.Add("AdditionalInformation", Settings.Default.Sentry_AdditionalInformation);
            ((Exception)e.ExceptionObject).Data.Add("ExceptionType", "CurrentDomain_UnhandledException");
            _raven.Capture(new SentryEvent((Exception)e.ExceptionObject));
        }
    }
}
