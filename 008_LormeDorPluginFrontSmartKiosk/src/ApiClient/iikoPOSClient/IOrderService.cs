/*
 * Contract for order-level calls: binding a guest (which returns their profile) or a certificate
 * to an order, and unbinding the guest again.
 */
using LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient.DTO;
using LormeDor.Plugin.Front.SmartKiosk.DTOs;

namespace LormeDor.Plugin.Front.SmartKiosk.ApiClient.iikoPOSClient
{
	public interface IOrderService
	{
		IUserData BindGuestToOrder(string credential, IdentifierType searchScope, string orderId, string token);
		void BindCertificateToOrder(string orderId, string number, string token);
		void UnbindGuestFromOrder(string orderId, string token);
    }
}
