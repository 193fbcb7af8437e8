/*
 * Loads the plugin's mode flags from application settings, starts the shared API clients, caches
 * and services, and routes fingerprint and face-scanner card events to the login and time-control
 * handlers according to those flags. The clients, services, listener and menu buttons are
 * collected in _subscriptions so that Dispose can release them together. Settings come through
 * SettingsLoader. Its GotSettings event both creates the Sentry client in SentryProvider and
 * triggers UpdateOrg, which links the matching organization on the ACS server to this iiko server.
 * Unhandled and unobserved task exceptions are logged, tagged with host terminal data and sent to
 * Sentry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LormeDor.Biometric.ApiClient;
using LormeDor.Biometric.ApiClient.Models;
using LormeDor.Front.UI;
using LormeDor.iiko.Front.Biometric;
using LormeDor.iiko.Front.Biometric.BioWpf;
using LormeDor.iiko.Front.Biometric.Cache;
using LormeDor.iiko.Front.Biometric.FaceScanner;
using LormeDor.iiko.Front.Biometric.Helpers;
using LormeDor.iiko.Front.Biometric.Properties;
using LormeDor.iiko.Front.Biometric.Services;
using LormeDor.iiko.Front.Biometric.Settings;
using LormeDor.iiko.Front.Biometric.WebApiClient;
using LormeDor.iiko.Front.Biometric.WPF;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace LormeDor.iiko.Front.Biometric
{
    /// <summary>
    /// Holds one Sentry client that exists only after SettingsLoader has raised GotSettings. The
    /// static constructor subscribes to that event, so it has to run before the first settings
    /// load.
    /// </summary>
    internal static class SentryProvider
    {
        private static SharpRaven.RavenClient raven;
        static SentryProvider()
        {
            SettingsLoader.GotSettings += InitSentry;
        }

        private static void InitSentry(SettingsData settings)
        {
            // Each GotSettings raise replaces the client, so a later settings resync picks up a
            // changed SentryKey.
            raven = new SharpRaven.RavenClient(settings.SentryKey);
        }
        public static void Capture(Exception exception)
        {
            // Reporting must not throw into its caller, which is often an exception handler. Any
            // failure is swallowed, including a call made while raven is still null because no
            // settings have arrived yet.
            try
            {
                raven.Capture(new SharpRaven.Data.SentryEvent(exception));
            }
            catch (Exception) { }
        }
    }
    /// <summary>
    /// The licence module id in the attribute is the same value as CurrentModuleId below.
    /// </summary>
    [PluginLicenseModuleId(36029701)]
    public class BiometricPlugin : IFrontPlugin
    {
        /// <summary>
        /// Everything added here is disposed, in insertion order, by Dispose.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        /// <summary>
        /// The mode flags are read once when the plugin is constructed, so later changes to the
        /// settings do not affect this instance. _multiСontrol switches on every fingerprint and
        /// face-scanner path at once.
        /// </summary>
        private readonly bool _main = Properties.Settings.Default.FingerMain;
        private readonly bool _timeControl = Properties.Settings.Default.TimeControl;
        private readonly bool _multiСontrol = Properties.Settings.Default.MultiСontrol;
        private readonly bool _scannerMain = Properties.Settings.Default.FaceScannerMain;
        private readonly bool _scannerTimeСontrol = Properties.Settings.Default.FaceScannerTimeControl;

        public static readonly License CurrentModuleId = (License)36029701;
        public static readonly List<License> FaceModuleIds = new List<License>() { (License)36050118, (License)21016318 };
        /// <summary>
        /// Holds the current module id together with both face module ids.
        /// </summary>
        public static readonly List<License> DeviceModuleIds = new List<License>() { (License)21016318, (License)36029701, (License)36050118 };
        /// <summary>
        /// Built when the class is first used. An AcsServerAddress that is not a valid URI makes
        /// the Uri constructor throw during type initialization.
        /// </summary>
        public static Uri ServerAddress = new Uri(Properties.Settings.Default.AcsServerAddress);
        private BiometricApiClient _bioApiClient;
        private IikoApiClient _iikoApiClient;
        private static ApiClient _newApiClient;
        private FingerprintListener _fingerprintListener;
        private AttendanceCache _attendaceCache;
        private static BioWpf.SearchUser dialog { get; set; }

        private static OpenedAttendanceWPF dialogAttendance { get; set; }

        public BiometricPlugin()
        {
            // Resource strings follow the terminal's culture, and this has to be set before any
            // resource text below is read.
            Properties.Resources.Culture = PluginContext.Operations.GetHostTerminalSettings().Culture;
            PluginContext.Log.Info($"CurrentCulture {Properties.Resources.Culture}");

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            ApiClient.MessageNotify += ApiClientLogger;

            _attendaceCache = AttendanceCache.Instance;
            _subscriptions.Add(_attendaceCache);

            Validation.ConfigValidation();
            _iikoApiClient = IikoApiClient.Instance;
            _subscriptions.Add(_iikoApiClient);
            _bioApiClient = BiometricApiClient.Instance;
            _subscriptions.Add(_bioApiClient);

            // Settings load on a pool thread; UpdateOrg, which reads SettingsLoader values, runs
            // once they are loaded.
            SettingsLoader.GotSettings += data => UpdateOrg();
            // Forces SentryProvider's static constructor to run now, so its GotSettings
            // subscription exists before Resync raises the event. Without this, the first settings
            // load would leave the Sentry client unset.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SentryProvider).TypeHandle);
            SettingsLoader.Instance.Resync();
            if (_multiСontrol)
            {
                // Multi-control mode also loads the additional settings from SettingsLoaderMods.
                SettingsLoaderMods.Instance.Resync();
            }
            PluginContext.Log.Info(Properties.Resources.Launched);
            PluginContext.Operations.AddNotificationMessage($"{Properties.Resources.PluginVers} {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version} {Properties.Resources.Started}", "Biometric");

            var authService = new FrontAuthSevice();
            _subscriptions.Add(authService);
            var timeControlService = new TimeControlService();
            _subscriptions.Add(timeControlService);
            var notificationService = NotificationService.Instance;
            _subscriptions.Add(notificationService);


            // Each card source feeds the login handler, the time-control handler or both,
            // depending on the flags. For example, with only FaceScannerTimeControl set,
            // ScannerWorker events reach only timeControlService.OnCardRolled, and the fingerprint
            // listener is never started.
            if (_main || _multiСontrol)
            {
                FingerprintListener.EmployeeCardRolled += authService.OnCardRolled;
            }
            if (_scannerMain || _multiСontrol)
            {
                ScannerWorker.EmployeeCardRolled += authService.OnCardRolled;
            }
            if (_timeControl || _multiСontrol)
            {
                _fingerprintListener = FingerprintListener.Instance;
                _subscriptions.Add(_fingerprintListener);

                FingerprintListener.EmployeeCardRolled += timeControlService.OnCardRolled;
            }
            if (_scannerTimeСontrol || _multiСontrol)
            {
                ScannerWorker.EmployeeCardRolled += timeControlService.OnCardRolled;
            }

            // The attendance menu button appears in any fingerprint or face time-control mode.
            if (_timeControl || _multiСontrol || _scannerTimeСontrol)
            {
                _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu(Properties.Resources.CloseOpenAttendance, OpenAttendanceEmployees));
            }

            // Fingerprint main or multi mode gets a settings-only sync, employee registration, and
            // startup checks of the OS, DLLs and COM objects whose results are written to the log.
            if (_main || _multiСontrol)
            {
                _fingerprintListener = FingerprintListener.Instance;
                _subscriptions.Add(_fingerprintListener);

                _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu(Properties.Resources.SyncDevices, ResyncCallBack));
                _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu(Properties.Resources.RegEmp, UiRegEmployees));

                PluginContext.Log.Info($"System type: {OSHelper.Check()}");
                Dll dr = new Dll();
                PluginContext.Log.Info($"dll: {dr.СheckZKOnline()}, { dr.СheckZKOnline_ocx()}, { dr.СheckZKFPEngX_Control()}, { dr.СheckZKOnline_key()}");
                ComProcessor dss = new ComProcessor();
                PluginContext.Log.Info($"IsComExist: {dss.IsComObjectsExist}");
                PluginContext.Log.Info($"IsZKObjects: {dss.IsZKObjects()}");
            }
            else
            {
                // In the other modes, the sync button pushes device settings before reloading
                // settings.
                _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu(Properties.Resources.SyncDevices, ResyncDevices));
            }
        }
        /// <summary>
        /// Opens the open-attendance window only for users who have a role named exactly "ACS". The
        /// window is created through UiDispatcher so that the WPF object is built on the UI
        /// dispatcher.
        /// </summary>
        public void OpenAttendanceEmployees((IViewManager viewManager, IReceiptPrinter printer) obj)
        {
            IUser user = PluginContext.Operations.GetCurrentUser();
            IReadOnlyList<IRole> userRoles = PluginContext.Operations.GetUserRoles(user);
            bool hasAcsRole = false;
            foreach (IRole userRole in userRoles)
            {
                if (userRole.Name == "ACS")
                {
                    hasAcsRole = true;
                    UiDispatcher.DispatcherCallback(() =>
                    {
                        dialogAttendance = new OpenedAttendanceWPF();
                        dialogAttendance.Show();
                    });
                }
            }
            if (!hasAcsRole)
            {
                PluginContext.Operations.AddNotificationMessage(Resources.ErrorRole, "Biometric");
            }
        }
        public void UiRegEmployees((IViewManager viewManager, IReceiptPrinter printer) obj)
        {
            #region Check settings and license

            // Face-scanner settings select Face licensing, otherwise Fingerprint. The licence
            // check runs before the role check, so a missing licence stops even ACS users, with an
            // error message.
            BiometricType biometricType = (Properties.Settings.Default.FaceScannerMain || Properties.Settings.Default.FaceScannerTimeControl)
                ? BiometricType.Face
                : BiometricType.Fingerprint;
            if (!BiometricApiClient.Instance.CheckServerHasLicense(biometricType))
            {
                PluginContext.Log.Error($"Server has no license for biometric type: {biometricType}");
                PluginContext.Operations.AddErrorMessage($"Server has no license for biometric type: {biometricType}", "Biometric");
                return;
            }
            #endregion

            IUser user = PluginContext.Operations.GetCurrentUser();
            IReadOnlyList<IRole> userRoles = PluginContext.Operations.GetUserRoles(user);
            bool hasAcsRole = false;
            foreach (IRole userRole in userRoles)
            {
                if (userRole.Name == "ACS")
                {
                    hasAcsRole = true;
                    UiDispatcher.DispatcherCallback(() =>
                    {
                        dialog = new SearchUser();
                        dialog.Show();
                    });
                }
            }
            if (!hasAcsRole)
            {
                PluginContext.Operations.AddNotificationMessage(Resources.ErrorRole, "Biometric");
            }
        }
        /// <summary>
        /// Reports whether the Windows account running the process is in the built-in
        /// Administrators role. The identity is disposed after the check.
        /// </summary>
        public static bool IsAdministrator()
        {
            using (var identity = System.Security.Principal.WindowsIdentity.GetCurrent())
            {
                var principal = new System.Security.Principal.WindowsPrincipal(identity);
                return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
        }
        /// <summary>
        /// Runs after each settings load. It finds the ACS server entry whose address matches the
        /// configured iiko server address. If that server's organization has no ExtId yet, it
        /// writes GuidOrg there, so an ExtId that is already set is left as it is.
        /// </summary>
        public static void UpdateOrg()
        {
            try
            {
                _newApiClient = new ApiClient(ServerAddress, 10000, SettingsLoader.Login, SettingsLoader.Pas);
                var guidOrg = Settings.SettingsLoader.GuidOrg;
                List<Server> servers = _newApiClient.GetServer();
                foreach (Server ser in servers)
                {
                    if (SettingsLoader.IikoServerAddress == ser.Addr + ":" + ser.Port + "/")
                    {
                        List<Organization> organizations = _newApiClient.GetOrganization();
                        var org = organizations.FirstOrDefault(x => x.Id == ser.Org);
                        if (org != null && string.IsNullOrEmpty(org.ExtId))
                        {
                            var patchOrg = new PatchOrg() { ExtId = guidOrg };
                            _newApiClient.TryPatchOrganization(org.Id, patchOrg);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Any failure is logged and sent to Sentry instead of propagating to whoever
                // raised GotSettings.
                PluginContext.Log.Error($"Check setting in Biometric properties in BackOffice.Setting not found! Trying save setting in iikoOffice, and manual Sync on Front Plugin solution: {exp}");
                SentryProvider.Capture(exp);
            }
        }
        /// <summary>
        /// Menu callback for fingerprint modes. It reloads settings, and in multi mode also reloads
        /// the extra settings.
        /// </summary>
        private void ResyncCallBack((IViewManager viewManager, IReceiptPrinter printer) obj)
        {
            SettingsLoader.Instance.Resync();
            if (_multiСontrol)
            {
                SettingsLoaderMods.Instance.Resync();
            }
        }
        /// <summary>
        /// Menu callback for the other modes. It updates device settings and reads devices from the
        /// biometric server before the settings reload.
        /// </summary>
        private void ResyncDevices((IViewManager viewManager, IReceiptPrinter printer) obj)
        {
            _bioApiClient.UpdateDevicesSettings();
            _bioApiClient.GetDevice();
            SettingsLoader.Instance.Resync();
        }
        /// <summary>
        /// Routes ApiClient messages to the host log. Message types other than Info and Error are
        /// dropped.
        /// </summary>
        public static void ApiClientLogger(string logMessage, LogMessageType logMessageType)
        {
            switch (logMessageType)
            {
                case LogMessageType.Info:
                    PluginContext.Log.Info(logMessage);
                    break;
                case LogMessageType.Error:
                    PluginContext.Log.Error(logMessage);
                    break;
            }
        }
        private void TaskScheduler_UnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            PluginContext.Log.Error("Unobserver exception in task scheduler", e.Exception);
            // Tags the exception with restaurant and terminal group data in Exception.Data before
            // sending, so a Sentry event can be traced to a terminal. The app-domain handler below
            // does the same.
            e.Exception.Data.Add("CompanyName", PluginContext.Operations.GetHostRestaurant().CompanyName);
            e.Exception.Data.Add("TerminalsGroupName", PluginContext.Operations.GetHostTerminalsGroup().Name);
            e.Exception.Data.Add("TerminalsGroupID", PluginContext.Operations.GetHostTerminalsGroup().Id);
            e.Exception.Data.Add("ExceptionType", "TaskScheduler_UnobservedTaskException");
            SentryProvider.Capture(e.Exception);
        }
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            PluginContext.Log.Error("Unhandled exception in app domain", (Exception)e.ExceptionObject);
            ((Exception)e.ExceptionObject).Data.Add("CompanyName", PluginContext.Operations.GetHostRestaurant().CompanyName);
            ((Exception)e.ExceptionObject).Data.Add("TerminalsGroupName", PluginContext.Operations.GetHostTerminalsGroup().Name);
            ((Exception)e.ExceptionObject).Data.Add("TerminalsGroupID", PluginContext.Operations.GetHostTerminalsGroup().Id);
            ((Exception)e.ExceptionObject).Data.Add("ExceptionType", "CurrentDomain_UnhandledException");
            SentryProvider.Capture((Exception)e.ExceptionObject);
        }

        /// <summary>
        /// Disposes the services, clients, listener and menu buttons in the order they were added.
        /// </summary>
        public void Dispose()
        {
            foreach (var subscription in _subscriptions)
            {
                subscription.Dispose();
            }
        }
    }
}
