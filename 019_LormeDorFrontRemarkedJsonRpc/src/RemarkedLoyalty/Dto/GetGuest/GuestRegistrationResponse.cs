using System.Collections.Generic;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.GetGuest
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using RemarkedLoyalty.Dto.GuestRegistration;

    /// <summary>
    /// Ответ на регистрацию гостя
    /// </summary>
    public class GuestRegistrationResponse : IGuestInfo
    {
        /// <summary>
        /// Внутренний ID гостя на это сервере
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Телефон гостя, привязанный к карте
        /// </summary>
        [JsonProperty("phone")]
        public string Phone { get; set; }

        /// <summary>
        /// Email гостя, привязанный к карте
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Фамилия гостя
        /// </summary>
        [JsonProperty("surname")]
        public string Surname { get; set; }

        /// <summary>
        /// Имя гостя
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Список привязанных карт
        /// </summary>
        [JsonProperty("cards")]
        public List<string> Cards { get; set; }

        /// <summary>
        /// Список счетов
        /// </summary>
        [JsonProperty("accounts")]
        public List<Account> Accounts { get; set; }

        /// <summary>
        /// Общий баланс по всем счетам
        /// </summary>
        [JsonProperty("total_balance")]
        public int TotalBalance { get; set; }

        /// <summary>
        /// Статус регистрации
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("status")]
        public GuestRegistrationStatus GuestRegistrationStatus { get; set; }
    }
}
namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.GetGuest
{
    using Newtonsoft.Json;

    /// <summary>
    /// Счет гостя
    /// </summary>
    public class Account
    {
        /// <summary>
        /// ID счета
        /// </summary>
        [JsonProperty("account_id")]
        public string AccountId { get; set; }

        /// <summary>
        /// Название счета
        /// </summary>
        [JsonProperty("account_name")]
        public string AccountName { get; set; }

        /// <summary>
        /// Остаток по бонусному счету
        /// </summary>
        [JsonProperty("bonuses_balance")]
        public int BonusesBalance { get; set; }
    }
}
