/*
 * Contract for looking up a certificate's holder, card state and balance by its number.
 */
using LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient.DTO;

namespace LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient.Interface
{
	public interface ICertificateService
	{
		ICertificateInfo GetCertificateInfo(string number, string token);
	}
}
