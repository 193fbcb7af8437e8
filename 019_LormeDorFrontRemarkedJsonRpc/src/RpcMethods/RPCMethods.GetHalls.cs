/*
 * Lists the restaurant sections as halls, each with its id as a string and its name. Errors are
 * logged; a JsonRpcException passes through as it is, and any other exception is wrapped in one
 * with code -27000 that carries the original text.
 */
using AustinHarris.JsonRpc;
using LormeDor.Front.Remarked.JsonRpc.RpcMethods.GetHallsLogic.GetHallsDTO;
using Resto.Front.Api;
using System;
using System.Collections.Generic;

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods
{
    internal partial class RPCMethods : JsonRpcService
    {

        [JsonRpcMethod]
        public List<Halls> GetHalls()
        {
            try
            {
                var listHallsDto = new List<Halls>();
                var restaurantSections = PluginContext.Operations.GetRestaurantSections();

                foreach (var restaurantSection in restaurantSections)
                {
                    // HallId is the same section id that GetTables puts in each table's HallId, so
                    // a caller can join tables to halls.
                    listHallsDto.Add(new Halls() { HallId = restaurantSection.Id.ToString(), Name = restaurantSection.Name });
                }
                return listHallsDto;
            }
            catch (JsonRpcException jex)
            {
                PluginContext.Log.Error($"error in GetHalls method {jex}");
                throw jex;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"error in GetHalls method {ex}");
                throw new JsonRpcException(-27000, $"error in GetHalls method {ex}", null);
            }
        }
    }
}
