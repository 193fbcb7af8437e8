/*
 * Describes the settings document that the server returns and the plugin saves on disk. Each
 * property maps a snake_case JSON key, so the saved file uses the same keys as the server
 * response. Sections cover reservations, loyalty, the transport API, certificate sales and
 * embedded pages. A key that is absent leaves a bool false, an int 0, and a string, list or nested
 * object null, so callers must check a section for null before reading its fields.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LormeDor.Front.Remarked.JsonRpc.PluginSettings
{
    public class PluginSettingsResponse
    {
        /// <summary>
        /// This is null when the server omits "reserve"; the same holds for the other four sections
        /// below.
        /// </summary>
        [JsonProperty("reserve")]
        public Reserve Reserve { get; set; }

        [JsonProperty("loyalty")]
        public Loyalty Loyalty { get; set; }

        [JsonProperty("transport_settings")]
        public TransportSettings TransportSettings { get; set; }

        [JsonProperty("sale_of_certificates")]
        public SaleOfCertificates SaleOfCertificates { get; set; }

        [JsonProperty("show_pages")]
        public ShowPages ShowPages { get; set; }
    }

    /// <summary>
    /// Holds the API key and organization id as plain strings, and they are written unchanged into
    /// the saved settings file.
    /// </summary>
    public class TransportSettings
    {
        [JsonProperty("active")]
        public bool Active { get; set; }

        [JsonProperty("api_key")]
        public string ApiKey { get; set; }

        [JsonProperty("organization_id")]
        public string OrganizationId { get; set; }
    }

    /// <summary>
    /// A flat set of flags and strings; IikoWaiterSettings and AutoScan are its only nested
    /// objects.
    /// </summary>
    public class Loyalty
    {
        [JsonProperty("make_discount_after_checkin")]
        public bool MakeDiscountAfterCheckin { get; set; }

        [JsonProperty("enable_promo")]
        public bool EnablePromo { get; set; }

        [JsonProperty("enable_check_transaction")]
        public bool EnableCheckTransaction { get; set; }

        [JsonProperty("bonus_write_off")]
        public bool BonusWriteOff { get; set; }

        [JsonProperty("active")]
        public bool Active { get; set; }

        [JsonProperty("checkin")]
        public bool Checkin { get; set; }

        [JsonProperty("balance_check")]
        public bool BalanceCheck { get; set; }

        [JsonProperty("add_guest")]
        public bool AddGuest { get; set; }

        [JsonProperty("search_by_card")]
        public bool SearchByCard { get; set; }

        [JsonProperty("search_by_phone")]
        public bool SearchByPhone { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("loyalty_data_address")]
        public string LoyaltyDataAddress { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("discount_id")]
        public string DiscountId { get; set; }

        [JsonProperty("iiko_waiter_settings")]
        public IikoWaiterSettings IikoWaiterSettings { get; set; }

        [JsonProperty("enable_certificate")]
        public bool EnableCertificate { get; set; }

        /// <summary>
        /// A plain integer with no unit given in the JSON; a missing key yields 0.
        /// </summary>
        [JsonProperty("order_update_time")]
        public int OrderUpdateTime { get; set; }

        [JsonProperty("auto_scan")]
        public AutoScan AutoScan { get; set; }

        [JsonProperty("send_not_authorized_order")]
        public bool SendNotAuthorizedOrder { get; set; }
    }

    public class IikoWaiterSettings
    {
        [JsonProperty("port")]
        public int Port { get; set; }
    }

    public class AutoScan
    {
        [JsonProperty("active")]
        public bool Active { get; set; }

        /// <summary>
        /// Read from and written as the enum member's name, not its number. A string that matches
        /// no ScanType member makes deserialization throw.
        /// </summary>
        [JsonProperty("type")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ScanType Type { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }

    public class Reserve
    {
        [JsonProperty("active")]
        public bool Active { get; set; }

        [JsonProperty("ws_address")]
        public string WsAddress { get; set; }

        /// <summary>
        /// Like OrderUpdateTime, this is taken as a bare integer and is 0 when the key is absent.
        /// </summary>
        [JsonProperty("reconnect_time")]
        public int ReconnectTime { get; set; }

        [JsonProperty("enable_dishes_exchange")]
        public bool EnableDishesExchange { get; set; }
    }

    public class SaleOfCertificates
    {
        [JsonProperty("active")]
        public bool Active { get; set; }

        [JsonProperty("dish_guid")]
        public string DishGuid { get; set; }
    }

    /// <summary>
    /// Uses the same JSON keys as PageSettings for name and url, plus an active flag, but has no
    /// button title.
    /// </summary>
    public class ShowOnFirstOpening
    {
        [JsonProperty("active")]
        public bool Active { get; set; }

        [JsonProperty("name")]
        public string WindowTitle { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }

    public class ShowPages
    {
        [JsonProperty("active")]
        public bool Active { get; set; }

        [JsonProperty("show_on_first_opening")]
        public ShowOnFirstOpening ShowOnFirstOpening { get; set; }

        /// <summary>
        /// This is null, not an empty list, when "pages_list" is missing.
        /// </summary>
        [JsonProperty("pages_list")]
        public List<PageSettings> PagesList { get; set; }
    }

    /// <summary>
    /// One entry of pages_list: the JSON keys name, button and url become WindowTitle, ButtonTitle
    /// and Url.
    /// </summary>
    public class PageSettings
    {
        [JsonProperty("name")]
        public string WindowTitle { get; set; }

        [JsonProperty("button")]
        public string ButtonTitle { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
