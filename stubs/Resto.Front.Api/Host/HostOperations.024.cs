// Stand-in for the cash-desk host (not the real program): the terminal the plugin runs on (024).
using Resto.Front.Api.Data.Organization;

namespace Resto.Front.Api.Host
{
    public partial class HostOperations
    {
        public ITerminal GetHostTerminal() => _host.HostTerminal;
    }
}
