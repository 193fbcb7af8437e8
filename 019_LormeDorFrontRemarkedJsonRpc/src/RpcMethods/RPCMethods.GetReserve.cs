/*
 * Reads one reserve by id and maps it to the reply shape: a status label, table ids, a reminder
 * flag, and a guest block built from the reserve's client with phones, emails and one card.
 * Numbers, durations and dates go out as ToString text, so their format follows the terminal's
 * culture. There is no try/catch, so an exception from the lookup or from a reserve without a
 * client reaches the JSON-RPC layer unwrapped.
 */
using AustinHarris.JsonRpc;
using LormeDor.Front.Remarked.JsonRpc.RpcMethods.GetReserveLogic.GetReserveDTO;
using Resto.Front.Api;
using System;
using System.Collections.Generic;

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods
{
    internal partial class RPCMethods : JsonRpcService
    {
        [JsonRpcMethod]
        public GetReserveObjToReturn GetReserve(Guid guid)
        {

            var reserve = PluginContext.Operations.GetReserveById(guid);

            var reserveStatus = "";
            // Started maps to "come" and Closed to "cancel"; any other status, including a new
            // reserve, is "other". GetAllReservesAfter labels closed reserves differently, using
            // the arrival time to pick "come" or "cancel".
            switch (reserve.Status)
            {
                case Resto.Front.Api.Data.Brd.ReserveStatus.Started: reserveStatus = "come"; break;
                case Resto.Front.Api.Data.Brd.ReserveStatus.Closed: reserveStatus = "cancel"; break;
                default: reserveStatus = "other"; break;
            }

            List<string> tablesIds = new List<string>();
            foreach (var table in reserve.Tables)
            {
                tablesIds.Add(table.Id.ToString());
            }

            // The reminder flag goes out as the string "1" or "0", not as a boolean.
            string isRemind = "";
            if (reserve.ShouldRemind)
                isRemind = "1";
            else
                isRemind = "0";

            List<string> phones = new List<string>();
            foreach (var phone in reserve.Client.Phones)
            {
                // Phones are copied in order until one equals the literal "+70000000000". At that
                // point the whole list becomes null, which drops numbers already added: [A,
                // "+70000000000", B] yields null, not [A].
                if (phone.Value != "+70000000000")
                    phones.Add(phone.Value);
                else
                {
                    phones = null;
                    break;
                }
            }

            List<string> emails = new List<string>();
            foreach (var email in reserve.Client.Emails)
            {
                emails.Add(email.Value);
            }

            List<Card> cards = new List<Card>();
            // The guest always gets exactly one card holding the client's card number, even when
            // that number is empty or null.
            cards.Add(new Card() { CardNumber = reserve.Client.CardNumber, CardTrack = null });

            Guest guest = new Guest()
            {
                GuestId = reserve.Client.Id,
                Surname = reserve.Client.Surname,
                Name = reserve.Client.Name,
                MiddleName = null,
                Phones = phones,
                Emails = emails,
                Birthday = reserve.Client.BirthDate.ToString(),
                Gender = reserve.Client.Gender.ToString().ToLower(),
                Cards = cards
            };

            return new GetReserveObjToReturn()
            {
                ReserveId = reserve.Id.ToString(), //ID резерва.
                Date = reserve.EstimatedStartTime.ToString(), //Дата и время резервации.
                Guest = guest, //Параметры гостя
                Duration = reserve.Duration.ToString(), //Продолжительность резервации
                Number = null, //ID резервации в Remarked 
                Type = "reserve", //тип резервации
                GuestCount = reserve.GuestsCount.ToString(), //количество гостей
                Status = reserveStatus, //статус резервации
                Comment = reserve.Comment, //комментарий
                TablesIds = tablesIds, //идентификаторы столов в резервации
                IsRemind = isRemind, //напоминание пользователю включено
                CancelReason = null //Причина отмены 

            };

        }

    }
}
