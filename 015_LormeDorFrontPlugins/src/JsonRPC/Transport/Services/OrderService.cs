/*
 * Turns a terminal's JSON-RPC order request into a front-end order and returns its number. The
 * flow runs in this order: check authorization, build everything in one edit session, submit,
 * print and start cooking, attach a client, then, if the request says so, record external
 * prepayments and close the order. A shared map on RPCServer from origin id to created order id
 * lets a repeated request get the existing order back instead of a second one. PaymentReturned
 * only posts a notification for an existing order. Every platform call reuses credentials obtained
 * from a configured PIN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AustinHarris.JsonRpc;
using LormeDor.Front.Helpers.ExternalOperations.RPC;
using LormeDor.Front.Plugins.JsonRPC.DTO;
using LormeDor.Front.Plugins.JsonRPC.Properties;
using LormeDor.Front.Plugins.JsonRPC.Transport.Services.Interfaces;
using LormeDor.Front.Plugins.JsonRPC.Utils;
using LormeDor.Front.Plugins.JsonRPC.iiko;
using LormeDor.Front.Plugins.JsonRPC.Services;
using LormeDor.Front.Plugins.RPC.JSON;
using LormeDor.Front.Plugins.RPC.JSON.Socket;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Extensions;

namespace LormeDor.Front.Plugins.JsonRPC.Transport.Services
{
    public class OrderService: JsonRpcService, IOrderService
    {
        /// <summary>
        /// Authenticated once from the configured PIN when the service is constructed. Every
        /// submit, print, cook, client, payment and close call below reuses these credentials.
        /// </summary>
        private readonly ICredentials _credentials = PluginContext.Operations.AuthenticateByPin(Settings.Default.iikoPin);

        [JsonRpcMethod("")]
        public CreateOrderResponse CreateOrder(NewOrderRequest orderRequest, string userSession)
        {
            // The current JSON-RPC context value is cast to a Guid and checked. A null result
            // means the caller is not authorized, and the call stops before any request data is
            // read.
            var sstId = RPCServer.CheckAuthorization((Guid) JsonRpcContext.Current().Value);
            
            if (sstId == null)
                throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
            
            // Both arrays are dereferenced without null checks, so the request must carry them
            // even when empty. A request with neither dishes nor packages is rejected.
            if (orderRequest.Dishes.Length == 0 && orderRequest.DishPackages.Length == 0)
                throw new JsonRpcException(-32603, "Empty order", "No items or packages were provided in the request!");
            
            if(JSONRPCPlugin.DefaultPayment == null)
                throw new JsonRpcException(-32601, "No default payment", "No items or packages were provided in the request!");
            
            // This config decides the table, the order type and the terminal code. Table and
            // order-type selection both tolerate a null config.
            var config = ConfigStorage.GetConfigById(sstId.Value);
            
            // This is the repeat-request path. If this origin id already produced an order and
            // that order still exists, its number and print info are returned and nothing new is
            // created. If the stored order can no longer be found, execution falls through and a
            // fresh order is built.
            if (orderRequest.OriginId.HasValue && RPCServer.CreatedOrders.ContainsKey(orderRequest.OriginId.Value))
            {
                var id = RPCServer.CreatedOrders[orderRequest.OriginId.Value];
                var registeredOrder = PluginContext.Operations.TryGetOrderById(id);
                if (registeredOrder != null)
                {
                    var additionalInfo = RemoteCallService.GetAdditionalPrintInfo(registeredOrder.Id);
                        return new CreateOrderResponse
                        {
                            Number = registeredOrder.Number,
                            AdditionalInfo = additionalInfo
                        };
                }
            }
            
            
            
            PluginContext.Log.Info("Creating order");
            PluginContext.Log.Info($"Order contains {orderRequest.Dishes.Length} dishes and {orderRequest.DishPackages.Length} packages.");

            // The table, origin, order type, guest, items and combos all accumulate in this
            // session. Nothing reaches the terminal until SubmitChanges, so any exception before
            // that point leaves no order behind.
            var session = PluginContext.Operations.CreateEditSession();

            try
            {
                var tables = PluginContext.Operations.GetVisibleTables();
                var orderTypes = PluginContext.Operations.GetOrderTypes();
                
                
                // Reduces the visible tables to exactly one, chosen by GetOrderTables from the
                // config and the eat-in flag.
                tables = GetOrderTables(config, tables, orderRequest.Inside);
                
                var orderStub = session.CreateOrder(tables);
                
                session.ChangeOrderOriginName("SST", orderStub);

                // Eat-in requests use config.OrderTypeId and takeaway requests use
                // config.TakeawayOrderTypeId. If that id is unset or matches no known order type,
                // the order keeps its default type.
                if (orderRequest.Inside && config?.OrderTypeId != null)
                {
                    IOrderType orderType = orderTypes.FirstOrDefault(t => t.Id == config.OrderTypeId.Value);
                    if (orderType != null)
                    {
                        session.SetOrderType(orderType, orderStub);
                    }
                }
                else if(!orderRequest.Inside && config?.TakeawayOrderTypeId != null)
                {
                    IOrderType orderType = orderTypes.FirstOrDefault(t => t.Id == config.TakeawayOrderTypeId.Value);
                    if (orderType != null)
                    {
                        session.SetOrderType(orderType, orderStub);
                    }
                }
                
                // A single guest is created, and every dish and package in the request is attached
                // to it.
                var guest = session.AddOrderGuest("Terminal", orderStub);
                foreach (var item in orderRequest.Dishes)
                {
                    CreateOrderItem(item, session, orderStub, guest);
                }

                foreach (var package in orderRequest.DishPackages)
                {
                    CreateOrderItemPackage(package, session, orderStub, guest);
                }

                // Submits the whole session in one step and resolves the new-order stub to the
                // created order object.
                var order = PluginContext.Operations.SubmitChanges(_credentials, session).Get(orderStub);

                PluginContext.Log.Info($"Created order #{order.Number}");

                PluginContext.Operations.PrintOrderItems(_credentials, order,
                    order.Items.Select(i => i as IOrderCookingItem).ToList());

                //Refresh order object for cooking to work
                order = PluginContext.Operations.GetOrderById(order.Id);

                // Only items that printing moved to Printed status are started cooking. If no item
                // reached that status, the cooking call is skipped.
                var itemsReadyForCooking = order.Items.Where(i => i.Status == OrderItemStatus.Printed)
                    .Select(i => i as IOrderCookingItem).ToList();

                if (itemsReadyForCooking.Any())
                {
                    PluginContext.Operations.StartProductsCooking(_credentials, order,
                        itemsReadyForCooking.AsReadOnly());
                }

                // GuestId is optional. A value that is not a GUID, or that matches no client, is
                // ignored without error. A failed attach is only logged. After a successful attach
                // the order is reloaded so the payment calls see its current state.
                if (!string.IsNullOrWhiteSpace(orderRequest.GuestId) && Guid.TryParse(orderRequest.GuestId, out var guestId))
                {
                    var client = PluginContext.Operations.TryGetClientById(guestId);
                    if (client != null)
                    {
                        if (PluginContext.Operations.AddClientToOrder(_credentials, order, client))
                        {
                            order = PluginContext.Operations.GetOrderById(order.Id);
                        }
                        else
                        {
                            PluginContext.Log.Error("Client was not added");
                        }
                    }
                }

                var paymentTypes = PluginContext.Operations.GetPaymentTypes();
                // Required even when no payments will be processed. The check runs after the order
                // has been submitted and cooking started.
                if(orderRequest.TransactionData == null)
                    throw new JsonRpcException(-32602, "Transaction data is not specified");
                
                // Serialized to JSON and attached as custom data on every external payment item
                // below. A null delivery method or guest id becomes an empty string.
                SSTPaymentInfo sstInfo = new SSTPaymentInfo
                {
                    SSTCode = config.Code,
                    ReceiptDeliveryMethod = orderRequest.ReceiptDeliveryMethod ?? "",
                    TransactionData = orderRequest.TransactionData,
                    GuestId = orderRequest.GuestId ?? ""
                };

                ExternalPaymentItemAdditionalData paymentData = new ExternalPaymentItemAdditionalData
                {
                    CustomData = Newtonsoft.Json.JsonConvert.SerializeObject(sstInfo)
                };

                // Payments run only when at least one payment entry exists and PaidOnKiosk is
                // true. Otherwise the order stays unpaid and only its number and print info are
                // returned.
                if (orderRequest.Payments != null && orderRequest.Payments.Keys.Count > 0 && orderRequest.PaidOnKiosk)
                {
                    foreach (var pair in orderRequest.Payments)
                    {
                        // Keys are normalized before matching against lowercased payment type
                        // names: "Gift_Card" becomes "gift card". The key "card" always maps to
                        // the plugin's default payment type. Any other key must match a payment
                        // type name or the whole call fails.
                        var paymentItemKey = pair.Key.Replace('_', ' ').ToLower();
                        IPaymentType selectedPaymentType;
                        if (paymentItemKey.Equals("card", StringComparison.OrdinalIgnoreCase))
                        {
                            selectedPaymentType = JSONRPCPlugin.DefaultPayment;
                        }
                        else
                        {
                            selectedPaymentType =
                                paymentTypes.FirstOrDefault(payment => payment.Name.ToLower() == paymentItemKey);
                            if (selectedPaymentType == null)
                                throw new JsonRpcException(-27000, $"No payment type for key {pair.Key} found");
                        }

                        // Values are in hundredths of the currency unit. For example, 1250 becomes
                        // 12.50.
                        var amount = (Convert.ToDecimal(pair.Value)) / 100;
                        var paymentItem = PluginContext.Operations.AddExternalPaymentItem(amount, false, paymentData,
                            selectedPaymentType, order, _credentials);
                        // Each payment item is prepaid right after it is added. The order is then
                        // reloaded, so the next pair works on the current order state.
                        PluginContext.Operations.ProcessPrepay(_credentials, order, paymentItem, null);

                        //Refresh order object for paying out to work
                        order = PluginContext.Operations.GetOrderById(order.Id);
                    }


                    // When config is null, the terminal code falls back to "DEFAULT" and the
                    // terminal id to Guid.Empty.
                    var rpcRequest = new RpcRequest
                    {
                        Params = new Dictionary<string, object>
                        {
                            ["userSession"] = userSession,
                            ["submittedOrderId"] = order.Id,
                            ["terminalCode"] = config != null ? config.Code : "DEFAULT",
                            ["sstId"] = (config != null) ? config.Id : Guid.Empty
                        }
                    };
                    
                    try
                    {
                        // Any exception from building the request or from the external call is
                        // swallowed, so a failed registration never stops the order from being
                        // paid.
                        var requestData = Helper.RequestToByteArray(rpcRequest);
                        var result =
                            Helper.ByteArrayToResponse(
                                PluginContext.Operations.CallExternalOperation("SHARE_POINTS", "registerOrder",
                                    requestData));
                    }
                    catch (Exception e)
                    {
                      //  Share points are optional
                    }


                    // Closes the order once every prepayment above has been processed.
                    PluginContext.Operations.PayOrder(_credentials, order);
                    PluginContext.Log.Info($"Payed out order #{order.Number}");
                }

                var additionalInfo = RemoteCallService.GetAdditionalPrintInfo(order.Id);
                
                // The origin id is recorded only after everything above succeeded. A request that
                // threw earlier can therefore be retried with the same origin id.
                if (orderRequest.OriginId.HasValue)
                {
                    RPCServer.CreatedOrders.Add(orderRequest.OriginId.Value, order.Id);
                }
                
                
                // Stays false if any item is not an IOrderProductItem. Otherwise it is true only
                // when at least one product's type is neither Dish nor Good and the
                // PrintOrderNumber setting is on. For example, an order of only Goods gives false.
                bool requiresProduction = false;
                if (order.Items.All(i => i is IOrderProductItem))
                {
                    requiresProduction = !order.Items.Select(i => i as IOrderProductItem)
                                             .All(i => i.Product.Type == ProductType.Dish ||
                                                       i.Product.Type == ProductType.Good) &&
                                         Settings.Default.PrintOrderNumber;
                }

                return new CreateOrderResponse
                {
                    Number = order.Number,
                    RequiresProduction = requiresProduction,
                    AdditionalInfo = additionalInfo
                };

            }
            catch (JsonRpcException e)
            {
                // JsonRpcExceptions keep their own code and message. They are logged and rethrown
                // unchanged.
                PluginContext.Log.Error("Error creating order", e);
                throw;
            }
            catch (Exception e)
            {
                // Any other failure is logged and rewrapped as code -27000 carrying only the
                // original message.
                PluginContext.Log.Error("Error creating order", e);
                throw new JsonRpcException(-27000, e.Message);
            }
        }

        /// <summary>
        /// Chooses one table. It starts with the configured default table, or the last visible
        /// table if none is configured or the configured id is not visible. For takeaway requests,
        /// a visible takeaway table replaces that choice. Example: with no config and tables A, B,
        /// C, the result is [C]. With no visible tables at all, the call fails.
        /// </summary>
        IReadOnlyList<ITable> GetOrderTables(SST.Data.DTO.SSTConfig config, IReadOnlyList<ITable> tables, bool inside)
        {
            if (!tables.Any())
            {
                throw new JsonRpcException(-27000, "No tables found. Cannot create order.");
            }
            
            var selectedTable = config?.DefaultTableId != null
                ? tables.FirstOrDefault(t => t.Id == config.DefaultTableId.Value) ?? tables.Last()
                : tables.Last();
            
            if (config?.TakeawayTableId != null && !inside)
            {
                var takeawayTable = tables.FirstOrDefault(t => t.Id == config.TakeawayTableId.Value);
                if (takeawayTable != null)
                {
                    selectedTable = takeawayTable;
                }
            }

            return new[] {selectedTable};
        }

        [JsonRpcMethod("")]
        public void PaymentReturned(Guid orderId)
        {
            // Fails with invalid params for an unknown order id. Otherwise it posts a notification
            // built from a localized prefix followed by the order number.
            var order = PluginContext.Operations.TryGetOrderById(orderId);
            if (order == null)
                throw new JsonRpcException(-32602, "Invalid params", "Order with this Id is not Found");

            var message = $"{Resources.MessageCanRefund}{order.Number}";
            PluginContext.Operations.AddNotificationMessage(message, "BOS Киоск");
        }

        /// <summary>
        /// Builds a combo from a package. It first validates the product, the groups and the
        /// metadata. It then adds one item per group plus an optional main-course item, and
        /// registers them together with AddOrderCombo under ids taken from the request.
        /// </summary>
        void CreateOrderItemPackage(NewOrderRequestPackage package, IEditSession session, INewOrderStub orderStub, IOrderGuestItemStub guestStub)
        {
            var product = PluginContext.Operations.TryGetProductById(package.Id);
            if (product == null)
            {
                throw new JsonRpcException(-32602, $"Product with ID {package.Id} not found.");
            }

            if (package.Groups.Length == 0)
            {
                throw new JsonRpcException(-32602, "Empty package", $"No groups were provided for package {package.Id}.");
            }
            
            if (package.Meta == null)
            {
                throw new JsonRpcException(-32602, "Empty metadata", $"No metadata was provided for package {package.Id}.");
            }

            // Every group's dish amount must match the first one: amounts 2, 2, 2 pass and 2, 1 is
            // rejected. This value is only validated and logged; the items themselves are added
            // with package.Amount.
            var firstItemAmount = (decimal)package.Groups.First().Dish.Amount;
            if (!package.Groups.ToList().TrueForAll(i => i.Dish.Amount == firstItemAmount))
            {
                throw new JsonRpcException(-32602, "Different packaged items amount", $"Different amount were procided for package {package.Id} groups.");
            }

            PluginContext.Log.Info($"Adding package: {product.Name} of amount {firstItemAmount}.");

            Dictionary<Guid, IOrderCookingItemStub> stubs = new Dictionary<Guid, IOrderCookingItemStub>();

            // Optional. When "mainCourseId" parses as a Guid, the package product itself is added
            // as a main-course item under that id. An unparsable value is ignored.
            if (package.Meta.ContainsKey("mainCourseId"))
            {
                if (Guid.TryParse(package.Meta["mainCourseId"], out var mainCourseId))
                {
                    var dialogDish = session.AddOrderProductItem((decimal) package.Amount, product,
                        orderStub, guestStub, null, OrderItemCourse.Main);
                    stubs.Add(mainCourseId, dialogDish);
                }
            }

            foreach (var item in package.Groups)
            {
                var dish = PluginContext.Operations.TryGetProductById(item.Dish.Id);
                var size = item.Dish.Size.HasValue
                    ? PluginContext.Operations.TryGetProductSizeById(item.Dish.Size.Value)
                    : null;

                // A dish without a template becomes a plain product item. A templated dish becomes
                // a compound item. Unlike CreateOrderItem, this path adds no primary component.
                if (dish.Template == null)
                {
                    var orderDish =
                        session.AddOrderProductItem((decimal) package.Amount, dish, orderStub, guestStub, size);
                    FillOrderItemModifiers(item.Dish, session, orderStub, orderDish);

                    // Stubs are keyed by group id. A repeated group id, or one equal to
                    // mainCourseId, makes Dictionary.Add throw, and CreateOrder reports that as
                    // -27000.
                    stubs.Add(item.Id, orderDish);
                }
                else
                {
                    var orderDish = session.AddOrderCompoundItem(dish, orderStub, guestStub, size);

                    FillOrderItemModifiers(item.Dish, session, orderStub, orderDish);

                    stubs.Add(item.Id, orderDish);
                }
            }

            var sourceActionId = Guid.NewGuid();
            // With no "sourceActionId" in the metadata, a random id is used. A present but
            // unparsable value leaves Guid.Empty, because TryParse resets its out argument on
            // failure.
            if (package.Meta.ContainsKey("sourceActionId"))
            {
                Guid.TryParse(package.Meta["sourceActionId"], out sourceActionId);
            }

            var price = 1.00m;
            // The price defaults to 1.00 when absent. A present but unparsable value becomes 0.
            // Parsing uses the current culture, so "12.50" may not parse under a comma-decimal
            // culture.
            if (package.Meta.ContainsKey("price"))
            {
                decimal.TryParse(package.Meta["price"], out price);
            }

            // Each combo gets a fresh id, its name from the package product, and a fixed second
            // id. It groups every stub collected above.
            session.AddOrderCombo(Guid.NewGuid(), product.Name, package.Amount, price, sourceActionId, Guid.Parse("fe470000-906b-0025-390a-08d858922996"), stubs, orderStub, guestStub);
        }


        /// <summary>
        /// An unknown product fails the whole request. The size is looked up only when one is
        /// given. A product without a template becomes a product item with modifiers. A templated
        /// product becomes a compound item whose primary component is the same product, and its
        /// modifiers go on the compound item.
        /// </summary>
        void CreateOrderItem(NewOrderRequestDish item, IEditSession session, INewOrderStub orderStub, IOrderGuestItemStub guestStub)
        {
            var product = PluginContext.Operations.TryGetProductById(item.Id);
            if (product == null)
            {
                throw new JsonRpcException(-27000, $"Product with ID {item.Id} not found.");
            }

            PluginContext.Log.Info($"Adding {product.Name} of count {item.Amount}");
            
            var size = item.Size == null ? null : PluginContext.Operations.TryGetProductSizeById(item.Size.Value);

            if (product.Template == null)
            {
                var dish = session.AddOrderProductItem((decimal)item.Amount, product, orderStub, guestStub, size);

                FillOrderItemModifiers(item, session, orderStub, dish);

                return;
            }

            var component = session.AddOrderCompoundItem(product, orderStub, guestStub, size);

            session.AddPrimaryComponent(product, orderStub, component, null);

            FillOrderItemModifiers(item, session, orderStub, component);
        }

        /// <summary>
        /// Simple modifiers need only their product. Group modifiers need both the product and its
        /// group. The first missing id is logged and thrown. The session is then never submitted,
        /// so no partial order is created.
        /// </summary>
        void FillOrderItemModifiers(NewOrderRequestDish item, IEditSession session, INewOrderStub orderStub,
            IOrderProductItemStub productStub)
        {
            foreach (var modifier in item.SimpleModifiers)
            {
                var simpleModifier = PluginContext.Operations.TryGetProductById(modifier.ProductId);
                if (simpleModifier == null)
                {
                    var message = $"Modifier with ID {modifier.ProductId} not found.";
                    PluginContext.Log.Error(message);
                    throw new JsonRpcException(-27000, message);
                }

                session.AddOrderModifierItem(modifier.Amount, simpleModifier, null, orderStub, productStub);
            }

            foreach (var modifier in item.GroupModifiers)
            {
                var groupModifier = PluginContext.Operations.TryGetProductById(modifier.ProductId);
                if (groupModifier == null)
                {
                    var message = $"Modifier with ID {modifier.ProductId} not found.";
                    PluginContext.Log.Error(message);
                    throw new JsonRpcException(-27000, message);
                }
                
                var modifiersGroup = PluginContext.Operations.TryGetProductGroupById(modifier.GroupId);
                if (modifiersGroup == null)
                {
                    var message = $"Modifier group with ID {modifier.GroupId} not found.";
                    PluginContext.Log.Error(message);
                    throw new JsonRpcException(-27000, message);
                }

                session.AddOrderModifierItem(modifier.Amount, groupModifier, modifiersGroup, orderStub, productStub);
            }
        }

        /// <summary>
        /// Same checks and order as the product-item overload. The compiler picks this overload
        /// when the stub's static type is a compound item.
        /// </summary>
        void FillOrderItemModifiers(NewOrderRequestDish item, IEditSession session, INewOrderStub orderStub, INewOrderCompoundItemStub productStub)
        {
            foreach (var modifier in item.SimpleModifiers)
            {
                var simpleModifier = PluginContext.Operations.TryGetProductById(modifier.ProductId);
                if (simpleModifier == null)
                {
                    var message = $"Modifier with ID {modifier.ProductId} not found.";
                    PluginContext.Log.Error(message);
                    throw new JsonRpcException(-27000, message);
                }

                session.AddOrderModifierItem(modifier.Amount, simpleModifier, null, orderStub, productStub);
            }

            foreach (var modifier in item.GroupModifiers)
            {
                var groupModifier = PluginContext.Operations.TryGetProductById(modifier.ProductId);
                if (groupModifier == null)
                {
                    var message = $"Modifier with ID {modifier.ProductId} not found.";
                    PluginContext.Log.Error(message);
                    throw new JsonRpcException(-27000, message);
                }
                
                var modifiersGroup = PluginContext.Operations.TryGetProductGroupById(modifier.GroupId);
                if (modifiersGroup == null)
                {
                    var message = $"Modifier group with ID {modifier.GroupId} not found.";
                    PluginContext.Log.Error(message);
                    throw new JsonRpcException(-27000, message);
                }

                session.AddOrderModifierItem(modifier.Amount, groupModifier, modifiersGroup, orderStub, productStub);
            }
        }
    }
}
