using System.Collections.Generic;
using LormeDor.Front.DradeNo.JsonRpc.SendingRequests.DTOs;

namespace LormeDor.Front.DradeNo.JsonRpc.SendingRequests
{
    /// <summary>
    /// Params of the outgoing UpdateReserve call. The lowercase property names are the JSON names.
    /// </summary>
    public class ChangedReservationstoSend
    {
        /// <summary>
        /// Every field, counts and flags included, is a string, so each goes out as a JSON string.
        /// </summary>
        public string guid { get; set; }
        public string date { get; set; }
        public string registerTime { get; set; }
        public string comingTime { get; set; }
        public string closingTime { get; set; }
        public Guest guest { get; set; }
        public string duration { get; set; }
        public string number { get; set; }
        public string type { get; set; }
        public string guestCount { get; set; }
        public string status { get; set; }
        public string comment { get; set; }
        /// <summary>
        /// Null is serialized as a JSON null, not an empty array.
        /// </summary>
        public List<string> tablesGUIDs { get; set; }
        public string isRemind { get; set; }
        public string cancelReason { get; set; }
    }
}
