namespace LormeDor.Front.Plugins.EvreVik.Properties {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resource() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LormeDor.Front.Plugins.EvreVik.Properties.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The Share card is attached to the order.
        /// </summary>
        internal static string AddCardOnOrder {
            get {
                return ResourceManager.GetString("AddCardOnOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The points were spent at another checkout: this payment cannot be returned here.
        /// </summary>
        internal static string AnotherCheckout {
            get {
                return ResourceManager.GetString("AnotherCheckout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Spend points
        /// </summary>
        internal static string Burn {
            get {
                return ResourceManager.GetString("Burn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The points could not be spent.
        /// </summary>
        internal static string BurnFalse {
            get {
                return ResourceManager.GetString("BurnFalse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to By card
        /// </summary>
        internal static string ByCard {
            get {
                return ResourceManager.GetString("ByCard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The card was not scanned.
        /// </summary>
        internal static string CardNotScaned {
            get {
                return ResourceManager.GetString("CardNotScaned", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Earn points
        /// </summary>
        internal static string Earn {
            get {
                return ResourceManager.GetString("Earn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The points could not be earned.
        /// </summary>
        internal static string EarnFalse {
            get {
                return ResourceManager.GetString("EarnFalse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The Share member could not be found.
        /// </summary>
        internal static string Failed2GetClient {
            get {
                return ResourceManager.GetString("Failed2GetClient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The order could not be read.
        /// </summary>
        internal static string Failed2ReceiveOrder {
            get {
                return ResourceManager.GetString("Failed2ReceiveOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No Share member has this card.
        /// </summary>
        internal static string NotFindClient {
            get {
                return ResourceManager.GetString("NotFindClient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Payment is not possible: no guest card is attached to the order.
        /// </summary>
        internal static string PayNotPoss {
            get {
                return ResourceManager.GetString("PayNotPoss", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The refund failed.
        /// </summary>
        internal static string RefundFailed {
            get {
                return ResourceManager.GetString("RefundFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Swipe or scan the card
        /// </summary>
        internal static string ScanCard {
            get {
                return ResourceManager.GetString("ScanCard", resourceCulture);
            }
        }
    }
}
