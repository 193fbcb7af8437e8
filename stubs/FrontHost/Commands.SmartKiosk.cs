// Stand-in for the cash-desk host program (not the real one): the command the SmartKiosk plugin's (008) kiosk jobs
// need. Authorize takes a licence slot, and the licence server's stand-in always refuses, so a run of the basket and
// payment jobs starts behind that check: `kioskauth <MAC>` records the kiosk's connection as authorized for its
// registered config exactly as RPCServer.TryAuthorizeConnection records it (RPCServer.Clients[connection].Item2).
using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace FrontHost
{
    public partial class Commands
    {
        [Command("kioskauth", "<MAC>: (008) authorizes the connected kiosk with this MAC for its registered config (behind the licence check)")]
        private void KioskAuth(string mac)
        {
            var types = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name == "LormeDor.Plugin.Front.SmartKiosk").ToList();
            var server = types.Select(a => a.GetType("LormeDor.Front.Plugin.SmartKiosk.Socket.RPCServer")).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException("the SmartKiosk plugin is not loaded");
            var authorize = server.GetMethod("TryAuthorizeConnection", BindingFlags.Public | BindingFlags.Static);
            var storage = server.Assembly.GetType("LormeDor.Plugin.Front.SmartKiosk.Services.ConfigStorage");
            var config = storage.GetMethod("GetConfigByMac", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { mac })
                ?? throw new InvalidOperationException($"no kiosk is registered with MAC {mac}");
            var configId = (Guid)config.GetType().GetProperty("Id").GetValue(config);
            var clients = (IDictionary)server.GetField("Clients").GetValue(null);
            foreach (DictionaryEntry client in clients)
            {
                var handshake = client.Value.GetType().GetProperty("Item1").GetValue(client.Value) as System.Net.WebSockets.WebSocketContext;
                if (handshake?.Headers.Get("MAC") != mac)
                    continue;
                var states = Array.CreateInstance(authorize.GetParameters()[3].ParameterType.GetElementType(), 0);
                authorize.Invoke(null, new object[] { (Guid)client.Key, configId, mac, states });
                _host.Print($"[HOST] kiosk connection {client.Key} authorized as {configId}");
                return;
            }
            throw new InvalidOperationException($"no kiosk with MAC {mac} is connected");
        }
    }
}
