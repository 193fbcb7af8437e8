/*
 * Flattens every restaurant section's tables into one list. Each entry has the table id, the table
 * number as its name, and the section id as a HallId matching GetHalls. A JsonRpcException passes
 * through after logging, and any other error becomes code -27000.
 */
using AustinHarris.JsonRpc;
using LormeDor.Front.Remarked.JsonRpc.RpcMethods.GetTablesLogic.GetTablesDTO;
using Resto.Front.Api;
using System;
using System.Collections.Generic;

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods
{
    internal partial class RPCMethods : JsonRpcService
    {
        [JsonRpcMethod]
        public List<Tables> GetTables()
        {
            try
            {
                var listTablesDto = new List<Tables>();
                var restaurantSections = PluginContext.Operations.GetRestaurantSections();

                foreach (var restaurantSection in restaurantSections)
                {
                    foreach (var table in restaurantSection.Tables)
                    {
                        // Name is the table number turned into text, so two halls can return the
                        // same Name for different tables.
                        listTablesDto.Add(new Tables()
                        {
                            TableId = table.Id.ToString(),
                            Name = table.Number.ToString(),
                            HallId = restaurantSection.Id.ToString()
                        });
                    }
                }
                return listTablesDto;
            }
            catch (JsonRpcException jex)
            {
                PluginContext.Log.Error($"error in GetTables method {jex}");
                throw jex;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"error in GetTables method {ex}");
                throw new JsonRpcException(-27000, $"error in GetTables method {ex}", null);
            }
        }
    }
}
