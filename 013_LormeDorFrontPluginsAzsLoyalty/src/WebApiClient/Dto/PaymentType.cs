/*
 * Payment kinds known to the loyalty API. StringEnumConverter on ApiPayment writes the EnumMember
 * value instead of the member name.
 */
using LormeDor.Front.Plugins.AzsLoyalty.Properties;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace LormeDor.Front.Plugins.AzsLoyalty.WebApiClient.Dto
{
    public enum PaymentType
    {
        [EnumMember(Value = "CASH")]
        Cash,

        [EnumMember(Value = "BANK")]
        BankCard,

        [EnumMember(Value = "TALON")]
        Talon,

        [EnumMember(Value = "FUELCARD")]
        FuelCard,

        [EnumMember(Value = "EXTERNAL")]
        External,

        [EnumMember(Value = "BONUS")]
        Bonus
    }
}
