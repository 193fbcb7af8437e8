/*
 * Plugin entry point. If the stored settings version check passes, the constructor loads the menu,
 * configuration and remote-call registry. It then registers a payment system backed by an on-disk
 * return cache and picks the default payment type. Next it installs process-wide exception
 * handlers that report to Sentry, and starts the RPC server and the menu-change notifier. Each
 * disposable resource is pushed onto one stack, so Dispose releases them in reverse order:
 * buttons, notifier, server, payment registration, then the cache. If the version check fails,
 * PluginContext.Shutdown is called and none of this setup runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using LormeDor.Front.Plugins.JsonRPC.Properties;
using LormeDor.Front.Plugins.JsonRPC.Serializable;
using LormeDor.Common.Cache;
using LormeDor.Front.Plugins.JsonRPC.Services;
using LormeDor.Front.Plugins.JsonRPC.Utils;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Data.Organization.Sections;
using LormeDor.Front.Plugins.JsonRPC.iiko;
using LormeDor.Front.Plugins.RPC.JSON.Socket;
using LormeDor.Front.Plugins.RPC.JSON.iiko;
using Resto.Front.Api.Data.Assortment;
using Sentry;
using Tuple = System.Tuple;

namespace LormeDor.Front.Plugins.RPC.JSON
{
    [PluginLicenseModuleId(36031418)]
    public sealed class JSONRPCPlugin : IFrontPlugin
    {
        public static IPaymentType DefaultPayment;
        public static ITable DefaultTable;
        public static IProduct _selfServiceProduct;
        public static SentryClient SentryClient;
        public static Guid AssemblyId;
        private readonly SstPaymentProcessor _paymentProcessor;
        /// <summary>
        /// Stored as returnCache.json in the host data storage directory. The field initializer
        /// creates it before the settings check runs.
        /// </summary>
        private readonly SerializableCache<Tuple<bool, SSTPaymentInfo>> _returnCache = new SerializableCache<Tuple<bool, SSTPaymentInfo>>(System.IO.Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "returnCache.json"));
        private readonly RPCServer _server;
        /// <summary>
        /// Created together with the plugin object, so these buttons are added to the host UI
        /// before the constructor body runs.
        /// </summary>
        private readonly Buttons _buttons = new Buttons();
        private readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();
        private readonly MenuChangeNotifier _observer;

        public JSONRPCPlugin()
        {
            if (SettingsLoader.CheckSettingsVersion())
            {
                // The value of the assembly's GuidAttribute is parsed straight into the static
                // AssemblyId. If it cannot be parsed, an error is shown and the constructor
                // returns without loading anything further.
                if (!Guid.TryParse(Assembly.GetExecutingAssembly().GetCustomAttribute<GuidAttribute>().Value, out AssemblyId))
                {
                    PluginContext.Operations.AddErrorMessage("Failed loading - please, contact support", "SST Plugin");
                    return;
                }
                PluginContext.Log.Info($"Loading plugin with ID {AssemblyId}");
                var dsnUri = new Dsn(JsonRPC.Properties.Settings.Default.SentryDSN);
                // This shared client is what both global exception handlers below use to report.
                // It is created before they are attached near the end of this block.
                SentryClient = new SentryClient(new SentryOptions { Dsn = dsnUri });
                MenuLoader.FillMenu();
                ConfigStorage.FillStorage();
                RemoteCallService.FillRegistry();
                // Resource strings looked up after this point use the host terminal's culture.
                Resources.Culture = PluginContext.Operations.GetHostTerminalCultureInfo();
                // Pushed first so it is popped last, after the payment registration built on it
                // has been released.
                _subscriptions.Push(_returnCache);
                _paymentProcessor = new SstPaymentProcessor(ref _returnCache);
                // Registration failures, license restrictions included, are only logged.
                // Construction then continues without a registration handle on the stack.
                try
                {
                    _subscriptions.Push(PluginContext.Operations.RegisterPaymentSystem(_paymentProcessor));
                }
                catch (LicenseRestrictionException exc)
                {
                    PluginContext.Log.Error(exc.Message);
                }
                catch (Exception e)
                {
                    PluginContext.Log.Error(e.Message);
                }

                // The first active payment type for this processor becomes the default. If none is
                // found, an error goes to the log and the operator, but loading does not stop.
                DefaultPayment = PluginContext.Operations.GetActivePaymentTypes(_paymentProcessor).FirstOrDefault();
                if (DefaultPayment == null)
                {
                    PluginContext.Log.Error("Default Payment was not loaded");
                    PluginContext.Operations.AddErrorMessage(Resources.DefaultPaymentLoadErrorMessage, "SST");
                }
                else
                {
                    PluginContext.Log.Info($"Default payment: {DefaultPayment.Name} - {DefaultPayment.Id}");
                }

                DefaultPayment = PluginContext.Operations.GetActivePaymentTypes(_paymentProcessor).FirstOrDefault();
                // These handlers are attached to the whole AppDomain and task scheduler, so they
                // receive exceptions from any code in the process.
                AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
                TaskScheduler.UnobservedTaskException += UnhandledTaskExceptionHandler;
                _server = new RPCServer();
                _observer = new MenuChangeNotifier();

                _subscriptions.Push(_server);
                _subscriptions.Push(_observer);
                _subscriptions.Push(_buttons);
            }
            else PluginContext.Shutdown();
        }

        /// <summary>
        /// Adds host restaurant and terminal-group details to the exception before sending it to
        /// Sentry. IsTerminating tells whether the runtime ends after this handler returns.
        /// </summary>
        static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            var exc = (Exception)args.ExceptionObject;
            PluginContext.Log.Error("Unobserver exception in task scheduler", exc);
            exc.Data.Add("CompanyName", PluginContext.Operations.GetHostRestaurant().CompanyName);
            exc.Data.Add("TerminalsGroupName", PluginContext.Operations.GetHostTerminalsGroup().Name);
            exc.Data.Add("TerminalsGroupID", PluginContext.Operations.GetHostTerminalsGroup().Id);
            exc.Data.Add("ExceptionType", "TaskScheduler_UnobservedTaskException");
            SentryClient.CaptureEvent(new SentryEvent(exc));
            PluginContext.Log.Error("Handler caught: ", exc);
            PluginContext.Log.Error($"Runtime terminating: {args.IsTerminating}");
        }
        /// <summary>
        /// Tags and reports task exceptions the same way; these are exceptions that were never
        /// awaited or read.
        /// </summary>
        static void UnhandledTaskExceptionHandler(object sender, UnobservedTaskExceptionEventArgs args)
        {
            var exc = args.Exception;
            PluginContext.Log.Error("Unobserver exception in task scheduler", exc);
            exc.Data.Add("CompanyName", PluginContext.Operations.GetHostRestaurant().CompanyName);
            exc.Data.Add("TerminalsGroupName", PluginContext.Operations.GetHostTerminalsGroup().Name);
            exc.Data.Add("TerminalsGroupID", PluginContext.Operations.GetHostTerminalsGroup().Id);
            exc.Data.Add("ExceptionType", "CurrentDomain_UnhandledException");
            SentryClient.CaptureEvent(new SentryEvent(exc));
            PluginContext.Log.Error("Task Handler caught: ", exc);
            // Marking the exception observed keeps the runtime's unobserved-task policy from
            // escalating it any further.
            args.SetObserved();
            PluginContext.Log.Error($"Observed: {args.Observed}");
        }

        public void Dispose()
        {
            // Popping empties the stack, so a second Dispose call finds nothing left to release.
            while(_subscriptions.Any())
            {
                var subscription = _subscriptions.Pop();
                // Only RemotingException is swallowed. Any other exception leaves the loop with
                // the remaining entries still on the stack.
                try
                {
                    subscription.Dispose();
                }
                catch (System.Runtime.Remoting.RemotingException)
                {/*react if somebody want use observable after unsubscribe*/ }
            }
            PluginContext.Log.Info("Json RPC Plugin stopped");
        }
    }
}
