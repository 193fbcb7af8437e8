/*
 * One line of a payment or refund request: the wallet id and the amount.
 */
using System;
using Newtonsoft.Json;

namespace LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient.DTO
{
	public class WalletPayment
	{
		[JsonProperty("walletId")]
		public Guid WalletId { get; set; }

		[JsonProperty("sum")]
		public decimal Sum { get; set; }
	}
}
