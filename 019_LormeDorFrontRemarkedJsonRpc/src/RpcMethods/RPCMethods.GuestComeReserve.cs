/*
 * Marks an ordinary reserve as arrived. The method checks that the reserve exists and rejects
 * banquet calls and any status other than "come". It then starts the reserve and its order, passes
 * the order and the refreshed reserve to Order.SetOrder, and answers with an RpcRequestConstructor
 * wrapping the arrival data. Unlike GuestComeBanquet, a failed start is an error here.
 */
using AustinHarris.JsonRpc;
using LormeDor.Front.Remarked.JsonRpc.Helpers;
using LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic;
using LormeDor.Front.Remarked.JsonRpc.RpcMethods.GuestComeReserveLogic.GuestComeReserveDTO;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using System;
using System.Collections.Generic;

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods
{
    internal partial class RPCMethods : JsonRpcService
    {
        [JsonRpcMethod]
        public object GuestComeReserve(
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
            var methodName = "GuestComeReserve";
            try
            {
                var reserve = PluginContext.Operations.TryGetReserveById(guid) ?? throw new Exception($"Reserve with id '{guid}' not found."); ;
                // The caller's isBanquet flag must be false. The helper used below, however, is
                // chosen from the stored reserve's own IsBanquet, so a stored banquet can still be
                // started through this method.
                if (isBanquet)
                    throw new Exception("For the " + methodName + " method, the order type " + type + " is not valid.");
                if (!status.Equals("come"))
                    throw new Exception("For the " + methodName + " method, the order status " + status + " is not valid.");

                // Both helpers fill order through the same out variable. If the chosen one returns
                // false, the call ends with -27000 before any logging or SetOrder.
                if (!((reserve.IsBanquet) ? ReserveHelper.TryStartBanquet(reserve, out var order) : ReserveHelper.TryStartReserve(reserve, guest, out order)))
                    throw new Exception("Failed to activate the reserve.");
                
                PluginContext.Log.Info($"Reserve '{reserve.Id}' started. Order #{order.Number} ({order.Id}) created.");

                // The reserve is re-read by the request guid after starting, so SetOrder and the
                // reply see the started state. A null GuestsComingTime makes the cast below throw.
                reserve = PluginContext.Operations.GetReserveById(guid);
                Order.SetOrder(order, reserve, false, false);

                var guestComeReserveObjToReturn = new GuestComeReserveObjToReturn()
                {
                    Guid = reserve.Id,
                    Date = reserve.EstimatedStartTime,
                    ComingTime = (DateTime)reserve.GuestsComingTime,
                    Status = status,
                    IsBanquet = reserve.IsBanquet.ToString()
                };
                var requestConstructor = new RpcRequestConstructor<GuestComeReserveObjToReturn>(methodName, guestComeReserveObjToReturn);

                // Dropping the cached request data means a later UpdateReserve for this id diffs
                // deposits and dishes against its own incoming data rather than an older request.
                if (RemarkedPlugin.ReservesObjectCache.Contains(reserve.Id))
                    RemarkedPlugin.ReservesObjectCache.Delete(reserve.Id);

                return requestConstructor;
            }
            catch (JsonRpcException jex)
            {
                PluginContext.Log.Error($"Error in {methodName} method {jex}");
                throw jex;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Error in {methodName} method {ex}");
                throw new JsonRpcException(-27000, $"error in {methodName} method {ex}", null);
            }
        }
    }
}
