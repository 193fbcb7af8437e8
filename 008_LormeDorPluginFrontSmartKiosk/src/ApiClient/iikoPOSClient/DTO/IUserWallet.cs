/*
 * One guest wallet in a GetUserWallets reply: JSON "id" binds to WalletId and "name" to
 * WalletName, alongside an integer flag and a balance.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient.DTO
{
	public interface IUserWallet : ISerializable
	{
		[JsonProperty("id")]
		Guid WalletId { get; set; }

		[JsonProperty("name")]
		string WalletName { get; set; }

		[JsonProperty("isInteger")]
		bool IsInteger { get; set; }

		[JsonProperty("balance")]
		decimal Balance { get; set; }
	}
}
