/*
 * Per-item action, serialized through EnumMember as "add", "delete" or "skip".
 */
using System.Runtime.Serialization;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.DiscountsAndGifts
{
    public enum OrderItemAction
    {
        [EnumMember(Value = "add")]
        Add,

        [EnumMember(Value = "delete")]
        Delete,

        [EnumMember(Value = "skip")]
        Skip,
    }
}
