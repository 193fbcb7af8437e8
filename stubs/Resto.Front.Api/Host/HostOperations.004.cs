// Stand-in for the cash-desk host (not the real program): the operations the booking-sync plugin (004) calls beyond
// those of HostOperations.019.cs, done on the in-memory state: banquet start, order types, external prepayments and
// the cash session.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api.Host
{
    public partial class HostOperations
    {
        /// <summary>Starts a banquet; refused while its order is open on the cash desk screen.</summary>
        public void StartBanquet(IReserve reserve, IUser user, ICredentials credentials)
        {
            if (!(credentials is User))
                throw new ArgumentNullException(nameof(credentials), "Значение не может быть неопределенным.");
            var orderId = _host.Reserves.FirstOrDefault(r => r.Id == reserve?.Id)?.OrderId;
            if (orderId != null && orderId == _host.CurrentOrderId)
                throw new EntityAlreadyInUseException($"Order {orderId} is open on the cash desk");
            var session = new EditSession(_host);
            session.StartBanquet(reserve, user);
            session.Submit((User)credentials);
        }

        public IReadOnlyList<IOrderType> GetOrderTypes() => _host.OrderTypes.ToList();

        public IPaymentItem AddExternalPaymentItem(decimal sum, bool useSumWithoutDiscount, IPaymentAdditionalData additionalData,
            object organizationDetailsInfo, IPaymentType paymentType, IOrder order, ICredentials validationToken)
        {
            var entity = Editable(order, validationToken);
            var item = NewPayment(sum, paymentType, false);
            entity.PaymentList.Add(item);
            _host.OrderChanged(entity);
            return item;
        }

        /// <summary>Removes a payment; a processed one only while the cash session is open.</summary>
        public void DeleteExternalPaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials)
        {
            var entity = Editable(order, credentials);
            var payment = entity.PaymentList.FirstOrDefault(p => p.Id == paymentItem?.Id)
                ?? throw new EntityNotFoundException($"Payment {paymentItem?.Id} not found in order {entity.Number}");
            if (payment.Status == PaymentStatus.Processed && _host.CafeSession.IsClosed)
                throw new ConstraintViolationException("A processed payment cannot be deleted while the cash session is closed");
            entity.PaymentList.Remove(payment);
            _host.OrderChanged(entity);
        }

        public void ProcessPrepay(IOrder order, IPaymentItem paymentItem, ICredentials credentials, object pointOfSale, object paymentDataContext) =>
            ProcessPrepay(order, paymentItem, credentials);

        public void OpenCafeSession(ICredentials credentials)
        {
            if (!(credentials is User))
                throw new ArgumentNullException(nameof(credentials), "Значение не может быть неопределенным.");
            _host.OpenCafeSession();
        }

        public void CloseCafeSession(ICredentials credentials)
        {
            if (!(credentials is User))
                throw new ArgumentNullException(nameof(credentials), "Значение не может быть неопределенным.");
            _host.CloseCafeSession();
        }

        public bool IsAllCafeSessionsOpen() => !_host.CafeSession.IsClosed;
    }

    public partial class FrontHostState
    {
        public List<OrderType> OrderTypes { get; set; } = new List<OrderType>();

        /// <summary>Opens a new cash session and tells the plugins.</summary>
        public void OpenCafeSession()
        {
            if (!CafeSession.IsClosed)
                throw new InvalidOperationException("The cash session is already open");
            CafeSession = new CafeSession { Id = Guid.NewGuid() };
            Print("[HOST] cash session opened");
            Notifications.CafeSessionOpeningSubject.OnNext((Operations.TryGetReceiptChequePrinter(false), Operations.ViewManager));
        }
    }

    public partial class Order : INewOrderStub { }

    public partial class EditSession
    {
        public void SetOrderType(IOrderType orderType, IOrderStub order)
        {
            var type = orderType == null ? null : _host.OrderTypes.FirstOrDefault(t => t.Id == orderType.Id)
                ?? throw new EntityNotFoundException($"Order type {orderType.Id} not found");
            Change(_ => OrderOf(order).OrderTypeEntity = type);
        }

        public void DeleteOrderGuest(IOrderStub order, IOrderGuestItemStub guest) =>
            Change(_ => OrderOf(order).GuestList.RemoveAll(g => g == guest || g.Id == (guest as IOrderGuestItem)?.Id));
    }
}
