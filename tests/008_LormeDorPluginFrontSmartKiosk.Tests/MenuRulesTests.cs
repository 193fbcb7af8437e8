using System;
using System.Linq;
using LormeDor.Front.Plugin.SmartKiosk;
using Resto.Front.Api.Host;
using Xunit;

namespace SmartKioskPluginTests
{
    /// <summary>The kiosk menu built at start: a size named in ProhibitedSizes stays in the scale, hidden.</summary>
    public class MenuRulesTests : KioskFixture
    {
        /// <summary>
        /// Static, because the lambda passed to the base constructor cannot reach instance fields.
        /// </summary>
        private static readonly Guid Small = Guid.NewGuid(), Large = Guid.NewGuid();

        public MenuRulesTests() : base(host =>
        {
            host.Products.First(p => p.Name == "Burger").ScaleEntity = new ProductScale
            {
                Id = Guid.NewGuid(), Name = "Burger sizes",
                Sizes = { new ProductSize { Id = Small, Name = "S" }, new ProductSize { Id = Large, Name = "L", MenuIndex = 1 } }
            };
            // ProhibitedSizes is static and shared by every fixture, so Large is added before the
            // menu is built.
            SmartKioskPlugin.ProhibitedSizes.Add(Large);
        })
        {
        }

        [Fact]
        public void ProhibitedSizeIsHiddenInTheProduct()
        {
            var burger = Result(Authorized().Call("GetDirectory"))["products"].Single(p => (string)p["name"] == "Burger");
            var sizes = burger["scale"]["sizes"].ToDictionary(s => (Guid)s["id"], s => (bool)s["hideInProduct"]);
            Assert.False(sizes[Small]);
            Assert.True(sizes[Large]);
        }

        public override void Dispose()
        {
            // Large is removed here, or later fixtures would build their menus with Large still
            // hidden.
            SmartKioskPlugin.ProhibitedSizes.Remove(Large);
            base.Dispose();
        }
    }
}
