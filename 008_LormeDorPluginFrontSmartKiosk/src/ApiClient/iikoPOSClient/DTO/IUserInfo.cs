/*
 * Reply of GetUserWallets: the guest's profile together with the list of wallets they hold.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient.DTO
{
	public interface IUserInfo : ISerializable
	{
		[JsonProperty("userData")]
		IUserData UserData { get; set; }

		[JsonProperty("userWallets")]
		List<IUserWallet> UserWallets { get; set; }
	}
}
