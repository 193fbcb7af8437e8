/*
 * Holds a certificate id and its whole-number nominal value.
 */
namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Models
{
    public class Certificate
    {
        public Certificate(string id, int nominal)
        {
            Id = id;
            Nominal = nominal;
        }
        public string Id { get; set; }
        public int Nominal { get; set; }
    }
}
