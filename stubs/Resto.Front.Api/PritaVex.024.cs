// Stand-in for the cash-desk host's plugin API (not the real assembly): the member the mark-scanning plugin (024) adds
// to the unversioned API; the host's behaviour is in Host/HostOperations.024.cs.
using Resto.Front.Api.Data.Organization;

namespace Resto.Front.Api
{
    public partial interface IOperationService
    {
        ITerminal GetHostTerminal();
    }
}
