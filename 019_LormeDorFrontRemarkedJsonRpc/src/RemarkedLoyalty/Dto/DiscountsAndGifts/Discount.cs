using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.DiscountsAndGifts
{
    using Dto = LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dtos.ShowCustomInfo.ShowInfo;

    /// <summary>
    /// Скидка.
    /// </summary>
    public class Discount
    {
        /// <summary>
        /// DiscountId is serialized as "guid" and DiscountSum as "sum".
        /// </summary>
        public Discount(string discountId, decimal discountSum)
        {
            DiscountId = discountId;
            DiscountSum = discountSum;
        }

        /// <summary>
        /// Код системы скидок.
        /// </summary>
        [JsonProperty("guid")]
        public string DiscountId { get; set; }

        /// <summary>
        /// Размер скидки.
        /// </summary>
        [JsonProperty("sum")]
        public decimal DiscountSum { get; set; }
    }

    /// <summary>
    /// Ответ на запрос <see cref="MakeDiscountsRequest"/>.
    /// </summary>
    public class MakeDiscountsResponse
    {
        /// <summary>
        /// Заказ с учетом скидок и акций.
        /// </summary>
        [JsonProperty("order")]
        public OrderResponse Order { get; set; }

        /// <summary>
        /// Ограничение по списанию бонусов.
        /// </summary>
        [JsonProperty("withdraw_bonus_limit")]
        public int WithdrawBonusLimit { get; set; }

        /// <summary>
        /// Информация о акциях.
        /// </summary>
        [JsonProperty("show_info")]
        public Dto ShowInfo { get; set; }
    }

    /// <summary>
    /// Заказ с учетом скидок и акций.
    /// </summary>
    public class OrderResponse
    {
        /// <summary>
        /// Размер скидки с дробной частью.
        /// </summary>
        [JsonProperty("discount_sum")]
        public string DiscountSumStr { get; set; }

        /// <summary>
        /// Размер скидки без учета дробной части.
        /// </summary>
        public int? DiscountSum
        {
            // The JSON value is a string and may carry a fractional part, which is dropped:
            // "150" and "150.50" give 150, while null or "" give 0. The result
            // is therefore never null despite the nullable type.
            get
            {
                // The parse outcome is ignored, so a failed parse shows up only as 0.
                decimal.TryParse(DiscountSumStr, NumberStyles.Number, CultureInfo.InvariantCulture, out var discountSumDec);
                return (int)decimal.Truncate(discountSumDec);
            }
        }

        /// <summary>
        /// Привязанные и успешно примененные промокоды.
        /// </summary>
        [JsonProperty("promocodes")]
        public List<string> Promocodes { get; set; }

        /// <summary>
        /// Статус промокода.
        /// </summary>
        [JsonProperty("promocode_status")]
        public PromocodeStatus PromocodeStatus { get; set; }

        /// <summary>
        /// Примененные в заказе блюда с учетом скидок.
        /// </summary>
        [JsonProperty("items")]
        public List<LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic.SetOrderDTO.Item> Items { get; set; }
    }
}
