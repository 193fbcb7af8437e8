/*
 * Shape of a wallet cancel request: a command, an integrator reference and terminal identifiers.
 */
namespace LormeDor.Front.Plugins.ShareWallet.DTO
{
    class CancelRequest
    {
        public string command { get; set; }
        public string integratorReference { get; set; }
        public string terminalId { get; set; }
        public string terminalMid { get; set; }
    }
}
