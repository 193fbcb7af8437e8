/*
 * Reservation-shaped DTOs whose lowercase property names have no JsonProperty attributes, so with
 * default serializer settings the JSON keys match the names as written. Guest and Card carry the
 * same fields as OrderGuest and GuestCard, but the guest id is plain text. Helpers.GetGuestInfo
 * fills a Guest of this shape for the UpdateReserve message.
 */
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using System.Collections.Generic;

namespace LormeDor.Front.DradeNo.JsonRpc.SendingRequests.DTOs
{
    public class ReservePart
    {
        public string guid { get; set; }
        public string reserveGUID { get; set; }
        public string date { get; set; }
        public string number { get; set; }
        public string total { get; set; }
        public Guest guest { get; set; }
        public List<Item> items { get; set; }
    }

    /// <summary>
    /// Same fields as OrderItem, with each key named directly by its property.
    /// </summary>
    public class Item
    {
        public string guid { get; set; }
        public string name { get; set; }
        public string count { get; set; }
        public string price { get; set; }
        public string discount { get; set; }
        public string cost { get; set; }
    }

    public class Guest
    {
        public string guid { get; set; }
        public string surname { get; set; }
        public string name { get; set; }
        public string middleName { get; set; }
        public List<string> phones { get; set; }
        public List<string> emails { get; set; }
        public string birthday { get; set; }
        public string gender { get; set; }
        public List<Card> cards { get; set; }
    }

    public class Card
    {
        public string cardNumber { get; set; }
        public string cardTrack { get; set; }

    }
}
