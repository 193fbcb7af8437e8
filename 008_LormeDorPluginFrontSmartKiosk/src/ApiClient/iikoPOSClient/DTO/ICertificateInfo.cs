/*
 * Reply shape of GetCertificateInfo: the holder's user data, the card data and a decimal balance,
 * each bound by JSON key.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient.DTO
{
	public interface ICertificateInfo : ISerializable
	{
		[JsonProperty("userData")]
		IUserData UserData { get; set; }

		[JsonProperty("cardData")]
		ICardDataExternal CardData { get; set; }

		[JsonProperty("balance")]
		decimal Balance { get; set; }
	}
}
