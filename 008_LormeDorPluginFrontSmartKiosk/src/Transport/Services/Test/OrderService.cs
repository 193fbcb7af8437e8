/*
 * Serves the kiosk's order calls over JSON-RPC with made-up results, and holds helpers that turn
 * request dishes and packages into order items inside an edit session. CreateOrder only checks the
 * optional guest against GuestService.Guests, then returns a random order number. The helpers
 * resolve each product and size through PluginContext.Operations, add a plain product item or a
 * compound item depending on whether the product has a template, and attach modifiers through
 * FillOrderItemModifiers. A package first collects the stubs of its items in a dictionary, then
 * adds a combo that links all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AustinHarris.JsonRpc;
using LormeDor.Plugin.Front.SmartKiosk.DTOs;

using LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;

namespace LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Test
{
    public class OrderService : JsonRpcService, IOrderService, ITestService
    {
        public bool TestDataInitiated { get; set; }

        public void InitTestData()
        {
            
        }

        [JsonRpcMethod]
        public CreateOrderResponse CreateOrder(BasketContent basketContent, NewOrderRequest orderRequest, string userSession)
        {
            // Random.Next excludes its upper bound, so kiosk-paid orders get 1 to 299 and the rest
            // get 900 to 999, and the two ranges never overlap.
            var rand = new Random();
            var value = orderRequest.PaidOnKiosk
                            ? rand.Next(1, 300)
                            : rand.Next(900, 1000);

            // A blank or missing GuestId skips the guest lookup entirely, so such orders can never
            // fail here.
            if (!string.IsNullOrWhiteSpace(orderRequest.GuestId))
            {
                // The guest is matched by exact string equality of Id.
                var guest = GuestService.Guests.FirstOrDefault(g => g.Id == orderRequest.GuestId);

                if (guest == null)
                {
                    throw new JsonRpcException(-27000, $"Guest with ID == {orderRequest.GuestId} not found.", null);
                }
                // FailOrder lets a test guest force the error path; it uses the same -27000 code
                // as an unknown guest.
                if (guest.FailOrder)
                {
                    throw new JsonRpcException(-27000, $"Guest {guest.Name} should fail order.", null);
                }
            }

            // RequiresProduction is true only for multiples of 10, for example 120 or 950, and
            // false for 123.
            return new CreateOrderResponse
            {
                Number = value,
                RequiresProduction = value % 10 == 0
            };
        }

        [JsonRpcMethod]
        public void PaymentReturned(Guid? orderId, string message, bool refundStatus = false)
        {
            
        }

        /// <summary>
        /// Checks the package, adds its items to the session keyed by id, and then adds a combo
        /// over them.
        /// </summary>
        private void CreateOrderItemPackage(NewOrderRequestPackage package, IEditSession session, INewOrderStub orderStub, IOrderGuestItemStub guestStub)
        {
            var prod = PluginContext.Operations.TryGetProductById(package.BaseItemId);
            if (prod == null)
            {
                throw new JsonRpcException(-32602, $"Product with ID {package.BaseItemId} not found.", null);
            }

            // This check must run before First() below, which throws on an empty sequence.
            if (package.Groups.Count == 0)
            {
                throw new JsonRpcException(-32602, $"Empty package", $"No groups were provided for package {package.BaseItemId}.");
            }

            // Meta is read with ContainsKey further down, so a null dictionary has to be rejected
            // here.
            if (package.Meta == null)
            {
                throw new JsonRpcException(-32602, $"Empty metadata", $"No metadata was provided for package {package.BaseItemId}.");
            }

            // All groups must share one dish amount; amounts 2, 2, 2 pass with firstItemAmount 2,
            // while 2, 2, 1 are rejected, and that shared amount later becomes the combo count.
            decimal firstItemAmount = package.Groups.First().Dish.Amount;
            if (!package.Groups.ToList().TrueForAll(i => i.Dish.Amount == firstItemAmount))
            {
                throw new JsonRpcException(-32602, $"Different packaged items amount", $"Different amount were procided for package {package.BaseItemId} groups.");
            }

            PluginContext.Log.Info($"Adding package: {prod.Name} of amount {firstItemAmount}.");

            Dictionary<Guid, IOrderCookingItemStub> compoundItemsDictionary = new Dictionary<Guid, IOrderCookingItemStub>();

            Guid mainCourseId;
            // The package's own product is added as a main item only when mainCourseId is present
            // and parses as a Guid, and it is stored under that parsed Guid.
            if (package.Meta.ContainsKey("mainCourseId") && Guid.TryParse(package.Meta["mainCourseId"], out mainCourseId))
            {
                var mainCourse = session.AddOrderProductItem(firstItemAmount, prod, orderStub, guestStub);
                compoundItemsDictionary.Add(mainCourseId, mainCourse);
            }

            // Each group's stub is stored under the group Id. Dictionary.Add throws on a repeated
            // key, including a group Id equal to mainCourseId.
            foreach (var item in package.Groups)
            {
                var product = PluginContext.Operations.TryGetProductById(item.Dish.BaseItemId);
                // A size is looked up only when the dish gives one; otherwise null is passed as
                // the size.
                var productSize = item.Dish.Size.HasValue ? PluginContext.Operations.TryGetProductSizeById(item.Dish.Size.Value) : null;
                if (product.Template == null)
                {
                    var newItem = session.AddOrderProductItem(item.Dish.Amount, product, orderStub, guestStub, productSize);
                    FillOrderItemModifiers(item.Dish, session, orderStub, newItem);

                    compoundItemsDictionary.Add(item.Id, newItem);
                }
                else
                {
                    var newItem = session.AddOrderCompoundItem(product, orderStub, guestStub, productSize);
                    FillOrderItemModifiers(item.Dish, session, orderStub, newItem);

                    compoundItemsDictionary.Add(item.Id, newItem);
                }
            }

            // A fresh Guid is used unless the meta supplies sourceActionId.
            var idSource = Guid.NewGuid();
            if (package.Meta.ContainsKey("sourceActionId"))
            {
                Guid.TryParse(package.Meta["sourceActionId"], out idSource);
            }

            // Price defaults to 1. If the key is present but its text doesn't parse,
            // decimal.TryParse sets price to 0.
            var price = decimal.One;
            if (package.Meta.ContainsKey("price"))
            {
                decimal.TryParse(package.Meta["price"], out price);
            }


            // Convert.ToInt32 rounds the decimal amount to the nearest integer, with halves going
            // to the even number, so 2.5 becomes 2. Each call gives the combo a new Guid.
            var packageItem = session.AddOrderCombo(Guid.NewGuid(), prod.Name, Convert.ToInt32(firstItemAmount), price, idSource,
                Guid.Parse("fe470000-906b-0025-390a-08d858922996"), compoundItemsDictionary, orderStub, guestStub);
           
        }

        /// <summary>
        /// Adds one dish and its modifiers. An unknown product raises -27000 here, while the
        /// package path uses -32602.
        /// </summary>
        private void CreateOrderItem(NewOrderRequestDish item, IEditSession session, INewOrderStub orderStub, IOrderGuestItemStub guestStub)
        {
            var product = PluginContext.Operations.TryGetProductById(item.BaseItemId);
            if (product == null)
            {
                throw new JsonRpcException(-27000, $"Product with ID {item.BaseItemId} not found.", null);
            }
            PluginContext.Log.Info($"Adding {product.Name} of count {item.Amount}");

            var productSize = item.Size.HasValue ? PluginContext.Operations.TryGetProductSizeById(item.Size.Value) : null;

            // Products without a template are added with the requested amount. Compound items are
            // added without any amount argument.
            if (product.Template == null)
            {
                IOrderProductItemStub productStub = session.AddOrderProductItem(item.Amount, product, orderStub, guestStub, productSize);
                FillOrderItemModifiers(item, session, orderStub, productStub);
            }
            else
            {
                INewOrderCompoundItemStub productStub = session.AddOrderCompoundItem(product, orderStub, guestStub, productSize);
                FillOrderItemModifiers(item, session, orderStub, productStub);
            }
        }

        /// <summary>
        /// The two overloads run the same steps and differ only in the stub type, so that the
        /// matching AddOrderModifierItem overload is called. A change to one should be copied to
        /// the other.
        /// </summary>
        private void FillOrderItemModifiers(NewOrderRequestDish item, IEditSession session, INewOrderStub orderStub, IOrderProductItemStub productStub)
        {
            foreach (var simpleModifier in item.SimpleModifiers)
            {
                var modifierItem = PluginContext.Operations.TryGetProductById(simpleModifier.ProductId);
                // The first modifier that can't be found is logged and thrown, and the modifiers
                // after it are not processed.
                if (modifierItem == null)
                {
                    var errorMessage = $"Modifier with ID {simpleModifier.ProductId} not found.";
                    PluginContext.Log.Error(errorMessage);
                    throw new JsonRpcException(-27000, errorMessage, null);
                }

                // Simple modifiers carry their requested amount and no modifier group.
                session.AddOrderModifierItem(simpleModifier.Amount, modifierItem, null, orderStub, productStub);
            }

            // Group modifiers need both the product and the group to resolve, and each is always
            // added with amount 1 whatever the request says.
            foreach (var groupModifier in item.GroupModifiers)
            {
                var modifierItem = PluginContext.Operations.TryGetProductById(groupModifier.ProductId);
                if (modifierItem == null)
                {
                    var errorMessage = $"Modifier with ID {groupModifier.ProductId} not found.";
                    PluginContext.Log.Error(errorMessage);
                    throw new JsonRpcException(-27000, errorMessage, null);
                }

                var modifierGroup = PluginContext.Operations.TryGetProductGroupById(groupModifier.GroupId);
                if (modifierGroup == null)
                {
                    var errorMessage = $"Modifier group with ID {groupModifier.GroupId} not found.";
                    PluginContext.Log.Error(errorMessage);
                    throw new JsonRpcException(-27000, errorMessage, null);
                }

                session.AddOrderModifierItem(1, modifierItem, modifierGroup, orderStub, productStub);
            }
        }

        /// <summary>
        /// Same steps as the overload above, for compound item stubs.
        /// </summary>
        private void FillOrderItemModifiers(NewOrderRequestDish item, IEditSession session, INewOrderStub orderStub, INewOrderCompoundItemStub productStub)
        {
            foreach (var simpleModifier in item.SimpleModifiers)
            {
                var modifierItem = PluginContext.Operations.TryGetProductById(simpleModifier.ProductId);
                if (modifierItem == null)
                {
                    var errorMessage = $"Modifier with ID {simpleModifier.ProductId} not found.";
                    PluginContext.Log.Error(errorMessage);
                    throw new JsonRpcException(-27000, errorMessage, null);
                }

                session.AddOrderModifierItem(simpleModifier.Amount, modifierItem, null, orderStub, productStub);
            }

            foreach (var groupModifier in item.GroupModifiers)
            {
                var modifierItem = PluginContext.Operations.TryGetProductById(groupModifier.ProductId);
                if (modifierItem == null)
                {
                    var errorMessage = $"Modifier with ID {groupModifier.ProductId} not found.";
                    PluginContext.Log.Error(errorMessage);
                    throw new JsonRpcException(-27000, errorMessage, null);
                }

                var modifierGroup = PluginContext.Operations.TryGetProductGroupById(groupModifier.GroupId);
                if (modifierGroup == null)
                {
                    var errorMessage = $"Modifier group with ID {groupModifier.GroupId} not found.";
                    PluginContext.Log.Error(errorMessage);
                    throw new JsonRpcException(-27000, errorMessage, null);
                }

                session.AddOrderModifierItem(1, modifierItem, modifierGroup, orderStub, productStub);
            }
        }

    }
}
