/*
 * Describes an order sent as JSON. It holds loose dishes, each with an optional size and simple or
 * grouped modifiers, and packages whose groups each carry one dish. The order also holds the
 * guest, origin, dine-in flag, receipt delivery method, payments and transaction data.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.JsonRPC.DTO
{
    /// <summary>
    /// The two modifier classes have no JsonProperty attributes, so their members are written under
    /// their own property names.
    /// </summary>
    public class NewOrderRequestGroupModifier
    {
        public Guid GroupId { get; set; }
        public Guid ProductId { get; set; }
        public int Amount { get; set; }
    }

    public class NewOrderRequestProductModifier
    {
        public int Amount { get; set; }
        public Guid ProductId { get; set; }
    }

    public class NewOrderRequestPackageGroup {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("dish")]
        public NewOrderRequestDish Dish { get; set; }
    }

    public class NewOrderRequestPackage {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        /// <summary>
        /// Each group holds a single dish, so a package nests the same dish shape that loose dishes
        /// use.
        /// </summary>
        [JsonProperty("groups")]
        public NewOrderRequestPackageGroup[] Groups { get; set; }
        [JsonProperty("meta")]
        public Dictionary<string, string> Meta { get; set; }
        [JsonProperty("amount")]
        public int Amount { get; set; }
    }

    public class NewOrderRequestDish
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("amount")]
        public int Amount { get; set; }
        /// <summary>
        /// Null when the dish is ordered without a size.
        /// </summary>
        [JsonProperty("size")]
        public Guid? Size { get; set; }
        [JsonProperty("simpleModifiers")]
        public NewOrderRequestProductModifier[] SimpleModifiers { get; set; }
        [JsonProperty("groupModifiers")]
        public NewOrderRequestGroupModifier[] GroupModifiers { get; set; }
    }

    public class NewOrderRequest
    {
        [JsonProperty("originId")]
        public Guid? OriginId { get; set; }
        [JsonProperty("guestId")]
        public string GuestId { get; set; }
        /// <summary>
        /// Dishes and DishPackages are public fields that start as empty arrays, so a payload
        /// without these keys leaves an empty array instead of null.
        /// </summary>
        [JsonProperty("dishes")]
        public NewOrderRequestDish[] Dishes = new NewOrderRequestDish[0];
        [JsonProperty("packages")]
        public NewOrderRequestPackage[] DishPackages = new NewOrderRequestPackage[0];
        [JsonProperty("inside")]
        public bool Inside { get; set; }
        [JsonProperty("receiptDeliveryMethod")]
        public string ReceiptDeliveryMethod { get; set; }
        [JsonProperty("payments")]
        public Dictionary<string, int> Payments { get; set; }
        [JsonProperty("transactionData")]
        public Dictionary<string, object> TransactionData { get; set; }
        [JsonProperty("paidOnKiosk")]
        public bool PaidOnKiosk { get; set; }
    }
}
