/*
 * Publishes the full table layout. Every table of every restaurant section becomes one entry
 * holding its id, its number and its hall id, and the flattened array goes out as a single
 * SetTables request. Unlike the static senders, it uses the WebSocketClient passed to its
 * constructor rather than WebSocketClient.GetInstance().
 */
using System.Collections.Generic;
using System.Linq;
using LormeDor.Front.DradeNo.JsonRpc.SendingRequests.DTOs;
using Resto.Front.Api;

namespace LormeDor.Front.DradeNo.JsonRpc.SendingRequests
{
    class SetTables
    {
        private WebSocketClient _webSocketClient { get; set; }
        public SetTables(WebSocketClient webSocketClient)
        {
            _webSocketClient = webSocketClient;
        }
        public void SetTablesMethod()
        {
            var tablesList = new List<DTOs.Tables>();
            foreach (var hall in Resto.Front.Api.PluginContext.Operations.GetRestaurantSections())
            {
                foreach (var table in hall.Tables)
                {
                    tablesList.Add(new DTOs.Tables()
                    {
                        guid = table.Id.ToString(),
                        name = table.Number.ToString(),
                        hallGuid = hall.Id.ToString()
                    });
                }
            }
            // Sent as an array; a restaurant with no tables sends an empty one.
            var tables = tablesList.ToArray();

            var tablesRequest = new RpcRequestConstructor<DTOs.Tables[]>("SetTables", tables);
            _webSocketClient.SendAndLog("SetTables", tablesRequest.ResultRequest);
        }
    }
}
