/*
 * Contract for obtaining the access token sent with iikoPOS requests.
 */
namespace LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient
{
	public interface IAuthorizationService
	{
		string GetAccessToken();
	}
}
