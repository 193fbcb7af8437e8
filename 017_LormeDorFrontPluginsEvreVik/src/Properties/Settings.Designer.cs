namespace LormeDor.Front.Plugins.EvreVik.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0001")]
        public string ApiStoreKey {
            get {
                return ((string)(this["ApiStoreKey"]));
            }
            set {
                this["ApiStoreKey"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_USERNAME")]
        public string ApiUsername {
            get {
                return ((string)(this["ApiUsername"]));
            }
            set {
                this["ApiUsername"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_LOCATION")]
        public string Location {
            get {
                return ((string)(this["Location"]));
            }
            set {
                this["Location"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_CASHIER_ID")]
        public string CashierId {
            get {
                return ((string)(this["CashierId"]));
            }
            set {
                this["CashierId"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://efood.example/")]
        public string ApiEndPoint {
            get {
                return ((string)(this["ApiEndPoint"]));
            }
            set {
                this["ApiEndPoint"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://share.example/")]
        public string ShareApiEndPoint {
            get {
                return ((string)(this["ShareApiEndPoint"]));
            }
            set {
                this["ShareApiEndPoint"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://wallet.example/")]
        public string ShareApiEndpointWallet {
            get {
                return ((string)(this["ShareApiEndpointWallet"]));
            }
            set {
                this["ShareApiEndpointWallet"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://webhook.example/")]
        public string WalletStatusEndPoint {
            get {
                return ((string)(this["WalletStatusEndPoint"]));
            }
            set {
                this["WalletStatusEndPoint"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://giftcard.example/")]
        public string ApiGiftEndPoint {
            get {
                return ((string)(this["ApiGiftEndPoint"]));
            }
            set {
                this["ApiGiftEndPoint"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_CREDENTIALS")]
        public string ApiCredentials {
            get {
                return ((string)(this["ApiCredentials"]));
            }
            set {
                this["ApiCredentials"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_CREDENTIALS")]
        public string ApiCredentialsSolvimex {
            get {
                return ((string)(this["ApiCredentialsSolvimex"]));
            }
            set {
                this["ApiCredentialsSolvimex"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_CREDENTIALS")]
        public string CredentialsWallet {
            get {
                return ((string)(this["CredentialsWallet"]));
            }
            set {
                this["CredentialsWallet"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_CREDENTIALS")]
        public string GiftApiCredentials {
            get {
                return ((string)(this["GiftApiCredentials"]));
            }
            set {
                this["GiftApiCredentials"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_INTEGRATOR_ID")]
        public string IntegratorIdWallet {
            get {
                return ((string)(this["IntegratorIdWallet"]));
            }
            set {
                this["IntegratorIdWallet"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_TERMINAL_ID")]
        public string TerminalIdWallet {
            get {
                return ((string)(this["TerminalIdWallet"]));
            }
            set {
                this["TerminalIdWallet"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_TERMINAL_MID")]
        public string TerminalMidWallet {
            get {
                return ((string)(this["TerminalMidWallet"]));
            }
            set {
                this["TerminalMidWallet"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_MERCHANT_ID")]
        public string GiftMerchantId {
            get {
                return ((string)(this["GiftMerchantId"]));
            }
            set {
                this["GiftMerchantId"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_CASHIER_ID")]
        public string GiftCashierId {
            get {
                return ((string)(this["GiftCashierId"]));
            }
            set {
                this["GiftCashierId"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_TERMINAL_ID")]
        public string GiftTerminalId {
            get {
                return ((string)(this["GiftTerminalId"]));
            }
            set {
                this["GiftTerminalId"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_PIN")]
        public string PinForOperations {
            get {
                return ((string)(this["PinForOperations"]));
            }
            set {
                this["PinForOperations"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_SENTRY_DSN")]
        public string SentryKey {
            get {
                return ((string)(this["SentryKey"]));
            }
            set {
                this["SentryKey"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public int TimeoutSeconds {
            get {
                return ((int)(this["TimeoutSeconds"]));
            }
            set {
                this["TimeoutSeconds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int CheckStatusTimeoutSeconds {
            get {
                return ((int)(this["CheckStatusTimeoutSeconds"]));
            }
            set {
                this["CheckStatusTimeoutSeconds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int GiftGencodeLenght {
            get {
                return ((int)(this["GiftGencodeLenght"]));
            }
            set {
                this["GiftGencodeLenght"] = value;
            }
        }
    }
}
