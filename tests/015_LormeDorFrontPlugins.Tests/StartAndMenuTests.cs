using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Servers.Trn;
using Xunit;

namespace JsonRpcPlugin.Tests
{
    public class StartAndMenuTests
    {
        /// <summary>
        /// Wraps KioskFixture so a test can read the host state and fetch the menu through an
        /// authorised kiosk call.
        /// </summary>
        private class Started : KioskFixture
        {
            public Started(string version, Action<Resto.Front.Api.Host.FrontHostState> arrange = null) : base(version, arrange) { }
            public Resto.Front.Api.Host.FrontHostState State => Host;
            public JToken Menu() => Result(Authorized().kiosk.Call("GetDirectory"));
        }

        [Theory]
        [InlineData("1.0.0.0", false)]
        [InlineData("1.0.7.3", false)]
        [InlineData("1.1.0.0", true)]
        [InlineData("2.0.0.0", true)]
        public void VersionGateShutsThePluginDownOnAnotherMajorMinor(string storedVersion, bool shutdown)
        {
            using (var started = new Started(storedVersion))
            {
                Assert.Equal(shutdown, started.State.ShutdownRequested);
                Assert.Equal(shutdown, started.State.Printed.Any(l => l.Contains("Plugin versions do not match")));
            }
        }

        /// <summary>
        /// Type 0 takes priceModification as the package price (380 gives 380). Type 1 charges it
        /// once per kept group, so 150 across the two groups asserted below gives 300.
        /// </summary>
        [Theory]
        [InlineData(0, 380, 380)]
        [InlineData(1, 150, 300)]
        public void CombosFromTrnArePricedPerPackageOrPerKeptGroup(int priceModificationType, int priceModification, int price)
        {
            // The shared seed is edited in memory and written to a temp file, so every case starts
            // from the same unchanged seed.
            var seed = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "trn-seed.json")));
            var combo = seed["organizations"]["15000000-0000-0000-0000-0000000000f1"]["comboSpecifications"][0];
            combo["priceModificationType"] = priceModificationType;
            combo["priceModification"] = priceModification;
            var seedFile = Path.GetTempFileName();
            File.WriteAllText(seedFile, seed.ToString());
            // Each case gets a fresh port and its own TRN server with that case's seed.
            var port = Servers.Program.FreePort();
            using (var trn = new TrnServer { SeedFile = seedFile })
            {
                trn.Start(port);
                // The settings must be in place before the fixture starts, because the menu is
                // built from TRN at start-up.
                using (var started = new Started("1.0.0.0", _ =>
                       {
                           KioskFixture.Setting("TRNApiUrl", $"http://127.0.0.1:{port}/");
                           KioskFixture.Setting("TRNApiKey", "trn-demo-key");
                           KioskFixture.Setting("TRNOrgId", Guid.Parse("15000000-0000-0000-0000-0000000000f1"));
                           KioskFixture.Setting("PackageGroupName", "Combos");
                       }))
                {
                    var menu = started.Menu();
                    var package = menu["dishPackages"].Single();
                    // The JSON price is read as decimal, so 300 and 300.00 compare equal.
                    Assert.Equal(price, (decimal)package["price"]);
                    // The drink group keeps only the products on sale (the hidden pie is dropped).
                    Assert.Equal(new[] { 1, 1 }, package["groups"].Select(g => g["dishes"].Count()));
                    // nameForeign comes from the TRN group, not from the host's own menu.
                    Assert.Equal("Hot from the grill", (string)menu["groups"].Single(g => (string)g["name"] == "Burgers")["nameForeign"]);
                }
                // Setting is static, so the key is cleared before the server stops. Otherwise
                // later fixtures in the run would still point at it.
                KioskFixture.Setting("TRNApiKey", "");
            }
        }
    }
}
