// Stand-in for the cash-desk host program (not the real one): the typed commands. Each method marked [Command]
// is one command; later plugins add theirs in partial files beside this one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using LormeDor.Devices.KeyboardListener;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Host;

namespace FrontHost
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandAttribute : Attribute
    {
        public CommandAttribute(string name, string help) { Name = name; Help = help; }
        public string Name { get; }
        public string Help { get; }
    }

    public partial class Commands
    {
        private readonly FrontHostState _host;
        private IFrontPlugin _plugin;
        private Order _current;
        private bool _quit;

        public Commands(FrontHostState host, IFrontPlugin plugin)
        {
            _host = host;
            _plugin = plugin;
        }

        private static IEnumerable<(CommandAttribute Attribute, MethodInfo Method)> All() =>
            typeof(Commands).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Select(m => (m.GetCustomAttribute<CommandAttribute>(), m))
                .Where(c => c.Item1 != null)
                .OrderBy(c => c.Item1.Name);

        /// <summary>Reads commands until "quit" or the end of input, then disposes the plugin.</summary>
        public void Run()
        {
            var commands = All().ToDictionary(c => c.Attribute.Name, c => c.Method);
            _host.Print("[HOST] ready; type 'help' for the commands");
            string line;
            while (!_quit && !_host.ShutdownRequested && (line = _host.Input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                var space = line.IndexOf(' ');
                var name = space < 0 ? line : line.Substring(0, space);
                var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
                if (!commands.TryGetValue(name, out var method))
                {
                    _host.Print($"[HOST] unknown command '{name}'; type 'help'");
                    continue;
                }
                try
                {
                    method.Invoke(this, new object[] { rest });
                }
                catch (TargetInvocationException e)
                {
                    _host.Print("[HOST] error: " + e.InnerException.Message);
                }
            }
            Quit("");
        }

        private Order Current => _current ?? throw new InvalidOperationException("no current order: 'open' or 'select <number>' first");

        [Command("help", "lists the commands")]
        private void Help(string _)
        {
            foreach (var (attribute, _) in All())
                _host.Print($"  {attribute.Name,-10} {attribute.Help}");
        }

        [Command("quit", "disposes the plugin and stops")]
        private void Quit(string _)
        {
            _quit = true;
            if (_plugin == null)
                return;
            _plugin.Dispose();
            _plugin = null;
            _host.Print("[HOST] plugin disposed");
        }

        [Command("orders", "lists the open orders")]
        private void Orders(string _)
        {
            foreach (var order in _host.Orders)
                _host.Print($"  #{order.Number} {order.Status} {order.Id} sum {order.ResultSum}" + (order == _current ? " (current)" : ""));
        }

        [Command("open", "opens a new order and makes it current")]
        private void Open(string _)
        {
            _current = _host.OpenOrder();
            _host.Print($"[HOST] order #{_current.Number} {_current.Id} opened");
            _host.OrderChanged(_current, EntityEventType.Created);
        }

        [Command("select", "<number>: makes the order current")]
        private void Select(string number)
        {
            _current = _host.Orders.FirstOrDefault(o => o.Number.ToString() == number) ?? throw new InvalidOperationException("no order #" + number);
            Show("");
        }

        [Command("add", "<product name or number> [amount]: adds the product to the current order")]
        private void Add(string args)
        {
            var parts = args.Split(' ');
            var amount = 1m;
            var key = args;
            if (parts.Length > 1 && decimal.TryParse(parts.Last(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var a))
            {
                amount = a;
                key = string.Join(" ", parts.Take(parts.Length - 1));
            }
            var product = _host.Products.FirstOrDefault(p => p.Number == key || string.Equals(p.Name, key, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException("no product " + key);
            _host.AddProduct(Current, product, amount);
            _host.OrderChanged(Current);
            Show("");
        }

        [Command("cook", "sends the current order's new items to the kitchen")]
        private void Cook(string _)
        {
            var kitchenOrder = _host.SendToKitchen(Current);
            _host.Print($"[HOST] kitchen order #{kitchenOrder.Number}: {kitchenOrder.ItemList.Count} items");
        }

        [Command("bill", "prints the bill of the current order")]
        private void Bill(string _)
        {
            Current.Status = OrderStatus.Bill;
            Show("");
        }

        [Command("show", "shows the current order: items, discounts, external data, kitchen statuses")]
        private void Show(string _)
        {
            var order = Current;
            _host.Print($"[ORDER] #{order.Number} {order.Id} status {order.Status} external number '{order.ExternalNumber}' sum {order.ResultSum}");
            foreach (var item in order.ItemList)
                _host.Print($"  item {item.ProductEntity.Name} x{item.Amount} at {item.Price}" + (item.Deleted ? " (deleted)" : ""));
            foreach (var discount in order.DiscountList)
                _host.Print($"  discount {discount.Type.Name}");
            foreach (var data in order.ExternalDataMap)
                _host.Print($"  external data {data.Key} = {data.Value}");
            foreach (var item in _host.KitchenOrders.Where(k => k.BaseOrderId == order.Id).SelectMany(k => k.ItemList))
                _host.Print($"  kitchen {item.ProductEntity.Name} at {item.Section?.Name}: {item.ProcessingStatus}");
        }

        [Command("buttons", "lists the buttons the plugin registered")]
        private void Buttons(string _)
        {
            foreach (var button in _host.OrderEditButtons)
                _host.Print($"  order edit screen: {button.Caption}");
            foreach (var button in _host.PluginsMenuButtons)
                _host.Print($"  plugins menu: {button.Caption}");
        }

        [Command("press", "<caption>: presses a button of the order edit screen (on the current order) or of the plugins menu")]
        private void Press(string caption)
        {
            var orderButton = _host.OrderEditButtons.FirstOrDefault(b => b.Caption == caption);
            if (orderButton.Callback != null)
            {
                orderButton.Callback((_host.Orders.First(o => o.Id == Current.Id), _host.Operations, _host.Operations.ViewManager));
                return;
            }
            var menuButton = _host.PluginsMenuButtons.FirstOrDefault(b => b.Caption == caption);
            if (menuButton.Callback == null)
                throw new InvalidOperationException("no button " + caption);
            menuButton.Callback(_host.Operations.ViewManager);
        }

        [Command("ops", "lists the registered external operations")]
        private void Ops(string _)
        {
            foreach (var (id, plugin, operation) in _host.Operations.GetExternalOperations())
                _host.Print($"  [{id}] {plugin} {operation}");
        }

        [Command("call", "<plugin> <operation> <json>: calls an external operation and prints the reply")]
        private void Call(string args)
        {
            var parts = args.Split(new[] { ' ' }, 3);
            if (parts.Length < 2)
                throw new ArgumentException("usage: call <plugin> <operation> <json>");
            var reply = _host.Operations.CallExternalOperation(parts[0], parts[1], Encoding.UTF8.GetBytes(parts.Length > 2 ? parts[2] : "{}"));
            _host.Print("[REPLY] " + (reply == null ? "(none)" : Encoding.UTF8.GetString(reply)));
        }

        [Command("scan", "<text>: the barcode scanner types the text and Enter")]
        private void Scan(string text)
        {
            Scanner.Type(text);
        }
    }

    /// <summary>Stand-in for a keyboard-wedge barcode scanner: types text as key presses into the keyboard listeners.</summary>
    public static class Scanner
    {
        public static void Type(string text)
        {
            foreach (var c in text)
            {
                var (key, shift) = KeyFor(c);
                if (shift)
                    KeyboardListener.KeyDown((int)KeyConverter.KEY.SHIFT);
                KeyboardListener.KeyDown(key);
                KeyboardListener.KeyUp(key);
                if (shift)
                    KeyboardListener.KeyUp((int)KeyConverter.KEY.SHIFT);
            }
            KeyboardListener.KeyDown((int)KeyConverter.KEY.ENTER);
            KeyboardListener.KeyUp((int)KeyConverter.KEY.ENTER);
        }

        /// <summary>The key that types the character in the Latin layout, else in the Cyrillic one.</summary>
        private static (int, bool) KeyFor(char c)
        {
            foreach (var layout in new[] { "En", "Ru" })
                foreach (var shift in new[] { false, true })
                    for (var key = 0x20; key < 0xE0; key++)
                        if (KeyConverter.ToChar(key, shift, layout) == c)
                            return (key, shift);
            throw new ArgumentException($"no key types '{c}'");
        }
    }
}
