// Stand-in for the cash-desk host's plugin API (not the real assembly): what the booking-sync plugin (004) calls
// beyond the reserve/client/edit-session members of Remarked.019.cs. Written from its calls; the behaviour is the
// in-memory host in Host/HostOperations.004.cs.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api
{
    public partial interface IOperationService
    {
        void StartBanquet(IReserve reserve, IUser user, ICredentials credentials);
        IReadOnlyList<IOrderType> GetOrderTypes();
        IPaymentItem AddExternalPaymentItem(decimal sum, bool useSumWithoutDiscount, IPaymentAdditionalData additionalData,
            object organizationDetailsInfo, IPaymentType paymentType, IOrder order, ICredentials validationToken);
        void DeleteExternalPaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials);
        void ProcessPrepay(IOrder order, IPaymentItem paymentItem, ICredentials credentials, object pointOfSale, object paymentDataContext);
        void OpenCafeSession(ICredentials credentials);
        void CloseCafeSession(ICredentials credentials);
        bool IsAllCafeSessionsOpen();
    }

    /// <summary>The call forms with the argument names and counts 004 uses, over the members declared elsewhere.</summary>
    public static class OperationServiceCallForms
    {
        public static IEnumerable<IOrder> GetOrders(this IOperationService operations, bool includeDeletedOrders = false,
            bool includeClosedOrders = false, bool addLightDishes = false) =>
            operations.GetOrders(includeDeletedOrders, includeClosedOrders);

        public static IClient TryGetClientById(this IOperationService operations, Guid guid) =>
            operations.TryGetClientById(guid);

        /// <summary>Clients whose phone contains the value.</summary>
        public static IReadOnlyList<IClient> SearchClients(this IOperationService operations, string value, ICredentials credentials) =>
            operations.SearchClients(value, credentials, SearchType.Contains, ClientFields.Phone);

        public static INewOrderStub CreateOrder(this Editors.IEditSession session, IEnumerable<ITable> tables) =>
            (INewOrderStub)session.CreateOrder(tables, null, false);

        public static void ChangeReserveEstimatedStartTime(this Editors.IEditSession session, DateTime time, IReserve reserve) =>
            session.ChangeReserveEstimatedStartTime(time, reserve);

        public static void ChangeReserveReminder(this Editors.IEditSession session, bool isReminded, IReserve reserve) =>
            session.ChangeReserveReminder(isReminded, reserve);
    }
}

namespace Resto.Front.Api.Editors
{
    public partial interface IEditSession
    {
        void SetOrderType(IOrderType orderType, IOrderStub order);
        void DeleteOrderGuest(IOrderStub order, IOrderGuestItemStub guest);
    }
}

namespace Resto.Front.Api.Editors.Stubs
{
    /// <summary>An order made in an edit session and not yet submitted.</summary>
    public partial interface INewOrderStub : IOrderStub { }
}

namespace Resto.Front.Api.Exceptions
{
    /// <summary>The entity is being edited elsewhere (e.g. the order is open on a cash desk screen).</summary>
    public class EntityAlreadyInUseException : Exception
    {
        public EntityAlreadyInUseException(string message) : base(message) { }
    }

    /// <summary>The change breaks a rule of the host (e.g. a processed payment while the cash session is closed).</summary>
    public class ConstraintViolationException : Exception
    {
        public ConstraintViolationException(string message) : base(message) { }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public partial interface IOrderCompoundItemComponent
    {
        decimal Cost { get; }
    }
}
