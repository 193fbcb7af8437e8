/*
 * Marks a banquet as arrived. The method checks that the reserve exists and that the call is for a
 * banquet with status "come", then starts it through ReserveHelper and reloads it. It answers with
 * an RpcRequestConstructor holding the method name and the arrival data, after dropping the cached
 * request data for that reserve.
 */
using AustinHarris.JsonRpc;
using LormeDor.Front.Remarked.JsonRpc.Helpers;
using LormeDor.Front.Remarked.JsonRpc.RpcMethods.GuestComeBanquetLogic.GuestComeBanquetDTO;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using System;
using System.Collections.Generic;

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods
{
    internal partial class RPCMethods : JsonRpcService
    {
        [JsonRpcMethod]
        public object GuestComeBanquet(
            Guid guid,
            DateTime date,
            DateTime? registerTime,
            DateTime? comingTime,
            Guest guest,
            int duration,
            string type,
            int guestCount,
            string status,
            string comment,
            List<string> tablesGUIDs,
            bool isBanquet
        )
        {
            var methodName = "GuestComeBanquet";
            try
            {
                // TryGetReserveById yields null for an unknown id; that null is turned into an
                // exception and so into a -27000 error.
                var reserve = PluginContext.Operations.TryGetReserveById(guid) ?? throw new Exception($"Banquet with id '{guid}' not found."); ;
                if (!isBanquet)
                    throw new Exception("For the " + methodName + " method, the order type " + type + " is not valid.");
                if (!status.Equals("come"))
                    throw new Exception("For the " + methodName + " method, the order status " + status + " is not valid.");

                // A false result from TryStartBanquet is not an error here: the method goes on and
                // answers from the reserve's current state.
                if (ReserveHelper.TryStartBanquet(reserve, out var order))
                    PluginContext.Log.Info($"Reserve '{reserve.Id}' started. Order #{order.Number}({order.Id}) created.");

                // The reserve is re-read so the reply shows the state after starting, including
                // the arrival time. If GuestsComingTime is still null, the cast below throws and
                // the call fails with -27000.
                reserve = PluginContext.Operations.GetReserveById(reserve.Id);

                var guestComeReserveObjToReturn = new GuestComeBanquetObjToReturn()
                {
                    Guid = reserve.Id,
                    Date = reserve.EstimatedStartTime,
                    ComingTime = (DateTime)reserve.GuestsComingTime,
                    Status = status,
                    IsBanquet = reserve.IsBanquet.ToString()
                };
                var requestConstructor = new RpcRequestConstructor<GuestComeBanquetObjToReturn>(methodName, guestComeReserveObjToReturn);

                // The cache entry is what UpdateReserve diffs deposits and dishes against. Once it
                // is removed, a later UpdateReserve for this id diffs against its own incoming
                // data.
                if (RemarkedPlugin.ReservesObjectCache.Contains(reserve.Id))
                    RemarkedPlugin.ReservesObjectCache.Delete(reserve.Id);

                return requestConstructor;
            }
            catch (JsonRpcException jex)
            {
                PluginContext.Log.Error($"error in {methodName} method {jex}");
                throw jex;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"error in {methodName} method {ex}");
                throw new JsonRpcException(-27000, $"error in {methodName} method {ex}", null);
            }
        }
    }
}
