/*
 * Starts the kiosk integration inside the front terminal. It checks the settings version, reads
 * the assembly GUID, loads settings, menu and config, registers a payment system, and then starts
 * the JSON-RPC server, the menu and order observers and the menu buttons. Shared state, such as
 * the kiosk order cache that the buttons also read, lives in static fields. Each started part is
 * pushed onto one stack, and Dispose pops the stack so parts stop in reverse start order.
 * Process-wide handlers log unhandled and unobserved task exceptions and send non-aggregate
 * unhandled ones to Sentry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LormeDor.Front.Plugin.SmartKiosk.iiko;
using LormeDor.Front.Plugin.SmartKiosk.Socket;
using LormeDor.Plugin.Front.SmartKiosk.iiko;
using LormeDor.Plugin.Front.SmartKiosk.Menu;
using LormeDor.Plugin.Front.SmartKiosk.Properties;
using LormeDor.Common.Cache;
using LormeDor.Plugin.Front.SmartKiosk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;
using Sentry;

namespace LormeDor.Front.Plugin.SmartKiosk
{
    /// <summary>
    /// Licence module id attached to the plugin class; the constructor logs the same number.
    /// </summary>
    [PluginLicenseModuleId(36031418)]
    public sealed class SmartKioskPlugin : IFrontPlugin
    {
        /// <summary>
        /// Parsed once, at type initialization. A blank setting gives an empty list; otherwise the
        /// value is split on single spaces, and every piece must parse as a Guid or the type
        /// initializer throws.
        /// </summary>
        public static readonly List<Guid> ProhibitedSizes = !string.IsNullOrWhiteSpace(Settings.Default.ProhibitedSizes)
            ? Settings.Default.ProhibitedSizes.Split(' ').ToList().Select(s => Guid.Parse(s)).ToList()
            : new List<Guid>();

        /// <summary>
        /// A field initializer creates the buttons before the constructor body runs, so they exist
        /// even when loading stops early. The instance is pushed onto _subscriptions, and so
        /// disposed, only on the full load path.
        /// </summary>
        private readonly Buttons _buttons = new Front.Plugin.SmartKiosk.Buttons();
        public static IPaymentType DefaultPayment;
        public static ITable DefaultTable;
        public static IProduct _selfServiceProduct;

        private readonly SstPaymentProcessor _paymentProcessor;
        /// <summary>
        /// Stored in kioskOrderCache.json in the plugin's data storage directory. The same static
        /// instance is read by the buttons and passed to the payment processor by reference.
        /// </summary>
        public static SerializableCache<Guid, KioskOrderСache> KioskOrderCache = new SerializableCache<Guid, KioskOrderСache>(PluginContext.Integration.GetDataStorageDirectoryPath()+"\\kioskOrderCache.json");
        public static SerializableCache<Guid, DateTime> AutoDeleteStuckOrdersCache =
            new SerializableCache<Guid, DateTime>(PluginContext.Integration.GetDataStorageDirectoryPath()+"\\autoDeleteStuckOrdersCache.json");
        public static SentryClient SentryClient;
        public static SKGeneralSettings GeneralSettings;
        public static Guid AssemblyId;

        private readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();
        private readonly RPCServer _server;
        private readonly MenuChangeNotifier _menuObserver;
        private readonly OrdersObserver _ordersObserver;

        /// <summary>
        /// Builds the plugin in stages. If the settings version check fails, the host is asked to
        /// shut the plugin down. If the assembly GUID cannot be parsed, only an error is shown, and
        /// the instance fields set below stay null.
        /// </summary>
        public SmartKioskPlugin()
        {
            PluginContext.Log.Info("LicenseModuleId: 36031418");
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += UnhandledTaskExceptionHandler;
            if (SettingsLoader.CheckSettingsVersion())
            {
                PluginContext.Log.Info("LicenseModuleId: 36031418");
                if (Guid.TryParse(
                    System.Reflection.Assembly.GetExecutingAssembly()
                        .GetCustomAttribute<System.Runtime.InteropServices.GuidAttribute>().Value, out AssemblyId))
                {
                    // Stores the current remaining product amounts in
                    // MenuChangeNotifier.OldRemainingAmounts before the observer is constructed at
                    // the end of this block.
                    MenuChangeNotifier.OldRemainingAmounts = PluginContext.Operations.GetProductsRemainingAmounts();
                    PluginContext.Log.Info($"Loading plugin with ID {AssemblyId}");
                    // The Sentry client is built from the configured DSN before any loader runs;
                    // the unhandled-exception handler sends events through it.
                    var dsn = new Dsn(Settings.Default.SentryDSN);
                    SentryClient = new SentryClient(new SentryOptions { Dsn = dsn });
                    GeneralSettingsLoader.LoadSettings();
                    MenuLoader.FillMenu();
                    ConfigStorage.FillStorage();
                    RemoteCallService.FillRegistry();
                    // Resource strings switch to the host terminal's culture only after the
                    // loaders above have run.
                    Resources.Culture = PluginContext.Operations.GetHostTerminalSettings().Culture;
                    _subscriptions.Push(KioskOrderCache);
                    _paymentProcessor = new SstPaymentProcessor(ref KioskOrderCache);
                    // A failed registration, whether licence-related or not, is logged and loading
                    // continues; the payment type lookup below may then find nothing.
                    try
                    {
                        _subscriptions.Push(
                            PluginContext.Operations.RegisterPaymentSystem(_paymentProcessor, false));
                    }
                    catch (LicenseRestrictionException e)
                    {
                        PluginContext.Log.Error(e.Message);
                    }
                    catch (Exception e)
                    {
                        PluginContext.Log.Error(e.Message);
                    }

                    // The first active payment type of this processor becomes the default. If none
                    // is found, the operator is told, but loading goes on.
                    DefaultPayment = PluginContext.Operations.GetActivePaymentTypes(_paymentProcessor)
                        .FirstOrDefault();
                    if (DefaultPayment == null)
                    {
                        PluginContext.Log.Error("Default Payment was not loaded");
                        PluginContext.Operations.AddErrorMessage(Resources.DefaultPaymentLoadErrorMessage, "SST");
                    }
                    else
                    {
                        PluginContext.Log.Info(
                            $"Default payment: {DefaultPayment.Name} - {DefaultPayment.Id}");
                    }


                    // When no marketing source id is configured, the name and id of each available
                    // source are logged.
                    if (Settings.Default.MarketingSourceId.Equals(Guid.Empty))
                    {
                        foreach (var marketingSource in PluginContext.Operations.GetMarketingSources())
                        {
                            PluginContext.Log.Info(
                                $"Marketing Source: {marketingSource.Name} - {marketingSource.Id}");
                        }
                    }

                    DefaultPayment = PluginContext.Operations.GetActivePaymentTypes(_paymentProcessor)
                        .FirstOrDefault();
                    // These parts are pushed last, so Dispose stops the orders observer, buttons,
                    // menu observer and server first, then the payment registration and finally
                    // the order cache.
                    _server = new RPCServer();
                    _menuObserver = new MenuChangeNotifier();
                    _ordersObserver = new OrdersObserver();
                    _subscriptions.Push(_server);
                    _subscriptions.Push(_menuObserver);
                    _subscriptions.Push(_buttons);
                    _subscriptions.Push(_ordersObserver);
                }
                else
                {
                    PluginContext.Operations.AddErrorMessage("Failed loading - please, contact support",
                        "SST Plugin");
                }
            }
            else
            {
                PluginContext.Shutdown();
            }
        }

        public static readonly IPriceCategory PriceCategory =
            PluginContext.Operations.GetHostTerminalsGroup().PriceCategory;

        /// <summary>
        /// For an AggregateException, only the inner exceptions are logged. Any other exception is
        /// tagged with the company name and the terminals group name and id, sent to Sentry, and
        /// logged along with whether the runtime is terminating.
        /// </summary>
        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            if (args.ExceptionObject is AggregateException e)
            {
                e.Handle(AggregateExceptionHandler);
            }
            else
            {
                var exception = (Exception) args.ExceptionObject;
                PluginContext.Log.Error("Unobserver exception in task scheduler", exception);
                exception.Data.Add("CompanyName", PluginContext.Operations.GetHostRestaurant().CompanyName);
                exception.Data.Add("TerminalsGroupName", PluginContext.Operations.GetHostTerminalsGroup().Name);
                exception.Data.Add("TerminalsGroupID", PluginContext.Operations.GetHostTerminalsGroup().Id);
                exception.Data.Add("ExceptionType", "TaskScheduler_UnobservedTaskException");
                SentryClient.CaptureEvent(new SentryEvent(exception));
                PluginContext.Log.Error("Handler caught: ", exception);
                PluginContext.Log.Error($"Runtime terminating: {args.IsTerminating}");
            }
        }

        /// <summary>
        /// Each inner exception is logged through AggregateExceptionHandler, and the exception is
        /// marked observed so the runtime does not treat it as unobserved.
        /// </summary>
        private static void UnhandledTaskExceptionHandler(object sender,
            System.Threading.Tasks.UnobservedTaskExceptionEventArgs args)
        {
            if (args.Exception != null)
            {
                args.Exception.Handle(AggregateExceptionHandler);
                args.SetObserved();
            }
            else
            {
                var exception = args.Exception;
                PluginContext.Log.Error("Unobserver exception in task scheduler", exception);
                exception.Data.Add("CompanyName", PluginContext.Operations.GetHostRestaurant().CompanyName);
                exception.Data.Add("TerminalsGroupName", PluginContext.Operations.GetHostTerminalsGroup().Name);
                exception.Data.Add("TerminalsGroupID", PluginContext.Operations.GetHostTerminalsGroup().Id);
                exception.Data.Add("ExceptionType", "CurrentDomain_UnhandledException");
                SentryClient.CaptureEvent(new SentryEvent(exception));
                PluginContext.Log.Error("Task Handler caught: ", exception);
                args.SetObserved();
                PluginContext.Log.Error($"Observed: {args.Observed}");
            }
        }

        /// <summary>
        /// Returning true tells AggregateException.Handle that the inner exception is handled, so
        /// Handle rethrows nothing.
        /// </summary>
        private static bool AggregateExceptionHandler(Exception arg)
        {
            PluginContext.Log.Error(arg.Source);
            PluginContext.Log.Error(arg.Message);
            return true;
        }


        /// <summary>
        /// Pops until the stack is empty, disposing each part once in reverse start order. A
        /// RemotingException from one part is swallowed so the remaining parts are still disposed.
        /// </summary>
        public void Dispose()
        {
            while (_subscriptions.Any())
            {
                var subscription = _subscriptions.Pop();
                try
                {
                    subscription.Dispose();
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                }
            }

            PluginContext.Log.Info("Json RPC Plugin stopped");
        }
    }
}
