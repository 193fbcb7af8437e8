/*
 * Customer record returned by the customer endpoint and parsed in GetClientById. JsonProperty
 * attributes map API names such as Oid, Phone2, BirthDay, FavFuel and Bonuses to these property
 * names, and Sex is read from its enum name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LormeDor.Front.Plugins.AzsLoyalty.WebApiClient.Dto
{
    public class ApiClient
    {
        [JsonProperty("Oid")]
        public Guid? Id { get; set; }
        public string Code { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Phone { get; set; }

        [JsonProperty("Phone2")]
        public string SecondaryPhone { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// BirthDate is a non-nullable DateTime, so a null BirthDay in the JSON makes
        /// deserialization fail.
        /// </summary>
        [JsonProperty("BirthDay")] 
        public DateTime BirthDate { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public Sex Sex { get; set; }

        [JsonProperty("FavFuel")] 
        public string FavouriteFuelCode { get; set; }

        public string ScreenInfo { get; set; }

        public string PrintInfo { get; set; }

        public List<ApiNetAccount> NetAccounts { get; set; }

        [JsonProperty("Bonuses")]
        public List<ApiWallet> BonusWallets { get; set; }
    }
}
