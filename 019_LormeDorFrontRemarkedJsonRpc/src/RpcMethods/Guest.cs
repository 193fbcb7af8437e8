/*
 * JSON shapes for a guest with name parts, phone and email lists, birthday, gender and loyalty
 * cards, each card given by number and track.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods
{
    public class Guest
    {
        /// <summary>
        /// A null id serializes as "guid": null.
        /// </summary>
        [JsonProperty("guid")]
        public Guid? GuestId { get; set; }
		[JsonProperty("surname")]
		public string Surname { get; set; }
        [JsonProperty("name")]
		public string Name { get; set; }     
		[JsonProperty("middleName")]
		public string MiddleName { get; set; }
		[JsonProperty("phones")]
		public List<string> Phones { get; set; }
        [JsonProperty("emails")]
        public List<string> Emails { get; set; }
        /// <summary>
        /// Birthday and gender stay plain strings, and no format is applied to them here.
        /// </summary>
        [JsonProperty("birthday")]
		public string Birthday { get; set; }  
		[JsonProperty("gender")]
		public string Gender { get; set; }
        [JsonProperty("cards")]
        public List<Card> Cards { get; set; }
    }

    public class Card
    {
        [JsonProperty("cardNumber")]
        public string CardNumber { get; set; }
        [JsonProperty("cardTrack")]
        public string CardTrack { get; set; }
    }
}
