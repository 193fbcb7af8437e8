/*
 * Builds an "UpdateReserve" JSON-RPC message from a front-end reservation and sends it over the
 * plugin's websocket. Update gathers the reservation fields, the guest from GetGuestInfo, the
 * order positions from DishesHandler and the prepayments from DepositsHandler. It stores the
 * finished object in RemarkedPlugin.ReservesCache, logs the JSON, then hands it to RequestSender.
 * Both handlers diff against the object cached for the same reserve id: entries missing from the
 * order become Delete, new ones Add, known ones Update. Update writes the cache only after both
 * handlers ran, so each call compares the order with what the previous call stored.
 */
using LormeDor.Front.Remarked.JsonRpc.RpcMethods;
using LormeDor.Common.Cache;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using System;
using System.Collections.Generic;
using System.Linq;
using RpcUpdateReserveLogic = LormeDor.Front.Remarked.JsonRpc.RpcMethods.UpdateReserveLogic.UpdateReserveDTO;

namespace LormeDor.Front.Remarked.JsonRpc.Methods
{
    static class Reserves
    {
        /// <summary>
        /// Обновление информации о резерве
        /// </summary>
        /// <param name="handledReserveation">Резерв</param>
        public static void Update(IReserve handledReserveation, string reserveStatus = null, DateTime? closingTime = null)
        {
            // A reserve without an order counts as a plain reserve; this one flag drives both Type
            // and IsBanquet.
            bool isBanquet = handledReserveation.Order != null && handledReserveation.Order.IsBanquetOrder;
            string apiClosingTime = null;
            if (closingTime.HasValue)
            {
                // Times go out as local time with its UTC offset; ClosingTime stays null when no
                // closing time is passed.
                apiClosingTime = closingTime.Value.ToString("yyyy-MM-ddTHH:mm:sszzzz");
            }
            // Null when the guests' coming time is unknown, so ComingTime is then sent as null.
            var apiComingTime = handledReserveation.GuestsComingTime?.ToString("yyyy-MM-ddTHH:mm:sszzzz");
            // Callers that pass no status get "other".
            string apiStatus = reserveStatus ?? "other";
            var listTablesId = new List<string>();
            foreach (var it in ((IReserve)handledReserveation).Tables)
            {
                listTablesId.Add(it.Id.ToString());
            }
            // Reads Client directly, so the reserve must have a client attached.
            var client = GetGuestInfo(handledReserveation);
            // This placeholder phone number is sent as null. Phones[0] is only read when the client
            // has at least one phone.
            if (client.Phones.Count > 0 && client.Phones[0] == "+70000000000")
                client.Phones[0] = null;
            // Dishes are handled before deposits. DishesHandler may create an empty cache entry,
            // which DepositsHandler then finds instead of returning an empty list.
            var dishesIns = DishesHandler(handledReserveation);
            var deposits = DepositsHandler(handledReserveation);

            // Duration is truncated to whole minutes, so 90.5 becomes 90. Comment must not be null
            // because its Length is read, and it is cut to its first 250 characters. RegisterTime
            // is the moment of sending, not of booking.
            RpcUpdateReserveLogic.ReserveObj updateReserveObj = new RpcUpdateReserveLogic.ReserveObj
            {
                ReserveId = handledReserveation.Id,
                Date = handledReserveation.EstimatedStartTime.ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                RegisterTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                ComingTime = apiComingTime,
                ClosingTime = apiClosingTime,
                Guest = client,
                Duration = (int)handledReserveation.Duration.TotalMinutes,
                Number = "1",
                Type = isBanquet ? "banquet" : "reserve",
                GuestCount = handledReserveation.GuestsCount,
                Status = apiStatus,
                Comment = handledReserveation.Comment.Length > 250 ? handledReserveation.Comment.Substring(0, 250) : handledReserveation.Comment,
                TablesIds = listTablesId,
                IsRemind = handledReserveation.ShouldRemind,
                CancelReason = "",
                Dishes = dishesIns,
                Deposits = deposits,
                IsBanquet = isBanquet
            };
            //обновление кэша
            RemarkedPlugin.ReservesCache.AddOrUpdate(handledReserveation.Id, updateReserveObj);
            //отправка резерва в сервис
            var requestConstructor = new RpcRequestConstructor<RpcUpdateReserveLogic.ReserveObj>("UpdateReserve", updateReserveObj);
            PluginContext.Log.Info("\n " +
                "************************************** \n " +
                "IIKO=>" + Properties.Settings1.Default.ServiceName + ": " +
                "\n ************************************** \n " +
                requestConstructor.RaedyJson +
                "\n ************************************** \n ");
            // A failed send is only logged. Update still returns normally, and the cache already
            // holds the new object, so the next call diffs against data the service may not have
            // received.
            RequestSender(requestConstructor.RaedyJson);
        }

        #region Handlers

        /// <summary>
        /// Returns the prepayments to send. When the reserve has no order or no cached entry the
        /// list is empty. On an exception it returns whatever the list held when the error was
        /// logged.
        /// </summary>
        private static List<Deposits> DepositsHandler(IReserve handledReserveation)
        {
            var deposits = new List<Deposits>();

            try
            {
                if (handledReserveation.Order != null)
                {
                    // Only prepay payments become deposits; this is null when the order has no
                    // payment collection.
                    var deps = handledReserveation.Order.Payments?.Where(p => p.IsPrepay).ToList();
                    RemarkedPlugin.ReservesCache.TryGetById(handledReserveation.Id, out var reserveCache);
                    if (reserveCache == null)
                        return Enumerable.Empty<Deposits>().ToList();
                    deposits = reserveCache.Deposits;
                    // Any cached deposit not already deleted whose payment has left the order is
                    // picked here. The query is deferred, so every later use re-runs it on the
                    // current list. Once the next step marks those entries Delete, they no longer
                    // match.
                    var prepaymentsDeleted = deposits.Where(d => d.Action != Actions.Delete && !handledReserveation.Order.Payments.Any(i => i.Id == d.ItemId));
                    deposits.Where(d => prepaymentsDeleted.Any(dD => dD.ItemId == d.ItemId)).ToList().ForEach(a => a.Action = Actions.Delete);

                    if (deps == null)
                        return Enumerable.Empty<Deposits>().ToList();
                    // Each prepayment is matched by ItemId. Unknown ids get Action Add, while a
                    // cached entry is reused with Action Update. A deposit deleted earlier whose
                    // id returns is also reused as Update.
                    foreach (var prepayItem in deps)
                    {
                        var depositItem = new Deposits();
                        if (!deposits.Any(d => d.ItemId == prepayItem.Id))
                        {
                            depositItem.Action = Actions.Add;
                        }
                        else if (deposits.Any(d => d.ItemId == prepayItem.Id && !prepaymentsDeleted.Any(dD => dD.ItemId == prepayItem.Id)))
                        {
                            depositItem = deposits.First(d => d.ItemId == prepayItem.Id && !prepaymentsDeleted.Any(dD => dD.ItemId == prepayItem.Id));
                            depositItem.Action = Actions.Update;
                        }

                        // Carries over the service-side id from the cached entry so the remote
                        // record can be matched; new entries send null.
                        depositItem.RemarkedItemId = deposits.Any(d => d.ItemId == prepayItem.Id)
                        ? deposits.FirstOrDefault(d => d.ItemId == prepayItem.Id)?.RemarkedItemId
                        : null;

                        depositItem.ItemId = prepayItem.Id;
                        depositItem.Sum = prepayItem.Sum;
                        depositItem.PaymentType = prepayItem.Type.Kind;

                        // Replacing by ItemId keeps exactly one entry per payment while
                        // Delete-marked entries for other ids stay in the list.
                        if (deposits.Any(d => d.ItemId == depositItem.ItemId))
                        {
                            deposits.RemoveAll(d => d.ItemId == depositItem.ItemId);
                        }
                        deposits.Add(depositItem);
                    }
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Error in {nameof(DepositsHandler)}:\n{e}");
            }

            return deposits;
        }

        /// <summary>
        /// Returns the dishes to send, or an empty list when dish exchange is disabled or there is
        /// no order. It also runs when the order is empty but the reserve is cached, so removing
        /// every item is still reported as deletions.
        /// </summary>
        private static List<RpcMethods.Dish> DishesHandler(IReserve handledReserveation)
        {
            List<RpcMethods.Dish> dishes = new List<RpcMethods.Dish>();
            if (Properties.Settings1.Default.EnableDishesExchange && handledReserveation.Order != null && (handledReserveation.Order.Items.Count > 0 || RemarkedPlugin.ReservesCache.Contains(handledReserveation.Id)))
            {
                if (!RemarkedPlugin.ReservesCache.Contains(handledReserveation.Id))
                {
                    // Gives a reserve seen for the first time a cache entry to read its dish list
                    // from.
                    RemarkedPlugin.ReservesCache.AddOrUpdate(handledReserveation.Id, new RpcUpdateReserveLogic.ReserveObj());
                }
                RemarkedPlugin.ReservesCache.TryGetById(handledReserveation.Id, out var reserveCache);
                dishes = reserveCache.Dishes;

                // Deferred like the deposit query: positions not already deleted whose item left
                // the order are marked Delete, then stop matching on later evaluations.
                var dishesDeleted = dishes.Where(d => d.Action != Actions.Delete && !handledReserveation.Order.Items.Any(i => i.Id == d.ItemId));
                dishes.Where(d => dishesDeleted.Any(dD => dD.ItemId == d.ItemId)).ToList().ForEach(a => a.Action = Actions.Delete);

                // Создаю / Обновляю позиции резерва
                foreach (var item in handledReserveation.Order.Items)
                {
                    // A fresh Dish means Add; a cached one is reused and marked Update, keeping
                    // its service-side id.
                    List<Modifier> modifiers = new List<Modifier>();
                    var dish = new Dish();

                    if (!dishes.Any(d => d.ItemId == item.Id))
                    {
                        dish.Action = Actions.Add;
                    } 
                    else if (dishes.Any(d => d.ItemId == item.Id && !dishesDeleted.Any(dD => dD.ItemId == item.Id)))
                    {
                        dish = dishes.First(d => d.ItemId == item.Id && !dishesDeleted.Any(dD => dD.ItemId == item.Id));
                        dish.Action = Actions.Update;
                    }
                    dish.RemarkedItemId = dishes.Any(d => d.ItemId == item.Id)
                        ? dishes.FirstOrDefault(d => d.ItemId == item.Id)?.RemarkedItemId
                        : null;

                    // Picks the fields by item kind. Pattern guards are checked in order, so an
                    // item that implements several interfaces takes the first match.
                    switch (item)
                    {
                        case var _ when item is IOrderProductItem:

                            var orderProdItem = item as IOrderProductItem;

                            // Each modifier amount is truncated to int, so 1.5 becomes 1.
                            if (orderProdItem.AssignedModifiers.Count > 0)
                            {
                                foreach (var modifier in orderProdItem.AssignedModifiers)
                                {
                                    modifiers.Add(new Modifier
                                    {
                                        ModifierId = modifier.Product.Id,
                                        Count = (int)modifier.Amount
                                    });
                                }
                            }

                            dish.ItemId = item.Id;
                            dish.DishId = (item as IOrderProductItem).Product.Id;
                            // The fractional part of the amount is dropped here too.
                            dish.Count = (int)(item as IOrderProductItem).Amount;
                            dish.Modifiers = modifiers;
                            dish.Comment = string.IsNullOrEmpty((item as IOrderProductItem).Comment?.Comment) ? String.Empty : (item as IOrderProductItem).Comment.Comment;
                        
                            if (dishes.Any(d => d.ItemId == dish.ItemId))
                            {
                                dishes.RemoveAll(d => d.ItemId == dish.ItemId);
                            }
                            dishes.Add(dish);

                            break;
                        
                        // Compound items are sent under their primary component's product id and
                        // get no modifier list from this branch.
                        case var _ when item is IOrderCompoundItem:
                            
                            dish.ItemId = item.Id;
                            dish.DishId = (item as IOrderCompoundItem).PrimaryComponent.Product.Id;
                            dish.Count = (int)(item as IOrderCompoundItem).Amount;
                            dish.Comment = string.IsNullOrEmpty((item as IOrderCompoundItem).Comment?.Comment) ? String.Empty : (item as IOrderCompoundItem).Comment.Comment;
                        
                            if (dishes.Any(d => d.ItemId == dish.ItemId))
                            {
                                dishes.RemoveAll(d => d.ItemId == dish.ItemId);
                            }
                            dishes.Add(dish);
                        
                            break;

                        // Service items send only ItemId and DishId; Count and Comment are not set
                        // in this branch.
                        case var _ when item is IOrderServiceItem:
                            dish.ItemId = item.Id;
                            dish.DishId = (item as IOrderServiceItem).Service.Id;

                            if (dishes.Any(d => d.ItemId == dish.ItemId))
                            {
                                dishes.RemoveAll(d => d.ItemId == dish.ItemId);
                            }
                            dishes.Add(dish);
                            break;

                        default:
                            // Unknown item kinds are only logged. A new Dish for them is never
                            // added, but a reused cached one stays in the list marked Update.
                            PluginContext.Log.Warn($"Unknow type ({item.GetType()}) for {item.Id}({item})");
                            break;
                    }
                }
            }
            return dishes;
        }

        #endregion

        /// <summary>
        /// Returns whether the send call completed without throwing. Every exception is caught and
        /// logged, so nothing reaches Update.
        /// </summary>
        private static bool RequestSender (string request)
        {
            try
            {
                WebSocketLogic.Instance.WebSocket.Send(request);
                return true;
            }
            catch (WebSocketSharp.WebSocketException e)
            {
                PluginContext.Log.Error("WebSocketException", e);
                return false;
            }
            catch (NullReferenceException )
            {
                // A NullReferenceException, such as when the socket object is absent, is logged as
                // the websockets not being connected.
                PluginContext.Log.Error("Method RequestSender вебсокеты не подключены");
                return false;
            }

            catch (Exception e)
            {
                PluginContext.Log.Error("Method RequestSender ", e);
                return false;
            }
        }

        /// <summary>
        /// Maps the reserve's client into the service's guest shape. Gender becomes "male",
        /// "female" or an empty string.
        /// </summary>
        private static RpcMethods.Guest GetGuestInfo(IReserve handledReserveation)
        {
            string sex;
            switch (handledReserveation.Client.Gender)
            {
                case Gender.Male:
                    sex = "male";
                    break;
                case Gender.Female:
                    sex = "female";
                    break;
                default:
                    sex = "";
                    break;
            }
            var number = handledReserveation.Client.CardNumber;
            // Exactly one card is always sent, built from the client's card number with an empty
            // track, even when the client has no card number.
            var cardInfo = new List<RpcMethods.Card>();

            cardInfo.Add(new Card {
                CardNumber = number,
                CardTrack = ""
            });

            // Phones and emails keep the client's order. Update relies on index 0 being the first
            // phone.
            var phonesIns = new List<string>();
            foreach (var iphone in handledReserveation.Client.Phones)
            {
                phonesIns.Add(iphone.Value);
            }
            var emailsIns = new List<string>();
            foreach (var iemail in handledReserveation.Client.Emails)
            {
                emailsIns.Add(iemail.Value);
            }

            // MiddleName is always sent empty, and Birthday is the default string form of the
            // client's birth date.
            Guest guestInfo = new Guest
            {
                GuestId = handledReserveation.Client.Id,
                Surname = handledReserveation.Client.Surname,
                Name = handledReserveation.Client.Name,
                MiddleName = "",
                Phones = phonesIns,
                Emails = emailsIns,
                Birthday = handledReserveation.Client.BirthDate.ToString(),
                Gender = sex,
                Cards = cardInfo
            };
            return guestInfo;
        }
    }
}
