using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LormeDor.Plugin.Back.SmartKiosk;
using LormeDor.Plugin.Back.SmartKiosk.Data.DTO;
using LormeDor.SST.Data.DTO;
using Resto.BackApi.Host;
using Resto.Data;
using Xunit;

namespace SmartKiosk.Back.Tests
{
    /// <summary>The kiosk terminal settings view is WPF (no WPF under Mono): its view model's rules are tested here.</summary>
    public class TerminalModelTests
    {
        /// <summary>
        /// The model type is not public, so it is reached by name.
        /// </summary>
        private static readonly Type ModelType = typeof(ConfigurationPlugin).Assembly.GetType("LormeDor.Plugin.Back.SmartKiosk.Terminals.TerminalModel");
        /// <summary>
        /// The hall lists these out of order, along with a deleted table. The tests expect the
        /// deleted table in neither list.
        /// </summary>
        private readonly Table _t1 = new Table { Id = Guid.NewGuid(), Num = 1 }, _t2 = new Table { Id = Guid.NewGuid(), Num = 2 };
        private readonly Table _deleted = new Table { Id = Guid.NewGuid(), Num = 3, Deleted = true };
        private readonly Group _hall;
        /// <summary>
        /// Passing true allows a non-public constructor.
        /// </summary>
        private readonly object _model = Activator.CreateInstance(ModelType, true);

        public TerminalModelTests()
        {
            _hall = new Group { Id = Guid.NewGuid(), NameLocal = "Main hall", RestaurantSections = { new RestaurantSection { Tables = { _t2, _deleted, _t1 } } } };
            BackHostState.Current = new BackHostState
            {
                Groups = { _hall },
                OrderTypes =
                {
                    new OrderType { Id = Guid.NewGuid(), Name = "Dine in" },
                    new OrderType { Id = Guid.NewGuid(), Name = "Pickup", OrderServiceType = OrderServiceType.DELIVERY_PICKUP },
                    new OrderType { Id = Guid.NewGuid(), Name = "Old", Deleted = true }
                }
            };
            // As TerminalSettingsControl prepares its model.
            Set("Groups", new BindingList<Group> { _hall });
            // Empty lists that SetCurrentConfig fills from the config and the hall.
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
            var config = new SSTConfig { Name = "Kiosk 1", Hostname = "kiosk-1", SalePointId = _hall.Id, DefaultTableId = _t1.Id, TakeawayTableId = _t2.Id };

            Call("SetCurrentConfig", config);

            // The takeaway table is kept out of the default-table list and vice versa, so each
            // list here holds one table.
            Assert.Equal(new[] { 1 }, Nums("Tables"));
            Assert.Equal(new[] { 2 }, Nums("TakeawayTables"));
            Assert.Equal(new[] { "Dine in", "Pickup" }, ((IEnumerable<OrderType>)Get("OrderTypes")).Select(o => o.Name));
            // Loading a config does not count as a change.
            Assert.Equal(("kiosk-1", _hall, _t1, false), (Get("Hostname"), Get("RestaurantGroup"), Get("DefaultTable"), HasChanges));

            Set("Name", "Kiosk at the door");
            Set("CurrencyName", "RUB");

            // Setters write straight into the config object and mark the model changed.
            Assert.Equal(("Kiosk at the door", "RUB", true), (config.Name, config.VisualConfig.CurrencyName, HasChanges));
        }

        [Theory]
        [InlineData(LayoutType.LAYOUT_1, "SetDarkPalette")]
        [InlineData(LayoutType.LAYOUT_2, "SetDarkPalette")]
        [InlineData(LayoutType.LAYOUT_2, "SetLightPalette")]
        public void PalettePresetsFollowTheLayout(LayoutType layout, string preset)
        {
            var config = new SSTConfig();
            Call("SetCurrentConfig", config);

            Set("Layout", layout);   // a new layout takes its light preset; the same layout changes nothing
            // The expected count assumes a new config already has LAYOUT_1, so setting it adds no
            // preset.
            Assert.Equal(layout == LayoutType.LAYOUT_1 ? 0 : VisualConfig.LightPallets[layout].Count, config.VisualConfig.ColorPalette.Count);
            Call(preset);

            var expected = preset == "SetDarkPalette" ? VisualConfig.DarkPallets[layout] : VisualConfig.LightPallets[layout];
            Assert.Equal(expected, config.VisualConfig.ColorPalette);
            // The palette keys must match the layout's options exactly; order is ignored.
            Assert.Equal(VisualConfig.LayoutPaletteOptions[layout].OrderBy(k => k), config.VisualConfig.ColorPalette.Keys.OrderBy(k => k));
            Assert.True(HasChanges);
        }
    }
}
