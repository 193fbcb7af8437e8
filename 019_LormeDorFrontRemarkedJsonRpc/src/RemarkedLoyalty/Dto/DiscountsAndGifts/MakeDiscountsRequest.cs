/*
 * Reuses the transaction request shape for the discount calculation call; the only difference is
 * that the constructor clears WithdrawBonuses.
 */
using LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic.SetOrderDTO;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Transaction;
using Resto.Front.Api;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.DiscountsAndGifts
{
    public class MakeDiscountsRequest : MakeOrUpdateTransactionRequest
    {
        public MakeDiscountsRequest()
        {
            // This runs after the base constructor, so it replaces any WithdrawBonuses value the
            // base set with null.
            WithdrawBonuses = null;
        }
    }
}
