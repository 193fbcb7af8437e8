/*
 * Terminal identity holder; the default constructor leaves every property null, while passing true
 * fills a fixed basic profile.
 */
namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.Dto
{
    public class TerminalInfo
    {
        public string OriginName { get; set; }
        public string TerminalId { get; set; }
        public string TrxSource { get; set; }
        public string OperatorId { get; set; }

        public TerminalInfo(bool isBasic = false)
        {
            if (isBasic)
            {
                OriginName = "Basic";
                TerminalId = "303";
                // First character of TerminalId, so "303" yields "3".
                TrxSource = TerminalId.Substring(0, 1);
                OperatorId = string.Empty;
            }
        }
    }
}
