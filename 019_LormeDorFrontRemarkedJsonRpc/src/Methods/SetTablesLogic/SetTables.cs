/*
 * Sends the full list of tables to the remote service as one SetTables JSON-RPC request. It walks
 * every restaurant section from the front API and adds one entry per table, using the table number
 * as its name. It then logs the JSON and sends it over the WebSocketLogic passed to the
 * constructor.
 */
using System.Collections.Generic;
using LormeDor.Front.Remarked.JsonRpc.Methods.SetTablesLogic.SetTableDTO;
using Resto.Front.Api;

namespace LormeDor.Front.Remarked.JsonRpc.Methods.SetTablesLogic
{
    internal class SetTables
    {
        public WebSocketLogic WebSocketLogic { get; set; }
        
        public SetTables(WebSocketLogic WebSocket)
        {
            this.WebSocketLogic = WebSocket;
        }
        
        public void SetTablesMethod()
        {
            var tablesInfo = new List<TablesToSend>();

            foreach (var hall in PluginContext.Operations.GetRestaurantSections())
            {
                foreach (var table in hall.Tables)
                {
                    tablesInfo.Add(new TablesToSend
                    {
                        TableId = table.Id.ToString(),
                        Name = table.Number.ToString(),
                        HallId = hall.Id.ToString()
                    });
                }
            }

            // With no sections or tables, the array is empty and the request is still sent.
            var tablesInfoToSend = tablesInfo.ToArray();

            var resultRequest = new RpcRequestConstructor<TablesToSend[]>("SetTables", tablesInfoToSend);
            PluginContext.Log.Info("\n ************************************** \n IIKO => remarked SetTables: \n " +
                                   resultRequest.ReadyJson + " \n ************************************** \n ");
            this.WebSocketLogic.WebSocket.Send(resultRequest.ReadyJson);
        }
    }
}
