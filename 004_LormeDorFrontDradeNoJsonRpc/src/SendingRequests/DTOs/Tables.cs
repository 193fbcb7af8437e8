/*
 * One table in the SetTables message; name holds the table number as text.
 */
namespace LormeDor.Front.DradeNo.JsonRpc.SendingRequests.DTOs
{
    public class Tables
    {
        public string name { get; set; }
        public string guid { get; set; }
        public string hallGuid { get; set; }
    }
}
