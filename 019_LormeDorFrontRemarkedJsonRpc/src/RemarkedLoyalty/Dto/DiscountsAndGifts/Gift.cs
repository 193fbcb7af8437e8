using System;
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.DiscountsAndGifts
{
    /// <summary>
    /// Модель подарка.
    /// </summary>
    public class Gift
    {
        /// <summary>
        /// Идентификатор.
        /// </summary>
        [JsonProperty("guid")]
        public string IdStr { get; set; }

        /// <summary>
        /// Идентификатор подарка.
        /// </summary>
        public Guid Id
        {
            // An empty, null or malformed "guid" produces Guid.Empty rather than an exception.
            get { Guid.TryParse(IdStr, out var id); return id; }
        }

        /// <summary>
        /// Название подарка.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Количество подарков.
        /// </summary>
        [JsonProperty("count")]
        public string CountStr { get; set; }

        /// <summary>
        /// Количество подарков.
        /// </summary>
        public int Count
        {
            // A non-integer "count" such as "" or "2.5" yields 0.
            get { int.TryParse(CountStr, out var count); return count; }
        }
    }
}
