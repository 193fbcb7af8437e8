/*
 * Creates, updates and cancels reserves (banquets) in the front system from incoming reserve data,
 * and manages a deposit prepayment attached to each reserve's order. CreateReserve and
 * UpdateReserve find or create the client, queue reserve and order changes in the caller's edit
 * session, submit them, then re-read the reserve and call AddPrePay when a deposit is given and no
 * payment of the plugin's payment type exists yet. AddPrePay and DeletePrePay depend on
 * DradeNoPlugin.CafeSessionsStatus and AppSettings flags: with a closed cafe session they either
 * defer the prepay into a plugin cache or briefly open and close a session around the payment
 * call. Every operation uses one shared set of credentials, obtained by PIN when the class is
 * first used.
 */
using LormeDor.Front.DradeNo.JsonRpc.ProcessingRequests.DTOs;
using LormeDor.Front.DradeNo.JsonRpc.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;

namespace LormeDor.Front.DradeNo.JsonRpc.ProcessingRequests
{
    public static class ReserveHelper
    {
        public static bool IsRpcActive = false;
        /// <summary>
        /// Evaluated once at type initialization and passed as credentials or validation token to
        /// every operation below; if this call throws, the type fails to initialize and every later
        /// use of the class throws.
        /// </summary>
        private static readonly ICredentials _credentials = PluginContext.Operations.AuthenticateByPin("YOUR_PIN");//do not remove, needed for authentication

        /// <summary>
        /// Lookup order: by Guid when the guest has one, otherwise by each phone in turn; if
        /// nothing matches, a new client is created and submitted. A Guid that finds no client goes
        /// straight to creation without any phone search.
        /// </summary>
        private static IClient GetOrCreateClient(Guest guest)
        {
            // The session is only submitted in the creation branch; the lookup branches leave it
            // unused.
            var editSession = PluginContext.Operations.CreateEditSession();
            IClient client = null;

            //Если передан гуид, то вызываем по тому гуиду клиента
            if (guest.Guid.HasValue)
            {
                client = PluginContext.Operations.TryGetClientById(guid: guest.Guid.Value);
            }
            //Иначе ищем по телефону
            else if (guest.Phones != null)
            {
                foreach (var phone in guest.Phones)
                {
                    // Each phone is searched separately, and the loop stops at the first phone
                    // that yields a matching client.
                    var phonesResult = PluginContext.Operations.SearchClients(phone, _credentials);

                    if (phonesResult != null)
                    {
                        // Ordinal, case-sensitive substring match on the stored name, so a guest
                        // named "Ann" matches a client named "Anna Smith".
                        client = phonesResult.FirstOrDefault(f => f.Name.Contains(guest.Name));
                        if (client != null)
                        {
                            break;
                        }
                    }
                }
            }

            //Проверяем если по имени, телефону, гуиду не получили клиента
            if (client == null)
            {
                //создаём нового
                var clientPhonesDto = new List<PhoneDto>();
                // Only the first phone gets IsMain: phones [A, B, C] become A main, B and C not.
                var isMainFlag = true;
                if (guest.Phones != null)
                foreach (var phone in guest.Phones)
                {
                    clientPhonesDto.Add(new PhoneDto()
                    {
                        PhoneValue = phone,
                        IsMain = isMainFlag,
                    });
                    isMainFlag = false;
                }
                // Only the first card is kept; with no cards, or a null list, the client is
                // created without a card.
                var card = guest.Cards?.FirstOrDefault()?.CardNumber;
                var clientGuid = Guid.NewGuid();
                // Keeps generating ids until no existing client owns one, so CreateClient gets an
                // unused id.
                while (PluginContext.Operations.TryGetClientById(clientGuid) != null)
                    clientGuid = Guid.NewGuid();

                // The display name is "Surname Name" joined by a space; the registration date is
                // the current local time.
                editSession.CreateClient(clientGuid, $"{guest.Surname} {guest.Name}", clientPhonesDto, card, DateTime.Now);
                PluginContext.Operations.SubmitChanges(editSession, _credentials);
                // Read back by id after submission, so the returned object is the client that now
                // exists.
                client = PluginContext.Operations.GetClientById(clientGuid);
            }

            return client;
        }

        /// <summary>
        /// Removes the first payment of the plugin's payment type from the reserve's order.
        /// Failures are logged rather than rethrown, except for errors inside the
        /// ConstraintViolationException handler, so UpdateReserve continues to cancel the reserve
        /// either way.
        /// </summary>
        private static void DeletePrePay(IReserve reserve)
        {
            var dradeNoPaymentType = GetPaymentType();

            // GetPaymentType can fall back to another type, so the match is against whatever type
            // it returns.
            var prepay = reserve.Order.Payments.Where(p => p.Type.Id == dradeNoPaymentType.Id).FirstOrDefault();
            try
            {
                if (prepay == null)
                    return;

                // With any status other than Closed, the payment is deleted directly, with no
                // session handling.
                if (DradeNoPlugin.CafeSessionsStatus != CafeSessionStatusType.Closed)
                {
                    PluginContext.Operations.DeleteExternalPaymentItem(prepay, reserve.Order, _credentials);
                    PluginContext.Log.Info("Prepay deleted from order");
                    return;
                }
                if (!AppSettings.Default.ProcessPrepayWithClosedCafeSession)
                {
                    // Caught by the general handler below and only logged, so the prepay stays on
                    // the order.
                    throw new Exception("Cafe session is closed");
                }
                PluginContext.Log.Info("IsAllCafeSessionsOpen - false, Opening CafeSession for 1 min for add Delet ePrePay");
                // The session is opened just for this delete; the finally block closes it even if
                // the delete throws.
                PluginContext.Operations.OpenCafeSession(_credentials);
                try
                {
                    PluginContext.Operations.DeleteExternalPaymentItem(prepay, reserve.Order, _credentials);
                }
                finally
                {
                    PluginContext.Operations.CloseCafeSession(_credentials);
                }
            }
            catch (ConstraintViolationException ex)
            {
                // Any constraint violation from the try block leads to one retry inside an
                // explicitly opened session. Exceptions thrown here are not caught by the sibling
                // handler and reach the caller, and if the delete throws, the session opened here
                // is not closed.
                PluginContext.Log.Error($"try paid with Close CafeSession ");
                PluginContext.Log.Info("IsAllCafeSessionsOpen - false, Opening CafeSession for 1 minfor add Delete PrePay");
                PluginContext.Operations.OpenCafeSession(_credentials);
                PluginContext.Operations.DeleteExternalPaymentItem(prepay, reserve.Order, _credentials);
                PluginContext.Operations.CloseCafeSession(_credentials);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Delete PrePay Error: ", e);
            }
        }

        /// <summary>
        /// True when both collections have the same count and every new table's Id appears among
        /// the old ones, in any order. Example: old {T1, T2} and new [T2, T1] give true; old {T1}
        /// and new [T1, T2] give false on count.
        /// </summary>
        private static bool MatchTables(IEnumerable<ITable> oldTables, List<ITable> newTables)
        {
            if (oldTables.Count() != newTables.Count)
            {
                return false;
            }

            foreach (var newTable in newTables)
            {
                var oldTable = oldTables
                    .Where(t => t.Id == newTable.Id)
                    .FirstOrDefault();

                if (oldTable == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns PrePayAdded, DeferredPrePay or PrePayFailed. Any exception, including a missing
        /// reserve or no existing payment when isDeferred is true, is logged and reported as
        /// PrePayFailed.
        /// </summary>
        public static PrePayStatusType AddPrePay(Guid reserveId, int depositSum, bool isDeferred = false)
        {
            IOrder currentOrder = null;

            try
            {
                var reseve = PluginContext.Operations.GetReserveById(reserveId);
                currentOrder = reseve.Order;

                var dradeNoPaymentType = GetPaymentType();
                // With isDeferred the existing payment of the plugin type is reused instead of
                // adding a new one; First throws if none exists, which ends in PrePayFailed.
                IPaymentItem prepayItem = isDeferred
                    ? currentOrder.Payments.First(x => x.Type.Id == GetPaymentType().Id)
                    : PluginContext.Operations.AddExternalPaymentItem(
                        sum: depositSum,
                        useSumWithoutDiscount: true,
                        additionalData: null,
                        organizationDetailsInfo: null,
                        paymentType: dradeNoPaymentType,
                        order: currentOrder,
                        validationToken: _credentials);

                if (DradeNoPlugin.CafeSessionsStatus == CafeSessionStatusType.Closed)
                {
                    if (!AppSettings.Default.ProcessPrepayWithClosedCafeSession)
                    {
                        // The payment item has already been added to the order at this point; only
                        // processing is postponed. The sum is stored under the reserve id, and a
                        // later call for the same reserve replaces the earlier sum.
                        DradeNoPlugin.ReservsPrepaysQueueCache.AddOrUpdate(reserveId, depositSum);
                        return PrePayStatusType.DeferredPrePay;
                    }
                    // If NeedProcessPrepay is off, no session is opened and the added item stays
                    // unprocessed, yet the method still reports PrePayAdded.
                    if (AppSettings.Default.NeedProcessPrepay)
                    {
                        PluginContext.Log.Info("IsAllCafeSessionsOpen - false, Opening CafeSession for 1 min for Add PrePay");
                        PluginContext.Operations.OpenCafeSession(_credentials);
                        try
                        {
                            PluginContext.Operations.ProcessPrepay(currentOrder, prepayItem, _credentials, null, null);
                        }
                        finally
                        {
                            PluginContext.Operations.CloseCafeSession(_credentials);
                        }
                    }
                }
                else
                {
                    if (AppSettings.Default.NeedProcessPrepay)
                    {
                        PluginContext.Operations.ProcessPrepay(currentOrder, prepayItem, _credentials, null, null);
                    }
                }
                // Reached also when processing was skipped because NeedProcessPrepay is false.
                return PrePayStatusType.PrePayAdded;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"AddPrePay PrePay Error: ", e);
                return PrePayStatusType.PrePayFailed;
            }
        }

        /// <summary>
        /// Looks up the payment type by exact, case-sensitive match on the configured name. On any
        /// failure, including a missing name, it logs a warning and returns the first payment type
        /// of any kind, or null when none exist.
        /// </summary>
        public static IPaymentType GetPaymentType()
        {
            try
            {
                // The exception thrown for a missing name is caught just below, so callers never
                // see it.
                Guid paymenttypeId = PluginContext.Operations.GetPaymentTypes().Where(t => t.Name == AppSettings.Default.PaymentTypeName).FirstOrDefault()?.Id ?? throw new NullReferenceException("Payment type with name \"" + AppSettings.Default.PaymentTypeName + "\" not found.");
                var paymentType = PluginContext.Operations.TryGetPaymentTypeById(paymenttypeId);
                return paymentType;
            }
            catch (Exception exp)
            {
                PluginContext.Log.Warn($"GetPaymentType get FirstOrDefault \n{exp}");
                return PluginContext.Operations.GetPaymentTypes().FirstOrDefault();
            }
        }

        /// <summary>
        /// Creates the banquet, queues reserve and order settings in the caller's edit session,
        /// submits them, optionally starts the banquet, then decides on the prepay. Submission
        /// errors are logged, not thrown; the returned id is always the one from CreateBanquet.
        /// </summary>
        public static Guid CreateReserve(Reserve reserveFromRP, IEditSession editSession, List<ITable> tables, IPaymentType dradeNoPaymentType, out PrePayStatusType prePayStatus)
        {
            var reserveDate = reserveFromRP.Date;
            var duration = reserveFromRP.Duration;
            // Past start times are moved to three minutes from now. Example: now 12:00, requested
            // 11:30 for 120 minutes, so the end is 13:30 and the new start is 12:03 with duration
            // round(87) = 87.
            if (DateTime.Now > reserveFromRP.Date)
            {
                reserveDate = DateTime.Now.AddMinutes(3);
                if (reserveFromRP.Date.AddMinutes(reserveFromRP.Duration) > DateTime.Now)
                {
                    duration = Math.Round((reserveFromRP.Date.AddMinutes(duration) - reserveDate).TotalMinutes);
                    // A remaining time under 15 minutes is raised to 15: with the end at 12:10 and
                    // the start at 12:03, 7 becomes 15. If the requested end has already passed,
                    // the original duration is kept.
                    if (duration < 15)
                    {
                        duration = 15;
                    }
                }
            }
            // A null client aborts creation before any banquet exists.
            var client = GetOrCreateClient(reserveFromRP.Guest) ?? throw new NullReferenceException("Error add guest to order.");
            // Executes immediately, outside the edit session, so the reserve exists even if the
            // submission below fails.
            var reserve = PluginContext.Operations.CreateBanquet(
                reserveDate,
                string.Empty,
                client,
                tables,
                _credentials);
            var reserveId = reserve.Id;

            // Stamps the reserve id with the current time in the plugin-wide cache; UpdateReserve
            // refreshes the same entry.
            DradeNoPlugin.ReservesWithCreationTime.AddOrUpdate(reserveId, DateTime.Now);

            // These changes are only queued; they take effect at SubmitChanges below.
            editSession.ChangeReserveDuration(TimeSpan.FromMinutes(duration), reserve);
            editSession.ChangeReserveComment(comment: reserveFromRP.Comment, reserve: reserve);
            editSession.ChangeReserveEstimatedStartTime(time: reserveDate, reserve: reserve);
            editSession.ChangeReserveGuestsCount(guestsCount: reserveFromRP.GuestCount, reserve: reserve);
            editSession.ChangeReserveReminder(isReminded: reserveFromRP.IsRemind == "1", reserve: reserve);
            editSession.ChangeReserveTables(tables: tables, reserve: reserve);

            //order
            var order = editSession.CreateOrder(tables);
            // Picks the first order type that serves at tables; if none exists, null is passed.
            editSession.SetOrderType(
                PluginContext.Operations.GetOrderTypes()
                    .Where(t => t.OrderServiceType == OrderServiceTypes.ServeAtTables)
                    .FirstOrDefault(),
                    order
                    );
            editSession.AddOrderGuest(
                name: client.Name,
                order: order
                );

            editSession.ChangeEstimatedOrderGuestsCount(guestsCount: reserveFromRP.GuestCount, order: order);

            // Checks the reserve object returned by CreateBanquet, binding the new order only if
            // it has none.
            if (reserve.Order == null)
            {
                editSession.BindReserveToOrder(reserve: reserve, order: order);
            }

            // Both handlers only log, so execution goes on; if the order never got bound, the
            // Order check below yields PrePayFailed.
            try
            {
                PluginContext.Operations.SubmitChanges(editSession, _credentials);
            }
            catch (EntityAlreadyInUseException)
            {
                PluginContext.Log.Error("EntityAlreadyInUseException exeption");
            } 
            catch (Exception exp)
            {
                PluginContext.Log.Error("CreateReserve ex ", exp);
            }

            // A reserve that arrives with status "come" is started at once, using the current user
            // for the shared credentials.
            if (reserveFromRP.Status == "come")
            {
                PluginContext.Operations.StartBanquet(
                    reserve: reserve,
                    user: PluginContext.Operations.GetUser(_credentials),
                    credentials: _credentials);
            }

            // Pauses one second, then re-reads the reserve by id; the checks below use this fresh
            // copy, not the instance from CreateBanquet.
            Thread.Sleep(1000);
            var currentReserve = PluginContext.Operations.TryGetReserveById(reserveId);
            if (currentReserve.Order != null)
            {
                var payments = currentReserve.Order.Payments;
                // A prepay is added only when a deposit sum is given and the order has no payment
                // of the plugin's type. Example: deposit 500 with only a cash payment calls
                // AddPrePay, while a null deposit gives WithoutPrePay.
                prePayStatus = reserveFromRP.DepositSum.HasValue && (payments.Count == 0 ||
                    !payments.Any(p => p.Type.Id == dradeNoPaymentType.Id))
                        ? AddPrePay(reserve.Id, reserveFromRP.DepositSum.Value)
                        : PrePayStatusType.WithoutPrePay;
            }
            else
            {
                prePayStatus = PrePayStatusType.PrePayFailed;
            }

            return reserveId;
        }

        /// <summary>
        /// Looks up the reserve by its Guid, which must have a value, and throws if none is found.
        /// It dispatches on Status: "cancel" or "not_come" cancels, "come" starts the banquet or
        /// saves the comment, "other" edits the reserve; any other status changes only the cache
        /// timestamp.
        /// </summary>
        public static Guid UpdateReserve(Reserve reserveFromRP, IEditSession editSession, List<ITable> tables, IPaymentType dradeNoPaymentType, out PrePayStatusType prePayStatus)
        {
            var reserve = PluginContext.Operations.TryGetReserveById(reserveFromRP.Guid.Value) ?? throw new NullReferenceException($"Reserve with id \"{reserveFromRP.Guid.Value}\" not found.");

            DradeNoPlugin.ReservesWithCreationTime.AddOrUpdate(reserve.Id, DateTime.Now);
            prePayStatus = PrePayStatusType.WithoutPrePay;

            // The prepay is removed before cancelling, and its failures are logged inside
            // DeletePrePay, so cancellation still runs.
            if (reserveFromRP.Status == "cancel" || reserveFromRP.Status == "not_come")
            {
                DeletePrePay(reserve);
                PluginContext.Operations.CancelReserve(
                    reserve,
                    reserveFromRP.Status == "cancel" ? ReserveCancelReason.ClientRefused : ReserveCancelReason.ClientNotAppeared,
                    _credentials);
            }
            else if (reserveFromRP.Status == "come")
            {
                editSession.ChangeReserveComment(reserveFromRP.Comment, reserve);
                // An already started reserve only gets the queued comment change submitted.
                if (reserve.Status != ReserveStatus.Started)
                {
                    PluginContext.Operations.StartBanquet(
                        reserve: reserve,
                        user: PluginContext.Operations.GetUser(_credentials),
                        credentials: _credentials);
                }
                else
                {
                    PluginContext.Operations.SubmitChanges(editSession, _credentials);
                }
            }
            else if (reserveFromRP.Status == "other")
            {
                // Both the order and the reserve are re-read, so the edits below target current
                // copies.
                var order = PluginContext.Operations.GetOrderById(reserve.Order.Id);
                reserve = PluginContext.Operations.TryGetReserveById(reserveFromRP.Guid.Value);

                var reserveDate = reserveFromRP.Date;
                // Past start times move to three minutes from now, but unlike CreateReserve the
                // duration is taken as given.
                if (DateTime.Now > reserveDate)
                {
                    reserveDate = DateTime.Now.AddMinutes(3);
                }

                if (reserve.Status != ReserveStatus.Started)
                {
                    editSession.ChangeReserveDuration(TimeSpan.FromMinutes(reserveFromRP.Duration), reserve);
                    editSession.ChangeReserveComment(reserveFromRP.Comment, reserve);
                    editSession.ChangeReserveEstimatedStartTime(reserveDate, reserve);
                    editSession.ChangeReserveReminder(reserveFromRP.IsRemind == "1", reserve);
                    // Walks back from the last guest index, stopping before index 1, so the first
                    // two guests are kept: with 5 guests, indices 4, 3 and 2 are deleted. The
                    // count comes from reserve.Order, while the guests come from the fetched
                    // order.
                    for (var i = reserve.Order.Guests.Count - 1; i > 1; i--)
                    {
                        editSession.DeleteOrderGuest(order, order.Guests.ElementAt(i));
                    }
                    editSession.ChangeEstimatedOrderGuestsCount(reserveFromRP.GuestCount, order);
                    editSession.ChangeReserveGuestsCount(reserveFromRP.GuestCount, reserve);

                    // Tables are reassigned on both the reserve and its order only when the table
                    // set differs.
                    if (!MatchTables(order.Tables, tables))
                    {
                        editSession.ChangeReserveTables(tables, reserve);
                        editSession.ChangeOrderTables(reserve.Order, tables);
                    }

                    PluginContext.Operations.SubmitChanges(editSession, _credentials);

                    // Payments are read from a fresh copy after submission, then the same prepay
                    // rule as in CreateReserve is applied.
                    var payments = PluginContext.Operations.TryGetReserveById(reserveFromRP.Guid.Value).Order.Payments;
                    prePayStatus = reserveFromRP.DepositSum.HasValue && (payments.Count == 0 ||
                        !payments.Any(p => p.Type.Id == dradeNoPaymentType.Id))
                            ? AddPrePay(reserve.Id, reserveFromRP.DepositSum.Value)
                            : PrePayStatusType.WithoutPrePay;
                }
            }

            // In every branch this is the id requested in reserveFromRP.Guid.
            return reserve.Id;
        }
    }
}
