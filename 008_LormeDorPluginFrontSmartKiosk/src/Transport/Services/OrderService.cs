/*
 * Serves JSON-RPC calls from a self-service kiosk that build, price, pay for and hand off orders
 * in the POS through the front plugin API. SubmitBasket creates an order on the first call for a
 * kiosk user session and records it in the static UserSessionDictionary under "orderId" and
 * "customerId". Later calls compare the kiosk basket with the order's items and combos, delete,
 * add or adjust them, and send back a rebuilt basket that carries the POS ids. Calculate, Checkin,
 * AddPayment and Finalize all read "orderId" from that session entry, so SubmitBasket must run
 * first. AddPayment adds external payments and caches refund data; Finalize then checks the
 * payment total and prints, starts cooking and pays on a background thread. The instance fields
 * hold working state that is shared by the helper methods during one SubmitBasket call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AustinHarris.JsonRpc;
using LormeDor.Front.Plugin.SmartKiosk;
using LormeDor.Front.Plugin.SmartKiosk.Socket;
using LormeDor.Plugin.Front.SmartKiosk.DTOs;
using LormeDor.Plugin.Front.SmartKiosk.iiko;
using LormeDor.Plugin.Front.SmartKiosk.Properties;
using LormeDor.Plugin.Front.SmartKiosk.Services;
using LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Interfaces;
using LormeDor.SST.Data.DTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;

using IClient = Resto.Front.Api.Data.Brd.IClient;
using IProduct = Resto.Front.Api.Data.Assortment.IProduct;
using IProductSize = Resto.Front.Api.Data.Assortment.IProductSize;

namespace LormeDor.Plugin.Front.SmartKiosk.Transport.Services
{
    public class OrderService : JsonRpcService, IOrderService
    {
        /// <summary>
        /// Maps the user session, parsed as a Guid, to its order id. SubmitBasket writes it only
        /// when the session string parses as a Guid. It is static, so every service instance shares
        /// it.
        /// </summary>
        public static Dictionary<Guid, Guid> OrdersDictionary = new Dictionary<Guid, Guid>();

        /// <summary>
        /// Keyed by the kiosk user session string. SubmitBasket writes "orderId" and "customerId"
        /// into each inner dictionary. AddPayment also reads "holdPayment", "holdTransactionId" and
        /// "paymentTypeId", which this class never writes.
        /// </summary>
        public static Dictionary<string, Dictionary<string, object>> UserSessionDictionary = new Dictionary<string, Dictionary<string, object>>();

        /// <summary>
        /// Maps an order id to its generated external number (a letter followed by a number).
        /// GetRandomOrderNumber returns an existing entry unchanged, so repeated submits keep the
        /// same number. Finalize reads it to choose the number it returns and sets on the order.
        /// </summary>
        public static Dictionary<Guid, string> RandomExternalOrderNumbers = new Dictionary<Guid, string>();

        /// <summary>
        /// Read once for each instance. When it is Guid.Empty, TryCreateKioskOrder sets no
        /// marketing source on delivery orders.
        /// </summary>
        private readonly Guid _marketingSourceId = Settings.Default.MarketingSourceId;

        /// <summary>
        /// Authenticated once by PIN when the type is first used. These credentials go to every
        /// SubmitChanges, payment, print, cooking and client call in this class.
        /// </summary>
        private static readonly ICredentials _credentials = PluginContext.Operations.AuthenticateByPin(Settings.Default.iikoPin);

        /// <summary>
        /// Holds the basket of the current SubmitBasket call. GenerateDishProduct and
        /// GenerateCompoundProduct match rebuilt dishes against it to copy the kiosk dish ids back.
        /// </summary>
        private BasketContent _basketContent;

        /// <summary>
        /// Package group ids already paired with a combo dish in GenerateDishProduct. GetPackage
        /// clears it after each combo, so every combo starts matching from its first group.
        /// </summary>
        private List<Guid> _usedGroupId = new List<Guid>();

        /// <summary>
        /// Snapshot of the order's combos after changes are submitted. SubmitBasket uses it to
        /// rebuild the returned packages.
        /// </summary>
        private List<NewOrderBasketCombo> _comboInBasket;

        /// <summary>
        /// Ids of order items and kiosk dishes that have already been paired. Each id is paired at
        /// most once, and order items listed here are left out of the returned Dishes, which keeps
        /// combo components out of that list.
        /// </summary>
        private HashSet<Guid> _usedId;

        /// <summary>
        /// Создание новой корзины или редактирование существующей (новый стейт)
        /// </summary>
        /// <param name="basketContent">корзина с блюдами</param>
        /// <param name="orderParams">параметры для создания</param>
        /// <param name="revision">?</param>
        /// <param name="userSession">уникальный токен пользователя в киоске</param>
        [JsonRpcMethod]
        public SubmitBasketResponse SubmitBasket(BasketContent basketContent, OrderParams orderParams, string revision,
            string userSession)
        {
            // Assigned in finally, so the response is built and logged even when an exception
            // leaves the method. In that case the caller receives the rethrown JsonRpcException
            // and not this value.
            SubmitBasketResponse result = null;
            PluginContext.Log.Info("Submit Order Basket");
            PluginContext.Log.Info($"Basket contains {basketContent.Dishes?.Count} dishes and {basketContent.DishPackages?.Count} packages.");

            var resultBasket = new BasketContent();
            var customerId = Guid.Empty;

            // The helpers read the incoming basket from this field. _usedId starts empty on every
            // call so that pairings from an earlier call cannot block this one.
            _basketContent = basketContent;
            _usedId = new HashSet<Guid>();

            var isOrderOpen = false;
            var outNumber = string.Empty;

            // проверяем, есть ли кэш ордера для данного пользователя, если да то редактим его , иначе создаем новый            
            if (!UserSessionDictionary.TryGetValue(userSession, out var _orderSession))
            {
                // A session seen for the first time gets its cache entry at once, and an order is
                // created for it.
                _orderSession = new Dictionary<string, object>();
                UserSessionDictionary.Add(userSession, _orderSession);
                isOrderOpen = true;
            }
            else
            {
                if (!_orderSession.TryGetValue("orderId", out var orderId))
                {
                    // The session entry exists but holds no "orderId", which happens when an
                    // earlier call threw before storing it. A new order is created in that case as
                    // well.
                    isOrderOpen = true;
                }
            }

            // CustomerId is parsed from its string form. If parsing fails, TryParse leaves
            // Guid.Empty, and TryAddClientToOrder then skips the client.
            Guid.TryParse(orderParams.CustomerId.ToString(), out customerId);

            // Removing the key and adding it again keeps only the latest value. AddPayment reads
            // it as the guest id and for the phone lookup.
            if (_orderSession.ContainsKey("customerId"))
            {
                _orderSession.Remove("customerId");
            }
            _orderSession.Add("customerId", customerId);

            // A basket with no dishes and no packages still creates or keeps the order. On edit,
            // such a basket removes every item and combo.
            var needToCreateEmptyOrder = basketContent.Dishes.Count == 0 && basketContent.DishPackages.Count == 0;

            try
            {
                IOrder order;
                // Every change made in either branch goes into this single edit session, which is
                // submitted once.
                var editSession = PluginContext.Operations.CreateEditSession();

                IClient clientStub;

                if (isOrderOpen)
                {
                    var errorMessage = string.Empty;

                    // The JSON-RPC context value is cast to the connection's token Guid. RPCServer
                    // resolves that token to the id used for the kiosk configuration lookup, so an
                    // unauthorized connection cannot create an order.
                    if (!RPCServer.TryGetAuthorizationById((Guid) JsonRpcContext.Current().Value, out var parsedUserSession))
                    {
                        throw new JsonRpcException(-32604, "Unauthorized Exception.", "Authorize first!");
                    }

                    if (SmartKioskPlugin.DefaultPayment == null)
                    {
                        throw new JsonRpcException(-32601, "Payment Exception.",
                            "Default Payment type for plugin is not configured in BackOffice.");
                    }

                    // The kiosk configuration supplies the table ids and order-type ids used
                    // below.
                    if (!ConfigStorage.TryGetConfigurationById(parsedUserSession, out var configuration))
                    {
                        throw new JsonRpcException(-32602, "Configuration Exception.", "Not found Kiosk Configuration.");
                    }

                    // Получаем все столики м возможные типы заказов для данного экземпляра плагина
                    if (!TryGetTables(configuration, out var aviableTables))
                    {
                        throw new JsonRpcException(-27000, "Create Order Exception.",
                            "Tables for kiosk is not configured or not found in iiko.");
                    }

                    if (!TryGetOrderTypes(configuration, out var aviableOrderTypes))
                    {
                        throw new JsonRpcException(-27000, "Create Order Exception.",
                            "Order type for kiosk is not configured or not found in iiko.");
                    }

                    PluginContext.Log.Info("Creating order.");
                    // Inside picks the inside table and order type; otherwise the takeaway pair is
                    // used. Any error raised while creating the order comes back in errorMessage.
                    if (!TryCreateKioskOrder(editSession, orderParams.Inside ? aviableTables.insideTable : aviableTables.takeawayTable,
                        orderParams.Inside ? aviableOrderTypes.insideOrderType : aviableOrderTypes.takeawayOrderType,
                        customerId, out var createdKioskOrder, out errorMessage))
                    {
                        throw new JsonRpcException(-27000, "Create Order Exception", errorMessage);
                    }

                    if (SmartKioskPlugin.DefaultPayment == null)
                    {
                        throw new JsonRpcException(-32601, "No default payment", "No items or packages were provided in the request!");
                    }

                    if (needToCreateEmptyOrder)
                    {
                        PluginContext.Log.Info("Basket is empty.");
                    }
                    else
                    {
                        // Every basket dish and every package is added to the new order stub,
                        // under the single kiosk guest created with it.
                        foreach (var item in basketContent.Dishes)
                        {
                            CreateOrderItem(item, editSession, createdKioskOrder.orderStub, createdKioskOrder.orderGuestItemStub);
                        }

                        foreach (var package in basketContent.DishPackages)
                        {
                            CreateOrderItemPackage(package, editSession, createdKioskOrder.orderStub, createdKioskOrder.orderGuestItemStub);
                        }
                    }

                    // SubmitChanges applies the session, and Get maps the new order stub to the
                    // created order entity.
                    order = PluginContext.Operations.SubmitChanges(_credentials, editSession).Get(createdKioskOrder.orderStub);

                    PluginContext.Log.Info($"Order id: {order.Id}");
                    // For delivery orders the DeliveryId is logged, because Checkin passes that id
                    // instead of the order id.
                    if (order is IDeliveryOrder)
                    {
                        PluginContext.Log.Info($"Delivery id: {(order as IDeliveryOrder).DeliveryId}");
                    }

                }
                else
                {
                    // Обновление ордера
                    var orderId = Guid.Parse(_orderSession["orderId"].ToString());
                    // The stored order is read fresh so that the comparison below uses its current
                    // items and combos.
                    order = PluginContext.Operations.GetOrderById(orderId);
                    PluginContext.Log.Info($"Edit order #{order.Number}({orderId})");
                    var productItems = order.Items.ToList();
                    var productCombos = order.Combos.ToList();
                    // These start as empty lists, so the membership checks used for kept dishes
                    // and combos work even when nothing is deleted.
                    var deletedDishes = new List<IOrderRootItem>();
                    var deletedCombos = new List<IOrderCombo>();

                    // То что в заказе, но нет в корзине, удаляем
                    if (needToCreateEmptyOrder && productItems is not null && productItems.Count > 0)
                    {
                        // An empty basket deletes every item in the order.
                        deletedDishes = productItems;
                    }
                    else
                    {
                        if (productItems != null &&
                            productItems.Count > 0)
                        {
                            // An order item survives only if some basket dish carries its Id as
                            // RemoteItemId. For example, with order items A and B and basket
                            // dishes {RemoteItemId A, RemoteItemId null}, only B is deleted.
                            deletedDishes = productItems
                                .Where(x => !basketContent.Dishes.Where(a => a.RemoteItemId != null).Any(y => y.RemoteItemId == x.Id))
                                .ToList();
                        }
                    }

                    if (needToCreateEmptyOrder && productCombos is not null && productCombos.Count > 0)
                    {
                        deletedCombos = productCombos;
                    }
                    else
                    {
                        if (productCombos != null &&
                            productCombos.Count > 0)
                        {
                            // The same rule applies to combos, matched through the package
                            // RemoteId.
                            deletedCombos = productCombos
                                .Where(x => !basketContent.DishPackages.Where(a => a.RemoteId != null).Any(y => y.RemoteId == x.Id))
                                .ToList();
                        }
                    }

                    if (deletedCombos != null && deletedCombos.Count() > 0 || deletedDishes != null && deletedDishes.Count() > 0)
                    {
                        PluginContext.Log.Info("Deleting all removed products and combos...");

                        // Удаляем все комбо которых нет в корзине(так как если просто в этом позиции поменять блюдо остальные продукты состояния комбо они останутся привязанными к этому комбо)
                        if (deletedCombos != null)
                        {
                            foreach (var combo in deletedCombos)
                            {
                                // The order combo is cast to a stub so the edit session can delete
                                // it.
                                editSession.DeleteOrderCombo((IOrderComboStub) combo, order);
                            }
                        }

                        // Удаляем все блюда которых нет в корзине
                        if (deletedDishes != null)
                        {
                            foreach (var dish in deletedDishes)
                            {
                                // При удалении напечатанной позиции нужно указать причину гашения
                                if (dish.PrintTime.HasValue)
                                {
                                    // A printed item needs an active removal type whose
                                    // WriteoffType is None. If there is none, First throws and the
                                    // outer catch reports the error as code -27000.
                                    var removalType = PluginContext.Operations.GetActiveRemovalTypes()
                                        .First(x => x.WriteoffType == Resto.Front.Api.Data.Orders.WriteoffType.None);

                                    // Printed items are removed with a reason text and without a
                                    // write-off.
                                    editSession.DeletePrintedOrderItems("Order changed from kiosk",
                                        WriteoffOptions.WithoutWriteoff(removalType), order, new List<IOrderRootItem>() {dish});
                                }
                                else
                                {
                                    // Unprinted items are deleted directly.
                                    editSession.DeleteOrderItem(order, dish);
                                }
                            }
                        }

                        PluginContext.Log.Info("Products and combos deleted");
                    }

                    // These stay empty for an empty basket. The kept-dish and kept-combo filters
                    // below test membership against them.
                    List<NewOrderRequestDish> createdDishes = new List<NewOrderRequestDish>();
                    List<NewOrderRequestPackage> createdCombos = new List<NewOrderRequestPackage>();


                    if (!needToCreateEmptyOrder)
                    {
                        // Всё что есть в корзине, но нет в заказе, добавляем
                        createdDishes = basketContent.Dishes.Where(x => !x.RemoteItemId.HasValue || x.RemoteItemId.Value == Guid.Empty || !productItems.Any(y => y.Id == x.RemoteItemId)).ToList();
                        createdCombos = basketContent.DishPackages.Where(x => !x.RemoteId.HasValue || x.RemoteId.Value == Guid.Empty || !productCombos.Any(y => y.Id == x.RemoteId)).ToList();

                        if (createdCombos != null && createdCombos.Count() > 0 || createdDishes != null && createdDishes.Count() > 0)
                        {
                            PluginContext.Log.Info("Createing new products and combos...");

                            // Добавляем все блюда которых нет в заказе, исклюая те что былы удалены
                            if (createdDishes != null)
                            {
                                foreach (var dish in createdDishes)
                                {
                                    // New items go to the order's first guest. First throws if the
                                    // order has no guest.
                                    CreateOrderItem(dish, editSession, order, order.Guests.First());
                                }

                            }

                            // Добавляем всё комбо которых нет в заказе, исклюая те что былы удалены
                            if (createdCombos != null)
                            {
                                foreach (var combo in createdCombos)
                                {
                                    CreateOrderItemPackage(combo, editSession, order, order.Guests.First());
                                }
                            }

                            PluginContext.Log.Info("Products and combos created");
                        }

                        // Проверянм все блюда которые есть в корзине и в заказе, которые не удалены
                        var sameDishes = basketContent.Dishes.Where(x => x.RemoteItemId.HasValue && !createdDishes.Contains(x) && !deletedDishes.Any(y => y.Id == x.RemoteItemId));
                        var sameCombos = basketContent.DishPackages.Where(x => x.RemoteId.HasValue && !createdCombos.Contains(x) && !deletedCombos.Any(y => y.Id == x.RemoteId));


                        if (sameDishes is not null && sameDishes.Count() > 0 || sameCombos is not null && sameCombos.Count() > 0)
                        {
                            PluginContext.Log.Info("Chicking old products and combos...");

                            // Для каждого блюда заполняем модификаторы
                            if (sameDishes is not null && sameDishes.Count() > 0)
                            {
                                foreach (var dish in sameDishes)
                                {
                                    // CheckOrdersDish brings the amount, size and modifiers into
                                    // line. It catches and logs its own errors, so one bad dish
                                    // does not abort the submit.
                                    CheckOrdersDish(editSession, dish, order);
                                }
                            }

                            // Для каждого комбо заполняем модификаторы
                            if (sameCombos is not null && sameCombos.Count() > 0)
                            {
                                foreach (var combo in sameCombos)
                                {
                                    // Each group dish of the package goes through the same
                                    // reconciliation.
                                    CheckOrdersPackage(editSession, combo, order);
                                }
                            }

                            PluginContext.Log.Info("Products and combos checked");
                        }
                    }

                    // Обновление и получение данных
                    PluginContext.Operations.SubmitChanges(_credentials, editSession);
                    // Re-read after the submit, because the earlier order snapshot does not show
                    // the edits.
                    order = PluginContext.Operations.GetOrderById(order.Id);
                }

                // Records the time in the stuck-order cache. AddPayment deletes this entry once
                // payment is added.
                SmartKioskPlugin.AutoDeleteStuckOrdersCache.AddOrUpdate(order.Id, DateTime.Now);

                // The client is attached after the submit and outside the edit session. The
                // boolean result and the client are not used here.
                TryAddClientToOrder(customerId, order, out clientStub);

                // After a fixed 200 ms pause the order is read again, and everything below uses
                // this copy.
                Thread.Sleep(200);
                order = PluginContext.Operations.GetOrderById(order.Id);

                // When random numbering is enabled, the external number from GetRandomOrderNumber
                // is returned; otherwise the POS order number is.
                outNumber = Settings.Default.GenerateRandomOrderNumber ? GetRandomOrderNumber(order.Id) : order.Number.ToString();
                PluginContext.Log.Info($"Created Online Basket in order #{order.Number}" + (Settings.Default.GenerateRandomOrderNumber ? $"({outNumber})" : "") + (needToCreateEmptyOrder ? " with empty basket" : $" with {order.Items.Count} items and {order.Combos.Count} combos"));

                if (!needToCreateEmptyOrder)
                {
                    // The checks of kept dishes above marked them as read; the basket is read back from the start.
                    _usedId.Clear();
                    // Each order combo is copied with its group-to-item map
                    // (OrderRootItemsByGroups), which GetPackage uses to find the item behind each
                    // group.
                    _comboInBasket = order.Combos.Select(c => new NewOrderBasketCombo(c.Id, c.SourceActionId, c.ProgramId, c.Name,
                        c.Amount, c.Price, c.GuestId, c.OrderRootItemsByGroups)).ToList();

                    resultBasket.DishPackages = new List<NewOrderRequestPackage>();

                    // Maps each kiosk package Id to [mainCourseId, group ids in order]. For
                    // example, package P with main course M and groups G1, G2 gives [M, G1, G2].
                    var dict = new Dictionary<Guid, List<Guid>>();

                    foreach (var resultPackage in _basketContent.DishPackages)
                    {
                        var temp = new List<Guid>();
                        // Guid.Parse throws, and the call fails with -27000, if a package has no
                        // valid "mainCourseId" in Meta.
                        temp.Add(Guid.Parse(resultPackage.Meta["mainCourseId"]));
                        temp.AddRange(resultPackage.Groups.Select(s => s.Id));
                        dict.Add(resultPackage.Id, temp);
                    }

                    foreach (var c in _comboInBasket)
                    {
                        var ListRootItem = c.OrderRootItemsByGroups.Select(s => s.Key).ToList();

                        // A combo matches a package when its group keys equal that list in the
                        // same order. For example, combo keys [M, G1, G2] match P. Removing the
                        // match lets a second identical package pair with the next combo. With no
                        // match, the default Key is Guid.Empty, the package is null, and the call
                        // fails with -27000.
                        var comboId = dict.Where(kv => kv.Value.SequenceEqual(ListRootItem)).FirstOrDefault().Key;

                        dict.Remove(comboId);
                        var package = _basketContent.DishPackages.FirstOrDefault(f => f.Id.Equals(comboId));

                        var baseItemId = package.BaseItemId;
                        var groups = GetPackage(c, order.Items, package);
                        var meta = package.Meta;
                        var amount = package.Amount;

                        // The returned package takes the combo ItemId as its remote id and the
                        // kiosk package id, base item, meta and amount, with groups rebuilt from
                        // the order items.
                        resultBasket.DishPackages.Add(new NewOrderRequestPackage(c.ItemId, comboId, baseItemId, groups, meta, amount));
                    }

                    // Items consumed by combos are in _usedId through GetPackage and
                    // GenerateDishProduct. Every other order item is returned as a plain dish.
                    resultBasket.Dishes = order.Items.Where(p => !_usedId.Contains(p.Id)).Select(s => ProductToTypeConversion(s)).ToList();
                }

                // The stored order id is replaced, so later calls in this session use this order.
                if (_orderSession.TryGetValue("orderId", out var _order))
                {
                    _orderSession.Remove("orderId");
                }

                _orderSession.Add("orderId", order.Id);
                // Only a session string that parses as a Guid is recorded in OrdersDictionary.
                if (Guid.TryParse(userSession, out var sessionGuid)) OrdersDictionary[sessionGuid] = order.Id;
                PluginContext.Log.Info(JsonConvert.SerializeObject(_orderSession));

            }
            catch (JsonRpcException e)
            {
                PluginContext.Log.Error("Error submit basket", e);
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Error submit basket ", e);
                // Any other exception reaches the kiosk as code -27000 with the original message.
                throw new JsonRpcException(-27000, e.Message, null);
            }
            finally
            {
                // When an exception was thrown, this response holds whatever was built before it,
                // which may be an empty basket and an empty number.
                result = new SubmitBasketResponse(resultBasket, outNumber, Settings.Default.PrintOrderNumber, revision);
                PluginContext.Log.Info(JsonConvert.SerializeObject(result));
            }

            return result;
        }
        /// <summary> Проверка на наличие изменений для продукта и внесение обновлений
        /// <param name="session">Открытая сессия редактирования</param>
        /// <param name="kioskDish">Информация о блюде с киоска</param>
        /// <param name="order">Заказ с бэка</param>
        private void CheckOrdersDish(IEditSession session, NewOrderRequestDish kioskDish, IOrder order)
        {
            // Errors are logged as warnings and not rethrown. Changes already made to the edit
            // session stay there and are still submitted by SubmitBasket.
            try
            {

                // First throws if RemoteItemId is not in the order; the catch below handles it.
                var iikoItem = order.Items.First(x => x.Id == kioskDish.RemoteItemId);
                // The catalog product is used only when the item is compound, for the compound
                // modifier overloads.
                var iikoDish = PluginContext.Operations.TryGetProductById(kioskDish.BaseItemId);
                // Rebuilds the kiosk view of the current item for comparison. As a side effect it
                // adds ids to _usedId.
                var kioskDishFromIikoItem = ProductToTypeConversion(iikoItem);

                if (kioskDishFromIikoItem.Amount != kioskDish.Amount)
                {
                    // Only the amount is compared here. For example, kiosk amount 3 against order
                    // amount 2 sets the item to 3.
                    session.ChangeOrderCookingItemAmount(kioskDish.Amount, iikoItem as IOrderCookingItemStub, order);
                }

                // The size changes only when the kiosk sends a size that differs; a kiosk dish
                // with no size never clears an existing size.
                if (kioskDish.Size.HasValue && kioskDishFromIikoItem.Size != kioskDish.Size)
                {

                    var newSize = PluginContext.Operations.TryGetProductSizeById(kioskDish.Size.Value);

                    session.ChangeOrderCookingItemSize(newSize, iikoItem as IOrderCookingItem, order);
                }

                // Будем удалять простые модификаторы, котоыре есть в заказе в бэке, но нет в заказе в киоске
                var deleteSModifiers = kioskDish.SimpleModifiers.Count == 0 ?
                    kioskDishFromIikoItem.SimpleModifiers : kioskDishFromIikoItem.SimpleModifiers.Where(x => !kioskDish.SimpleModifiers.Any(y => y.RemoteItemId == x.RemoteItemId));

                // Будем удалять групповые модификаторы, котоыре есть в заказе в бэке, но нет в заказе в киоске
                var deleteGModifiers = kioskDish.GroupModifiers.Count == 0 ?
                    kioskDishFromIikoItem.GroupModifiers : kioskDishFromIikoItem.GroupModifiers.Where(x => !kioskDish.GroupModifiers.Any(y => y.RemoteItemId == x.RemoteItemId));

                // Если блюдо не комбо
                var isDish = false;
                // A plain product item keeps its modifiers in AssignedModifiers. isDish also
                // selects which modifier overloads are used below.
                var dish = iikoItem as IOrderProductItem;
                if (dish != null)
                { // Блюдо

                    isDish = true;
                    // Удаляем ненужные модификаторы
                    foreach (var deleteSItem in deleteSModifiers)
                    {
                        // The existing modifier is found by its Id. FirstOrDefault yields null
                        // when it is missing.
                        var dishItem = dish.AssignedModifiers.FirstOrDefault(x => x.Id == deleteSItem.RemoteItemId);
                        session.DeleteOrderModifierItem(order, dish, dishItem);
                    }

                    // Удаляем ненужные модификаторы
                    foreach (var deleteGItem in deleteGModifiers)
                    {
                        var dishItem = dish.AssignedModifiers.FirstOrDefault(x => x.Id == deleteGItem.RemoteItemId);
                        session.DeleteOrderModifierItem(order, dish, dishItem);
                    }
                }

                // Заполняем модификаторы
                var combo = iikoItem as IOrderCompoundItem; // Комбо
                // A compound item keeps these modifiers in CommonModifiers, so lookups and
                // deletions go there instead.
                if (combo != null)
                { //Комбо

                    // Удаляем ненужные модификаторы
                    foreach (var deleteSItem in deleteSModifiers)
                    {
                        var dishItem = combo.CommonModifiers.FirstOrDefault(x => x.Id == deleteSItem.RemoteItemId);
                        session.DeleteOrderModifierItem(order, combo, dishItem);
                    }

                    // Удаляем ненужные модификаторы
                    foreach (var deleteGItem in deleteGModifiers)
                    {
                        var dishItem = combo.CommonModifiers.FirstOrDefault(x => x.Id == deleteGItem.RemoteItemId);
                        session.DeleteOrderModifierItem(order, combo, dishItem);
                    }
                }

                // Создаем необходимые модификаторы которыъ нет в заказе в бэке, но есть в киоске
                var createdSModifiers = kioskDish.SimpleModifiers?.Where(x => !x.RemoteItemId.HasValue).ToList();
                var createdGModifiers = kioskDish.GroupModifiers?.Where(x => !x.RemoteItemId.HasValue).ToList();

                if (createdSModifiers != null)
                {
                    foreach (var item in createdSModifiers)
                    {
                        if (isDish)
                        {
                            // Product items use the plain overload. Compound items use the
                            // overload that checks the product's and template's modifier lists and
                            // chooses the item or its primary component.
                            FillOrderItemsSimpleModifier(item, session, order, iikoItem as IOrderProductItem);
                        }
                        else
                        {
                            FillOrderItemsSimpleModifier(item, iikoDish, session, ((IOrderCompoundItem) iikoItem).PrimaryComponent, order,
                                iikoItem as IOrderCompoundItem);
                        }
                    }
                }


                if (createdGModifiers != null)
                {
                    foreach (var item in createdGModifiers)
                    {
                        if (isDish)
                        {
                            FillOrderItemsGroupModifier(item, session, order, iikoItem as IOrderProductItem);
                        }
                        else
                        {
                            FillOrderItemsGroupModifier(item, iikoDish, session, ((IOrderCompoundItem) iikoItem).PrimaryComponent, order,
                                iikoItem as IOrderCompoundItem);
                        }
                    }
                }

                // Что поменялось в количестве у сохранившихся модификаторов
                var changedSModifiers = kioskDish.SimpleModifiers?.Where(x => x.RemoteItemId.HasValue 
                                                                              && !deleteSModifiers.Any(y => y.RemoteItemId == x.RemoteItemId) 
                                                                              && (kioskDishFromIikoItem.SimpleModifiers.FirstOrDefault(y =>
                                                                                  y.RemoteItemId == x.RemoteItemId && y.Amount != x.Amount) != null));
                var changedGModifiers = kioskDish.GroupModifiers?.Where(x => x.RemoteItemId.HasValue 
                                                                             && !deleteGModifiers.Any(y => y.RemoteItemId == x.RemoteItemId) 
                                                                             && (kioskDishFromIikoItem.GroupModifiers.FirstOrDefault(y =>
                                                                                 y.RemoteItemId == x.RemoteItemId && y.Amount != x.Amount) != null));

                if (changedSModifiers != null)
                {
                    foreach (var item in changedSModifiers)
                    {
                        if (isDish)
                        {
                            // The modifier is looked up by Id in the same collection the deletions
                            // used, then its amount is replaced.
                            var baseModifier = dish.AssignedModifiers.FirstOrDefault(x => x.Id == item.RemoteItemId);
                            session.ChangeOrderModifierItemAmount(item.Amount, order, dish, baseModifier);
                        }
                        else
                        {
                            var baseModifier = combo.CommonModifiers.FirstOrDefault(x => x.Id == item.RemoteItemId);
                            session.ChangeOrderModifierItemAmount(item.Amount, order, combo, baseModifier);
                        }
                    }
                }

                if (changedGModifiers != null)
                {
                    foreach (var item in changedGModifiers)
                    {
                        if (isDish)
                        {
                            var baseModifier = dish.AssignedModifiers.FirstOrDefault(x => x.Id == item.RemoteItemId);
                            session.ChangeOrderModifierItemAmount(item.Amount, order, dish, baseModifier);
                        }
                        else
                        {
                            var baseModifier = combo.CommonModifiers.FirstOrDefault(x => x.Id == item.RemoteItemId);
                            session.ChangeOrderModifierItemAmount(item.Amount, order, combo, baseModifier);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                PluginContext.Log.Warn($"Check dish item [{kioskDish.RemoteItemId}] error\n {e}");
            }
        }
        /// <summary> Проверка на наличие изменений для продукта и внесение обновлений
        /// <param name="session">Открытая сессия редактирования</param>
        /// <param name="kioskPackage">Информация о комбо с киоска</param>
        /// <param name="order">Заказ с бэка</param>
        private void CheckOrdersPackage(IEditSession session, NewOrderRequestPackage kioskPackage,
            IOrder order)
        {
            try
            {
                // Each group's dish must carry a RemoteItemId that exists in the order. When it
                // does not, CheckOrdersDish logs the failure and goes on with the next group.
                foreach (var dish in kioskPackage.Groups)
                {
                    CheckOrdersDish(session, dish.Dish,
                        order);
                }


            }
            catch (Exception e)
            {
                PluginContext.Log.Warn($"Check package item [{kioskPackage.RemoteId}] error \n {e}");
            }
        }

        /// <summary>
        /// Rebuilds the groups of one order combo in kiosk form. The main-course item is marked
        /// used and left out, and every other group is turned into a dish for the returned package.
        /// </summary>
        private List<NewOrderRequestPackageGroup> GetPackage(NewOrderBasketCombo combo, IReadOnlyList<IOrderRootItem> orderRootItems, NewOrderRequestPackage kioskCombo)
        {
            var temp = new List<Guid>();

            var mainCourseId = Guid.Parse(kioskCombo.Meta["mainCourseId"]);
            // If no group key equals mainCourseId, root is the default pair and Guid.Empty is
            // added to _usedId.
            var root = combo.OrderRootItemsByGroups.FirstOrDefault(k => k.Key.Equals(mainCourseId));

            _usedId.Add(root.Value);
            temp.Add(mainCourseId);

            // Each non-main group looks up its order item by g.Value. Product items go through
            // GenerateDishProduct in Combo mode with the combo amount, so the kiosk group id can
            // be matched; other items go through ProductToTypeConversion.
            var result = combo.OrderRootItemsByGroups.Where(g => g.Key != mainCourseId).Select(g =>
                new NewOrderRequestPackageGroup(g.Key,
                    orderRootItems.FirstOrDefault(prod => prod.Id == g.Value) is IOrderRootItem groupItem && groupItem is IOrderProductItem groupProduct
                        ? GenerateDishProduct(groupProduct, groupItem, ProductsType.Combo, combo.Amount, kioskCombo)
                        : ProductToTypeConversion(orderRootItems.FirstOrDefault(prod => prod.Id == g.Value)))).ToList();
            // Cleared so the next combo matches its groups from the start.
            _usedGroupId.Clear();


            return result;
        }

        /// <summary>
        /// Product items and compound items are converted by their own builder; any other item type
        /// gives an empty dish.
        /// </summary>
        private NewOrderRequestDish ProductToTypeConversion(IOrderRootItem orderRootItem)
        {
            var orderProduct = orderRootItem as IOrderProductItem;

            if (orderProduct != null)
            {
                return GenerateDishProduct(orderProduct, orderRootItem, ProductsType.Dish);
            }

            var orderCompound = orderRootItem as IOrderCompoundItem;
            if (orderCompound != null)
            {
                return GenerateCompoundProduct(orderCompound, orderRootItem);
            }

            return new NewOrderRequestDish();
        }

        private NewOrderRequestDish GenerateCompoundProduct(IOrderCompoundItem orderProduct, IOrderRootItem orderRootItem)
        {
            // Simple modifiers are those without a group. Amounts and sums are given per unit of
            // the item, using integer division of the amount. For example, modifier amount 3 on
            // item amount 2 gives 1, and sum 150 gives 75.
            var simpleModifier = orderProduct.CommonModifiers.Where(mod => mod.ProductGroup == null)
                .Select(modifier => new NewOrderRequestProductModifier(modifier.Id,
                    int.Parse(modifier.Amount.ToString()) / (int) orderProduct.Amount,
                    modifier.ResultSum / (int) orderProduct.Amount, modifier.Product.Id)).ToList();

            // Group modifiers are read from the primary component, not from CommonModifiers.
            var groupModifier = orderProduct.PrimaryComponent.Modifiers.Where(mod => mod.ProductGroup != null)
                .Select(modifier => new NewOrderRequestGroupModifier(modifier.Id, modifier.ProductGroup.Id,
                    modifier.Product.Id, int.Parse(modifier.Amount.ToString()) / (int) orderProduct.Amount,
                    modifier.ResultSum / (int) orderProduct.Amount)).ToList();

            // The price adds up the full sums of both modifier sets, not per-unit values.
            decimal summ = 0;
            foreach (var modifierSum in orderProduct.PrimaryComponent.Modifiers.Select(s => s.ResultSum))
            {
                summ += modifierSum;
            }

            foreach (var modifierSum in orderProduct.CommonModifiers.Select(s => s.ResultSum))
            {
                summ += modifierSum;
            }

            NewOrderRequestDish basketDish = null;

            // The price is the primary component's ResultSum plus all modifier sums.
            basketDish = new NewOrderRequestDish(
                orderProduct.PrimaryComponent.Product.Id,
                null,
                orderProduct.Size?.Id,
                orderProduct.Amount,
                orderProduct.PrimaryComponent.ResultSum + summ,
                simpleModifier, groupModifier);

            basketDish.RemoteItemId = orderProduct.Id;

            // The kiosk Id is copied from the first basket dish that compares equal and is not yet
            // used, and only when this order item is not yet used itself.
            var prod = _basketContent.Dishes?.Where(prod => prod.Equals(basketDish) && !_usedId.Contains(orderRootItem.Id) && !_usedId.Contains(prod.Id.Value)).FirstOrDefault()?.Id;

            basketDish.Id =  prod;

            // Both the order item and the matched kiosk dish are marked, so neither pairs again.
            _usedId.Add(orderRootItem.Id);

            if (basketDish.Id != null)
            {
                _usedId.Add(basketDish.Id.Value);
            }

            return basketDish;

        }

        /// <summary>
        /// amount and kioskCombo matter only for Combo: amount is the combo count used to scale
        /// values per combo, and kioskCombo supplies the candidate groups.
        /// </summary>
        private NewOrderRequestDish GenerateDishProduct(IOrderProductItem orderProduct, IOrderRootItem orderRootItem, ProductsType productsType, int amount = 1, NewOrderRequestPackage kioskCombo = null)
        {
            var simpleModifier = orderProduct.AssignedModifiers.Where(mod => mod.ProductGroup == null)
                .Select(modifier => new NewOrderRequestProductModifier(modifier.Id,
                    int.Parse(modifier.Amount.ToString()) / (int) orderProduct.Amount,
                    modifier.ResultSum / (int) orderProduct.Amount, modifier.Product.Id)).ToList();

            var groupModifier = orderProduct.AssignedModifiers.Where(mod => mod.ProductGroup != null)
                .Select(modifier => new NewOrderRequestGroupModifier(modifier.Id, modifier.ProductGroup.Id,
                    modifier.Product.Id, int.Parse(modifier.Amount.ToString()) / (int) orderProduct.Amount,
                    modifier.ResultSum / (int) orderProduct.Amount)).ToList();

            decimal summ = 0;
            foreach (var modifierSum in orderProduct.AssignedModifiers.Select(s => s.ResultSum))
            {
                summ += modifierSum;
            }

            NewOrderRequestDish basketDish = null;

            switch (productsType)
            {
                case ProductsType.Dish:
                    {
                        // Dish mode keeps the item's own amount. Its price is the item ResultSum
                        // plus all modifier sums.
                        basketDish = new NewOrderRequestDish(orderProduct.Product.Id, null, orderProduct.Size?.Id,
                            orderProduct.Amount, orderProduct.ResultSum + summ, simpleModifier, groupModifier);

                        basketDish.RemoteItemId = orderRootItem.Id;

                        // Pairs with the first equal basket dish not yet used, the same way
                        // GenerateCompoundProduct does.
                        var prod = _basketContent.Dishes?.Where(prod => prod.Equals(basketDish) && !_usedId.Contains(orderRootItem.Id) && !_usedId.Contains(prod.Id.Value))
                            .FirstOrDefault()?.Id;

                        basketDish.Id = prod;

                        _usedId.Add(orderRootItem.Id);


                        if (basketDish.Id != null)
                        {
                            _usedId.Add(basketDish.Id.Value);
                        }

                        break;
                    }
                case ProductsType.Combo:
                    {
                        // Combo mode divides the amount and price by the combo count. For example,
                        // item amount 4 and sum 800 in a combo of amount 2 give 2 and 400.
                        basketDish = new NewOrderRequestDish(orderProduct.Product.Id, null, orderProduct.Size?.Id,
                            orderProduct.Amount / amount, (orderProduct.ResultSum + summ) / amount, simpleModifier, groupModifier);

                        // Candidates are the package groups whose dish compares equal and whose
                        // group id has not yet been used for this combo.
                        var combos = kioskCombo.Groups
                            .Where(g => g.Dish.Equals(basketDish) && !_usedGroupId.Contains(g.Id)).ToList();

                        basketDish.RemoteItemId = orderRootItem.Id;
                        _usedId.Add(orderRootItem.Id);

                        // The first candidate whose kiosk dish Id is still free supplies the Id.
                        // With none, Id stays null.
                        foreach (var g in combos)
                        {
                            if (g.Dish.Id != null && !_usedId.Contains(g.Dish.Id.Value))
                            {
                                basketDish.Id = g.Dish.Id.Value;
                                _usedGroupId.Add(g.Id);
                                _usedId.Add(basketDish.Id.Value);

                                break;
                            }
                        }

                        break;
                    }
                // Only Dish and Combo are handled; any other value returns null.
                default:
                    basketDish = null;
                    break;
            }

            return basketDish;
        }

        /// <summary>
        /// Добавлеие оплаты к заказу (только для iikoCard)
        /// </summary>
        /// <param name="payment">Выбранный способ оплаты</param>
        /// <returns>OK</returns>
        /// <exception cref="JsonRpcException"></exception>
        [JsonRpcMethod("addPayment")]
        public string AddPayment(Payment payment, Dictionary<string, object> transactionData, string userSession)
        {
            // The token is read before any check, and the session entry must exist before
            // authorization is checked.
            var token = (Guid)JsonRpcContext.Current().Value;

            if (!UserSessionDictionary.TryGetValue(userSession, out var _orderSession))
            {
                throw new JsonRpcException(-27000, "Add Payment Exception.", "Failed to get order cache.");
            }

            if (!RPCServer.TryGetAuthorizationById(token, out var parsedUserSession))
            {
                throw new JsonRpcException(-32604, "Unauthorized Exception.", "Authorize first!");
            }

            if (!ConfigStorage.TryGetConfigurationById(parsedUserSession, out var configuration))
            {
                throw new JsonRpcException(-32602, "Configuration Exception.", "Not found Kiosk Configuration.");
            }

            // "holdPayment" is written outside this class. At least one of it and the request
            // payment is required.
            var existPayment = _orderSession.TryGetValue("holdPayment", out var holdPayment);
            if (payment == null && !existPayment)
            {
                throw new JsonRpcException(-27000, "Add Payment Exception.", "Payment info in request is null.");
            }

            try
            {
                // Получение ордера из текущего обновления
                var order = PluginContext.Operations.GetOrderById(Guid.Parse(_orderSession["orderId"].ToString()));

                // This data is serialized into CustomData of the control payment added with the
                // default payment type.
                var additionalData = new KioskPaymentInfo
                {
                    SSTCode = configuration.Code,
                    ReceiptDeliveryMethod = string.Empty,
                    TransactionData = transactionData,
                    GuestId = _orderSession.TryGetValue("customerId", out var customerId) ? customerId.ToString() : string.Empty,
                };

                var controlPaymentAdditionalData = new ExternalPaymentItemAdditionalData()
                {
                    CustomData = JsonConvert.SerializeObject(additionalData)
                };

                // Maps payment key to amount in minor units. It is stored in the refund cache by
                // TryGenerateOrderData.
                var paymentInfo = new Dictionary<string, int>();

                // Добавление оплаты в iiko
                if (payment != null)
                {
                    paymentInfo.Add(payment.Key, payment.Amount);

                    // Получим обновлённый ордер с кэша и добавим управляющую оплату
                    order = PluginContext.Operations.GetOrderById(order.Id);
                    // Amounts arrive in minor units. For example, 12345 becomes 123.45.
                    var sum = Convert.ToDecimal(payment.Amount) / 100;
                    PluginContext.Operations.AddExternalPaymentItem(
                        sum,
                        false,
                        controlPaymentAdditionalData,
                        null,
                        SmartKioskPlugin.DefaultPayment,
                        order,
                        _credentials);
                }

                // Если выбран iikoCard
                if (existPayment)
                {
                    IPaymentItemAdditionalData iikoCardAdditionalData = null;

                    var holdPaymentResult = JsonConvert.DeserializeObject<PaymentHoldResult>(holdPayment.ToString());

                    // Additional data is built only when the key contains IIKOCARD, ignoring case;
                    // for other keys it stays null.
                    if (holdPaymentResult.PaymentSystemKey.ToUpper().Contains("IIKOCARD"))
                    {
                        // Если холдим оплату на основе кредита от номера телефона (SearchScope.Credit)
                        if (_orderSession.TryGetValue("holdTransactionId", out var transactionId))
                        {
                            iikoCardAdditionalData = new IikoCard51PaymentItemAdditionalData()
                            {
                                // В подтверждении-оплате нужно будет указывать SearchScope.TransactionId и Credential = TransactionId
                                SearchScope = IikoCard51SearchScope.TransactionId, Credential = transactionId.ToString()
                            };
                        }
                        // Если искали кошелёк по телефону и холдили оплату на его основе
                        else if (customerId != null)
                        {
                            iikoCardAdditionalData = new IikoCard51PaymentItemAdditionalData()
                            {
                                // В подтверждении-оплате нужно будет указывать такой же SearchScope и Credential
                                SearchScope = IikoCard51SearchScope.Phone,
                                Credential = PluginContext.Operations.GetClientById(Guid.Parse(customerId.ToString())).Phones[0].Value
                            };
                        }
                        else
                        {
                            throw new JsonRpcException(-27000, "Add Payment Exception.", "Cannot add additional data to iikoCard payment");
                        }
                    }

                    PluginContext.Log.Info(JsonConvert.SerializeObject(iikoCardAdditionalData));

                    // "paymentTypeId" must be in the session; otherwise Guid.Parse or the lookup
                    // throws and is wrapped as -27000.
                    var paymentType = PluginContext.Operations.GetPaymentTypeById(Guid.Parse(_orderSession["paymentTypeId"].ToString()));

                    if (paymentType == null)
                    {
                        throw new JsonRpcException(-27000, "Add Payment Exception.",
                                $"No payment type found for external payment {holdPaymentResult.PaymentSystemKey}");
                    }

                    // Dictionary.Add throws if the hold key equals the request payment key.
                    paymentInfo.Add(holdPaymentResult.PaymentSystemKey, holdPaymentResult.ApprovedSum);


                    // Получим обновлённый ордер с кэша и добавим оплату
                    var updatedOrder = PluginContext.Operations.GetOrderById(order.Id);
                    // Same minor-unit conversion: for example, 5000 becomes 50.00.
                    decimal sum = Convert.ToDecimal(holdPaymentResult.ApprovedSum) / 100;
                    PluginContext.Operations.AddExternalPaymentItem(
                        sum,
                        false,
                        iikoCardAdditionalData,
                        null,
                        paymentType,
                        updatedOrder,
                        _credentials);

                    order = PluginContext.Operations.GetOrderById(updatedOrder.Id);
                }

                // The refund cache entry is written only when generation succeeds; otherwise the
                // failure is only logged.
                if (this.TryGenerateOrderData(order, paymentInfo, transactionData, configuration.Id, out var orderCacheData))
                {
                    SmartKioskPlugin.KioskOrderCache.AddOrUpdate(order.Id, orderCacheData);
                }

                // A paid order is removed from the stuck-order cache that SubmitBasket filled.
                SmartKioskPlugin.AutoDeleteStuckOrdersCache.Delete(order.Id);
            }
            catch (Exception e)
            {
                // Every error here is rewrapped as -27000, including JsonRpcExceptions thrown
                // inside the try.
                throw new JsonRpcException(-27000, "Add Payment Exception.", e);
            }

            return "OK";
        }

        /// <summary>
        /// Уведомляет бэк о возврате платежа
        /// </summary>
        [JsonRpcMethod("PaymentReturned")]
        public void PaymentReturned(Guid? orderId, string message, bool refundStatus = false)
        {
            // Both a missing value and Guid.Empty are rejected.
            if (!orderId.HasValue || orderId.Equals(Guid.Empty))
            {
                throw new JsonRpcException(-27000, "Filed Error.", "Field 'orderId' is null or empty.");
            }

            var isOrderCacheExist = SmartKioskPlugin.KioskOrderCache.TryGetById(orderId.Value, out var cachedOrderData);

            if (!isOrderCacheExist)
            {
                throw new JsonRpcException(-27000, "Failed get cache.", "Failed to get order cache for refund.");
            }
            else
            {
                // Сообщение от киоска об ошибке возврата оплаты
                if (!refundStatus)
                {
                    // A failed refund reported by the kiosk is shown as an error message on the
                    // POS.
                    PluginContext.Operations.AddErrorMessage($"{Resources.RefundErrorOnKiosk} {message}",
                        "Smart Kiosk");
                }

                // Флаг возврата, чтобы обработать это при добавлении оплаты в киоск (возврат)
                cachedOrderData.NotifyForRefund = refundStatus;

                SmartKioskPlugin.KioskOrderCache.AddOrUpdate(orderId.Value, cachedOrderData);
            }
        }

        /// <summary>
        /// Сообщает о готовности к печати, запускает приготовление и проводит оплату
        /// </summary>
        [JsonRpcMethod("finalize")]
        public OrderInfoResponse Finalize(string locatorNum, string userSession)
        {
            string externalNumber;

            if (!UserSessionDictionary.TryGetValue(userSession, out var _orderSession))
            {
                throw new JsonRpcException(-27000, "Finalize Exception.", "Failed to get order cache.");
            }

            // A session with no "orderId" throws here; this is not wrapped into a
            // JsonRpcException.
            var order = PluginContext.Operations.GetOrderById(Guid.Parse(_orderSession["orderId"].ToString()));

            if (order == null)
            {
                throw new JsonRpcException(-27000, "Finalize Exception.", "Field 'order' is null.");
            }

            // Для предзаказов проверки пропускаются тк ордеров с такими статусами быть не может по сути
            if (!Settings.Default.PreorderMode)
            {
                // Outside preorder mode, payments must exist and add up to ResultSum exactly. For
                // example, a 500 order with 300 + 200 passes, and 300 alone fails.
                if (order.Payments == null || order.Payments.Count == 0 || order.ResultSum != order.Payments.Sum(x => x.Sum))
                {
                    throw new JsonRpcException(-27000, "Finalize Exception.", "The amount of payments is not equal to the amount of the order.");
                }
            }

            // The refund cache entry written by AddPayment must exist, so AddPayment has to run
            // first.
            var isOrderCacheExist = SmartKioskPlugin.KioskOrderCache.TryGetById(order.Id, out var cachedOrderData);

            if (!isOrderCacheExist)
            {
                throw new JsonRpcException(-27000, "Finalize Exception.", "Failed to get order cache for refund.");
            }


            var orderNumber = order.Number.ToString();
            // A generated random number takes the place of the POS number in the response.
            if (RandomExternalOrderNumbers.TryGetValue(order.Id, out externalNumber))
            {
                orderNumber = externalNumber;
            }
            else
            {
                // An empty external number makes EditOrder skip setting it.
                externalNumber = string.Empty;
            }

            List<object> additionalInfo = null;

            if (!Settings.Default.PreorderMode)
            {
                // Печатаем, запускаем приготовление и проводим оплату (при необходимости)
                new Thread(() =>
                {
                    EditOrder(locatorNum, order, externalNumber);
                }).Start();
            }

            // получения доп информации для печати при приеме заказа в киоске
            additionalInfo = RemoteCallService.GetAdditionalPrintInfo(order.Id);

            return new OrderInfoResponse(orderNumber, Settings.Default.PrintOrderNumber, additionalInfo);
        }

        /// <summary>
        /// Калькуляция заказа
        /// </summary>
        [JsonRpcMethod("calculate")]
        public CalculateResult Calculate(string paymentSystemKey, string userSession)
        {
            PluginContext.Log.Info("Calculate Order");
            object orderId = null;

            if (!UserSessionDictionary.TryGetValue(userSession, out var _orderSession))
            {
                throw new JsonRpcException(-27000, "Calculate Order Exception.", "Failed to get order cache.");
            }

            if (!_orderSession.TryGetValue("orderId", out orderId))
            {
                throw new JsonRpcException(-27000, "Calculate Order Exception.", "Failed to get order id from cache.");
            }

            // Only the order id is passed on; the external call does the calculation.
            var order = PluginContext.Operations.GetOrderById(Guid.Parse(orderId.ToString()));

            return RemoteCallService.CalculateExternal(paymentSystemKey, order.Id);
        }

        /// <summary>
        /// Проверка код-волны
        /// </summary>
        [JsonRpcMethod("checkin")]
        public CheckinResult Checkin(string paymentSystemKey, string phone, string userSession)
        {
            PluginContext.Log.Info("Checkin Order");
            object orderId = null;

            if (!UserSessionDictionary.TryGetValue(userSession, out var _orderSession))
            {
                throw new JsonRpcException(-27000, "Checkin Exception.", "Failed to get order cache.");
            }

            if (!_orderSession.TryGetValue("orderId", out orderId))
            {
                throw new JsonRpcException(-27000, "Checkin Exception.", "Failed to get order id from cache.");
            }

            // The phone must belong to a known client, looked up with the plugin credentials.
            var client = PluginContext.Operations.TryGetClientByPhone(_credentials, phone);
            if (client == null)
            {
                throw new JsonRpcException(-27000, "Checkin Exception.", "Failed to get client by phone.");
            }

            var order = PluginContext.Operations.GetOrderById(Guid.Parse(orderId.ToString()));

            // Delivery orders are identified by DeliveryId; the last argument tells the external
            // call which kind was sent.
            return RemoteCallService.CheckinExternal(paymentSystemKey, order is IDeliveryOrder ? (order as IDeliveryOrder).DeliveryId : order.Id, client.Id, phone, order is IDeliveryOrder);
        }

        private string GetRandomOrderNumber(Guid orderId)
        {
            var exNumber = string.Empty;

            // An order that already has a number keeps it.
            if (RandomExternalOrderNumbers.TryGetValue(orderId, out exNumber))
            {
                return exNumber;
            }

            var rnd = new System.Random();
            // Для начала создаём уникальный внешний номер из одной буквы от A до Z и случайного числа до 99
            do
            {
                exNumber = string.Empty;

                var letter = (char)0;
                do
                {
                    // Random.Next excludes its upper bound, so letters run from A to Y. O is then
                    // rejected as well.
                    letter = (char)rnd.Next('A', 'Z');
                }
                // Букву О может не читать принтер
                while (letter == 'O');

                exNumber += letter;
                // The number runs from 1 to 98, giving values such as "K42". That makes 24 × 98 =
                // 2352 distinct values.
                exNumber += rnd.Next(1, 99).ToString();
            }
            while (RandomExternalOrderNumbers.Values.Contains(exNumber));

            // Stored so later calls for this order and Finalize reuse it.
            RandomExternalOrderNumbers.Add(orderId, exNumber);

            return exNumber;
        }

        private bool TryGenerateOrderData(IOrder order, Dictionary<string, int> payments,
            Dictionary<string, object> ControlAdditionalInfo, Guid tid, out KioskOrderСache kioskOrderCache)
        {
            Random rnd = new Random();
            var positions = new List<Position>();
            kioskOrderCache = null;

            try
            {
                if (order == null || order.Id.Equals(Guid.Empty))
                {
                    throw new Exception("Failed to generate order data because the order is null or the ID is empty.");
                }

                if (payments == null || payments.Count == 0)
                {
                    throw new Exception("Failed to generate order data because the payments is null.");
                }

                // rnd.Next(10000) gives 0 to 9999, which ToCardNumber pads to four digits.
                var code = ToCardNumber(rnd.Next(10000));

                // One position per order item. Product items use their own sum, compound items use
                // the primary component's product and sum, and modifier items use their own; other
                // item types are skipped.
                foreach (var orderItem in order.Items)
                {
                    var orderDish = orderItem as IOrderProductItem;
                    if (orderDish != null)
                    {
                        positions.Add(new Position(orderDish.Product.Name, orderDish.ResultSum, orderDish.Amount,
                            orderDish.Product.TaxPercent.HasValue ? orderDish.Product.TaxPercent.Value : 0, false));
                    }
                    else
                    {
                        var orderCombo = orderItem as IOrderCompoundItem;
                        if (orderCombo != null)
                        {
                            positions.Add(new Position(orderCombo.PrimaryComponent.Product.Name,
                                orderCombo.PrimaryComponent.ResultSum, orderCombo.Amount,
                                orderCombo.PrimaryComponent.Product.TaxPercent.HasValue
                                    ? orderCombo.PrimaryComponent.Product.TaxPercent.Value
                                    : 0, false));
                            continue;
                        }

                        var orderModifier = orderItem as IOrderModifierItem;
                        if (orderModifier != null)
                        {
                            positions.Add(new Position(orderModifier.Product.Name,
                                orderModifier.ResultSum, orderModifier.Amount,
                                orderModifier.Product.TaxPercent.HasValue ? orderModifier.Product.TaxPercent.Value : 0, false));
                        }
                    }
                }

                var refundData = new KioskRefundData()
                {
                    Code = code,
                    OrderId = order.Id.ToString(),
                    Payments = payments,
                    TransactionData = ControlAdditionalInfo,
                    Positions = positions
                };

                // NotifyForRefund starts false; PaymentReturned sets it later. Tid holds the kiosk
                // configuration id.
                kioskOrderCache = new KioskOrderСache()
                {
                    KioskRefundData = refundData,
                    NotifyForRefund = false,
                    Tid = tid
                };

                return true;
            }
            catch (Exception e)
            {
                // Failure is logged and returned as false, so AddPayment skips caching.
                PluginContext.Log.Warn("TryGenerateOrderData:" + e.Message);

                return false;
            }
        }

        private string ToCardNumber(int number)
        {
            // The sign is dropped, then the value is padded to four digits or cut to its last
            // four. For example, 42 gives "0042", 0 gives "0000", and 123456 gives "3456".
            string cardNumber = number > 0 ? number.ToString() : (-1 * number).ToString();

            if (cardNumber.Length <= 4)
            {
                string zeroStr = String.Empty;
                for (int i = 4 - cardNumber.Length; i > 0; i--)
                    zeroStr += "0";
                zeroStr += cardNumber;
                return zeroStr;
            }
            else
            {
                return cardNumber.Substring(cardNumber.Length - 4, 4);
            }
        }

        /// <summary>
        /// Steps run in this order: external number, locator comment, printing, cooking, then
        /// payment. Each Try step catches its own errors, so a failed step does not stop the next.
        /// </summary>
        private void EditOrder(string locatorNum, IOrder order, string externalNumber)
        {
            // Устанавливаем внешний номер заказа, если он нужен
            if (!string.IsNullOrEmpty(externalNumber))
            {
                RemoteCallService.ChangeOrderExternalNumberExternal(order.Id, externalNumber);
            }

            TryChangeOrderItemComment(locatorNum, order);

            TryPrintOrderItems(order);

            TryStartProductsCooking(order);
            // The order is paid when PayOutDeliveryOrder is set or when it is a Common (table)
            // order.
            if (Settings.Default.PayOutDeliveryOrder || order.OrderType.OrderServiceType == OrderServiceTypes.Common)
            {
                TryPayOrder(order);
            }
        }

        private bool TryPrintOrderItems(IOrder order, bool needLog = true)
        {
            try
            {
                if (needLog)
                {
                    PluginContext.Log.Info($"TryPrintOrderItems start - order #{order.Number}");
                }

                if (order == null)
                {
                    return false;
                }

                order = PluginContext.Operations.GetOrderById(order.Id);

                // Every item is cast to IOrderCookingItem and printed in one call.
                PluginContext.Operations.PrintOrderItems(_credentials, order, order.Items.Select(i => i as IOrderCookingItem).ToList());

                if (needLog)
                {
                    PluginContext.Log.Info("TryPrintOrderItems finished");
                }

                return true;
            }
            catch (EntityAlreadyInUseException)
            {
                // On EntityAlreadyInUseException the call is repeated at once without logging. It
                // repeats for as long as that exception recurs.
                return TryPrintOrderItems(order, false);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
                PluginContext.Operations.AddErrorMessage($"{Resources.ErrorInOrder} #{order.Number} - {e.Message}", "SmartKiosk");

                return false;
            }
        }

        private bool TryStartProductsCooking(IOrder order, bool needLog = true)
        {
            try
            {
                if (needLog)
                {
                    PluginContext.Log.Info($"TryStartProductsCooking start - order #{order.Number}");
                }

                if (order == null)
                {
                    return false;
                }

                order = PluginContext.Operations.GetOrderById(order.Id);

                // Only items in NotCooking status are started; with none, the API call is skipped.
                var products = order.Items.Where(i => i.Status == OrderItemStatus.NotCooking).Select(i => i as IOrderCookingItem).ToList();
                if (products.Any())
                {
                    PluginContext.Operations.StartProductsCooking(_credentials, order, products.AsReadOnly());
                }

                if (needLog)
                {
                    PluginContext.Log.Info("TryStartProductsCooking finished");
                }

                return true;
            }
            catch (EntityAlreadyInUseException)
            {
                return TryStartProductsCooking(order, false);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
                PluginContext.Operations.AddErrorMessage($"{Resources.ErrorInOrder} #{order.Number} - {e.Message}", "SmartKiosk");

                return false;
            }
        }

        private bool TryPayOrder(IOrder order, bool needLog = true)
        {
            try
            {
                if (needLog)
                {
                    PluginContext.Log.Info($"TryPayOrder start - order #{order.Number}");
                }

                if (order == null)
                {
                    return false;
                }

                order = PluginContext.Operations.GetOrderById(order.Id);

                // Pays with the payments already added to the order.
                PluginContext.Operations.PayOrder(_credentials, order);
                PluginContext.Log.Info($"Payed out order #{order.Number}");

                if (needLog)
                {
                    PluginContext.Log.Info("TryPayOrder finished");
                }

                return true;
            }
            catch (EntityAlreadyInUseException)
            {
                return TryPayOrder(order, false);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
                PluginContext.Operations.AddErrorMessage($"{Resources.ErrorInOrder} #{order.Number} - {e.Message}", "SmartKiosk");

                return false;
            }
        }

        private bool TryChangeOrderItemComment(string locatorNum, IOrder order, bool needLog = true)
        {
            try
            {
                if (needLog)
                {
                    PluginContext.Log.Info($"TryChangeOrderItemComment start - order #{order.Number}");
                }

                if (order == null)
                {
                    return false;
                }

                if (string.IsNullOrEmpty(locatorNum))
                {
                    return false;
                }

                order = PluginContext.Operations.GetOrderById(order.Id);

                // The locator comment goes on the first product item whose product is not in
                // SSTMenu.MainCourseIds. With none, null is passed.
                var orderItemsExceptMainCourses = order.Items.OfType<IOrderProductItem>().AsQueryable()
                    .Where(i => !SSTMenu.MainCourseIds.Contains(i.Product.Id));

                PluginContext.Operations.ChangeOrderItemComment($"{Resources.OrderLocatorNum}: {locatorNum}", order,
                    orderItemsExceptMainCourses.FirstOrDefault(), _credentials);

                if (needLog)
                {
                    PluginContext.Log.Info("TryChangeOrderItemComment finished");
                }

                return true;
            }
            catch (EntityAlreadyInUseException)
            {
                return TryChangeOrderItemComment(locatorNum, order, false);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
                PluginContext.Operations.AddErrorMessage($"{Resources.ErrorInOrder} #{order.Number} - {e.Message}", "SmartKiosk");

                return false;
            }
        }

        private bool TryAddClientToOrder(Guid id, IOrder order, out IClient client, bool needLog = true)
        {
            client = null;

            // An empty id returns false before any lookup or logging.
            if (id == Guid.Empty)
            {
                return false;
            }

            try
            {
                if (needLog)
                {
                    PluginContext.Log.Info($"TryAddClientToOrder start - order #{order.Number}");
                }

                client = PluginContext.Operations.TryGetClientById(id);
                if (client == null)
                {
                    return false;
                }

                order = PluginContext.Operations.GetOrderById(order.Id);
                // A false result from the API is returned as false with no error message.
                if (!PluginContext.Operations.AddClientToOrder(_credentials, order, client))
                {
                    return false;
                }

                if (needLog)
                {
                    PluginContext.Log.Info("TryAddClientToOrder finished");
                }

                return true;
            }
            catch (EntityAlreadyInUseException)
            {
                return TryAddClientToOrder(id, order, out client, false);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
                PluginContext.Operations.AddErrorMessage($"{Resources.ErrorInOrder} #{order.Number} - {e.Message}", "SmartKiosk");

                return false;
            }
        }

        private bool TryCreateKioskOrder(IEditSession session, ITable aviableTable, IOrderType orderType, Guid customerId, out KioskStubOrder kioskOrderData, out string errorMessage)
        {
            kioskOrderData = new KioskStubOrder();
            errorMessage = string.Empty;

            try
            {
                // Only Common and DeliveryByClient order types are supported; any other type
                // throws, and the catch turns it into errorMessage.
                switch (orderType.OrderServiceType)
                {
                    case OrderServiceTypes.Common:
                        kioskOrderData.orderStub = session.CreateOrder(aviableTable);
                        // A table order gets one guest named "SmartKiosk", and items are added to
                        // that guest.
                        kioskOrderData.orderGuestItemStub = session.AddOrderGuest("SmartKiosk", kioskOrderData.orderStub);
                        session.SetOrderType(orderType, kioskOrderData.orderStub);

                        return true;
                    case OrderServiceTypes.DeliveryByClient:
                        // This phone is used on the delivery order unless the customer has a phone
                        // of their own.
                        var phone = "+70000000000";
                        IClientStub clientStub;
                        IMarketingSource marketingCampaign;
                        // A client with the plugin AssemblyId as its id is reused if it exists;
                        // otherwise it is created in this session with this phone as the main one.
                        if (!TryGetClientById(SmartKioskPlugin.AssemblyId, out clientStub))
                        {
                            var phones = new List<PhoneDto>();
                            phones.Add(new PhoneDto() { IsMain = true, PhoneValue = phone });

                            clientStub = session.CreateClient(SmartKioskPlugin.AssemblyId, "SmartKiosk Client", phones, null,
                                DateTime.Now);
                        }

                        PluginContext.Log.Info("Creating delivery order");
                        // When a customer id is given, that client and its first phone replace the
                        // defaults.
                        if (customerId != Guid.Empty)
                        {
                            var client = PluginContext.Operations.TryGetClientById(customerId);
                            if (client != null && client.Phones != null && client.Phones.Count > 0)
                            {
                                phone = client.Phones[0].Value;
                            }

                            clientStub = client;
                        }

                        kioskOrderData.deliveryOrderStub = session.CreateDeliveryOrder(null, DateTime.Now,
                            phone, null, DateTime.Now,
                            orderType, clientStub, null, null, false);
                        // Both stubs refer to the same delivery order, and the guest is added to
                        // it.
                        kioskOrderData.orderStub = kioskOrderData.deliveryOrderStub;
                        kioskOrderData.orderGuestItemStub = session.AddOrderGuest("SmartKiosk", kioskOrderData.orderStub);

                        // The marketing source is set only when one is configured and it exists.
                        if (!_marketingSourceId.Equals(Guid.Empty) && TryGetMarketingSourceById(_marketingSourceId, out marketingCampaign))
                        {
                            session.ChangeDeliveryMarketingSource(kioskOrderData.deliveryOrderStub, marketingCampaign);
                        }

                        return true;
                    case OrderServiceTypes.DeliveryByCourier:
                        throw new Exception("The order type for the kiosk must be 'Common' or 'DeliveryByClient'");
                    default:
                        throw new Exception("The order type for the kiosk must be 'Common' or 'DeliveryByClient'");
                }
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                PluginContext.Log.Error(e.Message, e);

                return false;
            }
        }

        private bool TryGetClientById(Guid id, out IClientStub clientStub)
        {
            clientStub = PluginContext.Operations.TryGetClientById(id);
            if (clientStub == null)
            {
                return false;
            }

            return true;
        }

        private bool TryGetOrderTypes(SSTConfig configuration, out KioskOrderTypes aviableOrderTypes)
        {
            IReadOnlyList<IOrderType> orderTypes = PluginContext.Operations.GetOrderTypes();
            aviableOrderTypes = new KioskOrderTypes();

            // Returns false when the POS has no order types, or when neither configured id matches
            // one. A single match is enough for true.
            if (!orderTypes.Any())
            {
                return false;
            }

            if (configuration.OrderTypeId.HasValue)
            {
                aviableOrderTypes.insideOrderType = orderTypes.FirstOrDefault(t => t.Id == configuration.OrderTypeId.Value);
            }
            if (configuration.TakeawayOrderTypeId.HasValue)
            {
                aviableOrderTypes.takeawayOrderType = orderTypes.FirstOrDefault(t => t.Id == configuration.TakeawayOrderTypeId.Value);
            }

            if (aviableOrderTypes.insideOrderType == null && aviableOrderTypes.takeawayOrderType == null)
            {
                return false;
            }

            return true;
        }

        private bool TryGetTables(SSTConfig configuration, out KioskTables aviableTables)
        {
            // все столы (не доставка)
            IReadOnlyList<ITable> tables = PluginContext.Operations.GetVisibleTables();
            aviableTables = new KioskTables();

            if (!tables.Any())
            {
                return false;
            }

            if (configuration.DefaultTableId.HasValue)
            {
                aviableTables.insideTable = tables.FirstOrDefault(t => t.Id == configuration.DefaultTableId.Value);
            }
            if (configuration.TakeawayTableId.HasValue)
            {
                aviableTables.takeawayTable = tables.FirstOrDefault(t => t.Id == configuration.TakeawayTableId.Value);
            }

            if (aviableTables.insideTable == null && aviableTables.takeawayTable == null)
            {
                return false;
            }

            return true;
        }

        private bool TryCheckingCreatedOrderExistseck(Guid parsedUserSession, out CreateOrderResponse createOrderResponse)
        {
            createOrderResponse = new CreateOrderResponse();
            if (parsedUserSession.Equals(Guid.Empty))
            {
                return false;
            }

            // The first call for a session registers Guid.Empty and returns false.
            if (!RPCServer.CreatedOrders.ContainsKey(parsedUserSession))
            {
                RPCServer.CreatedOrders.Add(parsedUserSession, Guid.Empty);
                return false;
            }
            else
            {
                var orderId = Guid.Empty;
                IOrder order = null;

                // Later calls loop, with no pause, until an order with the stored id is found,
                // then build the response from it.
                while (order == null)
                {
                    orderId = RPCServer.CreatedOrders[parsedUserSession];
                    order = PluginContext.Operations.TryGetOrderById(orderId);
                }

                var additionalInfo = RemoteCallService.GetAdditionalPrintInfo(order.Id);

                createOrderResponse = new CreateOrderResponse()
                {
                    Number = order.Number,
                    RequiresProduction = Settings.Default.PrintOrderNumber,
                    AdditionalInfo = additionalInfo
                };
            }

            return true;
        }

        private bool TryGetMarketingSourceById(Guid id, out IMarketingSource marketingCampaign)
        {
            // Returns true only when the POS finds a marketing source with this id.
            marketingCampaign = PluginContext.Operations.TryGetMarketingSourceById(id);
            if (marketingCampaign == null)
            {
                return false;
            }

            return true;
        }

        private void CreateOrderItemPackage(NewOrderRequestPackage package, IEditSession session, IOrderStub order, IOrderGuestItemStub orderGuestItem)
        {
            // The base product is the package's own product; it is added as the main course and
            // names the combo.
            var baseProduct = PluginContext.Operations.TryGetProductById(package.BaseItemId);

            if (baseProduct == null)
            {
                throw new JsonRpcException(-32602, $"Product with ID {package.BaseItemId} not found.", null);
            }

            if (package.Groups.Count == 0)
            {
                throw new JsonRpcException(-32602, "Empty package", $"No groups were provided for package {package.BaseItemId}.");
            }

            if (package.Meta == null)
            {
                throw new JsonRpcException(-32602, "Empty metadata", $"No metadata was provided for package {package.BaseItemId}.");
            }

            // All group dishes must share one amount. Every item is still added with
            // package.Amount.
            var firstItemAmount = package.Groups.First().Dish.Amount;
            if (!package.Groups.ToList().TrueForAll(i => i.Dish.Amount.Equals(firstItemAmount)))
            {
                throw new JsonRpcException(-32602, "Different packaged items amount",
                    $"Different amount were procided for package {package.BaseItemId} groups.");
            }

            PluginContext.Log.Info($"Adding package: {baseProduct.Name} of amount {firstItemAmount}.");

            var childItems = new Dictionary<Guid, IOrderCookingItemStub>();

            // The base product becomes the main-course item only when Meta holds a "mainCourseId"
            // that parses. It is keyed by that id among the child items.
            if (package.Meta.ContainsKey("mainCourseId") && Guid.TryParse(package.Meta["mainCourseId"], out var mainCourseId))
            {
                var mainCourse = session.AddOrderProductItem(package.Amount, baseProduct, order, orderGuestItem, null);
                childItems.Add(mainCourseId, mainCourse);
            }

            foreach (var packageGroup in package.Groups)
            {
                var product = PluginContext.Operations.TryGetProductById(packageGroup.Dish.BaseItemId);
                var size = packageGroup.Dish.Size.HasValue ? PluginContext.Operations.TryGetProductSizeById(packageGroup.Dish.Size.Value) : null;

                // Products without a template are plain items that get modifiers. Templated
                // products become compound items with a primary component, their amount set
                // afterwards, and the compound modifier overload.
                if (product.Template == null)
                {
                    var productStub = session.AddOrderProductItem(package.Amount, product, order, orderGuestItem, size);
                    FillOrderItemModifiers(packageGroup.Dish, session, order, productStub);
                    // Child items are keyed by group Id. A duplicate group Id makes Add throw.
                    childItems.Add(packageGroup.Id, productStub);
                }
                else
                {
                    var productStub = session.AddOrderCompoundItem(product, order, orderGuestItem, size);
                    var primaryComponent = session.AddPrimaryComponent(product, order, productStub);

                    session.ChangeOrderCookingItemAmount(package.Amount, productStub, order);
                    PluginContext.Log.Info("And it is compound: " + product.Template.Name);

                    FillOrderItemModifiers(packageGroup.Dish, product, session, primaryComponent, order, productStub);
                    childItems.Add(packageGroup.Id, productStub);
                }
            }

            var comboActionId = Guid.NewGuid();
            if (package.Meta.ContainsKey("sourceActionId"))
            {
                // If "sourceActionId" does not parse, TryParse overwrites the new Guid with
                // Guid.Empty.
                Guid.TryParse(package.Meta["sourceActionId"], out comboActionId);
            }

            var comboPrice = 1.0M;
            if (package.Meta.ContainsKey("price"))
            {
                // Price defaults to 1.0. A value that does not parse becomes 0; parsing uses the
                // current culture.
                decimal.TryParse(package.Meta["price"], out comboPrice);
            }
            // The combo gets a new id, the base product's name, the package amount, the parsed
            // price and action id, a fixed program id, and the child items.
            session.AddOrderCombo(Guid.NewGuid(), baseProduct.Name, package.Amount, comboPrice, comboActionId,
                Guid.Parse("fe470000-906b-0025-390a-08d858922996"), childItems, order, orderGuestItem);
        }

        private void CreateOrderItem(NewOrderRequestDish item, IEditSession session, IOrderStub order, IOrderGuestItemStub orderGuestItem)
        {
            var product = PluginContext.Operations.TryGetProductById(item.BaseItemId);
            if (product == null)
            {
                // Thrown as a plain Exception, which SubmitBasket reports as -27000.
                throw new Exception($"Product with ID {item.BaseItemId} not found.");
            }

            PluginContext.Log.Info($"Adding {product.Name} of count {item.Amount}");
            var size = item.Size != null ? (PluginContext.Operations.TryGetProductSizeById(item.Size.Value)) : null;

            // A product without a template is added as a plain item with modifiers. A templated
            // one is added as a compound item whose amount is set after the primary component is
            // added.
            if (product.Template == null)
            {
                var productStub = session.AddOrderProductItem(item.Amount, product, order, orderGuestItem, size);
                FillOrderItemModifiers(item, session, order, productStub);
            }
            else
            {
                var productStub = session.AddOrderCompoundItem(product, order, orderGuestItem, size);
                var primaryComponent = session.AddPrimaryComponent(product, order, productStub);
                session.ChangeOrderCookingItemAmount(item.Amount, productStub as IOrderCookingItemStub, order);
                PluginContext.Log.Info("And it is compound: " + product.Template.Name);

                FillOrderItemModifiers(item, product, session, primaryComponent, order, productStub);
            }
        }

        private void FillOrderItemModifiers(NewOrderRequestDish item, IEditSession session, IOrderStub orderStub,
            IOrderProductItemStub productStub)
        {
            // Simple modifiers are added first, then group modifiers. Both lists must be non-null.
            foreach (var modifier in item.SimpleModifiers)
            {
                FillOrderItemsSimpleModifier(modifier, session, orderStub, productStub);
            }

            foreach (var modifier in item.GroupModifiers)
            {
                FillOrderItemsGroupModifier(modifier, session, orderStub, productStub);
            }
        }

        private void FillOrderItemsSimpleModifier(NewOrderRequestProductModifier modifier, IEditSession session,
            IOrderStub orderStub, IOrderProductItemStub productStub)
        {
            var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.ProductId);
            if (modifierProduct == null)
            {
                var errorMessage = $"Modifier with ID {modifier.ProductId} not found.";
                PluginContext.Log.Error(errorMessage);
                // A missing modifier product aborts with -27000; the modifier is added without a
                // group.
                throw new JsonRpcException(-27000, errorMessage, null);
            }

            session.AddOrderModifierItem(modifier.Amount, modifierProduct, null, orderStub, productStub);
        }

        private void FillOrderItemsGroupModifier(NewOrderRequestGroupModifier modifier, IEditSession session,
            IOrderStub orderStub, IOrderProductItemStub productStub)
        {
            var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.ProductId);
            if (modifierProduct == null)
            {
                var errorMessage = $"Modifier with ID {modifier.ProductId} not found.";
                PluginContext.Log.Error(errorMessage);
                throw new JsonRpcException(-27000, errorMessage, null);
            }

            // Group modifiers also need the group to exist, and are added under it.
            var productGroup = PluginContext.Operations.TryGetProductGroupById(modifier.GroupId);
            if (productGroup == null)
            {
                var errorMessage = $"Modifier group with ID {modifier.GroupId} not found.";
                PluginContext.Log.Error(errorMessage);
                throw new JsonRpcException(-27000, errorMessage, null);
            }

            session.AddOrderModifierItem(modifier.Amount, modifierProduct, productGroup, orderStub, productStub);
        }

        private void FillOrderItemModifiers(NewOrderRequestDish item, IProduct product, IEditSession session, IOrderCompoundItemComponentStub primaryComponent,
    IOrderStub orderStub, IOrderCompoundItemStub cookingItemCompound)
        {
            foreach (var modifier in item.SimpleModifiers)
            {
                FillOrderItemsSimpleModifier(modifier, product, session, primaryComponent, orderStub, cookingItemCompound);
            }

            foreach (var modifier in item.GroupModifiers)
            {
                FillOrderItemsGroupModifier(modifier, product, session, primaryComponent, orderStub, cookingItemCompound);
            }
        }

        private void FillOrderItemsSimpleModifier(NewOrderRequestProductModifier modifier, IProduct product, IEditSession session, IOrderCompoundItemComponentStub primaryComponent,
            IOrderStub orderStub, IOrderCompoundItemStub cookingItemCompound)
        {
            var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.ProductId);
            // The product's own simple modifiers and the template's common ones are attached to
            // the compound item. The template's splittable ones are attached to the primary
            // component.
            var allCommonModifiersForProduct = product.GetSimpleModifiers(SmartKioskPlugin.PriceCategory).ToList();
            var allSplittableModiersForTemplate = new List<ISimpleModifier>();

            if (product.Template != null)
            {
                var commonModifierForTemplate = PluginContext.Operations.GetCommonSimpleModifiers(product.Template, SmartKioskPlugin.PriceCategory);
                allCommonModifiersForProduct.AddRange(commonModifierForTemplate);

                var modifierForTemplate = PluginContext.Operations.GetSplittableSimpleModifiers(product.Template, SmartKioskPlugin.PriceCategory);
                allSplittableModiersForTemplate.AddRange(modifierForTemplate);
            }

            if (product != null && primaryComponent != null && modifierProduct != null && allCommonModifiersForProduct.Any(m => m.Product.Id == modifierProduct.Id))
            {
                PluginContext.Log.Info($"Trying to add {product.Name} | Mod Id: {modifier.ProductId} | of count {modifier.Amount}.");

                session.AddOrderModifierItem(modifier.Amount, modifierProduct, null, orderStub, cookingItemCompound);
            } else if (product != null && primaryComponent != null && modifierProduct != null && allSplittableModiersForTemplate.Any(m => m.Product.Id == modifierProduct.Id))
            {
                PluginContext.Log.Info($"Trying to add {product.Name} | Mod Id: {modifier.ProductId} | of count {modifier.Amount}.");

                session.AddOrderModifierItem(modifier.Amount, modifierProduct, null, orderStub, primaryComponent);
            }
            else
            {
                // When the modifier is in none of the lists, nothing is added to the order; only
                // an info line is logged.
                PluginContext.Log.Info($"No modifier found, trying to add Mod Id: {modifier.ProductId} of count {modifier.Amount}. Adding modifier name as comment...");
            }
        }

        private void FillOrderItemsGroupModifier(NewOrderRequestGroupModifier modifier, IProduct product, IEditSession session, IOrderCompoundItemComponentStub primaryComponent,
    IOrderStub orderStub, IOrderCompoundItemStub cookingItemCompound)
        {
            var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.ProductId);
            var allCommonModifiersForProduct = product.GetGroupModifiers(SmartKioskPlugin.PriceCategory).ToList();
            var allSplittableModifiersForTemplate = new List<IGroupModifier>();

            if (product.Template != null)
            {
                var commonModifierForTemplate = PluginContext.Operations.GetCommonGroupModifiers(product.Template, SmartKioskPlugin.PriceCategory);
                allCommonModifiersForProduct.AddRange(commonModifierForTemplate);

                var modifierForTemplate = PluginContext.Operations.GetSplittableGroupModifiers(product.Template, SmartKioskPlugin.PriceCategory);
                allSplittableModifiersForTemplate.AddRange(modifierForTemplate);
            }

            if (product != null && primaryComponent != null && modifierProduct != null &&
                allCommonModifiersForProduct.Any(m => m.Items.Any(cm => cm.Product.Id == modifierProduct.Id)))
            {
                PluginContext.Log.Info($"Trying to add {product.Name} | Mod Id: {modifier.ProductId} | of count {modifier.Amount}.");

                // The group passed is the modifier product's parent from TryGetParent, not the
                // GroupId sent by the kiosk.
                session.AddOrderModifierItem(modifier.Amount, modifierProduct, modifierProduct.TryGetParent(), orderStub, cookingItemCompound);
            }
            else if (product != null && primaryComponent != null && modifierProduct != null &&
                allSplittableModifiersForTemplate.Any(m => m.Items.Any(cm => cm.Product.Id == modifierProduct.Id)))
            {
                PluginContext.Log.Info($"Trying to add {product.Name} | Mod Id: {modifier.ProductId} | of count {modifier.Amount}.");

                session.AddOrderModifierItem(modifier.Amount, modifierProduct, modifierProduct.TryGetParent(), orderStub, primaryComponent);
            }
            else
            {
                PluginContext.Log.Info($"No modifier found, trying to add Mod Id: {modifier.ProductId} of count {modifier.Amount}. Adding modifier name as comment...");
            }
        }

        /// <summary>
        /// Groups a payment sum with its additional data and payment type.
        /// </summary>
        internal class PymentsInfo
        {
            internal int Sum { get; set; }
            internal IPaymentItemAdditionalData AdditionalData { get; set; }
            internal IPaymentType PaymentType { get; set; }
        }

        /// <summary>
        /// Selects the branch of GenerateDishProduct: Dish keeps the item amounts, and Combo
        /// divides them by the combo count.
        /// </summary>
        private enum ProductsType
        {
            Dish=0,
            Combo
        }

        /// <summary>
        /// orderStub is set whenever TryCreateKioskOrder succeeds. deliveryOrderStub is set only
        /// for delivery orders, and then it is the same order.
        /// </summary>
        internal class KioskStubOrder
        {
            internal INewOrderStub orderStub { get; set; }
            internal INewDeliveryOrderStub deliveryOrderStub { get; set; }
            internal INewOrderGuestItemStub orderGuestItemStub { get; set; }
        }

        /// <summary>
        /// Either table may be null; TryGetTables returns true only when at least one is set.
        /// </summary>
        internal class KioskTables
        {
            internal ITable insideTable { get; set; }
            internal ITable takeawayTable { get; set; }
        }

        /// <summary>
        /// Either type may be null; TryGetOrderTypes returns true only when at least one is set.
        /// </summary>
        internal class KioskOrderTypes
        {
            internal IOrderType insideOrderType { get; set; }
            internal IOrderType takeawayOrderType { get; set; }
        }

        /// <summary>
        /// Amount is in minor units and is divided by 100 in AddPayment. Key becomes the entry key
        /// in the cached payment map.
        /// </summary>
        public class Payment
        {
            [JsonProperty("key")] public string Key { get; set; }
            [JsonProperty("amount")] public int Amount { get; set; }
        }
    }
}
