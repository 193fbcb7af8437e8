/*
 * Certificate kinds, serialized through EnumMember as "money" or "dish".
 */
using System.Runtime.Serialization;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Certificate
{
    public enum CertificateType
    {
        [EnumMember(Value = "money")] Money,
        [EnumMember(Value = "dish")] Dish
    }
}
