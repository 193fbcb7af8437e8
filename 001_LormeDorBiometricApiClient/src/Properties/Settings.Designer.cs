namespace LormeDor.Biometric.ApiClient.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.6.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("[{\"id\":7,\"card\":\"00000001\",\"pin\":\"0\",\"employeeId\":\"504d6f9a-0481-44f4-" +
            "8284-65fbc65337e6\",\"fingers\":[{\"id\":2,\"number\":5,\"fingerprint\":\"<fingerprint-template>" +
            "\",\"employeeId\":\"504d6f9a-0481-44f4-8284-65fbc65337e6\"}]},{\"id" +
            "\":8,\"card\":\"00000002\",\"pin\":\"0\",\"employeeId\":\"2af4c99e-37e6-48b6-a6d5-84" +
            "3750c4c3e4\",\"fingers\":[{\"id\":3,\"number\":5,\"fingerprint\":\"<fingerprint-template>" +
            "\",\"employeeId\":\"2af4c99e-37e6-48b6-a6d5-843750c4c3e4\"}]},{\"id\":9,\"card\":\"000" +
            "00003\",\"pin\":\"<pin>\",\"employeeId\":\"241ea630-e471-43c8-8f1b-b93900356c78\",\"fin" +
            "gers\":[{\"id\":4,\"number\":4,\"fingerprint\":\"<fingerprint-template>\",\"employeeId" +
            "\":\"241ea630-e471-43c8-8f1b-b93900356c78\"}]}]")]
        public string DegubDeviceString
        {
            get
            {
                return ((string)(this["DegubDeviceString"]));
            }
            set
            {
                this["DegubDeviceString"] = value;
            }
        }
    }
}
