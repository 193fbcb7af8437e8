/*
 * Request body for waiter checkin; the controller reads Value as guest search text.
 */
namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.WaiterApi.Models
{
    public class CheckinRequest
    {
        public string Value { get; set; }
        public string WaiterPin { get; set; }
    }
}
