// Stand-in for the cash-desk host (not the real program): the operations of the plugin API, done on the
// in-memory state. Later plugins add the members they call in partial files beside this one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    public partial class HostOperations : IOperationService, IIntegrationService
    {
        private readonly FrontHostState _host;

        public HostOperations(FrontHostState host)
        {
            _host = host;
            ViewManager = new HostViewManager(host);
        }

        public HostViewManager ViewManager { get; }

        public ICredentials AuthenticateByPin(string pin) =>
            _host.Users.FirstOrDefault(u => u.Pin == pin) ?? throw new AuthenticationException("No user with this PIN");

        public ICredentials GetDefaultCredentials() => _host.Users.First();

        public IOrder GetOrderById(Guid orderId) =>
            TryGetOrderById(orderId) ?? throw new EntityNotFoundException($"Order {orderId} not found");

        public IOrder TryGetOrderById(Guid orderId) => _host.Orders.FirstOrDefault(o => o.Id == orderId);

        public IEnumerable<IOrder> GetOrders(bool includeDeleted = false, bool includeClosed = false) =>
            _host.Orders.Where(o => (includeDeleted || o.Status != OrderStatus.Deleted) && (includeClosed || o.Status != OrderStatus.Closed)).ToList();

        internal Order Editable(IOrder order, ICredentials credentials)
        {
            if (!(credentials is User))
                throw new ArgumentNullException(nameof(credentials), "Значение не может быть неопределенным.");
            var entity = _host.Orders.FirstOrDefault(o => o.Id == order?.Id) ?? throw new EntityNotFoundException($"Order {order?.Id} not found");
            if (entity.Status == OrderStatus.Closed || entity.Status == OrderStatus.Deleted)
                throw new InvalidOperationException($"Order {entity.Number} is {entity.Status} and cannot be changed");
            return entity;
        }

        public void ChangeOrderExternalNumber(string externalNumber, IOrder order, ICredentials credentials) =>
            Editable(order, credentials).ExternalNumber = externalNumber;

        public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order, ICredentials credentials) =>
            Editable(order, credentials).ExternalDataMap[key] = value;

        public void DeleteOrderExternalData(string key, IOrder order, ICredentials credentials) =>
            Editable(order, credentials).ExternalDataMap.Remove(key);

        public IEnumerable<IDiscountType> GetDiscountTypes() => _host.DiscountTypes.ToList();

        public void AddDiscount(IDiscountType discountType, IOrder order, ICredentials credentials)
        {
            var entity = Editable(order, credentials);
            var type = _host.DiscountTypes.FirstOrDefault(d => d.Id == discountType.Id) ?? throw new EntityNotFoundException($"Discount type {discountType.Id} not found");
            if (!type.IsActive)
                throw new InvalidOperationException($"Discount {type.Name} is not active");
            if (entity.DiscountList.Any(d => d.Type.Id == type.Id))
                throw new InvalidOperationException("Such discount or increase already in the order");
            entity.DiscountList.Add(new DiscountItem { Type = type });
        }

        public void DeleteDiscount(IDiscountItem discountItem, IOrder order, ICredentials credentials)
        {
            if (discountItem == null)
                throw new ArgumentNullException(nameof(discountItem), "Значение не может быть неопределенным.");
            Editable(order, credentials).DiscountList.RemoveAll(d => d.Type.Id == discountItem.DiscountType.Id);
        }

        public IEnumerable<IKitchenOrder> GetKitchenOrders() => _host.KitchenOrders.ToList();

        public void ChangeKitchenOrderItemsProcessingStatus(IKitchenOrder kitchenOrder, IEnumerable<IKitchenOrderCookingItem> items,
            IEnumerable<IKitchenOrderModifierItem> modifiers, KitchenOrderItemProcessingStatus status)
        {
            var entity = _host.KitchenOrders.First(k => k.Id == kitchenOrder.Id);
            var ids = new HashSet<Guid>(items.Select(i => i.Id));
            foreach (var item in entity.ItemList.Where(i => ids.Contains(i.Id)))
                item.ProcessingStatus = status;
        }

        public ITerminalsGroup GetHostTerminalsGroup() => new TerminalsGroup { Id = _host.TerminalsGroupId, Name = _host.TerminalsGroupName };

        public IEnumerable<ITerminal> GetTerminalsGroupTerminals(ITerminalsGroup terminalsGroup) =>
            terminalsGroup.Id == _host.TerminalsGroupId ? _host.Terminals.ToList() : new List<Terminal>();

        public IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService os, IViewManager vm)> callback)
        {
            var entry = (caption, new Action<(IOrder, IOperationService, IViewManager)>(t => callback(t)));
            _host.OrderEditButtons.Add(entry);
            return Disposable.Create(() => _host.OrderEditButtons.Remove(entry));
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback)
        {
            var entry = (caption, new Action<IViewManager>(vm => callback((vm, null))));
            _host.PluginsMenuButtons.Add(entry);
            return Disposable.Create(() => _host.PluginsMenuButtons.Remove(entry));
        }

        public IDisposable AddButton(string caption, Action<(IViewManager vm, IReceiptPrinter printer, IProgressBar progressBar)> callback)
        {
            var entry = (caption, new Action<IViewManager>(vm => callback((vm, null, null))));
            _host.PluginsMenuButtons.Add(entry);
            return Disposable.Create(() => _host.PluginsMenuButtons.Remove(entry));
        }

        public string GetDataStorageDirectoryPath()
        {
            System.IO.Directory.CreateDirectory(_host.DataDirectory);
            return _host.DataDirectory;
        }

        public void AddNotificationMessage(string message, string source, TimeSpan? timeout = null) =>
            _host.Print($"[NOTIFICATION {source}] {message}");

        public void AddErrorMessage(string message, string source, TimeSpan? timeout = null) =>
            _host.Print($"[ERROR {source}] {message}");

        public IDisposable RegisterExternalOperation(string pluginName, string operationName,
            Func<(byte[] data, string caller, int moduleId, Guid terminalId), byte[]> handler)
        {
            if (_host.ExternalOperations.Any(o => o.PluginName == pluginName && o.OperationName == operationName))
                throw new InvalidOperationException($"External operation {pluginName}/{operationName} is already registered");
            var operation = new ExternalOperation { PluginId = _host.ExternalOperations.Count + 1, PluginName = pluginName, OperationName = operationName, Handler = handler };
            _host.ExternalOperations.Add(operation);
            return Disposable.Create(() => _host.ExternalOperations.Remove(operation));
        }

        public IEnumerable<(int pluginId, string pluginName, string operationName)> GetExternalOperations() =>
            _host.ExternalOperations.Select(o => (o.PluginId, o.PluginName, o.OperationName)).ToList();

        public byte[] CallExternalOperation(string pluginName, string operationName, byte[] data) =>
            CallExternalOperation(0, pluginName, operationName, data);

        public byte[] CallExternalOperation(int moduleId, string pluginName, string operationName, byte[] data)
        {
            var operation = _host.ExternalOperations.FirstOrDefault(o => o.PluginName == pluginName && o.OperationName == operationName)
                ?? throw new InvalidOperationException($"External operation {pluginName}/{operationName} is not registered");
            return operation.Handler((data, pluginName, moduleId, _host.HostTerminal.Id));
        }
    }
}
