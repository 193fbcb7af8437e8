using System;
using System.Collections.Generic;
using System.Linq;
using LormeDor.Plugin.Back.SmartKiosk.Enums;
using Newtonsoft.Json;

// The kiosk JSON-RPC messages (requests, answers) and the TRN API's data, written from their callers in 008; the
// shapes 015 (the older version) has are joined from there (015 JsonRPC/DTO, JsonRPC/WebSocket/Dto).
namespace LormeDor.Plugin.Front.SmartKiosk.DTOs
{
    /// <summary>
    /// Fields missing from the JSON keep these defaults. Wallet has no default and stays null when
    /// "wallet" is absent.
    /// </summary>
    public class GuestIdentificationResult
    {
        [JsonProperty("guestId")]
        public string Id { get; set; } = null;
        [JsonProperty("guestName")]
        public string Name { get; set; } = null;
        [JsonProperty("lockCode")]
        public string LockCode { get; set; } = null;
        [JsonProperty("pointsEnabled")]
        public bool PointsEnabled { get; set; } = false;
        [JsonProperty("wallet")]
        public Wallet Wallet { get; set; }
    }

    public class Wallet
    {
        [JsonProperty("balance")]
        public int Balance { get; set; }
    }

    public class PaymentHoldResult
    {
        [JsonProperty("paymentSystemKey")]
        public string PaymentSystemKey { get; set; }
        [JsonProperty("approvedSum")]
        public int ApprovedSum { get; set; }
        [JsonProperty("receipt")]
        public Receipt Receipt { get; set; }
    }

    public class Receipt
    {
        [JsonProperty("template")]
        public string Template { get; set; }
        /// <summary>
        /// Null when the JSON has no "arguments".
        /// </summary>
        [JsonProperty("arguments")]
        public Dictionary<string, string> Arguments { get; set; }
    }

    public class AuthHoldResult
    {
        [JsonProperty("paymentSystemKey")]
        public string PaymentSystemKey { get; set; }
        [JsonProperty("points")]
        public int Points { get; set; }
        [JsonProperty("pointsEquiv")]
        public int PointsEquiv { get; set; }
        [JsonProperty("paymentTypeId")]
        public string PaymentTypeId { get; set; }
    }

    /// <summary>What another plugin's "calculate" answers; handed to the kiosk as it came.</summary>
    public class CalculateResult : Dictionary<string, object> { }

    /// <summary>What another plugin's "checkin" answers; handed to the kiosk as it came.</summary>
    public class CheckinResult : Dictionary<string, object> { }

    /// <summary>What another plugin's "calculateAndHold" answers; handed to the kiosk as it came.</summary>
    public class CalculateAndHoldResult : Dictionary<string, object> { }

    /// <summary>
    /// The numbers are the wire values. No member is 0, so an unset or zero value matches neither
    /// CARD nor PHONE.
    /// </summary>
    public enum IdentifierType
    {
        CARD = 1,
        PHONE = 2
    }

    /// <summary>JSON-RPC error codes of notifyOnReady.</summary>
    public enum ErrorStatus
    {
        /// <summary>
        /// These numbers go out as JSON-RPC error codes, so renumbering them changes what the kiosk
        /// receives.
        /// </summary>
        NotifyOnReadyError = 3101,
        NotifyOnReadyIncorrectMethod = 3102,
        NotifyOnReadyInvalidMethod = 3103
    }

    /// <summary>The answer to Authorize: this plugin's version, whether every cash session is open, the mode.</summary>
    public class AuthResponse
    {
        /// <summary>
        /// Patch comes from Version.Build and Revision from Version.MinorRevision, the low 16 bits
        /// of Revision. For example, 1.2.3.65540 gives Patch 3 and Revision 4, and new Version(2,
        /// 3) gives -1 for both. A null version throws here.
        /// </summary>
        public AuthResponse(Version version, bool sessionState, WorkingState workingMode)
        {
            Major = version.Major;
            Minor = version.Minor;
            Patch = version.Build;
            Revision = version.MinorRevision;
            SessionState = sessionState;
            WorkingMode = workingMode;
        }

        public int Major { get; }
        public int Minor { get; }
        public int Patch { get; }
        public int Revision { get; }
        public bool SessionState { get; }
        public WorkingState WorkingMode { get; }
    }

    /// <summary>The kiosk's basket: single dishes and dish packages (combos).</summary>
    public class BasketContent
    {
        [JsonProperty("dishes")]
        public List<NewOrderRequestDish> Dishes { get; set; } = new List<NewOrderRequestDish>();
        [JsonProperty("dishPackages")]
        public List<NewOrderRequestPackage> DishPackages { get; set; } = new List<NewOrderRequestPackage>();
    }

    public class OrderParams
    {
        [JsonProperty("customerId")]
        public Guid? CustomerId { get; set; }
        /// <summary>True: eaten inside (the kiosk's table and order type); false: takeaway.</summary>
        [JsonProperty("inside")]
        public bool Inside { get; set; }
    }

    /// <summary>The basket as the order holds it after SubmitBasket, with the order number.</summary>
    public class SubmitBasketResponse
    {
        public SubmitBasketResponse(BasketContent basket, string number, bool printNumber, string revision)
        {
            Basket = basket;
            Number = number;
            PrintNumber = printNumber;
            Revision = revision;
        }

        [JsonProperty("basket")]
        public BasketContent Basket { get; }
        [JsonProperty("number")]
        public string Number { get; }
        [JsonProperty("printNumber")]
        public bool PrintNumber { get; }
        [JsonProperty("revision")]
        public string Revision { get; }
    }

    public class OrderInfoResponse
    {
        public OrderInfoResponse(string number, bool requiresProduction, List<object> additionalInfo)
        {
            Number = number;
            RequiresProduction = requiresProduction;
            // A null list becomes empty, so AdditionalInfo is never null here.
            AdditionalInfo = additionalInfo ?? new List<object>();
        }

        public string Number { get; }
        [JsonProperty("requiresProduction")]
        public bool RequiresProduction { get; }
        public List<object> AdditionalInfo { get; }
    }

    public class CreateOrderResponse
    {
        public int Number { get; set; }
        [JsonProperty("requiresProduction")]
        public bool RequiresProduction { get; set; }
        public List<object> AdditionalInfo { get; set; } = new List<object>();
    }

    /// <summary>
    /// A dish of the basket. Id is the kiosk's own line id, RemoteItemId the order item it became. Two dishes are
    /// equal when they are the same product, size and amount with the same modifiers (ids and sums aside).
    /// </summary>
    public class NewOrderRequestDish
    {
        /// <summary>
        /// Used when deserializing. The list initializers below then give empty modifier lists when
        /// the JSON leaves them out.
        /// </summary>
        public NewOrderRequestDish() { }

        public NewOrderRequestDish(Guid baseItemId, Guid? id, Guid? size, decimal amount, decimal sum,
            List<NewOrderRequestProductModifier> simpleModifiers, List<NewOrderRequestGroupModifier> groupModifiers)
        {
            BaseItemId = baseItemId;
            Id = id;
            Size = size;
            Amount = amount;
            Sum = sum;
            // Null lists become empty so Equals can enumerate them without a check.
            SimpleModifiers = simpleModifiers ?? new List<NewOrderRequestProductModifier>();
            GroupModifiers = groupModifiers ?? new List<NewOrderRequestGroupModifier>();
        }

        [JsonProperty("baseItemId")]
        public Guid BaseItemId { get; set; }
        [JsonProperty("id")]
        public Guid? Id { get; set; }
        [JsonProperty("remoteItemId")]
        public Guid? RemoteItemId { get; set; }
        [JsonProperty("size")]
        public Guid? Size { get; set; }
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        [JsonProperty("sum")]
        public decimal Sum { get; set; }
        [JsonProperty("simpleModifiers")]
        public List<NewOrderRequestProductModifier> SimpleModifiers { get; set; } = new List<NewOrderRequestProductModifier>();
        [JsonProperty("groupModifiers")]
        public List<NewOrderRequestGroupModifier> GroupModifiers { get; set; } = new List<NewOrderRequestGroupModifier>();

        /// <summary>
        /// Size matches only when both are null or both hold the same Guid. Amount compares by
        /// value, so 1.0 equals 1.00. Modifiers compare as sorted keys: [A×1, B×2] equals [B×2,
        /// A×1], but [A×1, A×1] differs from [A×2]. Id, RemoteItemId, Sum and each modifier's sum
        /// and remote id take no part.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is NewOrderRequestDish other
            && BaseItemId == other.BaseItemId && Size == other.Size && Amount == other.Amount
            && Keys(SimpleModifiers.Select(m => (Guid?)null), SimpleModifiers.Select(m => m.ProductId), SimpleModifiers.Select(m => m.Amount))
                .SequenceEqual(Keys(other.SimpleModifiers.Select(m => (Guid?)null), other.SimpleModifiers.Select(m => m.ProductId), other.SimpleModifiers.Select(m => m.Amount)))
            && Keys(GroupModifiers.Select(m => (Guid?)m.GroupId), GroupModifiers.Select(m => m.ProductId), GroupModifiers.Select(m => m.Amount))
                .SequenceEqual(Keys(other.GroupModifiers.Select(m => (Guid?)m.GroupId), other.GroupModifiers.Select(m => m.ProductId), other.GroupModifiers.Select(m => m.Amount)));

        /// <summary>
        /// Built only from fields Equals also compares, so equal dishes hash alike. Dishes that
        /// differ only in size or modifiers share a hash.
        /// </summary>
        public override int GetHashCode() => BaseItemId.GetHashCode() ^ Amount.GetHashCode();

        /// <summary>
        /// Gives one "group/product/amount" string per modifier. Simple modifiers pass a null
        /// group, so their keys start with "/", as in "/{product}/2". All three sequences come from
        /// the same list, so Zip drops nothing.
        /// </summary>
        private static IEnumerable<string> Keys(IEnumerable<Guid?> groups, IEnumerable<Guid> products, IEnumerable<int> amounts) =>
            groups.Zip(products, (g, p) => $"{g}/{p}").Zip(amounts, (k, a) => $"{k}/{a}").OrderBy(k => k);
    }

    public class NewOrderRequestProductModifier
    {
        public NewOrderRequestProductModifier() { }

        /// <summary>
        /// Parameter order is (remote id, amount, sum, product), unlike the group modifier's
        /// constructor. RemoteItemId is always set by this constructor.
        /// </summary>
        public NewOrderRequestProductModifier(Guid remoteId, int amount, decimal sum, Guid productId)
        {
            RemoteItemId = remoteId;
            Amount = amount;
            Sum = sum;
            ProductId = productId;
        }

        [JsonProperty("remoteItemId")]
        public Guid? RemoteItemId { get; set; }
        [JsonProperty("productId")]
        public Guid ProductId { get; set; }
        [JsonProperty("amount")]
        public int Amount { get; set; }
        [JsonProperty("sum")]
        public decimal Sum { get; set; }
    }

    public class NewOrderRequestGroupModifier
    {
        public NewOrderRequestGroupModifier() { }

        /// <summary>
        /// Parameter order is (remote id, group, product, amount, sum). Positional calls must not
        /// mix it up with the simple modifier's order.
        /// </summary>
        public NewOrderRequestGroupModifier(Guid remoteId, Guid groupId, Guid productId, int amount, decimal sum)
        {
            RemoteItemId = remoteId;
            GroupId = groupId;
            ProductId = productId;
            Amount = amount;
            Sum = sum;
        }

        [JsonProperty("remoteItemId")]
        public Guid? RemoteItemId { get; set; }
        [JsonProperty("groupId")]
        public Guid GroupId { get; set; }
        [JsonProperty("productId")]
        public Guid ProductId { get; set; }
        [JsonProperty("amount")]
        public int Amount { get; set; }
        [JsonProperty("sum")]
        public decimal Sum { get; set; }
    }

    /// <summary>A dish package (combo) of the basket: Id is the package (its main course), RemoteId the order's combo.</summary>
    public class NewOrderRequestPackage
    {
        public NewOrderRequestPackage() { }

        /// <summary>
        /// Groups and Meta are stored as given, so a null here replaces the empty default. The dish
        /// constructor does not do this.
        /// </summary>
        public NewOrderRequestPackage(Guid? remoteId, Guid id, Guid baseItemId, List<NewOrderRequestPackageGroup> groups,
            Dictionary<string, string> meta, int amount)
        {
            RemoteId = remoteId;
            Id = id;
            BaseItemId = baseItemId;
            Groups = groups;
            Meta = meta;
            Amount = amount;
        }

        [JsonProperty("remoteId")]
        public Guid? RemoteId { get; set; }
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("baseItemId")]
        public Guid BaseItemId { get; set; }
        [JsonProperty("groups")]
        public List<NewOrderRequestPackageGroup> Groups { get; set; } = new List<NewOrderRequestPackageGroup>();
        [JsonProperty("meta")]
        public Dictionary<string, string> Meta { get; set; }
        /// <summary>
        /// A package without "amount" in the JSON counts as one.
        /// </summary>
        [JsonProperty("amount")]
        public int Amount { get; set; } = 1;
    }

    public class NewOrderRequestPackageGroup
    {
        public NewOrderRequestPackageGroup() { }

        public NewOrderRequestPackageGroup(Guid id, NewOrderRequestDish dish)
        {
            Id = id;
            Dish = dish;
        }

        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("dish")]
        public NewOrderRequestDish Dish { get; set; }
    }

    /// <summary>An order's combo as SubmitBasket reads it back: the order item id by combo group id.</summary>
    public class NewOrderBasketCombo
    {
        /// <summary>
        /// The dictionary is kept by reference, not copied.
        /// </summary>
        public NewOrderBasketCombo(Guid itemId, Guid sourceActionId, Guid programId, string name, int amount, decimal price,
            Guid guestId, IReadOnlyDictionary<Guid, Guid> orderRootItemsByGroups)
        {
            ItemId = itemId;
            SourceActionId = sourceActionId;
            ProgramId = programId;
            Name = name;
            Amount = amount;
            Price = price;
            GuestId = guestId;
            OrderRootItemsByGroups = orderRootItemsByGroups;
        }

        public Guid ItemId { get; }
        public Guid SourceActionId { get; }
        public Guid ProgramId { get; }
        public string Name { get; }
        public int Amount { get; }
        public decimal Price { get; }
        public Guid GuestId { get; }
        public IReadOnlyDictionary<Guid, Guid> OrderRootItemsByGroups { get; }
    }

    internal class GetDishResult
    {
        [JsonProperty("dish")]
        public DishResult Dish { get; set; }
        [JsonProperty("product")]
        public Menu.MenuProductFull Product { get; set; }
    }

    public class DishResult
    {
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        [JsonProperty("readonly")]
        public bool Readonly { get; set; }
    }

    // The TRN cloud API's data (joined from 015 JsonRPC/DTO/TRN*.cs, TokenResponse.cs).
    public class TRNNomenclatureInfo
    {
        [JsonProperty("groups")]
        public TRNNomenclatureGroup[] Groups { get; set; } = new TRNNomenclatureGroup[0];
    }

    public class TRNNomenclatureGroup
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("seoDescription")]
        public string SeoDescription { get; set; }
    }

    public class TRNPackageInfo
    {
        /// <summary>
        /// No default: this is null when the reply lacks "comboSpecifications".
        /// </summary>
        [JsonProperty("comboSpecifications")]
        public PackageSpecification[] Specifications { get; set; }
    }

    public class PackageSpecification
    {
        [JsonProperty("sourceActionId")]
        public Guid SourceActionId { get; set; }
        [JsonProperty("categoryId")]
        public Guid? CategoryId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("priceModificationType")]
        public int PriceModificationType { get; set; }
        [JsonProperty("priceModification")]
        public decimal PriceModification { get; set; }
        /// <summary>
        /// Null when the JSON has no "groups". Products below instead default to an empty array.
        /// </summary>
        [JsonProperty("groups")]
        public PackageGroup[] Groups { get; set; }
    }

    public class PackageGroup
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("isMainGroup")]
        public bool IsMainGroup { get; set; }
        [JsonProperty("products")]
        public PackageGroupProduct[] Products { get; set; } = new PackageGroupProduct[0];
    }

    public class PackageGroupProduct
    {
        [JsonProperty("productId")]
        public Guid ProductId { get; set; }
        [JsonProperty("sizeId")]
        public Guid? SizeId { get; set; }
        [JsonProperty("priceModificationAmount")]
        public decimal? PriceModificationAmount { get; set; }
    }

    /// <summary>
    /// An integer outside 0–2 cast to this type gives an unnamed value that no member matches.
    /// </summary>
    public enum PriceModificationType
    {
        Ignore = 0,
        Fix = 1,
        Increase = 2
    }

    public class TokenResponse
    {
        [JsonProperty("token")]
        public string Token { get; set; }
    }

    public class TRNErr
    {
        [JsonProperty("errorDescription")]
        public string Err { get; set; }
    }
}
