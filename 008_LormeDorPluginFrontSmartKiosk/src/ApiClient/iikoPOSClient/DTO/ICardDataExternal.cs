/*
 * Card section of a certificate lookup reply: the card number, its owner name, status flags
 * (blocked, deleted, expired, inactive) and an untyped block reason, each bound to a camelCase
 * JSON key.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient.DTO
{
	public interface ICardDataExternal : ISerializable
	{
		[JsonProperty("blockReason")]
		object BlockReason { get; set; }

		[JsonProperty("isBlocked")]
		bool IsBlocked { get; set; }

		[JsonProperty("isDeleted")]
		bool IsDeleted { get; set; }

		[JsonProperty("isExpired")]
		bool IsExpired { get; set; }

		[JsonProperty("isInactive")]
		bool IsInactive { get; set; }

		[JsonProperty("number")]
		string Number { get; set; }

		[JsonProperty("ownerName")]
		string OwnerName { get; set; }
	}
}
