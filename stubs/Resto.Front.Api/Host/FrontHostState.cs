// Stand-in for the cash-desk host (not the real program): the in-memory state the plugin API works on.
// FrontHost loads it from a JSON file; tests build it in code. Popups read their answers from Input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.Host
{
    public partial class FrontHostState
    {
        public static FrontHostState Current { get; set; } = new FrontHostState();

        public FrontHostState()
        {
            Operations = new HostOperations(this);
            Log = new HostLog(this);
        }

        [JsonIgnore] public HostOperations Operations { get; }
        [JsonIgnore] public HostLog Log { get; }
        [JsonIgnore] public TextReader Input { get; set; } = TextReader.Null;
        [JsonIgnore] public TextWriter Output { get; set; } = TextWriter.Null;
        [JsonIgnore] public bool ShutdownRequested { get; private set; }
        /// <summary>Everything the plugin showed: notifications, errors, popups and log lines, as printed.</summary>
        [JsonIgnore] public HostStandIn.PrintedLines Printed { get; } = new HostStandIn.PrintedLines();

        public Guid TerminalsGroupId { get; set; } = Guid.NewGuid();
        public string TerminalsGroupName { get; set; } = "Main group";
        public List<Terminal> Terminals { get; set; } = new List<Terminal>();
        public List<User> Users { get; set; } = new List<User>();
        public List<Product> Products { get; set; } = new List<Product>();
        public List<Section> Sections { get; set; } = new List<Section>();
        public List<DiscountType> DiscountTypes { get; set; } = new List<DiscountType>();
        public List<Order> Orders { get; set; } = new List<Order>();
        public List<KitchenOrder> KitchenOrders { get; set; } = new List<KitchenOrder>();
        public string DataDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "FrontHostData");

        [JsonIgnore] public List<(string Caption, Action<(IOrder, IOperationService, UI.IViewManager)> Callback)> OrderEditButtons { get; } =
            new List<(string, Action<(IOrder, IOperationService, UI.IViewManager)>)>();
        [JsonIgnore] public List<(string Caption, Action<UI.IViewManager> Callback)> PluginsMenuButtons { get; } =
            new List<(string, Action<UI.IViewManager>)>();
        [JsonIgnore] public List<ExternalOperation> ExternalOperations { get; } = new List<ExternalOperation>();

        public static FrontHostState Load(string path) =>
            JsonConvert.DeserializeObject<FrontHostState>(File.ReadAllText(path));

        public Terminal HostTerminal => Terminals.First();

        /// <summary>Writes a line to the output and keeps it in Printed.</summary>
        public void Print(string line)
        {
            Printed.Add(line);
            Output.WriteLine(line);
            Output.Flush();
        }

        /// <summary>Prints the question and reads the cashier's answer from the next input line (null at the end of input).</summary>
        public string Ask(string question)
        {
            Print("[POPUP] " + question);
            var answer = Input.ReadLine();
            Print("> " + answer);
            return answer;
        }

        public void RequestShutdown()
        {
            ShutdownRequested = true;
            Print("[HOST] the plugin asked the host to shut it down");
        }

        /// <summary>Opens a new order on the host terminal.</summary>
        public Order OpenOrder()
        {
            var order = new Order
            {
                Id = Guid.NewGuid(),
                Number = Orders.Count == 0 ? 1 : Orders.Max(o => o.Number) + 1,
                LastChangedTerminalId = HostTerminal.Id,
                GuestList = { new OrderGuest { Id = Guid.NewGuid(), Name = "Guest 1", Rank = 1 } }
            };
            Orders.Add(order);
            return order;
        }

        public OrderProductItem AddProduct(Order order, Product product, decimal amount)
        {
            var item = new OrderProductItem { Id = Guid.NewGuid(), ProductEntity = product, Amount = amount, Price = product.Price, GuestId = order.GuestList.FirstOrDefault()?.Id ?? Guid.Empty };
            order.ItemList.Add(item);
            return item;
        }

        /// <summary>Sends the order's items that are not yet cooking to the kitchen, each to its product's cooking place.</summary>
        public KitchenOrder SendToKitchen(Order order)
        {
            var kitchenOrder = KitchenOrders.FirstOrDefault(k => k.BaseOrderId == order.Id);
            if (kitchenOrder == null)
            {
                kitchenOrder = new KitchenOrder { Id = Guid.NewGuid(), Number = order.Number, BaseOrderId = order.Id };
                KitchenOrders.Add(kitchenOrder);
            }
            foreach (var item in order.ItemList.Where(i => !i.Deleted && kitchenOrder.ItemList.All(k => k.Id != i.Id)))
            {
                var section = Sections.FirstOrDefault(s => s.Name == item.ProductEntity.CookingPlace) ?? Sections.FirstOrDefault();
                kitchenOrder.ItemList.Add(new KitchenOrderCookingItem
                {
                    Id = item.Id, ProductEntity = item.ProductEntity, Section = section,
                    ProcessingStatus = Data.Kitchen.KitchenOrderItemProcessingStatus.Sent
                });
            }
            return kitchenOrder;
        }
    }

    public class ExternalOperation
    {
        public int PluginId { get; set; }
        public string PluginName { get; set; }
        public string OperationName { get; set; }
        public Func<(byte[] data, string caller, int moduleId, Guid terminalId), byte[]> Handler { get; set; }
    }

    public partial class HostLog : ILog
    {
        private readonly FrontHostState _host;
        public HostLog(FrontHostState host) { _host = host; }
        public void Info(string message) => _host.Print("[LOG INFO] " + message);
        public void Warn(string message) => _host.Print("[LOG WARN] " + message);
        public void Error(string message) => _host.Print("[LOG ERROR] " + message);
        public void Error(string message, Exception exception) => _host.Print("[LOG ERROR] " + message + " " + exception);
    }
}
