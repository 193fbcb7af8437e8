/*
 * Contract for wallet payments on an order: paying with a list of wallet amounts, cancelling that
 * payment and refunding wallet amounts.
 */
using LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient.DTO;
using System.Collections.Generic;

namespace LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient
{
	public interface IPaymentService
	{
		void PayByWallets(string orderId, List<WalletPayment> walletPayment, string token);
		void CancelPayment(string orderId, string token);
		void RefundPayments(string orderId, List<WalletPayment> walletPayments, string token);
    }
}
