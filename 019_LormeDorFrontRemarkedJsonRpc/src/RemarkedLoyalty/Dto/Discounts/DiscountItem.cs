using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Discounts
{
    /// <summary>
    /// Тип скидки.
    /// </summary>
    public class DiscountItem
    {
        /// <summary>
        /// A plain snapshot of the discount type. The Id is converted to its default Guid string
        /// form, for example "3f2504e0-4f89-11d3-9a0c-0305e82c3301". Later changes to the type are
        /// not reflected here.
        /// </summary>
        public DiscountItem(IDiscountType discountType)
        {
            Id = discountType.Id.ToString();
            Name = discountType.Name;
            Deleted = discountType.Deleted;
            IsActive = discountType.IsActive;
            IsAutomatic = discountType.IsAutomatic;
            CanApplyManually = discountType.CanApplyManually;
            CanApplyByCardNumber = discountType.CanApplyByCardNumber;
            DiscountByFlexibleSum = discountType.DiscountByFlexibleSum;
            CanApplyByDiscountCard = discountType.CanApplyByDiscountCard;
            CanApplySelectively = discountType.CanApplySelectively;
        }

        /// <summary>
        /// Код типа скидки.
        /// </summary>
        [JsonProperty("guid")]
        public string Id { get; set; }

        /// <summary>
        /// Наименование типа скидки.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Удален ли тип скиды?
        /// </summary>
        [JsonProperty("deleted")]
        public bool Deleted { get; set; }

        /// <summary>
        /// Активен ли тип скидки?
        /// </summary>
        [JsonProperty("isActive")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Применяется ли тип скидки автоматически?
        /// </summary>
        [JsonProperty("isAutomatic")]
        public bool IsAutomatic { get; set; }

        /// <summary>
        /// Может ли быть применена скидка данного типа вручную?
        /// </summary>
        [JsonProperty("canApplyManually")]
        public bool CanApplyManually { get; set; }

        /// <summary>
        /// Может ли быть применена скидка этого типа по номеру карты?
        /// </summary>
        [JsonProperty("canApplyByCardNumber")]
        public bool CanApplyByCardNumber { get; set; }

        /// <summary>
        /// Плавающая ли скидка?
        /// </summary>
        [JsonProperty("discountByFlexibleSum")]
        public bool DiscountByFlexibleSum { get; set; }

        /// <summary>
        /// Может ли быть применена скидка этого типа по кнопке скидочной карты?
        /// </summary>
        [JsonProperty("canApplyByDiscountCard")]
        public bool CanApplyByDiscountCard { get; set; }

        /// <summary>
        /// Может ли быть применена скидка данного типа к выбранному блюду?
        /// </summary>
        [JsonProperty("canApplySelectively")]
        public bool CanApplySelectively { get; set; }

        /// <summary>
        /// Uses the same mapping as DiscountRequest's constructor, so every discount type known to
        /// the front is returned, including deleted and inactive ones. The order follows
        /// GetDiscountTypes.
        /// </summary>
        public static List<DiscountItem> GetDiscountItems()
        {
            return PluginContext.Operations.GetDiscountTypes().Select(d => new DiscountItem(d)).ToList();
        }
    }
}
