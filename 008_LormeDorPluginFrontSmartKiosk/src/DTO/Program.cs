/*
 * JSON shapes for loyalty programs, mapped by Newtonsoft.Json through explicit property names.
 * OrganizationPrograms wraps a list of Program objects. Fields missing from the JSON keep their
 * defaults: null for strings and lists, false, and 0.
 */
using Newtonsoft.Json;

namespace LormeDor.Plugin.Front.SmartKiosk.DTO
{
    public class Program
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// ServiceFrom and ServiceTo stay raw strings, so no date parsing or format check happens
        /// when deserializing.
        /// </summary>
        [JsonProperty("serviceFrom")]
        public string ServiceFrom { get; set; }

        [JsonProperty("serviceTo")]
        public string ServiceTo { get; set; }

        [JsonProperty("notifyAboutBalanceChanges")]
        public bool NotifyAboutBalanceChanges { get; set; }

        [JsonProperty("programType")]
        public int ProgramType { get; set; }

        [JsonProperty("isActive")]
        public bool IsActive { get; set; }

        [JsonProperty("walletId")]
        public string WalletId { get; set; }

        [JsonProperty("marketingCampaigns")]
        public System.Collections.Generic.List<MarketingCampaign> MarketingCampaigns { get; set; }

        [JsonProperty("appliedOrganizations")]
        public System.Collections.Generic.List<string> AppliedOrganizations { get; set; }

        [JsonProperty("templateType")]
        public int TemplateType { get; set; }

        [JsonProperty("hasWelcomeBonus")]
        public bool HasWelcomeBonus { get; set; }

        /// <summary>
        /// Decimal keeps the bonus amount exact, with no binary rounding.
        /// </summary>
        [JsonProperty("welcomeBonusSum")]
        public decimal WelcomeBonusSum { get; set; }
        
        [JsonProperty("isExchangeRateEnabled")]
        public bool IsExchangeRateEnabled { get; set; }

    }
    /// <summary>
    /// Unlike Program's lower-case keys, the wrapped list is read from a capitalized "Programs"
    /// key.
    /// </summary>
    public class OrganizationPrograms
    {
        [JsonProperty("Programs")]
        public System.Collections.Generic.List<Program> Programs { get; set; }
    }
}
