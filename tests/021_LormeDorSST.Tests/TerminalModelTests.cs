using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LormeDor.SST.Data.DTO;
using LormeDor.SST.Plugins.Back;
using LormeDor.SST.Plugins.Back.Data.DTO;
using Resto.BackApi.Host;
using Resto.Data;
using Xunit;

namespace SST.Tests
{
    /// <summary>The kiosk terminal settings view is WPF (no WPF under Mono): its view model's rules are tested here.</summary>
    public class TerminalModelTests
    {
        /// <summary>
        /// The model type is not public and is reached only through reflection; Activator's true
        /// argument allows a non-public constructor.
        /// </summary>
        private static readonly Type ModelType = typeof(ConfigurationPlugin).Assembly.GetType("LormeDor.SST.Plugins.Back.Terminals.TerminalModel");
        private readonly Table _t1 = new Table { Id = Guid.NewGuid(), Num = 1 }, _t2 = new Table { Id = Guid.NewGuid(), Num = 2 };
        /// <summary>
        /// Table 3 is deleted and must never be offered; table 90 lies in a second section of the
        /// same hall.
        /// </summary>
        private readonly Table _deleted = new Table { Id = Guid.NewGuid(), Num = 3, Deleted = true }, _t90 = new Table { Id = Guid.NewGuid(), Num = 90 };
        private readonly Group _hall;
        private readonly object _model = Activator.CreateInstance(ModelType, true);

        public TerminalModelTests()
        {
            _hall = new Group { Id = Guid.NewGuid(), NameLocal = "Main hall", RestaurantSections =
            {
                new RestaurantSection { Tables = { _t1, _t2, _deleted } },
                new RestaurantSection { Tables = { _t90 } }
            } };
            BackHostState.Current = new BackHostState
            {
                Groups = { _hall },
                OrderTypes =
                {
                    new OrderType { Id = Guid.NewGuid(), Name = "Dine in" },
                    new OrderType { Id = Guid.NewGuid(), Name = "Pickup", OrderServiceType = OrderServiceType.DELIVERY_PICKUP }
                }
            };
            // As TerminalSettingsControl prepares its model.
            Set("Groups", new BindingList<Group> { _hall });
            // Empty lists, as the control sets them, are filled by SetCurrentConfig.
            Set("Tables", new BindingList<Table>());
            Set("TakeawayTables", new BindingList<Table>());
            Set("TakeawayOrderTypes", new BindingList<OrderType>());
            Set("OrderTypes", new BindingList<OrderType>());
        }

        private object Get(string name) => ModelType.GetProperty(name).GetValue(_model);
        private void Set(string name, object value) => ModelType.GetProperty(name).SetValue(_model, value);
        private void Call(string name, params object[] args) => ModelType.GetMethod(name).Invoke(_model, args);
        private bool HasChanges => (bool)ModelType.GetField("HasChanges").GetValue(_model);
        private IEnumerable<int> Nums(string list) => ((IEnumerable<Table>)Get(list)).Select(t => t.Num);

        [Fact]
        public void EditsAKioskConfigKeepingDefaultAndTakeawayTablesApart()
        {
            var config = new SSTConfig { Name = "Kiosk 1", SalePointId = _hall.Id, DefaultTableId = _t1.Id, TakeawayTableId = _t2.Id };

            Call("SetCurrentConfig", config);

            // The default list omits deleted table 3 and takeaway table 2, and the takeaway list
            // omits default table 1.
            Assert.Equal(new[] { 1, 90 }, Nums("Tables"));
            Assert.Equal(new[] { 2, 90 }, Nums("TakeawayTables"));
            // Pickup (DELIVERY_PICKUP) is left out of OrderTypes.
            Assert.Equal(new[] { "Dine in" }, ((IEnumerable<OrderType>)Get("OrderTypes")).Select(o => o.Name));
            // Loading a config does not count as a change.
            Assert.False(HasChanges);

            // Setting the takeaway table to 90 writes through to the config and frees table 2 into
            // Tables, giving 1, 2.
            Set("TakeawayTable", _t90);
            Set("Name", "Kiosk at the door");

            Assert.Equal(_t90.Id, config.TakeawayTableId);
            Assert.Equal(_t1.Id, config.DefaultTableId);
            Assert.Equal(new[] { 1, 2 }, Nums("Tables"));
            Assert.Equal("Kiosk at the door", config.Name);
            Assert.True(HasChanges);
        }

        [Theory]
        [InlineData(LayoutType.Basic, "SetDarkPalette")]
        [InlineData(LayoutType.Basic, "SetLightPalette")]
        [InlineData(LayoutType.Sandwitch, "SetDarkPalette")]
        [InlineData(LayoutType.None, "SetDarkPalette")]
        public void PalettePresetsFollowTheLayout(LayoutType layout, string preset)
        {
            var config = new SSTConfig { VisualConfig = { Layout = layout } };
            Call("SetCurrentConfig", config);

            Call(preset);

            var presets = preset == "SetDarkPalette" ? VisualConfig.DarkPallets : VisualConfig.LightPallets;
            // A layout with no preset, such as None, gets an empty palette and no change flag.
            var expected = presets.ContainsKey(layout) ? presets[layout] : new Dictionary<string, string>();
            Assert.Equal(expected, config.VisualConfig.ColorPalette);
            Assert.Equal(presets.ContainsKey(layout), HasChanges);
        }

        [Fact]
        public void ChangingTheLayoutTakesItsLightPalette()
        {
            var config = new SSTConfig { VisualConfig = { Layout = LayoutType.Basic, ColorPalette = VisualConfig.DarkPallets[LayoutType.Basic] } };
            Call("SetCurrentConfig", config);

            // A new layout replaces the dark palette with that layout's light one.
            Set("Layout", LayoutType.Sandwitch);

            Assert.Equal(VisualConfig.LightPallets[LayoutType.Sandwitch], config.VisualConfig.ColorPalette);
            Assert.True(HasChanges);
        }
    }
}
