/*
 * Converts between front reserve clients and the Guest model. GetGuestInfo builds a Guest from a
 * reserve's client. GetOrCreateClient resolves a Guest to a front client, first by id, then by
 * each phone in turn, and otherwise creates and commits a new client through the given edit
 * session and credentials. The created client is read back by its new id, so the returned object
 * reflects the committed state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeDor.Front.Remarked.JsonRpc.RpcMethods;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;

namespace LormeDor.Front.Remarked.JsonRpc.Helpers
{
    internal class GuestHelper
    {
        /// <summary>
        /// Returns null when the reserve has no client.
        /// </summary>
        internal static Guest GetGuestInfo(IReserve handledReserveation)
        {
            //извлекаем информацию о клиенте
            if (handledReserveation.Client == null)
                return null;
            // Any gender other than male or female maps to null.
            var guestGender = handledReserveation.Client.Gender switch
            {
                Gender.Male => "male",
                Gender.Female => "female",
                _ => null
            };
            var cardNumber = handledReserveation.Client.CardNumber;
            // Always holds exactly one card entry, even when the client's card number is null.
            var guestCard = new List<Card>
            {
                new ()
                {
                    CardNumber = cardNumber,
                    CardTrack = null
                }
            };

            var phones = new List<string>();
            foreach (var phone in handledReserveation.Client.Phones)
            {
                phones.Add(phone.Value);
            }

            var emails = new List<string>();
            foreach (var email in handledReserveation.Client.Emails)
            {
                emails.Add(email.Value);
            }

            var strTablesId = new List<string>();
            foreach (var dinnerTable in handledReserveation.Tables)
            {
                strTablesId.Add(dinnerTable.Id.ToString());
            }
            
            // Middle name is always left null.
            return new Guest()
            {
                GuestId = handledReserveation.Client.Id,
                Surname = handledReserveation.Client.Surname,
                Name = handledReserveation.Client.Name,
                MiddleName = null,
                Phones = phones,
                Emails = emails,
                Birthday = handledReserveation.Client.BirthDate.ToString(),
                Gender = guestGender,
                Cards = guestCard
            };
        }


        internal static IClient GetOrCreateClient(Guest guest, IEditSession editSession, ICredentials credentials)
        {
            //поиск клиента по GUID
            var client = guest.GuestId == null
                ? null
                : PluginContext.Operations.TryGetClientById((Guid) guest.GuestId);
            //если GUID не задан, или клиент не найден - поиск по телефонам
            foreach (var phone in guest.Phones ?? new List<string>())
            {
                // The first phone that finds a client wins. Later phones are skipped by this
                // check, not by leaving the loop.
                if (client == null)
                    client = PluginContext.Operations.TryGetClientByPhone(phone, credentials); 
            }

            //если клиент найден, возвращаем его
            if (client != null)
                return client;

            //все вернулось к начальной точке. По переданным данным не удалось найти клиента в системе,
            //поэтому надо создать его.
            //заполняем список телефонов нового клиента.
            bool firstPhone = true;
            List<PhoneDto> phoneDtos = null;
            // The first supplied phone is marked main and the rest are not.
            if (guest.Phones != null && guest.Phones.Count > 0)
            {
                phoneDtos = [];
                foreach (var phone in guest.Phones)
                {
                    phoneDtos.Add(new PhoneDto
                    {
                        PhoneValue = phone,
                        IsMain = firstPhone
                    });
                    firstPhone = false;
                }
            }
            else
            {
                // With no phones supplied, the new client gets a single placeholder number marked
                // main.
                phoneDtos =
                [
                    new PhoneDto
                    {
                        PhoneValue = "+70000000000",
                        IsMain = true
                    }
                ];
            }

            //заполняем список карт нового клиента.
            var cardNumber = guest.Cards?.FirstOrDefault()?.CardNumber;
            var clientId = Guid.NewGuid();
            // The display name is Name and MiddleName joined by a space, so a null MiddleName
            // leaves a trailing space ("Anna" becomes "Anna ").
            var clientStub = editSession.CreateClient(clientId,
                guest.Name + " " + guest.MiddleName,
                phoneDtos,
                cardNumber,
                DateTime.Now);
            // Surname is set only when non-empty.
            if (!string.IsNullOrEmpty(guest.Surname))
                editSession.ChangeClientSurname(guest.Surname, clientStub);


            // Commits the new client before reading it back by the id generated above.
            PluginContext.Operations.SubmitChanges(editSession, credentials);
            client = PluginContext.Operations.GetClientById(clientId);
            return client;

        }
    }
}
