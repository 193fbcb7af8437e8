/*
 * Client sex; the EnumMember values give the JSON strings F and M.
 */
using System.Runtime.Serialization;

namespace LormeDor.Front.Plugins.AzsLoyalty.WebApiClient.Dto
{
    public enum Sex
    {
       
        [EnumMember(Value = "F")]
        Female,

        [EnumMember(Value = "M")]
        Male,
    }
}
