/*
 * Sends the state of every reserve, or only of those starting after an optional date, to
 * Reserves.Update with a status label, then answers "ok".
 */
using AustinHarris.JsonRpc;
using LormeDor.Front.Remarked.JsonRpc.Methods.UpdateReserveLogic;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods
{
    internal partial class RPCMethods : JsonRpcService
    {
        [JsonRpcMethod]
        public string GetAllReservesAfter(DateTime? DateFrom)
        {
            IReadOnlyList<IReserve> reserves = PluginContext.Operations.GetReserves();
            // A null DateFrom keeps every reserve; otherwise only reserves starting strictly later
            // than it are kept.
            if (DateFrom != null)
                reserves = reserves.Where(r => r.EstimatedStartTime > DateFrom.Value).ToList();

            // There is no try/catch, so an exception raised while updating one reserve ends the
            // loop and reaches the JSON-RPC caller as it is.
            foreach (var reserve in reserves)
            {
                // A closed reserve with an arrival time counts as "come" and a closed one without
                // it as "cancel"; any other status, new or started, is sent as "other".
                if (reserve.Status == ReserveStatus.Closed && reserve.GuestsComingTime != null)
                    Reserves.Update(reserve, "come");
                else if (reserve.Status == ReserveStatus.Closed && reserve.GuestsComingTime == null)
                    Reserves.Update(reserve, "cancel");

                else
                    Reserves.Update(reserve, "other");
            }

            return "ok";
        }
    }
}
