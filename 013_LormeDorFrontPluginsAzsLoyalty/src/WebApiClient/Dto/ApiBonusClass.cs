/*
 * Bonus class as read from the API: JSON ClassId and Code map to Id and Name, and Type is read
 * from its enum name by StringEnumConverter.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LormeDor.Front.Plugins.AzsLoyalty.WebApiClient.Dto
{
    public class ApiBonusClass
    {
        [JsonProperty("ClassId")] public string Id { get; set; }

        /// <summary>
        /// Название класса
        /// </summary>
        [JsonProperty("Code")] 
        public string Name { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public BonusType Type { get; set; }

        public List<string> Wares { get; set; }

        public decimal? Base { get; set; }
    }
}
