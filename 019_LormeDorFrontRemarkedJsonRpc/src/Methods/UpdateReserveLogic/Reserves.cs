/*
 * Turns a front-end reservation into an UpdateReserve JSON-RPC message and pushes it over the
 * plugin's WebSocket. Update collects reserve, guest, table and time data, then calls
 * DishesHandler and DepositsHandler to diff the order's items and prepayments against the object
 * held in RemarkedPlugin.ReservesObjectCache, tagging each entry Add, Update or Delete. Update
 * then stores the new object, sends it through RequestSender, and on a failed send puts the
 * earlier snapshot back or removes the entry. GetGuestInfo maps a reservation's client to a Guest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using LormeDor.Front.Remarked.JsonRpc.Helpers;
using Newtonsoft.Json;
using LormeDor.Front.Remarked.JsonRpc.RpcMethods.UpdateReserveLogic;
using Resto.Front.Api.Data.Organization.Sections;
using LormeDor.Front.Remarked.JsonRpc.RpcMethods;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using UpdateReserveDTO = LormeDor.Front.Remarked.JsonRpc.RpcMethods.UpdateReserveLogic.UpdateReserveDTO;

namespace LormeDor.Front.Remarked.JsonRpc.Methods.UpdateReserveLogic
{
    internal static class Reserves
    {
        /// <summary>
        /// The diff is only as accurate as the cache entry keyed by the reservation Id, which this
        /// method rewrites on every call.
        /// </summary>
        public static void Update(IReserve handledReserveation, string reserveStatus = null, DateTime? closingTime = null)
        {
            // A reservation without an order is never a banquet; this one flag sets both Type and
            // IsBanquet.
            var isBanquetOrder = handledReserveation.Order != null && handledReserveation.Order.IsBanquetOrder;
            var tables = new List<string>();
            foreach (var table in handledReserveation.Tables)
            {
                tables.Add(table.Id.ToString());
            }

            // Null closing or coming times stay null instead of being formatted.
            var formatDateClosing = closingTime.HasValue ? closingTime.Value.ToString("yyyy-MM-ddTHH:mm:sszzzz") : null;
            var formatDateComing = handledReserveation.GuestsComingTime.HasValue ? handledReserveation.GuestsComingTime.Value.ToString("yyyy-MM-ddTHH:mm:sszzzz") : null;

            var guest = GuestHelper.GetGuestInfo(handledReserveation);
            // A phone equal to this placeholder number is sent as null. Phones[0] is only read when
            // the guest has at least one phone.
            if (guest.Phones.Count > 0)
                guest.Phones[0] = guest.Phones[0] == "+70000000000" ? null : guest.Phones[0];
            // A null reserveStatus is sent as "other".
            var status = reserveStatus ?? "other";

            // What was last sent, taken before the handlers below change the cached object in place.
            var lastSentJson = RemarkedPlugin.ReservesObjectCache.TryGetById(handledReserveation.Id, out var lastSent) ? JsonConvert.SerializeObject(lastSent) : null;

            // Dishes and deposits are read from the previous cached object before the AddOrUpdate
            // below overwrites it. Reordering these steps would lose the diff.
            var dishesList = DishesHandler(handledReserveation);
            var prepaymentsList = DepositsHandler(handledReserveation);

            // Comment is cut to its first 250 characters, and Duration is whole minutes with the
            // fraction dropped, so 90.5 minutes goes out as 90. RegisterTime is the local time of
            // this call, not of the reservation; CancelReason is always empty and Number is always
            // "1".
            var UpdateObject = new UpdateReserveDTO.ReserveObj()
            {
                ReserveId = handledReserveation.Id,
                Date = handledReserveation.EstimatedStartTime.ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                RegisterTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzzz"),
                ComingTime = formatDateComing,
                ClosingTime = formatDateClosing,
                Guest = guest,
                Duration = (int)handledReserveation.Duration.TotalMinutes,
                Number = "1",
                Type = isBanquetOrder ? "banquet" : "reserve",
                GuestCount = handledReserveation.GuestsCount,
                Status = status,
                Comment = handledReserveation.Comment.Length > 250 ? handledReserveation.Comment.Substring(0, 250) : handledReserveation.Comment,
                TablesIds = tables,
                IsRemind = handledReserveation.ShouldRemind,
                CancelReason = "",
                Dishes = dishesList,
                Deposits = prepaymentsList,
                IsBanquet = isBanquetOrder
            };
            // Stored before sending so the next call diffs against this object; the branch below
            // undoes it if the send fails.
            RemarkedPlugin.ReservesObjectCache.AddOrUpdate(handledReserveation.Id, UpdateObject);
            RpcRequestConstructor<UpdateReserveDTO.ReserveObj> request = new RpcRequestConstructor<UpdateReserveDTO.ReserveObj>("UpdateReserve", UpdateObject);
            PluginContext.Log.Info("\n ************************************** \n IIKO => remarked: \n ************************************** \n " + request.ReadyJson + "\n ************************************** \n ");
            // A failed send puts back what was last sent, so the next update diffs against it and
            // sends this change again.
            if (!RequestSender(request.ReadyJson))
            {
                // With no earlier snapshot the entry is removed, so the next call starts again
                // from no cached object.
                if (lastSentJson == null)
                    RemarkedPlugin.ReservesObjectCache.Delete(handledReserveation.Id);
                else
                    RemarkedPlugin.ReservesObjectCache.AddOrUpdate(handledReserveation.Id, JsonConvert.DeserializeObject<UpdateReserveDTO.ReserveObj>(lastSentJson));
            }
        }

        /// <summary>
        /// Diffs the order's prepay payments against the cached Deposits list and returns that list
        /// with each entry tagged. Example: cached ItemIds 1 and 2, prepays now 2 and 3: entry 1 is
        /// marked Delete, entry 2 is reused as Update, and a new Add entry for 3 with no
        /// RemarkedItemId is appended, giving 1, 2, 3.
        /// </summary>
        private static List<Deposits> DepositsHandler(IReserve handledReserveation)
        {
            var prepaymentsList = new List<Deposits>();
            try
            {
                if (handledReserveation.Order != null)
                {
                    // Only prepay payments are added or updated, but the delete check below looks
                    // at all payments, so a cached deposit whose payment is still in the order but
                    // no longer prepay keeps its previous Action.
                    var prepayItems = handledReserveation.Order.Payments
                                        ?.Where(p => p.IsPrepay)
                                        ?.ToList();

                    // Without a cached object no deposits are sent at all; when dishes exchange is
                    // on and the order has items, DishesHandler, called just before, has already
                    // created that entry.
                    RemarkedPlugin.ReservesObjectCache.TryGetById(handledReserveation.Id, out var reservesObject);

                    if (reservesObject is null) return new List<Deposits>();

                    // This is the cached list itself, so the Action changes and removals below
                    // also alter the cached object.
                    prepaymentsList = reservesObject.Deposits ?? new List<Deposits>();

                    // Deposits already marked Delete are skipped here, so they stay in the list
                    // and go out with Delete on every later call.
                    var prepaymentsDeleted = prepaymentsList.Where(d => d.Action != Actions.Delete && !(handledReserveation.Order.Payments?.Any(i => i.Id == d.ItemId) ?? false)).ToList() ?? new List<Deposits>();

                    var prepaymentsWithoutDelete = prepaymentsList.Where(d => prepaymentsDeleted.Any(dD => dD.ItemId == d.ItemId)).ToList() ?? new List<Deposits>();

                    prepaymentsWithoutDelete.ForEach(a => a.Action = Actions.Delete);

                    // A null Payments collection gives an empty result.
                    if (prepayItems is null) return new List<Deposits>();

                    foreach (var prepayItem in prepayItems)
                    {
                        var depositItem = new Deposits();

                        // A matching cached entry is reused so its other fields carry over; a new
                        // entry starts with Action Add.
                        if (!prepaymentsList.Any(d => d.ItemId == prepayItem.Id))
                        {
                            depositItem.Action = Actions.Add;
                        }
                        else if (prepaymentsList.Any(d => d.ItemId == prepayItem.Id && !prepaymentsDeleted.Any(dD => dD.ItemId == prepayItem.Id)))
                        {
                            depositItem = prepaymentsList.First(d => d.ItemId == prepayItem.Id && !prepaymentsDeleted.Any(dD => dD.ItemId == prepayItem.Id));
                            depositItem.Action = Actions.Update;
                        }

                        // The cached entry's RemarkedItemId is carried over; new entries get null.
                        depositItem.RemarkedItemId = prepaymentsList.Any(d => d.ItemId == prepayItem.Id) ? prepaymentsList.FirstOrDefault(d => d.ItemId == prepayItem.Id)?.RemarkedItemId : null;
                        depositItem.ItemId = prepayItem.Id;
                        depositItem.Sum = prepayItem.Sum;
                        depositItem.PaymentTypeId = prepayItem.Type.Id;

                        // Removing by ItemId and then appending keeps one entry per payment and
                        // moves touched entries to the end of the list.
                        if (prepaymentsList.Any(d => d.ItemId == depositItem.ItemId))
                        {
                            prepaymentsList.RemoveAll(d => d.ItemId == depositItem.ItemId);
                        }

                        prepaymentsList.Add(depositItem);
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the list is returned as far as it got, and the cached object may
                // already be changed.
                PluginContext.Log.Error($"error in {nameof(DepositsHandler)}:\n{ex}");
            }

            return prepaymentsList;
        }

        /// <summary>
        /// Same diff as DepositsHandler, run over order items, with Dish entries keyed by the order
        /// item Id.
        /// </summary>
        private static List<Dish> DishesHandler(IReserve handledReserveation)
        {
            // With dishes exchange off, Dishes is always empty and the cache is not touched here.
            if (!RemarkedPlugin.CurrentPluginSettings.Reserve.EnableDishesExchange) return new List<Dish>();

            // An empty order with no cache entry has nothing to add or delete; an empty order with
            // an entry still runs, so every cached dish gets marked Delete.
            if (handledReserveation.Order == null || (handledReserveation.Order.Items.Count <= 0 && !RemarkedPlugin.ReservesObjectCache.Contains(handledReserveation.Id))) return new List<Dish>();

            // Creates an empty cached object so there is a list to diff against; DepositsHandler
            // then finds this entry.
            if (!RemarkedPlugin.ReservesObjectCache.Contains(handledReserveation.Id)) RemarkedPlugin.ReservesObjectCache.AddOrUpdate(handledReserveation.Id, new UpdateReserveDTO.ReserveObj());
            RemarkedPlugin.ReservesObjectCache.TryGetById(handledReserveation.Id, out var reservesObject);
            var dishesList = reservesObject.Dishes ?? new List<Dish>();

            // Finds cached dishes whose item has left the order and that are not already marked
            // Delete; every cached entry with those ids is then marked Delete.
            var dishesDeleted = dishesList.Where(d => d.Action != Actions.Delete && !handledReserveation.Order.Items.Any(i => i.Id == d.ItemId))?.ToList() ?? new List<Dish>();
            var dishesWithoutDelete = dishesList.Where(d => dishesDeleted.Any(dD => dD.ItemId == d.ItemId))?.ToList() ?? new List<Dish>();
            dishesWithoutDelete.ForEach(a => a.Action = Actions.Delete);

            foreach (var item in handledReserveation.Order.Items)
            {
                var modifiers = new List<Modifier>();
                var dish = new Dish();
                // An item absent from the cache becomes Add; a cached one is reused as Update,
                // keeping fields such as Count that the service branch below never sets.
                if (!dishesList.Any(d => d.ItemId == item.Id))
                {
                    dish.Action = Actions.Add;
                }
                else if (dishesList.Any(d => d.ItemId == item.Id && !dishesDeleted.Any(dD => dD.ItemId == item.Id)))
                {
                    dish = dishesList.First(d => d.ItemId == item.Id && !dishesDeleted.Any(dD => dD.ItemId == item.Id));
                    dish.Action = Actions.Update;
                }

                dish.RemarkedItemId = dishesList.Any(d => d.ItemId == item.Id) ? dishesList.FirstOrDefault(d => d.ItemId == item.Id)?.RemarkedItemId : null;

                switch (item)
                {
                    case IOrderProductItem product:
                        // Modifier and dish amounts are cast to int, dropping fractions, so an
                        // amount of 2.7 is sent as 2.
                        if (product.AssignedModifiers.Count > 0)
                        {
                            foreach (var mod in product.AssignedModifiers)
                            {
                                modifiers.Add(new Modifier
                                {
                                    ModifierId = mod.Product.Id,
                                    Count = (int)mod.Amount
                                });
                            }
                        }

                        dish.ItemId = item.Id;
                        dish.DishId = ((IOrderProductItem)item).Product.Id;
                        dish.Count = (int)((IOrderProductItem)item).Amount;
                        dish.Modifiers = modifiers;
                        dish.Comment = string.IsNullOrEmpty(((IOrderProductItem)item).Comment?.Comment) ? string.Empty : ((IOrderProductItem)item).Comment.Comment;
                        // Replaces any cached entry with the same ItemId by the built dish,
                        // keeping one entry per item.
                        if (dishesList.Any(d => d.ItemId == dish.ItemId))
                        {
                            dishesList.RemoveAll(d => d.ItemId == dish.ItemId);
                        }

                        dishesList.Add(dish);

                        break;

                    // Compound items use the primary component's product id and send no modifiers.
                    case IOrderCompoundItem compound:
                        {
                            dish.ItemId = item.Id;
                            dish.DishId = ((IOrderCompoundItem)item).PrimaryComponent.Product.Id;
                            dish.Count = (int)((IOrderCompoundItem)item).Amount;
                            // As in the product branch, a missing Comment is sent as an empty string.
                            dish.Comment = string.IsNullOrEmpty(((IOrderCompoundItem)item).Comment?.Comment) ? string.Empty : ((IOrderCompoundItem)item).Comment.Comment;
                            if (dishesList.Any(d => d.ItemId == dish.ItemId))
                            {
                                dishesList.RemoveAll(d => d.ItemId == dish.ItemId);
                            }

                            dishesList.Add(dish);
                            break;
                        }

                    // Services set only ItemId and DishId; Count and Comment keep their reused or
                    // default values.
                    case IOrderServiceItem service:
                        {
                            dish.ItemId = item.Id;
                            dish.DishId = ((IOrderServiceItem)item).Service.Id;
                            if (dishesList.Any(d => d.ItemId == dish.ItemId))
                            {
                                dishesList.RemoveAll(d => d.ItemId == dish.ItemId);
                            }

                            dishesList.Add(dish);
                        }

                        break;

                    // Unknown item types are logged and not added, but a cached entry for them
                    // keeps the Update set above.
                    default:
                        PluginContext.Log.Warn($"Unknow type ({item.GetType()}) for {item.Id}({item})");
                        break;
                }
            }

            return dishesList;
        }

        /// <summary>
        /// Returns true once Send returns without throwing; any failure is logged and gives false,
        /// which makes Update restore the cache.
        /// </summary>
        private static bool RequestSender(string request)
        {
            try
            {
                WebSocketLogic.Instance.WebSocket.Send(request);
                return true;
            }
            catch (WebSocketSharp.WebSocketException wsEx)
            {
                PluginContext.Log.Error("WebSocketException", wsEx);
                return false;
            }
            catch (NullReferenceException)
            {
                // A missing instance or socket surfaces as NullReferenceException and is logged as
                // a not-connected state.
                PluginContext.Log.Error("Method RequestSender вебсокеты не подключены");
                return false;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Method RequestSender ", ex);
                return false;
            }
        }

        /// <summary>
        /// Maps the reservation's client to a Guest: gender becomes "male", "female" or an empty
        /// string, one Card carries the client's card number with an empty track, and phone and
        /// email values are copied in order.
        /// </summary>
        public static Guest GetGuestInfo(IReserve handledReserveation)
        {
            string gender;
            switch (handledReserveation.Client.Gender)
            {
                case Gender.Male:
                    gender = "male";
                    break;

                case Gender.Female:
                    gender = "female";
                    break;

                default:
                    gender = "";
                    break;
            }
            var CardNumber = handledReserveation.Client.CardNumber;
            var cards = new List<Card>();
            cards.Add(new Card()
            {
                CardNumber = CardNumber,
                CardTrack = ""
            });

            List<String> phones = new List<string>();
            foreach (var phone in handledReserveation.Client.Phones)
            {
                phones.Add(phone.Value);
            }

            List<String> emails = new List<string>();
            foreach (var email in handledReserveation.Client.Emails)
            {
                emails.Add(email.Value);
            }

            List<String> tables = new List<string>();
            foreach (var table in handledReserveation.Tables)
            {
                tables.Add(table.Id.ToString());
            }

            return new Guest
            {
                GuestId = handledReserveation.Client.Id,
                Surname = handledReserveation.Client.Surname,
                Name = handledReserveation.Client.Name,
                MiddleName = "", // Не умеем выделять отчество
                Phones = phones,
                Emails = emails,

                Birthday = handledReserveation.Client.BirthDate.ToString(),
                Gender = gender,
                Cards = cards
            };
        }
    }
}
