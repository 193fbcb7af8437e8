/*
 * Shape of a wallet pay request. All values, including amount, are strings, and a nested block
 * carries the order identifier.
 */
namespace LormeDor.Front.Plugins.ShareWallet.DTO
{
    public class AuthPayRequest
    {
        public string command { get; set; }
        public string integratorReference { get; set; }
        public string terminalId { get; set; }
        public string terminalMid { get; set; }
        public string amount { get; set; }
        public string currency { get; set; }
        public ExtraData extraData { get; set; }

        public class ExtraData
        {
            public string iikoOrderId { get; set; }
        }

    }
}
