namespace LormeDor.iiko.Front.Biometric.Properties {
    
    internal sealed partial class Settings {
        
        /// <summary>
        /// The ACS server that UpdateOrg links this organisation on (BiometricPlugin.ServerAddress).
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://acs.biometric-server.example/api/0/")]
        public string AcsServerAddress {
            // User-scoped: a value set at run time is kept per Windows user once Settings.Save is
            // called.
            get {
                return ((string)(this["AcsServerAddress"]));
            }
            set {
                this["AcsServerAddress"] = value;
            }
        }
    }
}
