/*
 * Looks up localized UI text from an embedded resource table, with one static accessor per key.
 * Every accessor shares one ResourceManager and one culture fixed when the class is first used, so
 * all strings come back in that culture.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace LormeDor.iiko.Back.Plugins.Biometric.Resources
{
    internal class ResourceController
    {
        /// <summary>
        /// The base name must match the embedded resource's manifest name in this assembly. If no
        /// resource set exists for the culture or its neutral fallback, GetString throws
        /// MissingManifestResourceException. A key missing from every set returns null.
        /// </summary>
        private static readonly ResourceManager rm = new ResourceManager("LormeDor.iiko.Back.Plugins.Biometric.Resources.Resources", Assembly.GetExecutingAssembly());
        /// <summary>
        /// This is read once, during static initialization, on whichever thread first touches the
        /// class. Later changes to the thread culture do not change the language of returned
        /// strings.
        /// </summary>
        private static readonly CultureInfo rc = Thread.CurrentThread.CurrentCulture;

        /// <summary>
        /// nameof makes the key equal to the method name, so renaming an accessor also changes the
        /// key it looks up, and the resource entry must be renamed to match.
        /// </summary>
        public static string Devices() => rm.GetString(nameof(Devices), rc);

        public static string Employees() => rm.GetString(nameof(Employees), rc);

        public static string Fingerprints() => rm.GetString(nameof(Fingerprints), rc);

        public static string Card() => rm.GetString(nameof(Card), rc);

        public static string Delete() => rm.GetString(nameof(Delete), rc);

        public static string WithoutBinding() => rm.GetString(nameof(WithoutBinding), rc);

        public static string DeleteEmployeePrints() => rm.GetString(nameof(DeleteEmployeePrints), rc);

        public static string Deleting() => rm.GetString(nameof(Deleting), rc);

        public static string EmployeeName() => rm.GetString(nameof(EmployeeName), rc);

        public static string TradingCompany() => rm.GetString(nameof(TradingCompany), rc);

        public static string Save() => rm.GetString(nameof(Save), rc);

        public static string DeviceType() => rm.GetString(nameof(DeviceType), rc);

        public static string UnsavedWillBeLost() => rm.GetString(nameof(UnsavedWillBeLost), rc);

        public static string Updating() => rm.GetString(nameof(Updating), rc);

        public static string DeviceParametersIncorrect() => rm.GetString(nameof(DeviceParametersIncorrect), rc);

        public static string RemoveDeviceWithAddress() => rm.GetString(nameof(RemoveDeviceWithAddress), rc);

        public static string BiometricPluginEmployees() => rm.GetString(nameof(BiometricPluginEmployees), rc);

        public static string BiometricPluginDevices() => rm.GetString(nameof(BiometricPluginDevices), rc);

        public static string LormeDorBiometric() => rm.GetString(nameof(LormeDorBiometric), rc);

        public static string UnableToConnect() => rm.GetString(nameof(UnableToConnect), rc);

        public static string UnableToUpdate() => rm.GetString(nameof(UnableToUpdate), rc);

        public static string ServerReturnError() => rm.GetString(nameof(ServerReturnError), rc);

        public static string UnableToRegister() => rm.GetString(nameof(UnableToRegister), rc);

        public static string HasInvalidFormat() => rm.GetString(nameof(HasInvalidFormat), rc);

        public static string UnableToDeleteOrUpdate() => rm.GetString(nameof(UnableToDeleteOrUpdate), rc);

        public static string UnableToDelete() => rm.GetString(nameof(UnableToDelete), rc);

        /// <summary>
        /// A new string needs both a resource entry and an accessor whose name matches that key
        /// exactly.
        /// </summary>
        public static string Employee() => rm.GetString(nameof(Employee), rc);
    }
}
