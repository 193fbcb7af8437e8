namespace LormeDor.iiko.Front.Biometric.Properties {
    
    internal sealed partial class Settings {
        
        /// <summary>
        /// The serial port OrderChangedSubscriber reads cards from.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("COM1")]
        public string ComPort {
            // The same rule holds for all settings here: they are user-scoped, and a change
            // persists only after Settings.Save.
            get {
                return ((string)(this["ComPort"]));
            }
            set {
                this["ComPort"] = value;
            }
        }
        
        /// <summary>
        /// The write-off payment type whose orders OrderChangedSubscriber follows.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid PaymentId {
            get {
                return ((global::System.Guid)(this["PaymentId"]));
            }
            set {
                this["PaymentId"] = value;
            }
        }
        
        /// <summary>
        /// Minutes between FirebaseCache's resends of the orders it could not send.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public int SyncMinutesCount {
            // For example, 30 resends every half hour. Zero or a negative value is not rejected
            // here.
            get {
                return ((int)(this["SyncMinutesCount"]));
            }
            set {
                this["SyncMinutesCount"] = value;
            }
        }
        
        /// <summary>
        /// The orders store FireBaseClient puts orders/{id}.json to (Servers.exe orders).
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5083/")]
        public string FireBaseAddress {
            // Keep the trailing slash. A relative path resolved against a base without one drops
            // the base's last segment.
            get {
                return ((string)(this["FireBaseAddress"]));
            }
            set {
                this["FireBaseAddress"] = value;
            }
        }
        
        /// <summary>
        /// The POS server IIkoClient signs in to (photos, attendance).
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5081/")]
        public string IikoServerAddress {
            // The same trailing-slash rule as FireBaseAddress applies.
            get {
                return ((string)(this["IikoServerAddress"]));
            }
            set {
                this["IikoServerAddress"] = value;
            }
        }
        
        /// <summary>
        /// IIkoClient's login on the POS server.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("admin")]
        public string IikoServerLogin {
            get {
                return ((string)(this["IikoServerLogin"]));
            }
            set {
                this["IikoServerLogin"] = value;
            }
        }
        
        /// <summary>
        /// IIkoClient's password on the POS server.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string IikoServerPass {
            // Read together with IikoServerLogin when IIkoClient signs in to IikoServerAddress.
            get {
                return ((string)(this["IikoServerPass"]));
            }
            set {
                this["IikoServerPass"] = value;
            }
        }
    }
}
