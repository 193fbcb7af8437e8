// Stand-in for the cash-desk host (not the real program): what the loyalty / gift-card / wallet plugin (017) needs
// from the host: cheque task processors told about the Z report, the register's cash session (with its opening time),
// barcodes and card swipes on the order edit screen, payment sums changed in an edit session, OK/Cancel popups.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Session;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    public partial class FrontHostState
    {
        [Newtonsoft.Json.JsonIgnore] public List<IChequeTaskProcessor> ChequeTaskProcessors { get; } = new List<IChequeTaskProcessor>();

        /// <summary>The cash desk's fiscal register.</summary>
        [Newtonsoft.Json.JsonIgnore] public CashRegister CashRegister { get; } = new CashRegister { Name = "Fiscal register" };

        /// <summary>The Z report: the cheque task processors are told before and after it prints, then the cash session closes.</summary>
        public void ZReport()
        {
            foreach (var processor in ChequeTaskProcessors.ToList())
                processor.BeforeZReport(CashRegister, 0, Users.First(), Operations.ViewManager);
            Print($"[PRINT {CashRegister.Name}] Z report of the cash session opened {CafeSession.OpenTime:yyyy-MM-dd HH:mm}");
            foreach (var processor in ChequeTaskProcessors.ToList())
                processor.AfterZReport(CashRegister, new Data.Device.Results.PostResult(), Users.First(), Operations.ViewManager);
            if (!CafeSession.IsClosed)
                CloseCafeSession();
        }

        /// <summary>A card is swiped while the order is open on the order edit screen: true when a plugin took it.</summary>
        public bool CardSwiped(Order order, string track) =>
            Notifications.OrderEditCardSlided.Raise((new CardInputDialogResult(track, track), order, Operations, Operations.ViewManager)).Contains(true);

        /// <summary>A barcode is scanned while the order is open on the order edit screen: true when a plugin took it.</summary>
        public bool BarcodeScanned(Order order, string barcode) =>
            Notifications.OrderEditBarcodeScanned.Raise((barcode, order, Operations, Operations.ViewManager)).Contains(true);
    }

    public class CashRegister : ICashRegisterInfo
    {
        public string Name { get; set; }
    }

    public partial class CafeSession
    {
        public DateTime OpenTime { get; set; } = DateTime.Now;
    }

    public partial class HostOperations
    {
        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor)
        {
            _host.ChequeTaskProcessors.Add(chequeTaskProcessor);
            return Disposable.Create(() => _host.ChequeTaskProcessors.Remove(chequeTaskProcessor));
        }

        public ICafeSession TryGetCafeSessionByCashRegister(ICashRegisterInfo cashRegister) =>
            cashRegister == _host.CashRegister ? _host.CafeSession : null;

        public string TryGetOrderExternalDataByKey(IOrder order, string key) => order.TryGetOrderExternalDataByKey(key);
    }

    public partial class Order
    {
        // FullSum and Cashier are V6's (Host.V6.cs).
        IUser IOrder.Cashier => Cashier;
    }

    public partial class OrderProductItem
    {
        public string ProductCustomName { get; set; }
    }

    public partial class OrderModifierItem
    {
        [Newtonsoft.Json.JsonIgnore] public decimal Price => ProductEntity.Price;
    }

    public partial class Product
    {
        public string FastCode { get; set; }
    }

    public partial class User
    {
        public string Code { get; set; } = "";
    }

    public partial class PaymentItem
    {
        [Newtonsoft.Json.JsonIgnore] public Data.Organization.IPointOfSale PointOfSale => new HostRestaurant(FrontHostState.Current);
    }

    public partial class HostNotifications
    {
        public PluginHandlers<(string barcode, IOrder order, IOperationService os, IViewManager vm), bool> OrderEditBarcodeScanned { get; } =
            new PluginHandlers<(string, IOrder, IOperationService, IViewManager), bool>();
    }

    public partial class EditSession
    {
        public void ChangePaymentItemSum(decimal tipsSum, decimal donationSum, decimal sum, IPaymentItem paymentItem, IOrderStub order) =>
            Change(_ =>
            {
                var entity = OrderOf(order);
                var payment = entity.PaymentList.FirstOrDefault(p => p.Id == paymentItem?.Id)
                    ?? throw new EntityNotFoundException($"Payment {paymentItem?.Id} not found in order {entity.Number}");
                payment.Sum = sum;
            });
    }

    public partial class HostViewManager
    {
        public bool ShowOkCancelPopup(string title, string message) =>
            string.Equals(_host.Ask($"{title}: {message} (ok/cancel)")?.Trim(), "ok", StringComparison.OrdinalIgnoreCase);
    }
}
