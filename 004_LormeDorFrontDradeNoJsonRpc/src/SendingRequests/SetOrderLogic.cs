/*
 * Sends one SetOrder message describing an order's tables, status, times, total and items, plus
 * the guest when a reserve is given. SetOrder takes item lines from ItemConverter and table ids
 * from the order, fills the SetOrder DTO, and sends it through the shared WebSocketClient. Its
 * private GetGuestInfo mirrors Helpers.GetGuestInfo but builds an OrderGuest, and it uses null
 * where that helper uses empty strings.
 */
using System;
using System.Collections.Generic;
using LormeDor.Front.DradeNo.JsonRpc.SendingRequests.DTOs;
using Resto.Front.Api.Data.Orders;

namespace LormeDor.Front.DradeNo.JsonRpc.SendingRequests
{
    public class SetOrderLogic
    {
        public static void SetOrder(IOrder order, Resto.Front.Api.Data.Brd.IReserve reserve)
        {
            // reserve may be null; in that case the guest goes out as null and ReserveId is null
            // too.
            var guestcard = reserve != null ? GetGuestInfo(reserve) : null;

            var orderItemList = new List<OrderItem>();

            var itemConv = new ItemConverter(order);
            // The converter's ResultList replaces the empty list created above and becomes the
            // message's item lines.
            orderItemList = itemConv.ResultList;

            var tablesIds = new List<string>();

            foreach (var item in order.Tables)
            {
                tablesIds.Add(item.Id.ToString());
            }

            var orderRequestToSend = new SetOrder
            {
                TablesIds = tablesIds,
                OrderId = order.Id.ToString(),
                Status = order.Status,
                ReserveId = reserve?.Id,
                OrderOpenTime = order.OpenTime.ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                Date = order.CloseTime.HasValue ? order.CloseTime.Value.ToString("yyyy-MM-ddTHH:mm:sszzzz") : DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                CloseTime = order.CloseTime?.ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                Number = order.Number.ToString(),
                Total = order.ResultSum.ToString(),
                Guest = guestcard,
                Items = orderItemList
            };
            var orderRequest = new RpcRequestConstructor<SetOrder>("SetOrder", orderRequestToSend);
            WebSocketClient.GetInstance().SendAndLog("SetOrder", orderRequest.ResultRequest);
        }
        /// <summary>
        /// Unlike Helpers.GetGuestInfo, an unknown gender, the middle name and the card track are
        /// null here rather than empty strings, and the guest id stays a Guid.
        /// </summary>
        private static OrderGuest GetGuestInfo(Resto.Front.Api.Data.Brd.IReserve handledReserveation)
        {
            string gender = null;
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
            var cardsList = new List<GuestCard>();
            // A single card is always listed, whatever CardNumber holds.
            cardsList.Add(new GuestCard() { CardNumber = cardNumber, CardTrack = null });
            var phones = new List<string>();
            foreach (var item in handledReserveation.Client.Phones)
            {
                phones.Add(item.Value);
            }
            var emails = new List<string>();
            foreach (var item in handledReserveation.Client.Emails)
            {
                emails.Add(item.Value);
            }

            var guestObj = new OrderGuest()
            {
                GuestId = handledReserveation.Client.Id,
                Surname = handledReserveation.Client.Surname,
                Name = handledReserveation.Client.Name,
                MiddleName = null,

                Phones = phones,
                Emails = emails,
                Birthday = handledReserveation.Client.BirthDate.ToString(),
                Gender = gender,
                Cards = cardsList
            };
            return guestObj;
        }
    }
}
