/*
 * Relative request paths for the loyalty service. The loyaltydata paths push reference data such
 * as categories, discounts, payment types, products and remaining amounts. The loyalty paths cover
 * guest, order, transaction and certificate operations, and one path loads the cash register
 * settings.
 */
namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty
{
    public static class ApiEndpoints
    {
        public const string UpdateCategories = "loyaltydata/category/update";
        public const string UpdateDiscounts = "loyaltydata/discounts/update";
        public const string UpdatePaymentTypes = "loyaltydata/paymenttypes/update";
        public const string UpdateProducts = "loyaltydata/nomenclature/update";
        public const string UpdateRemainingAmounts = "loyaltydata/remaining-amounts/change";
        public const string PluginSettings = "cashbox/config/load";
        public const string GuestInfo = "loyalty/guest/get";
        public const string AddGuest = "loyalty/guest/add";
        public const string MakeDiscounts = "loyalty/order/update";
        public const string OrderBill = "loyalty/order/bill";
        /// <summary>
        /// The four transaction paths cover making or updating, confirming, rolling back and
        /// checking a transaction.
        /// </summary>
        public const string MakeOrUpdateTransaction = "loyalty/transaction/makeorupdate";
        public const string ConfirmTransaction = "loyalty/transaction/confirm";
        public const string RollbackTransaction = "loyalty/transaction/rollback";
        public const string CheckTransaction = "loyalty/transaction/check";
        public const string GetCertificate = "loyalty/certificate/get";
    }
}
