// Stand-in for the cash-desk host's plugin API (not the real assembly): the operations a plugin calls.
// Later plugins add members in their own partial declarations; the in-memory host implements them.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public partial interface IOperationService
    {
        ICredentials AuthenticateByPin(string pin);
        ICredentials GetDefaultCredentials();

        IOrder GetOrderById(Guid orderId);
        IOrder TryGetOrderById(Guid orderId);
        IEnumerable<IOrder> GetOrders(bool includeDeleted = false, bool includeClosed = false);
        void ChangeOrderExternalNumber(string externalNumber, IOrder order, ICredentials credentials);
        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order, ICredentials credentials);
        void DeleteOrderExternalData(string key, IOrder order, ICredentials credentials);

        IEnumerable<IDiscountType> GetDiscountTypes();
        void AddDiscount(IDiscountType discountType, IOrder order, ICredentials credentials);
        void DeleteDiscount(IDiscountItem discountItem, IOrder order, ICredentials credentials);

        IEnumerable<IKitchenOrder> GetKitchenOrders();
        void ChangeKitchenOrderItemsProcessingStatus(IKitchenOrder kitchenOrder, IEnumerable<IKitchenOrderCookingItem> items,
            IEnumerable<IKitchenOrderModifierItem> modifiers, KitchenOrderItemProcessingStatus status);

        ITerminalsGroup GetHostTerminalsGroup();
        IEnumerable<ITerminal> GetTerminalsGroupTerminals(ITerminalsGroup terminalsGroup);

        IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService os, IViewManager vm)> callback);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback);

        void AddNotificationMessage(string message, string source, TimeSpan? timeout = null);
        void AddErrorMessage(string message, string source, TimeSpan? timeout = null);

        IDisposable RegisterExternalOperation(string pluginName, string operationName,
            Func<(byte[] data, string caller, int moduleId, Guid terminalId), byte[]> handler);
        IEnumerable<(int pluginId, string pluginName, string operationName)> GetExternalOperations();
        byte[] CallExternalOperation(string pluginName, string operationName, byte[] data);
        byte[] CallExternalOperation(int moduleId, string pluginName, string operationName, byte[] data);
    }
}

namespace Resto.Front.Api.Extensions
{
    public static partial class OperationServiceExtensions
    {
        public static string TryGetOrderExternalDataByKey(this IOperationService os, IOrder order, string key) =>
            order.TryGetOrderExternalDataByKey(key);
    }
}
