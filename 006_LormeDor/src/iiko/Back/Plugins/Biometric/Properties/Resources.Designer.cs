namespace LormeDor.iiko.Back.Plugins.Biometric.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LormeDor.iiko.Back.Plugins.Biometric.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AcsAuthorizationError {
            get {
                return ResourceManager.GetString("AcsAuthorizationError", resourceCulture);
            }
        }
        
        internal static string AcsConnectionSuccessful {
            get {
                return ResourceManager.GetString("AcsConnectionSuccessful", resourceCulture);
            }
        }
        
        internal static string AcsServerConnectionStatusLabel {
            get {
                return ResourceManager.GetString("AcsServerConnectionStatusLabel", resourceCulture);
            }
        }
        
        internal static string AddNewServerChain {
            get {
                return ResourceManager.GetString("AddNewServerChain", resourceCulture);
            }
        }
        
        internal static string AddServerToChain {
            get {
                return ResourceManager.GetString("AddServerToChain", resourceCulture);
            }
        }
        
        internal static string AdressIikoForReg {
            get {
                return ResourceManager.GetString("AdressIikoForReg", resourceCulture);
            }
        }
        
        internal static string AllowableConnectionTime {
            get {
                return ResourceManager.GetString("AllowableConnectionTime", resourceCulture);
            }
        }
        
        internal static string Apply {
            get {
                return ResourceManager.GetString("Apply", resourceCulture);
            }
        }
        
        internal static string AttendanceAlreadyClose {
            get {
                return ResourceManager.GetString("AttendanceAlreadyClose", resourceCulture);
            }
        }
        
        internal static string AttendanceAlreadyOpen {
            get {
                return ResourceManager.GetString("AttendanceAlreadyOpen", resourceCulture);
            }
        }
        
        internal static string AttendanceClosed {
            get {
                return ResourceManager.GetString("AttendanceClosed", resourceCulture);
            }
        }
        
        internal static string AuthAdminsByFp {
            get {
                return ResourceManager.GetString("AuthAdminsByFp", resourceCulture);
            }
        }
        
        internal static string AuthByFpOffice {
            get {
                return ResourceManager.GetString("AuthByFpOffice", resourceCulture);
            }
        }
        
        internal static string AuthenticationToken {
            get {
                return ResourceManager.GetString("AuthenticationToken", resourceCulture);
            }
        }
        
        internal static string Card {
            get {
                return ResourceManager.GetString("Card", resourceCulture);
            }
        }
        
        internal static string Chain {
            get {
                return ResourceManager.GetString("Chain", resourceCulture);
            }
        }
        
        internal static string ChainNumber {
            get {
                return ResourceManager.GetString("ChainNumber", resourceCulture);
            }
        }
        
        internal static string Change {
            get {
                return ResourceManager.GetString("Change", resourceCulture);
            }
        }
        
        internal static string ChangeSettings {
            get {
                return ResourceManager.GetString("ChangeSettings", resourceCulture);
            }
        }
        
        internal static string CheckConnection {
            get {
                return ResourceManager.GetString("CheckConnection", resourceCulture);
            }
        }
        
        internal static string CheckInternetConnection {
            get {
                return ResourceManager.GetString("CheckInternetConnection", resourceCulture);
            }
        }
        
        internal static string CloseAttendance {
            get {
                return ResourceManager.GetString("CloseAttendance", resourceCulture);
            }
        }
        
        internal static string CloseAttendanceText {
            get {
                return ResourceManager.GetString("CloseAttendanceText", resourceCulture);
            }
        }
        
        internal static string CloseContent {
            get {
                return ResourceManager.GetString("CloseContent", resourceCulture);
            }
        }
        
        internal static string CloseSys {
            get {
                return ResourceManager.GetString("CloseSys", resourceCulture);
            }
        }
        
        internal static string CloseSysOrPlace {
            get {
                return ResourceManager.GetString("CloseSysOrPlace", resourceCulture);
            }
        }
        
        internal static string ComeUpWithLogin {
            get {
                return ResourceManager.GetString("ComeUpWithLogin", resourceCulture);
            }
        }
        
        internal static string ComeUpWithPassword {
            get {
                return ResourceManager.GetString("ComeUpWithPassword", resourceCulture);
            }
        }
        
        internal static string Company {
            get {
                return ResourceManager.GetString("Company", resourceCulture);
            }
        }
        
        internal static string Connect {
            get {
                return ResourceManager.GetString("Connect", resourceCulture);
            }
        }
        
        internal static string ConnectedToChain {
            get {
                return ResourceManager.GetString("ConnectedToChain", resourceCulture);
            }
        }
        
        internal static string ConnectionProperties {
            get {
                return ResourceManager.GetString("ConnectionProperties", resourceCulture);
            }
        }
        
        internal static string ConnectionStatus {
            get {
                return ResourceManager.GetString("ConnectionStatus", resourceCulture);
            }
        }
        
        internal static string ConnectionStatusError {
            get {
                return ResourceManager.GetString("ConnectionStatusError", resourceCulture);
            }
        }
        
        internal static string ConnectionStatusOk {
            get {
                return ResourceManager.GetString("ConnectionStatusOk", resourceCulture);
            }
        }
        
        internal static string ConnectionStatusUnknown {
            get {
                return ResourceManager.GetString("ConnectionStatusUnknown", resourceCulture);
            }
        }
        
        internal static string DataTransfer {
            get {
                return ResourceManager.GetString("DataTransfer", resourceCulture);
            }
        }
        
        internal static string Dealer {
            get {
                return ResourceManager.GetString("Dealer", resourceCulture);
            }
        }
        
        internal static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        
        internal static string DeleteDevice {
            get {
                return ResourceManager.GetString("DeleteDevice", resourceCulture);
            }
        }
        
        internal static string DeleteEmployeeFace {
            get {
                return ResourceManager.GetString("DeleteEmployeeFace", resourceCulture);
            }
        }
        
        internal static string DeleteEmployeeFP {
            get {
                return ResourceManager.GetString("DeleteEmployeeFP", resourceCulture);
            }
        }
        
        internal static string Deleting {
            get {
                return ResourceManager.GetString("Deleting", resourceCulture);
            }
        }
        
        internal static string DescriptionServersReg {
            get {
                return ResourceManager.GetString("DescriptionServersReg", resourceCulture);
            }
        }
        
        internal static string DeviceConnected {
            get {
                return ResourceManager.GetString("DeviceConnected", resourceCulture);
            }
        }
        
        internal static string DeviceNo {
            get {
                return ResourceManager.GetString("DeviceNo", resourceCulture);
            }
        }
        
        internal static string Devices {
            get {
                return ResourceManager.GetString("Devices", resourceCulture);
            }
        }
        
        internal static string DeviceType {
            get {
                return ResourceManager.GetString("DeviceType", resourceCulture);
            }
        }
        
        internal static string Dismiss {
            get {
                return ResourceManager.GetString("Dismiss", resourceCulture);
            }
        }
        
        internal static string Employee {
            get {
                return ResourceManager.GetString("Employee", resourceCulture);
            }
        }
        
        internal static string EmployeeFace {
            get {
                return ResourceManager.GetString("EmployeeFace", resourceCulture);
            }
        }
        
        internal static string EmployeeFaceTab {
            get {
                return ResourceManager.GetString("EmployeeFaceTab", resourceCulture);
            }
        }
        
        internal static string EmployeeInScaner {
            get {
                return ResourceManager.GetString("EmployeeInScaner", resourceCulture);
            }
        }
        
        internal static string EmployeeInScanerError {
            get {
                return ResourceManager.GetString("EmployeeInScanerError", resourceCulture);
            }
        }
        
        internal static string EmployeeName {
            get {
                return ResourceManager.GetString("EmployeeName", resourceCulture);
            }
        }
        
        internal static string Employees {
            get {
                return ResourceManager.GetString("Employees", resourceCulture);
            }
        }
        
        internal static string Enrolled {
            get {
                return ResourceManager.GetString("Enrolled", resourceCulture);
            }
        }
        
        internal static string EnrollSuc {
            get {
                return ResourceManager.GetString("EnrollSuc", resourceCulture);
            }
        }
        
        internal static string EnteredIncorrectly {
            get {
                return ResourceManager.GetString("EnteredIncorrectly", resourceCulture);
            }
        }
        
        internal static string EnterOldServer {
            get {
                return ResourceManager.GetString("EnterOldServer", resourceCulture);
            }
        }
        
        internal static string EnterOrganizationIdServer {
            get {
                return ResourceManager.GetString("EnterOrganizationIdServer", resourceCulture);
            }
        }
        
        internal static string EnterTime {
            get {
                return ResourceManager.GetString("EnterTime", resourceCulture);
            }
        }
        
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        internal static string ErrorAddChainServer {
            get {
                return ResourceManager.GetString("ErrorAddChainServer", resourceCulture);
            }
        }
        
        internal static string ErrorRegister {
            get {
                return ResourceManager.GetString("ErrorRegister", resourceCulture);
            }
        }
        
        internal static string ErrorSend {
            get {
                return ResourceManager.GetString("ErrorSend", resourceCulture);
            }
        }
        
        internal static string ExtendSettings {
            get {
                return ResourceManager.GetString("ExtendSettings", resourceCulture);
            }
        }
        
        internal static string FailApi {
            get {
                return ResourceManager.GetString("FailApi", resourceCulture);
            }
        }
        
        internal static string FailClosedAttendanceText {
            get {
                return ResourceManager.GetString("FailClosedAttendanceText", resourceCulture);
            }
        }
        
        internal static string FailedGetSettings {
            get {
                return ResourceManager.GetString("FailedGetSettings", resourceCulture);
            }
        }
        
        internal static string FailedGetSomeSettings {
            get {
                return ResourceManager.GetString("FailedGetSomeSettings", resourceCulture);
            }
        }
        
        internal static string FailOpenedAttendanceText {
            get {
                return ResourceManager.GetString("FailOpenedAttendanceText", resourceCulture);
            }
        }
        
        internal static string FailReg {
            get {
                return ResourceManager.GetString("FailReg", resourceCulture);
            }
        }
        
        internal static string FailRegLogin {
            get {
                return ResourceManager.GetString("FailRegLogin", resourceCulture);
            }
        }
        
        internal static string FingerPressText {
            get {
                return ResourceManager.GetString("FingerPressText", resourceCulture);
            }
        }
        
        internal static string FingerTextLabel {
            get {
                return ResourceManager.GetString("FingerTextLabel", resourceCulture);
            }
        }
        
        internal static string FP {
            get {
                return ResourceManager.GetString("FP", resourceCulture);
            }
        }
        
        internal static string FrontSettings {
            get {
                return ResourceManager.GetString("FrontSettings", resourceCulture);
            }
        }
        
        internal static string HasInvalidFormat {
            get {
                return ResourceManager.GetString("HasInvalidFormat", resourceCulture);
            }
        }
        
        internal static string IgnorePassword {
            get {
                return ResourceManager.GetString("IgnorePassword", resourceCulture);
            }
        }
        
        internal static string IikoAuthorizationFailed {
            get {
                return ResourceManager.GetString("IikoAuthorizationFailed", resourceCulture);
            }
        }
        
        internal static string IikoAuthorizationSuccessful {
            get {
                return ResourceManager.GetString("IikoAuthorizationSuccessful", resourceCulture);
            }
        }
        
        internal static string IikoLogin {
            get {
                return ResourceManager.GetString("IikoLogin", resourceCulture);
            }
        }
        
        internal static string IikoLoginRegistation {
            get {
                return ResourceManager.GetString("IikoLoginRegistation", resourceCulture);
            }
        }
        
        internal static string IikoPassword {
            get {
                return ResourceManager.GetString("IikoPassword", resourceCulture);
            }
        }
        
        internal static string IikoPermissionDenied {
            get {
                return ResourceManager.GetString("IikoPermissionDenied", resourceCulture);
            }
        }

        internal static string IikoServerAddress {
            get {
                return ResourceManager.GetString("IikoServerAddress", resourceCulture);
            }
        }

        internal static string IikoServerConnectionStatusLabel {
            get {
                return ResourceManager.GetString("IikoServerConnectionStatusLabel", resourceCulture);
            }
        }

        internal static string IikoServerError {
            get {
                return ResourceManager.GetString("IikoServerError", resourceCulture);
            }
        }
        
        internal static string InBioChain {
            get {
                return ResourceManager.GetString("InBioChain", resourceCulture);
            }
        }
        
        internal static string InBioServer {
            get {
                return ResourceManager.GetString("InBioServer", resourceCulture);
            }
        }
        
        internal static string IncorrectTime {
            get {
                return ResourceManager.GetString("IncorrectTime", resourceCulture);
            }
        }
        
        internal static string Init {
            get {
                return ResourceManager.GetString("Init", resourceCulture);
            }
        }
        
        internal static string InsufficientLicense {
            get {
                return ResourceManager.GetString("InsufficientLicense", resourceCulture);
            }
        }
        
        internal static string Ip {
            get {
                return ResourceManager.GetString("Ip", resourceCulture);
            }
        }
        
        internal static string LicenseBack {
            get {
                return ResourceManager.GetString("LicenseBack", resourceCulture);
            }
        }
        
        internal static string LicenseFace {
            get {
                return ResourceManager.GetString("LicenseFace", resourceCulture);
            }
        }
        
        internal static string LicenseFront {
            get {
                return ResourceManager.GetString("LicenseFront", resourceCulture);
            }
        }
        
        internal static string ListIpLabel {
            get {
                return ResourceManager.GetString("ListIpLabel", resourceCulture);
            }
        }
        
        internal static string LoadTxt {
            get {
                return ResourceManager.GetString("LoadTxt", resourceCulture);
            }
        }
        
        internal static string Login {
            get {
                return ResourceManager.GetString("Login", resourceCulture);
            }
        }
        
        internal static string LoginAndPasswordMatchError {
            get {
                return ResourceManager.GetString("LoginAndPasswordMatchError", resourceCulture);
            }
        }
        
        internal static string LoginApi {
            get {
                return ResourceManager.GetString("LoginApi", resourceCulture);
            }
        }
        
        internal static string LoginChainBio {
            get {
                return ResourceManager.GetString("LoginChainBio", resourceCulture);
            }
        }
        
        internal static string LoginError {
            get {
                return ResourceManager.GetString("LoginError", resourceCulture);
            }
        }
        
        internal static string Mode {
            get {
                return ResourceManager.GetString("Mode", resourceCulture);
            }
        }
        
        internal static string Monitoring {
            get {
                return ResourceManager.GetString("Monitoring", resourceCulture);
            }
        }
        
        internal static string NameDepartment {
            get {
                return ResourceManager.GetString("NameDepartment", resourceCulture);
            }
        }
        
        internal static string NameOrganization {
            get {
                return ResourceManager.GetString("NameOrganization", resourceCulture);
            }
        }
        
        internal static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        internal static string NoEmployee {
            get {
                return ResourceManager.GetString("NoEmployee", resourceCulture);
            }
        }
        
        internal static string NotConnectedToChain {
            get {
                return ResourceManager.GetString("NotConnectedToChain", resourceCulture);
            }
        }
        
        internal static string NumberOfAttempts {
            get {
                return ResourceManager.GetString("NumberOfAttempts", resourceCulture);
            }
        }
        
        internal static string OfficeSettings {
            get {
                return ResourceManager.GetString("OfficeSettings", resourceCulture);
            }
        }
        
        internal static string OpenAttendance {
            get {
                return ResourceManager.GetString("OpenAttendance", resourceCulture);
            }
        }
        
        internal static string OpenAttendanceText {
            get {
                return ResourceManager.GetString("OpenAttendanceText", resourceCulture);
            }
        }
        
        internal static string OpenContent {
            get {
                return ResourceManager.GetString("OpenContent", resourceCulture);
            }
        }
        
        internal static string OpenedAttendanceText {
            get {
                return ResourceManager.GetString("OpenedAttendanceText", resourceCulture);
            }
        }
        
        internal static string OpenedTime {
            get {
                return ResourceManager.GetString("OpenedTime", resourceCulture);
            }
        }
        
        internal static string OrgName {
            get {
                return ResourceManager.GetString("OrgName", resourceCulture);
            }
        }
        
        internal static string OrgNumber {
            get {
                return ResourceManager.GetString("OrgNumber", resourceCulture);
            }
        }
        
        internal static string ParametersWasIncorrect {
            get {
                return ResourceManager.GetString("ParametersWasIncorrect", resourceCulture);
            }
        }
        
        internal static string PassChainBio {
            get {
                return ResourceManager.GetString("PassChainBio", resourceCulture);
            }
        }
        
        internal static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }
        
        internal static string PasswordFieldMustNotBeEmpty {
            get {
                return ResourceManager.GetString("PasswordFieldMustNotBeEmpty", resourceCulture);
            }
        }

        internal static string PipeLineName {
            get {
                return ResourceManager.GetString("PipeLineName", resourceCulture);
            }
        }


        internal static string Position {
            get {
                return ResourceManager.GetString("Position", resourceCulture);
            }
        }
        
        internal static string Press1 {
            get {
                return ResourceManager.GetString("Press1", resourceCulture);
            }
        }
        
        internal static string Press2 {
            get {
                return ResourceManager.GetString("Press2", resourceCulture);
            }
        }
        
        internal static string Press3 {
            get {
                return ResourceManager.GetString("Press3", resourceCulture);
            }
        }
        
        internal static string Reboot {
            get {
                return ResourceManager.GetString("Reboot", resourceCulture);
            }
        }
        
        internal static string RecentChanges {
            get {
                return ResourceManager.GetString("RecentChanges", resourceCulture);
            }
        }
        
        internal static string RegisteringNewServer {
            get {
                return ResourceManager.GetString("RegisteringNewServer", resourceCulture);
            }
        }
        
        internal static string RegisterServer {
            get {
                return ResourceManager.GetString("RegisterServer", resourceCulture);
            }
        }
        
        internal static string Registration {
            get {
                return ResourceManager.GetString("Registration", resourceCulture);
            }
        }
        
        internal static string ReturnError {
            get {
                return ResourceManager.GetString("ReturnError", resourceCulture);
            }
        }
        
        internal static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        internal static string SavedToDesktop {
            get {
                return ResourceManager.GetString("SavedToDesktop", resourceCulture);
            }
        }
        
        internal static string SaveLogin {
            get {
                return ResourceManager.GetString("SaveLogin", resourceCulture);
            }
        }
        
        internal static string SentryKey {
            get {
                return ResourceManager.GetString("SentryKey", resourceCulture);
            }
        }
        
        internal static string ServerAddress {
            get {
                return ResourceManager.GetString("ServerAddress", resourceCulture);
            }
        }
        
        internal static string ServerNotReg {
            get {
                return ResourceManager.GetString("ServerNotReg", resourceCulture);
            }
        }
        
        internal static string ServerPort {
            get {
                return ResourceManager.GetString("ServerPort", resourceCulture);
            }
        }
        
        internal static string ServerRegistration {
            get {
                return ResourceManager.GetString("ServerRegistration", resourceCulture);
            }
        }
        
        internal static string ServerRegSuccessfully {
            get {
                return ResourceManager.GetString("ServerRegSuccessfully", resourceCulture);
            }
        }
        
        internal static string ServerUrlExample {
            get {
                return ResourceManager.GetString("ServerUrlExample", resourceCulture);
            }
        }
        
        internal static string ServerСonnection {
            get {
                return ResourceManager.GetString("ServerСonnection", resourceCulture);
            }
        }
        
        internal static string SettingsApplied {
            get {
                return ResourceManager.GetString("SettingsApplied", resourceCulture);
            }
        }
        
        internal static string SettingUpModes {
            get {
                return ResourceManager.GetString("SettingUpModes", resourceCulture);
            }
        }
        
        internal static string Status {
            get {
                return ResourceManager.GetString("Status", resourceCulture);
            }
        }
        
        internal static string Submit {
            get {
                return ResourceManager.GetString("Submit", resourceCulture);
            }
        }
        
        internal static string SyncButtonFace {
            get {
                return ResourceManager.GetString("SyncButtonFace", resourceCulture);
            }
        }
        
        internal static string SynchronizationMinutesCount {
            get {
                return ResourceManager.GetString("SynchronizationMinutesCount", resourceCulture);
            }
        }

        internal static string Threshold {
            get {
                return ResourceManager.GetString("Threshold", resourceCulture);
            }
        }
        
        internal static string TimeControlCheckBox {
            get {
                return ResourceManager.GetString("TimeControlCheckBox", resourceCulture);
            }
        }
        
        internal static string TimeControlTabPageTitle {
            get {
                return ResourceManager.GetString("TimeControlTabPageTitle", resourceCulture);
            }
        }
        
        internal static string TimeSettings {
            get {
                return ResourceManager.GetString("TimeSettings", resourceCulture);
            }
        }
        
        internal static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }
        
        internal static string TradingCompany {
            get {
                return ResourceManager.GetString("TradingCompany", resourceCulture);
            }
        }
        
        internal static string TransferButton {
            get {
                return ResourceManager.GetString("TransferButton", resourceCulture);
            }
        }
        
        internal static string UnableConnect {
            get {
                return ResourceManager.GetString("UnableConnect", resourceCulture);
            }
        }
        
        internal static string UnableDelete {
            get {
                return ResourceManager.GetString("UnableDelete", resourceCulture);
            }
        }
        
        internal static string UnableRegister {
            get {
                return ResourceManager.GetString("UnableRegister", resourceCulture);
            }
        }
        
        internal static string UnableToConnectBio {
            get {
                return ResourceManager.GetString("UnableToConnectBio", resourceCulture);
            }
        }
        
        internal static string UnableUpdate {
            get {
                return ResourceManager.GetString("UnableUpdate", resourceCulture);
            }
        }
        
        internal static string UnableUpdateOrRegister {
            get {
                return ResourceManager.GetString("UnableUpdateOrRegister", resourceCulture);
            }
        }
        
        internal static string UnsavedWillLost {
            get {
                return ResourceManager.GetString("UnsavedWillLost", resourceCulture);
            }
        }
        
        internal static string UpdateLicenses {
            get {
                return ResourceManager.GetString("UpdateLicenses", resourceCulture);
            }
        }
        
        internal static string Updating {
            get {
                return ResourceManager.GetString("Updating", resourceCulture);
            }
        }
        
        internal static string UploadToScaner {
            get {
                return ResourceManager.GetString("UploadToScaner", resourceCulture);
            }
        }
        
        internal static string UseFaceScaner {
            get {
                return ResourceManager.GetString("UseFaceScaner", resourceCulture);
            }
        }
        
        internal static string UserName {
            get {
                return ResourceManager.GetString("UserName", resourceCulture);
            }
        }
        
        internal static string WithoutBinding {
            get {
                return ResourceManager.GetString("WithoutBinding", resourceCulture);
            }
        }
        
        internal static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
        
        internal static string Сheck {
            get {
                return ResourceManager.GetString("Сheck", resourceCulture);
            }
        }
    }
}
