/*
 * Contract for looking up a guest's profile and wallets by credential and identifier type.
 */
using LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient.DTO;
using LormeDor.Plugin.Front.SmartKiosk.DTOs;

namespace LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient
{
	public interface IGuestService
	{
		IUserInfo GetUserWallets(string credential, IdentifierType searchScope, string token);
    }
}
