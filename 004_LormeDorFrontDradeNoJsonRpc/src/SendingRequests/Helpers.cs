/*
 * Converts the client of a reservation into the Guest DTO sent inside UpdateReserve messages. A
 * gender other than Male or Female becomes an empty string, and middle name and card track are
 * always empty. The single card entry is added even when the client has no card number. Phones and
 * emails are copied value by value, in the order the client lists them.
 */
using LormeDor.Front.DradeNo.JsonRpc.Cache.DTOs;
using LormeDor.Front.DradeNo.JsonRpc.SendingRequests.DTOs;
using Resto.Front.Api;

namespace LormeDor.Front.DradeNo.JsonRpc.SendingRequests
{
    public static class Helpers
    {
        public static Guest GetGuestInfo(Reserve handledReserveation)
        {
            string gender = "";
            switch (handledReserveation.Client.Gender)
            {
                case Resto.Front.Api.Data.Brd.Gender.Male:
                    gender = "male";
                    break;
                case Resto.Front.Api.Data.Brd.Gender.Female:
                    gender = "female";
                    break;
            }

            var cardNumber = handledReserveation.Client.CardNumber;
            var cardsList = new System.Collections.Generic.List<Card>();
            // Exactly one card is always listed, carrying whatever CardNumber holds.
            cardsList.Add(new Card() { cardNumber = cardNumber, cardTrack = "" });
            var phones = new System.Collections.Generic.List<string>();
            foreach (var item in handledReserveation.Client.Phones)
            {
                phones.Add(item.Value);
            }
            var emails = new System.Collections.Generic.List<string>();
            foreach (var item in handledReserveation.Client.Emails)
            {
                emails.Add(item.Value);
            }

            var guestObj = new Guest()
            {
                guid = handledReserveation.Client.Id.ToString(),
                surname = handledReserveation.Client.Surname,
                name = handledReserveation.Client.Name,
                middleName = "",

                phones = phones,
                emails = emails,
                birthday = handledReserveation.Client.BirthDate.ToString(),
                gender = gender,
                cards = cardsList
            };
            return guestObj;
        }
    }
}
