/*
 * Guest profile returned by the bind and wallet calls: name, last name, phone, an optional
 * birthday and sex as SexEnum.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient.DTO
{
	public interface IUserData : ISerializable
	{
		[JsonProperty("name")]
		string Name { get; set; }

		[JsonProperty("lastName")]
		string LastName { get; set; }

		[JsonProperty("phone")]
		string Phone { get; set; }

		[JsonProperty("birthday")]
		DateTime? Birthday { get; set; }

		[JsonProperty("sex")]
		SexEnum Sex { get; set; }
	}
}
