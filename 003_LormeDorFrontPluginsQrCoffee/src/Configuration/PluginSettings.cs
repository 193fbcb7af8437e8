namespace LormeDor.Front.Plugins.QrCoffee.Configuration
{
    /// <summary>
    /// The plugin's settings, kept in PluginSettings.json in the front's configs directory.
    /// </summary>
    public class PluginSettings
    {
        /// <summary>Text printed above each code.</summary>
        public string Header { get; set; } = "";
        public string CompanyID { get; set; } = "";
        public string DepartmentID { get; set; } = "";
        /// <summary>The secret the code's hash is signed with.</summary>
        public string Key { get; set; } = "";
        /// <summary>Days a code stays valid after the day it is printed.</summary>
        public int ValidDays { get; set; } = 1;

        /// <summary>Print the codes when an order closes, instead of when its cash cheque prints.</summary>
        public bool PrintQrOnOrderClosing { get; set; }
        /// <summary>Print nothing by itself: codes are given only through the kiosk's external operation.</summary>
        public bool OnlyExternal { get; set; }
        /// <summary>The kiosk's text also shows name, size, amount, date and shop.</summary>
        public bool IsKioskQrPrintingEnabled { get; set; }

        /// <summary>Take the PLU of a product from the mapping list read from <see cref="Url"/>.</summary>
        public bool UseUrlForPluMapping { get; set; }
        /// <summary>Take the PLU of a product from the tags of the external menu.</summary>
        public bool UseWebMenu { get; set; }
        /// <summary>Where the JSON list of PLU mappings is read from.</summary>
        public string Url { get; set; } = "http://127.0.0.1:8085/plu";
        public int FetchIntervalPerMinutes { get; set; } = 60;

        /// <summary>Base address of the transport API that serves the external menu.</summary>
        public string TransportApiUrl { get; set; } = "http://127.0.0.1:8086/api/1/";
        public string TransportApiKey { get; set; } = "";
        public string ExternalMenuId { get; set; } = "";
    }
}
