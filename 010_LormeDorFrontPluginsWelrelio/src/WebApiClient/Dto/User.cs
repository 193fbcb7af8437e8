using LormeDor.Front.Plugins.Welrelio.Models;

namespace LormeDor.Front.Plugins.Welrelio.WebApiClient.Dto
{
    /// <summary>
    /// A client of the loyalty server with the account (card) bound to the phone.
    /// </summary>
    public class User
    {
        public string Name { get; set; }
        public string Phone { get; set; }
        public string AccountNumber { get; set; }
        public CardStatus Status { get; set; }
        public decimal Balance { get; set; }

        /// <summary>
        /// The code the server sent to the phone by SMS (CheckUserPhone only).
        /// </summary>
        public int SecretWord { get; set; }
    }
}
