/*
 * Transaction check result, serialized through EnumMember as "ok", "view" or "error".
 */
using System.Runtime.Serialization;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Transaction.CheckTransaction
{
    public enum CheckTransactionStatus
    {
        [EnumMember(Value = "ok")] Ok,
        [EnumMember(Value = "view")] View,
        [EnumMember(Value = "error")] Error
    }
}
