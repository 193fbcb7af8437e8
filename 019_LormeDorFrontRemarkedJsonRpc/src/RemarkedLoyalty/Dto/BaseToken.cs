using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto
{
	/// <summary>
	/// Токен из настроек плагина 
	/// </summary>
	public class BaseToken
	{
		/// <summary>
		/// Private getter, still serialized because of JsonProperty; read from the current plugin
		/// settings at serialization time, so settings must be loaded first.
		/// </summary>
		[JsonProperty("token")]
		private string Token => RemarkedPlugin.CurrentPluginSettings.Loyalty.Token;
	}
}
