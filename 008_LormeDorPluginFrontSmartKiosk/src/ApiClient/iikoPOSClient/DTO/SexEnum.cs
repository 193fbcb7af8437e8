/*
 * Sex values carried in IUserData; NotDefined is 0, the enum's default.
 */
namespace LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient.DTO
{
	public enum SexEnum
	{
		NotDefined = 0,
		Male = 1,
		Famale = 2
	}
}
