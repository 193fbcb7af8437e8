/*
 * One table's status entry in a TableStatusChange message, filled once per table by
 * TableStatusChanged.
 */
namespace LormeDor.Front.DradeNo.JsonRpc.SendingRequests.DTOs
{
    public class TableStatusInfo
    {
        public string guid { get; set; }
        public string status { get; set; }
        public string openTime { get; set; }
        public string orderNumber { get; set; }
    }
}
