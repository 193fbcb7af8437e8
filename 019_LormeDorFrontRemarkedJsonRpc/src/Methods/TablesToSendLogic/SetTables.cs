/*
 * Collects every table of every restaurant section into a flat list of table id, number and
 * section id. It then sends the whole list as one JSON-RPC SetTables request over the web socket
 * held by this instance.
 */
using LormeDor.Front.Remarked.JsonRpc.DTO;
using LormeDor.Front.Remarked.JsonRpc.Properties;
using Resto.Front.Api;
using System.Collections.Generic;

namespace LormeDor.Front.Remarked.JsonRpc.Methods.TablesToSendLogic
{
    class SetTables
    {
        public WebSocketLogic WebSocketLogic { get; set; }

        /// <summary>
        /// Sending uses the WebSocketLogic passed in here, not WebSocketLogic.Instance.
        /// </summary>
        public SetTables(WebSocketLogic WebSocket)
        {
            WebSocketLogic = WebSocket;
        }

        public void SetTablesMethod()
        {
            List<TablesToSend> tables = new List<TablesToSend>();

            foreach (var table in PluginContext.Operations.GetRestaurantSections())
            {
                foreach (var inner_table in table.Tables)
                {
                    // Name is the table number as text and HallId is the section id. For example,
                    // table 5 in a section gives Name "5".
                    tables.Add(new TablesToSend()
                    {
                        TableId = inner_table.Id.ToString(),
                        Name = inner_table.Number.ToString(),
                        HallId = table.Id.ToString(),
                    });
                }
            }

            // If there are no sections or no tables, an empty array is still sent.
            TablesToSend[] data = tables.ToArray();
            var request = new RpcRequestConstructor<TablesToSend[]>("SetTables", data);
            PluginContext.Log.Info("\n ************************************** \n IIKO=>" +
                Settings1.Default.ServiceName +
                " SetTables: \n " +
                request.RaedyJson + " \n ************************************** \n ");
            // Nothing here catches exceptions, so a null or closed socket throws to the caller.
            WebSocketLogic.WebSocket.Send(request.RaedyJson);
        }
    }
}
