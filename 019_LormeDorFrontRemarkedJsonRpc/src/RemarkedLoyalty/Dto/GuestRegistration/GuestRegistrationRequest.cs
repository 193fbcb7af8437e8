/*
 * Carries the guest registration data sent to the loyalty server. The constructor turns empty
 * optional fields into null. The NullValueHandling.Ignore attributes on surname, patronymic,
 * email, birthday and gender then leave those keys out of the JSON. Name and phone have no such
 * attribute.
 */
namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.GuestRegistration
{
    /// <summary>
    /// Запрос регистрации гостя на сервере лояльности
    /// </summary>
    public class GuestRegistrationRequest
    {
        /// <summary>
        /// Фамилия
        /// </summary>
        [Newtonsoft.Json.JsonProperty("surname", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Surname { get; set; }

        /// <summary>
        /// Имя
        /// </summary>
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Отчество
        /// </summary>
        [Newtonsoft.Json.JsonProperty("patronymic", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Patronymic { get; set; }

        /// <summary>
        /// Номер телефона
        /// </summary>
        [Newtonsoft.Json.JsonProperty("phone")]
        public string Phone { get; set; }

        /// <summary>
        /// Адрес электронной почты
        /// </summary>
        [Newtonsoft.Json.JsonProperty("email", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Email { get; set; }

        /// <summary>
        /// Дата рождения
        /// </summary>
        [Newtonsoft.Json.JsonProperty("birthday", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Birthday { get; set; }

        /// <summary>
        /// Пол
        /// </summary>
        [Newtonsoft.Json.JsonProperty("gender", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Gender { get; set; }

        /// <summary>
        /// The parameters start with phone and name, which is not the order the properties are
        /// declared in, so positional callers must follow this signature. For example, a surname of
        /// "" becomes null and the "surname" key is omitted, while an empty name stays "" and is
        /// sent as "name": "".
        /// </summary>
        public GuestRegistrationRequest(string phone, string name, string surname, string patronymic, string email, string birthday, string gender)
        {
            // Phone and name are copied unchanged, so null or empty values pass through as given.
            Phone = phone;
            Name = name;
            Surname = string.IsNullOrEmpty(surname) ? null : surname;
            Patronymic = string.IsNullOrEmpty(patronymic) ? null : patronymic;
            Email = string.IsNullOrEmpty(email) ? null : email;
            Birthday = string.IsNullOrEmpty(birthday) ? null : birthday;
            Gender = string.IsNullOrEmpty(gender) ? null : gender;
        }
    }
}
