using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using KioskClient;
using LormeDor.Front.Plugins.RPC.JSON;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Host;
using Xunit;
using static Tests.Shared.SharedFile;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace JsonRpcPlugin.Tests
{
    /// <summary>A fresh host (from host-state.015.json), the back office's settings file, and the plugin started on a
    /// free port as FrontHost starts it; kiosks connect over WebSocket.</summary>
    public abstract class KioskFixture : IDisposable
    {
        protected readonly FrontHostState Host;
        protected JSONRPCPlugin Plugin;
        protected readonly int Port = Servers.Program.FreePort();
        private readonly List<Kiosk> _kiosks = new List<Kiosk>();
        protected static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

        protected KioskFixture(string version = "1.0.0.0", Action<FrontHostState> arrange = null)
        {
            Host = FrontHostState.Load(Path.Combine(Dir, "host-state.015.json"));
            Host.DataDirectory = Path.Combine(Path.GetTempPath(), "k015-" + Guid.NewGuid().ToString("N"));
            Host.SettingsFile = Path.Combine(Host.DataDirectory, "settings.json");
            Directory.CreateDirectory(Host.DataDirectory);
            File.WriteAllText(Host.SettingsFile, File.ReadAllText(Path.Combine(Dir, "kiosk-settings.015.json")).Replace("1.0.0.0", version));
            FrontHostState.Current = Host;
            Setting("Port", Port);
            Setting("SentryDSN", "http://key@127.0.0.1:9/1");
            arrange?.Invoke(Host);
            // The menu's static lists outlive a plugin instance (as in the host's process); each test starts clean.
            foreach (var name in new[] { "DisabledIds", "TargetDishesIds", "TargetModifiersIds", "TargetGroupIds" })
                ((System.Collections.IList)MenuType("SSTMenu").GetField(name).GetValue(null)).Clear();
            Plugin = new JSONRPCPlugin();
        }

        /// <summary>Changes a plugin setting (Settings is internal to the plugin).</summary>
        internal static void Setting(string name, object value)
        {
            var type = typeof(JSONRPCPlugin).Assembly.GetType("LormeDor.Front.Plugins.JsonRPC.Properties.Settings");
            var settings = (System.Configuration.ApplicationSettingsBase)type.GetProperty("Default", BindingFlags.Static | BindingFlags.Public).GetValue(null);
            settings[name] = value;
        }

        protected static Type MenuType(string name) => typeof(JSONRPCPlugin).Assembly.GetType("LormeDor.Front.Plugins.JsonRPC.Services." + name);

        protected Kiosk Connect(string hostname = "KIOSK-1", string mac = "AA:BB:CC:DD:EE:01")
        {
            var kiosk = new Kiosk($"ws://127.0.0.1:{Port}/", hostname, mac);
            _kiosks.Add(kiosk);
            return kiosk;
        }

        /// <summary>A kiosk registered with a temp code and authorized, as the kiosk program does at its first start.</summary>
        protected (Kiosk kiosk, Guid sstId) Authorized(string hostname = "KIOSK-1", string mac = "AA:BB:CC:DD:EE:01")
        {
            var kiosk = Connect(hostname, mac);
            var code = (string)kiosk.Call("GenerateTempCode")["result"];
            var sstId = (Guid)kiosk.Call("Register", new { code })["result"];
            var auth = kiosk.Call("Authorize", new { sstId, states = new[] { 20 }, version = "2.1" });
            Assert.NotNull(auth["result"]);
            return (kiosk, sstId);
        }

        /// <summary>The settings file once it holds the text (the plugin saves registrations in the background).</summary>
        protected string SavedSettings(string text)
        {
            for (var i = 0; i < 50 && ReadShared(Host.SettingsFile)?.Contains(text) != true; i++)
                System.Threading.Thread.Sleep(100);
            return ReadShared(Host.SettingsFile);
        }

        protected static JToken Result(JObject reply) => reply["result"] ?? throw new Xunit.Sdk.XunitException("error: " + reply["error"]);

        protected Product Product(string name) => Host.Products.First(p => p.Name == name);

        public virtual void Dispose()
        {
            foreach (var kiosk in _kiosks)
                kiosk.Dispose();
            Plugin?.Dispose();
        }
    }
}
