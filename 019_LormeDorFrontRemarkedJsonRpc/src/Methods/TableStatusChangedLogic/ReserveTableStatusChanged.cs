/*
 * Declares ReserveTableStatusChanged, whose only member is an empty parameterless constructor, so
 * its instances hold no state.
 */
using LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic.SetOrderDTO;
using LormeDor.Front.Remarked.JsonRpc.RpcMethods;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;

namespace LormeDor.Front.Remarked.JsonRpc.Methods.TableStatusChangedLogic
{
    internal class ReserveTableStatusChanged
    {
        public ReserveTableStatusChanged()
        {
        }
    }
}
