/*
 * Plain settable snapshot of an order's totals, timing, priority, numbering and links; nothing
 * here ties back to a live order, so values stay as last set.
 */
using System;

namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.Dto
{
    public class OrderCopy
    {
        public decimal FullSum { get; set; }
        public int CookingPriority { get; set; }
        public bool IsTopCookingPriority { get; set; }
        public bool WasPrepaid { get; set; }
        /// <summary>
        /// The nullable fields can hold no value, while OpenTime and Id are value types that
        /// default to DateTime.MinValue and Guid.Empty if never set.
        /// </summary>
        public DateTime? PricingTime { get; set; }
        public string OriginName { get; set; }
        public int EstimatedGuestsCount { get; set; }
        public decimal ProcessedPaymentsSum { get; set; }
        public bool IsBanquetOrder { get; set; }
        public string TabName { get; set; }
        public int Number { get; set; }
        public int? FiscalChequeNumber { get; set; }
        public DateTime? CloseTime { get; set; }
        public DateTime? BillTime { get; set; }
        public DateTime OpenTime { get; set; }
        public decimal ResultSum { get; set; }
        public Guid? StornedOrderId { get; set; }
        public Guid Id { get; set; }
    }
}
