/*
 * Creates or updates a reserve or banquet from one request, then keeps its deposits and dishes in
 * step with what the caller sent. UpdateReserve builds a ReserveObj and resolves tables and the
 * start time. It then either creates the reserve, with a bound order when dishes or deposits come
 * along, or applies cancel, not_come or field changes to an existing one. Both paths compare the
 * request with the ReserveObj cached per reserve id, through DepositsHandler and DishesHandler
 * (which use GetPaymentType and FillOrderItemModifiers), and then replace the cache entry.
 * RemarkedPlugin.RpcUpdateReserveActive stays true for the whole call.
 */
using AustinHarris.JsonRpc;
using LormeDor.Front.Remarked.JsonRpc.Helpers;
using LormeDor.Front.Remarked.JsonRpc.RpcMethods.UpdateReserveLogic.UpdateReserveDTO;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods
{
    internal partial class RPCMethods : JsonRpcService
    {
        /// <summary>
        /// Returns the ReserveObj itself with ReserveId filled in, so the caller learns the id of a
        /// new reserve. Item ids stored on its deposits and dishes during this call go back too;
        /// later Update and Delete actions must send them to be matched.
        /// </summary>
        [JsonRpcMethod]
        public object UpdateReserve(
            Guid? guid,
            DateTime date,
            DateTime registerTime,
            string number,
            DateTime? comingTime,
            DateTime? closingTime,
            Guest guest,
            int duration,
            string type,
            int guestCount,
            string status,
            string comment,
            List<string> tablesGUIDs,
            bool? isRemind,
            string cancelReason,
            List<Dish> dishes,
            List<Deposits> deposits,
            bool? isBanquet
        )
        {
            try
            {
                var reserveObj = new ReserveObj(guid, date, registerTime, number, comingTime, closingTime, guest, duration, type, guestCount, status, comment, tablesGUIDs, isRemind, cancelReason, dishes, deposits, isBanquet);

                IClient guestPortable = null;
                // This edit session and the credentials from the configured user PIN serve the
                // rest of the call. The update path submits this same session at the end.
                var session = PluginContext.Operations.CreateEditSession();
                var credentials = PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.UserPin);

                //обрезать комментарий
                reserveObj.Comment = (reserveObj.Comment.Length > 250) ? reserveObj.Comment.Substring(0, 250) : reserveObj.Comment;

                IReserve reserve;
                var tables = new List<ITable>();

                // Every table id must parse as a Guid and exist. A bad one aborts the whole call
                // with -27000 before anything is created or changed.
                foreach (var t in reserveObj.TablesIds)
                {
                    var table = PluginContext.Operations.TryGetTableById(Guid.Parse(t)) ?? throw new Exception("Не удалось найти стол с guid " + t);
                    tables.Add(table);
                }

                // iikoReserveDateTime keeps the requested start, while reserveDateTime may be
                // moved forward below.
                var iikoReserveDateTime = DateTime.Parse(reserveObj.Date);
                var reserveDateTime = DateTime.Parse(reserveObj.Date);
                if (DateTime.Now > reserveDateTime) //если бронируется время в прошлом, бронь создается на 3 минуты в будущем
                {
                    // Example: a 12:00 booking sent at 12:30 is placed at 12:33. The original
                    // 12:00 still decides, just below, whether the booked span is already over.
                    reserveDateTime = DateTime.Now.AddMinutes(3);
                    // The duration is recomputed and raised to at least 15 minutes only while the
                    // original span has not ended (12:00 plus 120 minutes is later than 12:30).
                    // For a span that is already over, the duration is kept as sent.
                    if (iikoReserveDateTime.AddMinutes(reserveObj.Duration) > DateTime.Now)
                    {
                        var difference = reserveDateTime;
                        reserveObj.Duration = Convert.ToInt32(
                            Math.Round(difference.TimeOfDay.TotalMinutes + reserveObj.Duration - reserveDateTime.TimeOfDay.TotalMinutes));
                        reserveObj.Duration = (reserveObj.Duration < 15) ? 15 : reserveObj.Duration; //минимальная продолжительность, иначе бронь в iiko не создастся
                    }
                }

                // The flag is set before any write and reset in the finally block, so it covers
                // every exit path, including errors.
                RemarkedPlugin.RpcUpdateReserveActive = true;

                if (!reserveObj.ReserveId.HasValue) //бронь создается в первый раз
                {
                    // A new reserve with deposits is refused while the cafe session is closed.
                    // This check runs before the guest or the reserve is created, so nothing is
                    // left half made.
                    if (deposits != null && deposits.Any() && RemarkedPlugin.CafeSessionClosed)
                        throw new Exception("CafeSession is closed. Order will not be created. Open cafe session and try again.");

                    #region пытается найти клиента в базе, а иначе создает нового
                    guestPortable = GuestHelper.GetOrCreateClient(reserveObj.Guest, session, credentials); //найти или создать нового гостя
                                                                                                           // Создание нового заказа в уже открытой для участия сессии заказов приводило к неожиданным результатам
                                                                                                           // https://jira.iiko.it/browse/RMS-19444
                                                                                                           // Чтобы избежать этой ошибки, закрываем предыдущую сессию в которой гостя создавали по номеру телефона
                                                                                                           // И создаем новый - только после этого запускаем создание заказа
                    session = PluginContext.Operations.CreateEditSession();
                    #endregion

                    // editSession is kept apart from session: session carries the order creation
                    // below, and editSession carries the reserve field changes submitted
                    // afterwards.
                    var editSession = PluginContext.Operations.CreateEditSession();
                    // Any dishes or deposits force a banquet, even when IsBanquet is false or
                    // null. A plain reserve is made only when both lists are empty or absent.
                    if (reserveObj.IsBanquet == true || ((dishes != null && dishes.Count > 0) || (deposits != null && deposits.Count > 0)))
                    {
                        reserve = PluginContext.Operations.CreateBanquet(reserveDateTime, string.Empty, guestPortable, tables, credentials);
                        if ((dishes != null && dishes.Count > 0) || (deposits != null && deposits.Count > 0))
                        {
                            // The order takes the same tables, gets the client's name as its guest
                            // and the reserve's current guest count, and is bound to the reserve
                            // in one submit. The reserve is then re-read so that reserve.Order is
                            // set.
                            var newOrder = session.CreateOrder(tables, null, false);
                            session.AddOrderGuest(guestPortable.Name, newOrder);
                            session.BindReserveToOrder(reserve, newOrder);
                            session.ChangeEstimatedOrderGuestsCount(reserve.GuestsCount, newOrder);
                            PluginContext.Operations.SubmitChanges(session, credentials);
                            reserve = PluginContext.Operations.GetReserveById(reserve.Id);
                        }
                    }
                    else
                    {
                        reserve = PluginContext.Operations.CreateReserve(reserveDateTime, string.Empty, guestPortable, tables, credentials); //creates a new reserve
                    }
                    
                    // All of these field changes are collected in editSession and submitted
                    // together below.
                    editSession.ChangeReserveDuration(TimeSpan.FromMinutes(reserveObj.Duration), reserve);
                    editSession.ChangeReserveComment(reserveObj.Comment, reserve);
                    editSession.ChangeReserveEstimatedStartTime(reserveDateTime, reserve);
                    // A guest count below 1 is sent as 1; the update path further down does not
                    // clamp it.
                    reserveObj.GuestCount = (reserveObj.GuestCount < 1) ? 1 : reserveObj.GuestCount;
                    editSession.ChangeReserveGuestsCount(reserveObj.GuestCount, reserve);
                    // Only a banquet created with dishes or deposits has an order at this point.
                    // Its estimated guest count is kept equal to the reserve's.
                    if (reserve.Order != null)
                        editSession.ChangeEstimatedOrderGuestsCount(reserveObj.GuestCount, reserve.Order);
                    editSession.ChangeReserveReminder(reserveObj.IsRemind == true, reserve);

                    editSession.ChangeReserveTables(tables, reserve);

                    PluginContext.Operations.SubmitChanges(editSession, credentials);

                    // The reserve is re-read so the handlers see the submitted tables, time and
                    // order.
                    reserve = PluginContext.Operations.GetReserveById(reserve.Id);

                    //добавляем в кэш забронированный столик, чтобы потом его можно было обновлять
                    if (!RemarkedPlugin.ReservesObjectCache.Contains(reserve.Id))
                        RemarkedPlugin.ReservesObjectCache.AddOrUpdate(reserve.Id, reserveObj);

                    // For a new reserve the cache normally has no entry yet, so the entry just
                    // added is this request itself: every deposit is new, and Update actions
                    // compare against themselves.
                    RemarkedPlugin.ReservesObjectCache.TryGetById(reserve.Id, out var reserveFromCache);

                    // Deposits run before dishes, with a re-read in between. DepositsHandler may
                    // create and bind an order, and DishesHandler then reuses it instead of
                    // creating another.
                    DepositsHandler(reserve, reserveFromCache, reserveObj, credentials);

                    reserve = PluginContext.Operations.GetReserveById(reserve.Id);

                    if (RemarkedPlugin.CurrentPluginSettings.Reserve.EnableDishesExchange)
                    {
                        DishesHandler(reserve, reserveFromCache, reserveObj, credentials);
                    }

                    // The cache is overwritten with this request, which now carries the ItemIds
                    // the handlers assigned, so the next call's Update and Delete actions can be
                    // matched and diffed against it.
                    RemarkedPlugin.ReservesObjectCache.AddOrUpdate(reserve.Id, reserveObj);
                }
                else //бронь обновляется
                {
                    reserve = PluginContext.Operations.TryGetReserveById(reserveObj.ReserveId.Value);

                    // A "cancel" status cancels with the client-refused reason and "not_come" with
                    // the client-not-appeared reason. Neither touches deposits, dishes, fields or
                    // the cache.
                    if (reserveObj.Status == "cancel")
                    {
                        PluginContext.Operations.CancelReserve(reserve, ReserveCancelReason.ClientRefused, credentials);
                    }
                    else if (reserveObj.Status == "not_come")
                    {
                        PluginContext.Operations.CancelReserve(reserve, ReserveCancelReason.ClientNotAppeared, credentials);
                    }
                    else
                    {
                        #region каким-то боком связано с предварительными платежами
                        //добавляем в кэш забронированный столик, чтобы потом его можно было обновлять
                        if (!RemarkedPlugin.ReservesObjectCache.Contains(reserve.Id))
                            RemarkedPlugin.ReservesObjectCache.AddOrUpdate(reserve.Id, reserveObj);

                        // For an existing reserve, the cached entry is the previous request, which
                        // the handlers diff against. The cache is refreshed only after both
                        // handlers have run.
                        RemarkedPlugin.ReservesObjectCache.TryGetById(reserve.Id, out var reserveFromCache);

                        DepositsHandler(reserve, reserveFromCache, reserveObj, credentials);

                        reserve = PluginContext.Operations.GetReserveById(reserve.Id);

                        if (RemarkedPlugin.CurrentPluginSettings.Reserve.EnableDishesExchange)
                        {
                            DishesHandler(reserve, reserveFromCache, reserveObj, credentials);
                        }

                        RemarkedPlugin.ReservesObjectCache.AddOrUpdate(reserve.Id, reserveObj); //update cache
                        #endregion


                        // The reserve is re-read after the handlers, because they may have created
                        // an order or changed its items.
                        reserve = PluginContext.Operations.GetReserveById(reserve.Id);

                        #region Логика обновления информации о заказе
                        session.ChangeReserveDuration(TimeSpan.FromMinutes(reserveObj.Duration), reserve);
                        session.ChangeReserveComment(reserveObj.Comment, reserve);
                        session.ChangeReserveEstimatedStartTime(reserveDateTime, reserve);
                        // Unlike creation, the guest count is sent as received, without the
                        // minimum of 1.
                        session.ChangeReserveGuestsCount(reserveObj.GuestCount, reserve);
                        session.ChangeReserveReminder(reserveObj.IsRemind == true, reserve);

                        // Tables are reassigned only while the reserve is still New; after that,
                        // the requested tables are ignored for the reserve.
                        if (reserve.Status == ReserveStatus.New)
                            session.ChangeReserveTables(tables, reserve);

                        // When an order is bound, its estimated guest count follows the reserve's,
                        // and its tables may follow too.
                        if (reserve.Order != null)
                        {
                            var iikoOrder = reserve.Order;
                            session.ChangeEstimatedOrderGuestsCount(reserveObj.GuestCount, iikoOrder);

                            //Изменения столов в закрытом заказе не происходит. Почему-то. Из-за этого, забронированные столики не подсвечиваются красным.
                            bool TablesInEditSession = false;
                            // The loop stops at the first requested table already on the order.
                            // The flag is set only if a requested table before that one, or every
                            // requested table, is missing from the order. With [T1, T2] and T1 on
                            // the order, nothing is set; with only T2 on it, T1 sets the flag.
                            foreach (var table in tables)
                            {
                                if (iikoOrder.Tables.Any(t => t.Id == table.Id))
                                    break;
                                TablesInEditSession = true;
                            }
                            // Order tables change only for a reserve still in New status, matching
                            // the reserve table rule above.
                            if (TablesInEditSession && reserve.Status == ReserveStatus.New)
                            {
                                session.ChangeOrderTables(iikoOrder, tables);
                            }
                        }
                        #endregion

                        // One submit carries every field change of this path. Deposits and dishes
                        // were submitted earlier by the handlers, so a failure here does not undo
                        // them.
                        PluginContext.Operations.SubmitChanges(session, credentials);
                    }
                }

                // The id is read back from the terminal and placed on the object returned to the
                // caller.
                reserveObj.ReserveId = (PluginContext.Operations.TryGetReserveById(reserve.Id)).Id;

                return reserveObj;
            }
            catch (JsonRpcException jex)
            {
                PluginContext.Log.Error($"error in UpdateReserve method {jex}");
                throw jex;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"error in UpdateReserve method {ex}");
                throw new JsonRpcException(-27000, $"error in UpdateReserve method {ex}", null);
            }
            finally
            {
                // The short pause keeps RpcUpdateReserveActive true a little after the last write
                // before clearing it, on success and on failure alike.
                Thread.Sleep(100);
                RemarkedPlugin.RpcUpdateReserveActive = false;
            }
        }

        /// <summary>
        /// Looks up a payment type by id; the result may be null when no type matches, and callers
        /// receive it as it is.
        /// </summary>
        private IPaymentType GetPaymentType(Guid paymentTypeId)
        {
            var prePaymentType = PluginContext.Operations.TryGetPaymentTypeById(paymentTypeId) ?? null; //нельзя использовать PluginContext.Operations.GetPaymentTypes().Where, тк. он не видит переименованных типов оплаты
            return prePaymentType;
        }

        /// <summary>
        /// Applies each deposit action in the request to the reserve's order, with one edit session
        /// per deposit. Add creates the order if needed and books an external prepayment; Update
        /// changes a prepayment's sum when it differs from the cached one. New payment ids are
        /// written back into the request's deposits, so the cache can match later updates. Errors
        /// are logged and rethrown unchanged.
        /// </summary>
        private void DepositsHandler(IReserve reserve, ReserveObj reserveFromCache, ReserveObj reserveFromRemarked, ICredentials credentials)
        {
            try
            {
                //предоплаты на предзаказ
                if (reserveFromRemarked.Deposits == null || reserveFromRemarked.Deposits.Count < 1)
                    return;

                // These are the previous request's deposits; for a fresh cache entry they are the
                // same list being processed.
                var cacheDepositsOld = reserveFromCache.Deposits;

                foreach (var prePaymentFromRemarked in reserveFromRemarked.Deposits)
                {
                    var session = PluginContext.Operations.CreateEditSession();
                    switch (prePaymentFromRemarked.Action)
                    {
                        case Actions.Add:
                            //предзаказ
                            if (reserve.Order == null)
                            {
                                // Without a bound order there is nothing to pay into, so one is
                                // created on the reserve's tables, with the client as its guest,
                                // and bound and submitted at once.
                                var orderSession = PluginContext.Operations.CreateEditSession();
                                var newOrder = orderSession.CreateOrder(reserve.Tables, null, false);
                                orderSession.AddOrderGuest(reserve.Client.Name, newOrder);
                                orderSession.BindReserveToOrder(reserve, newOrder);
                                orderSession.ChangeEstimatedOrderGuestsCount(reserve.GuestsCount, newOrder);
                                PluginContext.Operations.SubmitChanges(orderSession, credentials);
                            }
                            //обновление резерва
                            reserve = PluginContext.Operations.GetReserveById(reserve.Id);

                            var prePaymentType = GetPaymentType(prePaymentFromRemarked.PaymentTypeId);

                            // Add is skipped only when both conditions hold: the order already has
                            // a payment of this type, and the previous request had a deposit with
                            // the same RemarkedItemId. A resent Add therefore does nothing, while
                            // a second deposit of the same type with a new RemarkedItemId is still
                            // booked.
                            if (reserve.Order.Payments.Any(p => p.Type.Id == prePaymentType.Id) && //предоплата типа, внесенного через API, уже есть в заказе
                                cacheDepositsOld.Any(r => r.RemarkedItemId.HasValue && r.RemarkedItemId == prePaymentFromRemarked.RemarkedItemId))
                                break;

                            if (prePaymentType == null)
                            {
                                PluginContext.Log.Error($"Can't find payment type by id {prePaymentFromRemarked.PaymentTypeId} in iiko!");
                            }

                            var orderItem = session.AddExternalPaymentItem(prePaymentFromRemarked.Sum, true,
                               null, null,
                               prePaymentType, reserve.Order, null);

                            // If the session recorded no change, this deposit gets no submit and
                            // no prepay.
                            if (!session.HasChanges)
                                break;

                            // The submit result maps the stub to the real payment, whose id is
                            // stored on the request's deposit. After a re-read, that payment is
                            // processed as a prepayment on the order.
                            var submittedEntity = PluginContext.Operations.SubmitChanges(session, credentials);
                            var newPayment = submittedEntity.Get(orderItem);
                            prePaymentFromRemarked.ItemId = newPayment.Id;
                            reserve = PluginContext.Operations.GetReserveById(reserve.Id);

                            var iikoPayment = reserve.Order.Payments.FirstOrDefault(p => p.Id == newPayment.Id);

                            PluginContext.Operations.ProcessPrepay(reserve.Order, iikoPayment, credentials);
                            break;
                        case Actions.Update:
                            //изменение суммы предоплаты
                            var cachedDeposit = cacheDepositsOld.FirstOrDefault(p => p.ItemId == prePaymentFromRemarked.ItemId);
                            var orderRemarkItem = reserve.Order.Payments.FirstOrDefault(p => p.Id == prePaymentFromRemarked.ItemId);

                            // Update needs the incoming ItemId to match a cached deposit, and the
                            // sum to differ. With cached 1000 and incoming 1500 on the same
                            // ItemId, the prepayment becomes 1500; an incoming 1000 is ignored.
                            if (cachedDeposit == null || prePaymentFromRemarked.Sum == cachedDeposit.Sum)
                                break;

                            PluginContext.Operations.ChangePreliminaryPaymentItemSum(prePaymentFromRemarked.Sum, orderRemarkItem, reserve.Order, credentials);
                            break;
                        // Any action other than Add or Update, Delete included, is only logged for
                        // deposits.
                        default:
                            PluginContext.Log.Warn($"Unknow type of action {prePaymentFromRemarked.Action}!");
                            break;
                    }

                    // The reserve is re-read after each deposit, so the next deposit sees any
                    // order or payment just created.
                    reserve = PluginContext.Operations.GetReserveById(reserve.Id);
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"error in DepositsHandler:", ex);
                throw;
            }
        }

        /// <summary>
        /// Applies each dish action in the request to the reserve's order. Add creates the order if
        /// needed and adds the product with its modifiers; Update diffs the comment, amount and
        /// modifiers against the cached dish; Delete removes the item by ItemId. Each dish has its
        /// own session and submit, and the reserve is re-read between dishes. New item ids are
        /// written back into the request.
        /// </summary>
        private void DishesHandler(IReserve reserve, ReserveObj reserveFromCache, ReserveObj reserveFromRemarked, ICredentials credentials)
        {
            try
            {
                if (reserveFromRemarked.Dishes.Count < 1)
                {
                    return;
                }

                // These are the previous request's dishes; for a fresh cache entry they are the
                // incoming dishes themselves, so Update finds no differences.
                var cacheDishesOld = reserveFromCache.Dishes;

                foreach (var dishFromRemarked in reserveFromRemarked.Dishes)
                {
                    var session = PluginContext.Operations.CreateEditSession();

                    switch (dishFromRemarked.Action)
                    {
                        case Actions.Add:
                            var product = PluginContext.Operations.GetProductById(dishFromRemarked.DishId);
                            IProductSize size = null;
                            // A size is picked only when the product's scale has more than one
                            // size, and then it is the first one; with a single size or none, null
                            // is passed.
                            if (product.Scale != null)
                            {
                                var sizes = PluginContext.Operations.GetProductScaleSizes(product.Scale);
                                size = (sizes != null && sizes.Count > 1) ? sizes[0] : size;
                            }
                            // This is the same order creation as in DepositsHandler. The reserve
                            // is re-read right away, so that reserve.Order exists for the item.
                            if (reserve.Order == null)
                            {
                                var orderSession = PluginContext.Operations.CreateEditSession();
                                var newOrder = orderSession.CreateOrder(reserve.Tables, null, false);
                                orderSession.AddOrderGuest(reserve.Client.Name, newOrder);
                                orderSession.BindReserveToOrder(reserve, newOrder);
                                orderSession.ChangeEstimatedOrderGuestsCount(reserve.GuestsCount, newOrder);
                                PluginContext.Operations.SubmitChanges(orderSession, credentials);
                                reserve = PluginContext.Operations.GetReserveById(reserve.Id);
                            }
                            // The dish always goes to the order's first guest, which the order
                            // creation above provides.
                            INewOrderProductItemStub newDishStub = session.AddOrderProductItem(dishFromRemarked.Count, product, reserve.Order, reserve.Order.Guests.First(), size);
                            if (!string.IsNullOrEmpty(dishFromRemarked.Comment))
                            {
                                session.ChangeOrderItemComment(dishFromRemarked.Comment, reserve.Order, newDishStub);
                            }

                            // Modifiers join the same session before the single submit. The submit
                            // result gives the real item, whose id is kept on the request's dish.
                            FillOrderItemModifiers(dishFromRemarked.Modifiers, product, session, reserve.Order, newDishStub);
                            var newlyAddedDish = PluginContext.Operations.SubmitChanges(session, credentials).Get(newDishStub);

                            dishFromRemarked.ItemId = newlyAddedDish.Id;
                            break;
                        case Actions.Update:
                            // Update needs the ItemId both among the cached dishes and on the
                            // order as a cooking item; if either is missing, the dish is skipped.
                            var cacheDish = cacheDishesOld.FirstOrDefault(d => d.ItemId == dishFromRemarked.ItemId);

                            IOrderCookingItemStub iikoDish = reserve.Order.Items.FirstOrDefault(i => i.Id == dishFromRemarked.ItemId) as IOrderCookingItemStub;

                            if (iikoDish != null && cacheDish != null)
                            {
                                bool OrderWasEdited = false;
                                if (cacheDishesOld != null && dishFromRemarked.Comment != cacheDish.Comment)
                                {
                                    session.ChangeOrderItemComment(dishFromRemarked.Comment, reserve.Order, iikoDish);
                                    OrderWasEdited = true;
                                }

                                if (cacheDishesOld != null && dishFromRemarked.Count != cacheDish.Count)
                                {
                                    session.ChangeOrderCookingItemAmount(dishFromRemarked.Count, iikoDish, reserve.Order);
                                    OrderWasEdited = true;
                                }

                                // Modifiers are diffed by ModifierId: new ids are added, changed
                                // counts are set, and cached ids missing from the request are
                                // deleted. With cached {A:1, B:2} and incoming {A:3, C:1}, A
                                // becomes 3, C is added and B is deleted.
                                if (dishFromRemarked.Modifiers.Count > 0)
                                {
                                    IOrderProductItem dishToChangeModifier = reserve.Order.Items.FirstOrDefault(i => i.Id == dishFromRemarked.ItemId) as IOrderProductItem;


                                    foreach (var m in dishFromRemarked.Modifiers)
                                    {
                                        var mCache = cacheDish.Modifiers.FirstOrDefault(k => k.ModifierId == m.ModifierId);

                                        if (mCache == null || m.Count != mCache.Count)
                                        {
                                            //изменить кол-во
                                            if (mCache != null && mCache.Count != m.Count)
                                            {
                                                var iikoModifier = dishToChangeModifier.AssignedModifiers.FirstOrDefault(k => k.Product.Id == m.ModifierId);
                                                session.ChangeOrderModifierItemAmount(m.Count, reserve.Order, dishToChangeModifier, iikoModifier);
                                                OrderWasEdited = true;
                                            }
                                            else //добавить модификатор
                                            {
                                                var modifierToUpdate = PluginContext.Operations.GetProductById(m.ModifierId);
                                                IProductGroup parent = null;

                                                // A modifier that is not a simple modifier of the
                                                // dish, but sits in one of its group modifiers, is
                                                // added under its parent group; otherwise parent
                                                // stays null.
                                                bool doesDishContainModifierItself = dishToChangeModifier.AvailableSimpleModifiers.Any(s => s.Product.Id == modifierToUpdate.Id);
                                                bool dishAsGroupContainsModifier = dishToChangeModifier.AvailableGroupModifiers.Any(g => g.Items.Any(i => i.Product.Id == modifierToUpdate.Id));
                                                // Модификатор может входить в состав модификатора-группы, поэтому проверяем, входит ли модификатор в состав блюда или в состав модификаторов-групп блюда.
                                                parent = (!doesDishContainModifierItself && dishAsGroupContainsModifier) ? modifierToUpdate.TryGetParent() : parent;
                                                session.AddOrderModifierItem(m.Count, modifierToUpdate, parent, reserve.Order, dishToChangeModifier);
                                                OrderWasEdited = true;
                                            }
                                        }
                                    }

                                    //удалить модификатор
                                    List<Modifier> modifiersToDelete = new List<Modifier>();
                                    foreach (var mFromCache in cacheDish.Modifiers)
                                    {
                                        if (!dishFromRemarked.Modifiers.Any(m => m.ModifierId == mFromCache.ModifierId))
                                        {
                                            modifiersToDelete.Add(mFromCache);
                                        }
                                    }
                                    foreach (var modifierToDelete in modifiersToDelete)
                                    {
                                        var iikoModifier = dishToChangeModifier.AssignedModifiers.FirstOrDefault(m => m.Product.Id == modifierToDelete.ModifierId);
                                        if (iikoModifier != null)
                                        {
                                            session.DeleteOrderModifierItem(reserve.Order, dishToChangeModifier, iikoModifier);
                                            OrderWasEdited = true;
                                        }
                                    }
                                }

                                // The submit happens only when something changed, so an identical
                                // resend causes no write.
                                if (OrderWasEdited)
                                    PluginContext.Operations.SubmitChanges(session, credentials);
                            }

                            break;
                        case Actions.Delete:
                            // Delete looks the item up by ItemId on the order; an unknown id
                            // changes nothing.
                            if (reserve.Order.Items.Count > 0)
                            {
                                var cookingItemFromIiko = reserve.Order.Items.FirstOrDefault(i => i.Id == dishFromRemarked.ItemId);

                                if (cookingItemFromIiko != null)
                                {
                                    session.DeleteOrderItem(reserve.Order, cookingItemFromIiko);
                                    PluginContext.Operations.SubmitChanges(session, credentials);
                                }
                            }
                            break;
                        // Unknown actions are logged and skipped, and the loop goes on with the
                        // next dish.
                        default:
                            PluginContext.Log.Warn($"Unknow type of action {dishFromRemarked.Action}!");
                            break;
                    }

                    reserve = PluginContext.Operations.GetReserveById(reserve.Id);
                }
            }

            catch (Exception ex)
            {
                // Exceptions are rethrown as they are, including the JsonRpcException with code
                // 500 from FillOrderItemModifiers. UpdateReserve therefore passes that code on
                // rather than -27000.
                PluginContext.Log.Error($"{ex}");
                throw;
            }
        }

        /// <summary>
        /// Adds the requested modifiers to a new product item in two passes, using the host
        /// terminal group's price category. The first pass runs when the product has simple
        /// modifiers and adds, with no parent, each modifier that belongs to none of its group
        /// modifiers. The second runs when the product has group modifiers and adds each modifier
        /// found in a group under that group's product group. An invalid or unknown modifier id
        /// stops the whole call with code 500.
        /// </summary>
        private void FillOrderItemModifiers(List<Modifier> modifiers, IProduct product, IEditSession session, IOrderStub orderStub, IOrderProductItemStub productStub)
        {
            var priceCategory = PluginContext.Operations.GetHostTerminalsGroup().PriceCategory;
            var simpleModifiers = product.GetSimpleModifiers(priceCategory);
            var groupModifiers = product.GetGroupModifiers(priceCategory);
            if (simpleModifiers != null && simpleModifiers.Count > 0)
            {
                foreach (var m in modifiers)
                {
                    var modifGuid = Guid.Parse(m.ModifierId.ToString());

                    //Пришлось добавить проверку. Если добавлять модификацию, которая уже есть в списке, получается два блюда.
                    if (!(groupModifiers.Any(x => x.Items.Any(y => y.Product.Id == modifGuid))))
                    {
                        if (modifGuid == Guid.Empty)
                        {
                            var errorMessage = $"Product (\"{product.Name}\") modifier id ({modifGuid}) is invalid ";
                            PluginContext.Log.Error(errorMessage);
                            throw new JsonRpcException(500, "Create Banquet Order Exception. " + errorMessage, null);
                        }
                        var productModifier = PluginContext.Operations.TryGetProductById(modifGuid);

                        if (productModifier == null)
                        {
                            var errorMessage = $"Didn't find product (\"{product.Name}\") modifier in iiko by id ({modifGuid}).";
                            PluginContext.Log.Error(errorMessage);
                            throw new JsonRpcException(500, "Create Banquet Order Exception. " + errorMessage, null);
                        }

                        session.AddOrderModifierItem(m.Count, productModifier, null, orderStub, productStub);
                    }
                }
            }
            if (groupModifiers != null && groupModifiers.Count > 0)
            {
                foreach (var m in modifiers)
                {
                    if (Guid.Parse(m.ModifierId.ToString()) == Guid.Empty)
                    {
                        var errorMessage = $"Product (\"{product.Name}\") modifier id ({Guid.Parse(m.ModifierId.ToString())}) is invalid ";
                        PluginContext.Log.Error(errorMessage);
                        throw new JsonRpcException(500, "Create Banquet Order Exception. " + errorMessage, null);
                    }
                    var modifGuid = Guid.Parse(m.ModifierId.ToString());
                    var productModifier = PluginContext.Operations.TryGetProductById(modifGuid);

                    if (productModifier == null)
                    {
                        var errorMessage = $"Didn't find product (\"{product.Name}\") modifier in iiko by id ({modifGuid}).";
                        PluginContext.Log.Error(errorMessage);
                        throw new JsonRpcException(500, "Create Banquet Order Exception. " + errorMessage, null);
                    }
                    // The first group that lists the modifier is used as its group.
                    var group = groupModifiers.FirstOrDefault(x => x.Items.Any(y => y.Product.Id == productModifier.Id));

                    // When the product has simple modifiers, a modifier outside all groups was
                    // already handled by the first pass, so it is skipped here; without simple
                    // modifiers it is an error.
                    if (group == null && simpleModifiers != null && simpleModifiers.Count > 0)
                        continue;

                    if (group == null)
                    {
                        var errorMessage = $"Didn't find modifier group of product (\"{product.Name}\") modifier in iiko by id ({modifGuid}).";
                        PluginContext.Log.Error(errorMessage);
                        throw new JsonRpcException(500, "Create Banquet Order Exception. " + errorMessage, null);
                    }

                    // The group's product group is resolved by id and becomes the parent when the
                    // modifier is added.
                    var parentProductGroup = PluginContext.Operations.TryGetProductGroupById(group.ProductGroup.Id);

                    if (parentProductGroup == null)
                    {
                        var errorMessage = $"Didn't find product group of product (\"{product.Name}\") modifier in iiko by id ({modifGuid}).";
                        PluginContext.Log.Error(errorMessage);
                        throw new JsonRpcException(500, "Create DeliveyOrder Exception. " + errorMessage, null);
                    }
                    session.AddOrderModifierItem(m.Count, productModifier, parentProductGroup, orderStub, productStub);
                }
            }
        }
    }
}
