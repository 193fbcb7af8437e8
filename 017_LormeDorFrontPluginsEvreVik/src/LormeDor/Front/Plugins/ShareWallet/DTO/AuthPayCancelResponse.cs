/*
 * Wallet service reply to a pay or cancel request, as WalletPaymentProcessor.Pay casts it. Only
 * responseMessage is read there, where it is checked for the word "success"; the other fields are
 * carried but not used.
 */
namespace LormeDor.Front.Plugins.ShareWallet.DTO
{
    public class AuthPayCancelResponse
    {
        public string command { get; set; }
        public string integratorReference { get; set; }
        public string settlementReference { get; set; }
        public string terminalId { get; set; }
        public string terminalMid { get; set; }
        public string amount { get; set; }
        public string currency { get; set; }
        public ExtraData extraData { get; set; }
        public string responseCode { get; set; }
        public string responseMessage { get; set; }

        public class ExtraData
        {
            public string iikoOrderId { get; set; }
        }
    }


   
}
