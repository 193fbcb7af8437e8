/*
 * Test JSON-RPC order service for kiosk clients. CreateOrder creates nothing in the front: it
 * makes up an order number, and checks any guest id against GuestService.Guests. PaymentReturned
 * finds an existing front order and posts a notification about it. The private helpers build order
 * content through an IEditSession: single dishes, packages registered as combos, and their
 * modifiers. Each helper looks products and groups up through PluginContext.Operations and throws
 * a JsonRpcException on the first lookup or validation failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeDor.Front.Plugins.JsonRPC.DTO;
using LormeDor.Front.Plugins.JsonRPC.Properties;
using LormeDor.Front.Plugins.JsonRPC.Transport.Services.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;

namespace LormeDor.Front.Plugins.JsonRPC.Transport.Services.Test
{
    public class OrderService : AustinHarris.JsonRpc.JsonRpcService, IOrderService, ITestService
    {
        /// <summary>
        /// Part of the test-service contract; nothing in this class reads or sets it.
        /// </summary>
        public bool TestDataInitiated { get; set; }

        /// <summary>
        /// Left empty: CreateOrder checks guests against GuestService.Guests, not against data
        /// seeded here.
        /// </summary>
        public void InitTestData()
        {
       
        }

        [AustinHarris.JsonRpc.JsonRpcMethod]
        public CreateOrderResponse CreateOrder(NewOrderRequest orderRequest, string userSession)
        {
            var random = new Random();
            // Random.Next excludes its upper bound, so kiosk-paid orders get numbers 1–299 and all
            // other orders get 900–999.
            var number = orderRequest.PaidOnKiosk ? random.Next(1, 300) : random.Next(900, 1000);

            if (!string.IsNullOrWhiteSpace(orderRequest.GuestId))
            {
                // Guest ids match by exact string equality and the first match wins; a missing
                // guest fails with code -27000.
                var guest = GuestService.Guests.FirstOrDefault(g => g.Id == orderRequest.GuestId);
                if (guest == null)
                    throw new AustinHarris.JsonRpc.JsonRpcException(-27000,
                        string.Format($"Guest with ID == {orderRequest.GuestId} not found."), null);

                // A guest that exists but is flagged FailOrder still fails, so clients can trigger
                // the error path on purpose.
                if (guest.FailOrder)
                    throw new AustinHarris.JsonRpc.JsonRpcException(-27000,
                        string.Format($"Guest {guest.Name} should fail order."), null);
            }

            // Only multiples of ten require production: 950 gives true and 951 gives false, and in
            // the kiosk range the matches are 10, 20 … 290.
            return new CreateOrderResponse { Number = number, RequiresProduction = number % 10 == 0 };
        }

        [AustinHarris.JsonRpc.JsonRpcMethod]
        public void PaymentReturned(Guid orderId)
        {
            // -32602 below is the JSON-RPC "invalid params" code.
            var order = PluginContext.Operations.TryGetOrderById(orderId);

            if (order == null)
                throw new AustinHarris.JsonRpc.JsonRpcException(-32602, "Invalid params",
                    "Order with this Id is not Found");

            // The message is the resource text followed directly by the order number, for example
            // the prefix then 42.
            PluginContext.Operations.AddNotificationMessage($"{Resources.MessageCanRefund}{order.Number}", "BOS Киоск");
        }

        /// <summary>
        /// Adds a package as a combo. It validates first, then adds the optional main course and
        /// one item per group into a Guid-keyed map, and finally registers the combo over that map.
        /// The checks run in order, and the first failure throws -32602 before anything reaches the
        /// session.
        /// </summary>
        private void CreateOrderItemPackage(NewOrderRequestPackage package, IEditSession session, INewOrderStub orderStub, IOrderGuestItemStub guestStub)
        {
            var pkg = PluginContext.Operations.TryGetProductById(package.Id);
            if (pkg == null)
            {
                throw new AustinHarris.JsonRpc.JsonRpcException(-32602, string.Format("Product with ID {0} not found.", package.Id), null);
            }

            if (package.Groups.Length == 0)
            {
                throw new AustinHarris.JsonRpc.JsonRpcException(-32602, "Empty package", string.Format("No groups were provided for package {0}.", package.Id));
            }

            if (package.Meta == null)
            {
                throw new AustinHarris.JsonRpc.JsonRpcException(-32602, "Empty metadata", string.Format("No metadata was provided for package {0}.", package.Id));
            }

            // Every group must carry the same dish amount, and that amount becomes the combo
            // amount. Amounts 2, 2, 2 pass with 2, while 2 and 1 fail the check below.
            var firstItemAmount = (decimal)package.Groups.First().Dish.Amount;

            if (package.Groups.ToList().TrueForAll(i => ((decimal)i.Dish.Amount).Equals(firstItemAmount)) == false)
            {
                throw new AustinHarris.JsonRpc.JsonRpcException(-32602, "Different packaged items amount", string.Format("Different amount were procided for package {0} groups.", package.Id));
            }

            PluginContext.Log.Info(string.Format("Adding package: {0} of amount {1}.", pkg.Name, firstItemAmount));
            var dishes = new Dictionary<Guid, IOrderCookingItemStub>();

            // Only a parsable mainCourseId adds the package product itself as an item, keyed by
            // that id. Group ids must differ from it and from each other, or Dictionary.Add
            // throws.
            if (package.Meta.ContainsKey("mainCourseId") && Guid.TryParse(package.Meta["mainCourseId"], out var mainCourseId))
            {
                var item = session.AddOrderProductItem(firstItemAmount, pkg, orderStub, guestStub);

                dishes.Add(mainCourseId, item);
            }

            foreach (var group in package.Groups)
            {
                var product = PluginContext.Operations.TryGetProductById(group.Dish.Id);
                var size = group.Dish.Size != null ? PluginContext.Operations.TryGetProductSizeById(group.Dish.Size.Value) : null;

                // Products without a template become plain items with the dish amount, and
                // templated ones become compound items, which take no amount. The stub's static
                // type picks the matching FillOrderItemModifiers overload.
                if (product.Template == null)
                {
                    var productStub = session.AddOrderProductItem(group.Dish.Amount, product, orderStub, guestStub, size);
                    FillOrderItemModifiers(group.Dish, session, orderStub, productStub);
                    dishes.Add(group.Id, productStub);
                }
                else
                {
                    var productStub = session.AddOrderCompoundItem(product, orderStub, guestStub, size);
                    FillOrderItemModifiers(group.Dish, session, orderStub, productStub);
                    dishes.Add(group.Id, productStub);
                }
            }
            // A fresh action id is used unless the metadata supplies sourceActionId.
            var actionId = Guid.NewGuid();

            if (package.Meta.ContainsKey("sourceActionId"))
            {
                Guid.TryParse(package.Meta["sourceActionId"], out actionId);
            }

            // The price is 1.0 when the metadata has no price key.
            var price = 1.0m;

            if (package.Meta.ContainsKey("price"))
            {
                decimal.TryParse(package.Meta["price"], out price);
            }

            // Convert.ToInt32 rounds the decimal amount half to even, so 2.5 gives 2 and 3.5 gives
            // 4. The combo itself gets a new id on every call.
            session.AddOrderCombo(Guid.NewGuid(), pkg.Name, Convert.ToInt32(firstItemAmount), price, actionId, Guid.Parse("fe470000-906b-0025-390a-08d858922996"), dishes, orderStub, guestStub);
        }

        /// <summary>
        /// Adds one dish outside any combo. It splits plain and compound items the same way as a
        /// package group, but fails with -27000 when the product is missing.
        /// </summary>
        private void CreateOrderItem(NewOrderRequestDish item, IEditSession session, INewOrderStub orderStub, IOrderGuestItemStub guestStub)
        {
            var product = PluginContext.Operations.TryGetProductById(item.Id);

            if (product == null)
            {
                throw new AustinHarris.JsonRpc.JsonRpcException(-27000,
                    string.Format($"Product with ID {item.Id} not found."), null);
            }

            PluginContext.Log.Info($"Adding {product.Name} of count {item.Amount}");
            // Without a size id, the size passed to the session is null.
            var size = item.Size != null ? PluginContext.Operations.TryGetProductSizeById(item.Size.Value) : null;

            if (product.Template == null)
            {
                var productStub = session.AddOrderProductItem(item.Amount, product, orderStub, guestStub, size);
                FillOrderItemModifiers(item, session, orderStub, productStub);
            }
            else
            {
                var productStub = session.AddOrderCompoundItem(product, orderStub, guestStub, size);
                FillOrderItemModifiers(item, session, orderStub, productStub);
            }
        }

        /// <summary>
        /// Simple modifiers are added with their own amount and no group. Group modifiers need both
        /// their product and their group to resolve, and are added with amount 1. Every lookup
        /// failure is logged before -27000 is thrown.
        /// </summary>
        private void FillOrderItemModifiers(NewOrderRequestDish item, IEditSession session, INewOrderStub orderStub, IOrderProductItemStub productStub)
        {
            foreach (var modifier in item.SimpleModifiers)
            {
                var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.ProductId);

                if (modifierProduct == null)
                {
                    var message = string.Format("Modifier with ID {0} not found.", modifier.ProductId);
                    PluginContext.Log.Error(message);
                    throw new AustinHarris.JsonRpc.JsonRpcException(-27000,
                        message, null);
                }

                session.AddOrderModifierItem(modifier.Amount, modifierProduct, null, orderStub, productStub);
            }

            foreach (var modifier in item.GroupModifiers)
            {
                var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.ProductId);

                if (modifierProduct == null)
                {
                    var message = string.Format("Modifier with ID {0} not found.", modifier.ProductId);
                    PluginContext.Log.Error(message);
                    throw new AustinHarris.JsonRpc.JsonRpcException(-27000,
                        message, null);
                }

                var modifierStub = PluginContext.Operations.TryGetProductGroupById(modifier.GroupId);

                if (modifierStub == null)
                {
                    var message = string.Format("Modifier group with ID {0} not found.", modifier.GroupId);
                    PluginContext.Log.Error(message);
                    throw new AustinHarris.JsonRpc.JsonRpcException(-27000,
                        message, null);
                }

                session.AddOrderModifierItem(1, modifierProduct, modifierStub, orderStub, productStub);
            }
        }

        /// <summary>
        /// Same steps as the overload above, for compound items.
        /// </summary>
        private void FillOrderItemModifiers(NewOrderRequestDish item, IEditSession session, INewOrderStub orderStub, INewOrderCompoundItemStub productStub)
        {
            foreach (var modifier in item.SimpleModifiers)
            {
                var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.ProductId);

                if (modifierProduct == null)
                {
                    var message = string.Format("Modifier with ID {0} not found.", modifier.ProductId);
                    PluginContext.Log.Error(message);
                    throw new AustinHarris.JsonRpc.JsonRpcException(-27000,
                        message, null);
                }

                session.AddOrderModifierItem(modifier.Amount, modifierProduct, null, orderStub, productStub);
            }

            foreach (var modifier in item.GroupModifiers)
            {
                var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.ProductId);

                if (modifierProduct == null)
                {
                    var message = string.Format("Modifier with ID {0} not found.", modifier.ProductId);
                    PluginContext.Log.Error(message);
                    throw new AustinHarris.JsonRpc.JsonRpcException(-27000,
                        message, null);
                }

                var modifierStub = PluginContext.Operations.TryGetProductGroupById(modifier.GroupId);

                if (modifierStub == null)
                {
                    var message = string.Format("Modifier group with ID {0} not found.", modifier.GroupId);
                    PluginContext.Log.Error(message);
                    throw new AustinHarris.JsonRpc.JsonRpcException(-27000,
                        message, null);
                }

                session.AddOrderModifierItem(1, modifierProduct, modifierStub, orderStub, productStub);
            }
        }
    }
}
