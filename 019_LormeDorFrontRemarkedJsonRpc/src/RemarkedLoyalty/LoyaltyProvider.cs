/*
 * Connects the POS to the Remarked loyalty service. It looks up a guest from dialog input,
 * attaches the matching client to the order and stores the guest data as order external data. It
 * then applies gifts and per-item discounts from a discount response. Gifts are added before
 * discounts, and each new gift's order item id is written into its response item so the discount
 * step can match it. Check-out reverses this by deleting the stored keys, the Remarked discount
 * and the order's clients. Most edits re-read the order by id first so each one starts from the
 * latest state of the order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.DiscountsAndGifts;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.GetGuest;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpf;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using LormeDor.Front.UI;
using LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic.SetOrderDTO;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpfs;
using Resource = LormeDor.Front.Remarked.JsonRpc.Properties.Resource;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty
{
    /// <summary>
    /// All members are static; the only shared state is the credentials and the window references
    /// below.
    /// </summary>
    public static class LoyaltyProvider
    {
        /// <summary>
        /// External data keys for the loyalty transaction state on an order; UncheckinGuest deletes
        /// all four on check-out.
        /// </summary>
        public const string ConfirmedTransactionKey = "ConfirmedTransaction";
        public const string TransactionId = "TransactionId";
        public const string SendTransaction = "AddedTransactionId";
        public const string AddedBonuses = "AddedBonuses";

        /// <summary>
        /// GuestInfoKey holds the serialized guest response, and GiftsIdsInOrdersKey holds a JSON
        /// list of gifted order item ids.
        /// </summary>
        public const string GuestInfoKey = "GuestInfo";
        public const string PromocodeExternalDataKey = "PromocodeData";
        public const string GiftsIdsInOrdersKey = "GiftsIdsInOrders";
        public const string AppliedCertificateExternalDataKey = "CertificateData";
        public const string SellingCertificateExternalDataKey = "SellingCertificateData";
        public const string SplittedOrderExternalDataKey = "SplittedOrder";

        public const string IconGeometryPath =
            "M57 328.5C57 344.24 44.2401 357 28.5 357C12.7599 357 0 344.24 0 328.5C0 312.76 12.7599 300 28.5 300C32.1886 300 35.7135 300.701 38.949 301.976L95.1116 242.462C93.1222 238.574 92 234.168 92 229.5C92 213.76 104.76 201 120.5 201C136.24 201 149 213.76 149 229.5C149 230.365 148.961 231.222 148.886 232.067L223.644 278.207C228.872 271.968 236.723 268 245.5 268C248.553 268 251.494 268.48 254.252 269.369L305.108 189.385C299.505 184.181 296 176.75 296 168.5C296 152.76 308.76 140 324.5 140C340.24 140 353 152.76 353 168.5C353 184.24 340.24 197 324.5 197C324.323 197 324.146 196.998 323.969 196.995L269.983 281.902C272.534 286.172 274 291.165 274 296.5C274 312.24 261.24 325 245.5 325C230.136 325 217.611 312.842 217.022 297.622L140.127 250.164C135.017 255.02 128.106 258 120.5 258C116.746 258 113.161 257.274 109.878 255.955L53.8044 315.375C55.8462 319.303 57 323.767 57 328.5Z M321.5 57C337.24 57 350 44.2401 350 28.5C350 12.7599 337.24 0 321.5 0C305.76 0 293 12.7599 293 28.5C293 35.5388 295.552 41.9816 299.78 46.9539L227.16 172.782C225.023 172.271 222.793 172 220.5 172C215.783 172 211.333 173.146 207.414 175.175L159.926 129.277C160.626 126.805 161 124.196 161 121.5C161 105.76 148.24 93 132.5 93C116.76 93 104 105.76 104 121.5C104 123.525 104.211 125.501 104.613 127.406L47.9477 160.666C42.8552 155.911 36.0175 153 28.5 153C12.7599 153 0 165.76 0 181.5C0 197.24 12.7599 210 28.5 210C44.2401 210 57 197.24 57 181.5C57 180.53 56.9516 179.572 56.857 178.628L115.373 144.281C120.141 147.872 126.072 150 132.5 150C138.178 150 143.467 148.34 147.911 145.478L193.99 190.016C192.706 193.261 192 196.798 192 200.5C192 216.24 204.76 229 220.5 229C236.24 229 249 216.24 249 200.5C249 194.363 247.061 188.68 243.761 184.029L317.256 56.6861C318.64 56.8929 320.058 57 321.5 57Z";

        /// <summary>
        /// Prefix for the log lines written by this class.
        /// </summary>
        public static readonly string Sourse =
            $"[RemarkedLoyalty.{nameof(LoyaltyProvider)}]:";

        /// <summary>
        /// Obtained once, by the PIN in settings, when the class is first initialized; every order
        /// edit here and in the retry helper uses it. If authentication throws at that point, the
        /// type fails to initialize.
        /// </summary>
        public static readonly ICredentials Credentials =
            PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.UserPin);

        public const int DefaultGuestId = 0;

        /// <summary>
        /// Each window property holds the window last opened by its Show method; every call
        /// replaces it with a new instance.
        /// </summary>
        public static GuestRegistrationForm GuestRegistrationWindow { get; private set; }

        public static ShowBalance ShowBalanceWindow { get; private set; }

        public static PromocodeItemsView PromocodeItemsWindow { get; private set; }

        public static CheckTransactionView CheckTransactionView { get; private set; }
        
        public static CertificateView CertificateView { get; private set; }

        /// <summary>
        /// Resolved on every access by parsing the configured discount id; Guid.Parse throws
        /// FormatException if the setting is not a GUID.
        /// </summary>
        public static IDiscountType RemarkedDiscountType => PluginContext.Operations.TryGetDiscountTypeById(Guid.Parse(RemarkedPlugin.CurrentPluginSettings.Loyalty.DiscountId));

        /// <summary>
        /// Looks up the guest from the dialog input and shows the guest's name and total balance,
        /// with the restaurant currency, in an OK popup.
        /// </summary>
        public static void BalanceCheck(IInputDialogResult balanceCheckDialogResult, IViewManager viewManager)
        {
            try
            {
                // .Result blocks the calling thread until the lookup completes; a failure surfaces
                // as an AggregateException, which the catch passes to HandleExceptionHelper.
                var guestInfo = LoyaltyHelper.GetGuestInfoByInputResultAsync(balanceCheckDialogResult).Result;
                viewManager.ShowOkPopup("Remarked loyalty",
                    string.Format(
                        Resource.LoyaltyProviderGuestBalanceMessage, guestInfo.Name,
                        guestInfo.TotalBalance, RemarkedPlugin.RestaurantCurrency));
            }
            catch (Exception exception)
            {
                HandleExceptionHelper.Handle(exception, nameof(BalanceCheck), viewManager);
            }
        }

        /// <summary>
        /// Finds the guest, finds or creates the matching client, and binds the client to the
        /// order. Only if binding succeeds does it save the guest data and, optionally, apply
        /// loyalty discounts. Any exception, including a failed lookup, goes to
        /// HandleExceptionHelper.
        /// </summary>
        public static void GuestCheckin(IInputDialogResult checkinDialogResult, IViewManager viewManager,
            IOperationService operationService, IOrder order)
        {
            try
            {
                var guestInfo = LoyaltyHelper.GetGuestInfoByInputResultAsync(checkinDialogResult).Result;

                var client = LoyaltyHelper.GetOrCreateOrChangeInfoClientByPhone(guestInfo, operationService);
                
                var clientAdded = operationService.AddClientToOrder(order, client, Credentials);

                if (clientAdded)
                {
                    PluginContext.Log.Info($"{Sourse}Client {client.Name} {client.Surname} was successfully binding to order {order.Number}");
                    PluginContext.Operations.AddNotificationMessage(string.Format(
                            Resource.LoyaltyProviderSuccessAddGuestMessage,
                            client.Name, client.Surname, order.Number),
                        "Remarked loyalty");
                    // Re-read after the client was added so the external data write starts from
                    // the order as it is now.
                    order = PluginContext.Operations.GetOrderById(order.Id);

                    // Stored non-public as JSON under GuestInfoKey; UncheckinGuest later reads it
                    // back for its notification and then deletes it.
                    operationService.AddOrderExternalDataWithRetries(GuestInfoKey,
                        JsonConvert.SerializeObject(guestInfo),false, order, Credentials);

                    // With MakeDiscountAfterCheckin off, check-in ends once the client and guest
                    // data are stored.
                    if (!RemarkedPlugin.CurrentPluginSettings.Loyalty.MakeDiscountAfterCheckin)
                        return;
                    
                    // Requests discounts and gifts for this order and guest id and applies the
                    // response.
                    CheckLoyaltyResponse(LoyaltyHelper.GetDiscountsAndGiftsInfo(order, guestInfo.Id, null), operationService, order);
                }
                else
                {
                    PluginContext.Log.Warn($"{Sourse}Failed binding client to order {order.Number}(");
                    PluginContext.Operations.AddErrorMessage(string.Format(
                            Resource.LoyaltyProviderErrorAddGuestMessage, order.Number),
                        "Remarked loyalty");
                }
            }
            catch (Exception exception)
            {
                HandleExceptionHelper.Handle(exception, nameof(GuestCheckin), viewManager);
            }
        }

        /// <summary>
        /// Applies a discount response in two steps: gift items first, then per-item selective
        /// discounts. A null response is only logged.
        /// </summary>
        public static void CheckLoyaltyResponse(MakeDiscountsResponse makeDiscountsResponse, IOperationService operationService, 
            IOrder order)
        {
            try
            {
                if(makeDiscountsResponse == null) 
                    PluginContext.Log.Warn($"Make discounts response is null, for order id: {order.Id} number: {order.Number}");
                else
                {
                    // Must run before the discount step, because it adds the gift items and writes
                    // their new ids into the response items; FillOrderItemsDiscountsDictionary
                    // needs those ids to match them to order items.
                    CheckAndAddGiftedProductFromResponse(order, operationService,
                        makeDiscountsResponse.Order.Items);

                    // Re-read so the gift items just added appear in order.Items.
                    order = operationService.GetOrderById(order.Id);
                    FillOrderItemsDiscountsDictionary(order, makeDiscountsResponse.Order.Items, operationService);
                }
            }
            catch (Exception e)
            {
                // Shows the response's discount sum and the inner exception message, if there is
                // one, for 3 seconds.
                operationService.AddErrorMessage(string.Format(
                        Resource.LoyaltyProviderAddDiscountToOrderErrorMessage,
                        makeDiscountsResponse.Order.DiscountSumStr,
                        e.InnerException != null ? e.InnerException.Message : e.Message),
                    "Remarked loyalty", TimeSpan.FromSeconds(3));
            }
        }

        /// <summary>
        /// Groups the response discounts by discount type into (order item id, sum) pairs, then
        /// applies them. It skips response items without discounts or ItemId, ids not found in the
        /// order, unknown discount types, and types that are not both selectively applicable and
        /// flexible-sum.
        /// </summary>
        private static void FillOrderItemsDiscountsDictionary(IOrder order, IList<Item> orderItemsResponse,
            IOperationService operationService)
        {
            try
            {
                var discountItemsWithOrderIdAndSum =
                    new Dictionary<IDiscountType, List<(Guid, decimal)>>();
                
                foreach (var item in orderItemsResponse)
                {
                    if (!item.Discounts.Any() || string.IsNullOrEmpty(item.ItemId)) continue;
                    // Guid.Parse throws on a malformed ItemId; the outer catch then logs the error
                    // and nothing from this response is applied.
                    var orderItem = order.Items.FirstOrDefault(i => i.Id.Equals(Guid.Parse(item.ItemId)));
                    if (orderItem == null) continue;
                    
                    foreach (var discount in item.Discounts)
                    {
                        var appliedDiscount = operationService.TryGetDiscountTypeById(Guid.Parse(discount.DiscountId));

                        if (appliedDiscount == null)
                        {
                            PluginContext.Log.Warn(
                                $"Can't find discount type by id {discount.DiscountId}!");
                            continue;
                        }
                        if (!appliedDiscount.CanApplySelectively || !appliedDiscount.DiscountByFlexibleSum) continue;

                        // Rounded to 2 places with midpoints away from zero: 10.005 becomes 10.01,
                        // while 10.004 becomes 10.00.
                        var discountSum = Math.Round(discount.DiscountSum, 2, MidpointRounding.AwayFromZero);
                        // A type seen again appends to its existing list, so an item discounted
                        // twice by one type yields two pairs.
                        if (discountItemsWithOrderIdAndSum.TryGetValue(appliedDiscount, out var itemIdsWithSum))
                        {
                            itemIdsWithSum.Add((orderItem.Id, discountSum));
                        }
                        else
                        {
                            discountItemsWithOrderIdAndSum.Add(appliedDiscount,
                                new List<(Guid, decimal)> { (orderItem.Id, discountSum) });
                        }
                    }
                }
                // Reached only once every response item has been read without an exception.
                AddDiscountsToOrderItems(order, operationService, discountItemsWithOrderIdAndSum);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Got {ex.GetType()} in {nameof(FillOrderItemsDiscountsDictionary)}", ex);
            }
        }

        /// <summary>
        /// For each discount type, makes sure the discount is on the order, then sets its per-item
        /// sums. An exception ends the loop and reaches the caller's catch, so later types are not
        /// applied.
        /// </summary>
        private static void AddDiscountsToOrderItems(IOrder order, IOperationService operationService,
            Dictionary<IDiscountType, List<(Guid, decimal)>> discountItemsWithOrderIdAndSum)
        {
            foreach (var discountItemWithOrderIdAndSum in discountItemsWithOrderIdAndSum)
            {
                // Re-read before each edit because the previous step changed the order.
                order = PluginContext.Operations.GetOrderById(order.Id);
                ApplyDiscountToOrderIfItNotContainHer(order, operationService, discountItemWithOrderIdAndSum.Key);

                order = PluginContext.Operations.GetOrderById(order.Id);
                // Passes the whole (item id, sum) list for this type in one call.
                operationService.ChangeSelectiveDiscount(discountItemWithOrderIdAndSum.Value, order,
                discountItemWithOrderIdAndSum.Key, Credentials);
            }
        }

        /// <summary>
        /// Adds the discount type only if no order discount has the same type id, so a repeated
        /// response does not add it twice.
        /// </summary>
        private static void ApplyDiscountToOrderIfItNotContainHer(IOrder order, IOperationService operationService, 
            IDiscountType appliedDiscount)
        {
            if (!order.Discounts.Any(d => d.DiscountType.Id.Equals(appliedDiscount.Id)))
            {
                // Added with a flexible sum of 1 so the discount exists on the order when
                // ChangeSelectiveDiscount sets the item sums right after.
                operationService.AddFlexibleSumDiscount(1, appliedDiscount, order, Credentials);
            }
        }

        /// <summary>
        /// Adds products the response marks as gifts and records their order item ids under
        /// GiftsIdsInOrdersKey. Only response items with no ItemId and IsGiftItem true are added.
        /// </summary>
        private static void CheckAndAddGiftedProductFromResponse(IOrder order, IOperationService operationService, 
            IList<Item> orderItemsResponse)
        {
            // Starts from the ids LoyaltyHelper returns for the order; new gift ids are appended,
            // and the whole list is saved after the loop.
            var giftIdsGetFromApi = LoyaltyHelper.GetGiftedOrderItemsIds(order);
            foreach (var itemFromResponse in orderItemsResponse)
            {
                // Each item has its own try, so a failure on one gift is logged and shown and the
                // loop moves on to the next item.
                try
                {
                    if (string.IsNullOrEmpty(itemFromResponse.ItemId))
                    {
                        if (itemFromResponse.IsGiftItem != null)
                        {
                            if (itemFromResponse.IsGiftItem.Value)
                            {
                                // An unparsable ProductId throws here and is caught below; a valid
                                // id with no matching product shows an error and skips the item.
                                var giftProduct = operationService.TryGetProductById(Guid.Parse(itemFromResponse.ProductId));
                                if (giftProduct == null)
                                {
                                    operationService.AddErrorMessage(
                                        string.Format(
                                            Resource.LoyaltyProviderIncorrectGiftProductIdError,
                                            itemFromResponse.ProductId), 
                                        "Remarked loyalty", TimeSpan.FromSeconds(3));
                                    continue;
                                }

                                order = PluginContext.Operations.GetOrderById(order.Id);
                                // Adds Count of the product to the order's first guest; First
                                // throws if the order has no guests, and the catch below handles
                                // that.
                                var newOrderItem = operationService.AddOrderProductItem(
                                    Convert.ToDecimal(itemFromResponse.Count), giftProduct, order, order.Guests.First(),
                                    credentials: Credentials);
                            
                                giftIdsGetFromApi.Add(newOrderItem.Id);
                                // Written back into the response item so the discount step can
                                // match it to the new order item.
                                itemFromResponse.ItemId = newOrderItem.Id.ToString();
                                operationService.AddNotificationMessage(
                                    string.Format(
                                        Resource.LoyaltyProviderSuccessAddGiftProductMessage,
                                        order.Number, giftProduct.Name), 
                                    "Remarked loyalty", TimeSpan.FromSeconds(3));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"Got {ex.GetType()} in {nameof(CheckAndAddGiftedProductFromResponse)}", ex);
                    operationService.AddErrorMessage(
                        string.Format(
                            Resource.LoyaltyProviderAddingGiftProductIdError,
                            itemFromResponse.ProductId, ex.InnerException != null ? ex.InnerException.Message : ex.Message), 
                        "Remarked Loyalty", TimeSpan.FromSeconds(3));
                }
            }

            // Runs after the loop whether or not any gift was added, writing the current list over
            // the key.
            order = PluginContext.Operations.GetOrderById(order.Id);
            operationService.AddOrderExternalDataWithRetries(GiftsIdsInOrdersKey,
                JsonConvert.SerializeObject(giftIdsGetFromApi), false, order, Credentials);
        }

        /// <summary>
        /// Checks the guest out. It deletes the loyalty external data and the Remarked discount in
        /// one edit session, removes every client from the order, and shows a notification with the
        /// guest's name.
        /// </summary>
        public static void UncheckinGuest(IOrder order, IOperationService operationService)
        {
            // Read before the keys are deleted, because the notification at the end needs the name
            // and surname.
            var guestInfo = JsonConvert.DeserializeObject<GuestRegistrationResponse>(
                order.TryGetOrderExternalDataByKey(GuestInfoKey));

            // All deletions below are batched and take effect together on SubmitChanges.
            var editSession = operationService.CreateEditSession();
            editSession.DeleteOrderExternalData(GuestInfoKey, order);
            editSession.DeleteOrderExternalData(ConfirmedTransactionKey, order);
            editSession.DeleteOrderExternalData(AddedBonuses, order);
            editSession.DeleteOrderExternalData(SendTransaction, order);
            editSession.DeleteOrderExternalData(TransactionId, order);
            editSession.DeleteOrderExternalData(PromocodeExternalDataKey, order);
            editSession.DeleteOrderExternalData(GiftsIdsInOrdersKey, order);
            editSession.DeleteOrderExternalData(AppliedCertificateExternalDataKey, order);

            // Only the first discount matching RemarkedDiscountType is removed.
            if (order.Discounts.Any(d => d.DiscountType.Equals(RemarkedDiscountType)))
                editSession.DeleteDiscount(order.Discounts.First(d => d.DiscountType.Equals(RemarkedDiscountType)), order);
            
            try
            {
                operationService.SubmitChanges(editSession, Credentials);
                order = operationService.GetOrderById(order.Id);
                if (order.CustomerIds.Any())
                {
                    // ToList snapshots the ids because order is replaced inside the loop; each
                    // removal re-reads the order first.
                    foreach (var customerId in order.CustomerIds.ToList())
                    {
                        order = operationService.GetOrderById(order.Id);
                        operationService.RemoveOrderClient(order, operationService.GetClientById(customerId),
                            Credentials);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleExceptionHelper.Handle(ex, nameof(UncheckinGuest), null);
            }

            // Placed after the try, so the notification is shown even when the catch handled an
            // error.
            PluginContext.Operations.AddNotificationMessage(string.Format(
                    Resource.LoyaltyProviderSuccessfullyChecoutGuestMessage, guestInfo.Name,
                    guestInfo.Surname),
                "Remarked Loyalty");
        }

        /// <summary>
        /// Starts a background task that keeps trying to run UncheckinGuest on the order being
        /// edited, and returns without waiting for it.
        /// </summary>
        public static void TryUncheckinGuest()
        {
            try
            {
                Task.Run(() =>
                {
                    var orderDataDeleted = false;
                    do
                    {
                        try
                        {
                            // The loop repeats until an attempt made on an order edit screen has
                            // run UncheckinGuest.
                            if (RemarkedPlugin.CurrentScreen is IOrderEditScreen)
                            {
                                PluginContext.Operations.TryEditCurrentOrder((tuple) =>
                                {
                                    UncheckinGuest(tuple.Item1, tuple.Item2);
                                    orderDataDeleted = true;
                                });
                            }
                        }
                        catch (EntityAlreadyInUseException)
                        {
                            // Another edit holds the order; wait one second and try again.
                            Task.Delay(TimeSpan.FromSeconds(1)).Wait();
                        }
                    } while (!orderDataDeleted);
                });
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Got {ex.GetType().Name} in {nameof(TryUncheckinGuest)}", ex);
            }
        }
        /// <summary>
        /// Opens the guest registration window.
        /// </summary>
        public static void GuestRegistration(IViewManager viewManager)
        {
            Registration(viewManager);
        }

        /// <summary>
        /// Opens the promocode window for the given order.
        /// </summary>
        public static void PromocodeHandler(IViewManager viewManager, IOrder order,
            IOperationService operationService) => ShowPromocode(viewManager, order, operationService);
        
        #region Windows

        /// <summary>
        /// Builds the window inside UiDispatcher.DispatcherCallback; ShowDialog blocks until the
        /// window closes, and the property keeps the instance afterwards.
        /// </summary>
        private static void Registration(IViewManager vm)
        {
            UiDispatcher.DispatcherCallback(() =>
            {
                GuestRegistrationWindow = new GuestRegistrationForm(vm)
                {
                    AllowsTransparency = true,
                    Owner = null,
                    Topmost = true,
                };

                GuestRegistrationWindow.ShowDialog();
            });
        }
        /// <summary>
        /// Opens the balance window; withdrawBonusLimit is passed unchanged to it.
        /// </summary>
        public static void ShowBalance(IViewManager vm, GuestRegistrationResponse guestResponse, IOrder order, int withdrawBonusLimit)
        {
            UiDispatcher.DispatcherCallback(() =>
            {
                ShowBalanceWindow = new ShowBalance(vm, guestResponse, order, withdrawBonusLimit)
                {
                    AllowsTransparency = true,
                    Owner = null,
                    Topmost = true,
                };

                ShowBalanceWindow.ShowDialog();
            });
        }
        
        /// <summary>
        /// Opens the promocode items window for the order, built the same way as the registration
        /// window.
        /// </summary>
        public static void ShowPromocode(IViewManager viewManager, IOrder order,
            IOperationService operationService)
        {
            UiDispatcher.DispatcherCallback(() =>
            {
                PromocodeItemsWindow = new PromocodeItemsView(viewManager, order,
                    operationService)
                {
                    AllowsTransparency = true,
                    Owner = null,
                    Topmost = true
                };

                PromocodeItemsWindow.ShowDialog();
            });
        }
        /// <summary>
        /// Opens the certificate window for the order through UiDispatcher.
        /// </summary>
        public static void ShowCertificateView(IViewManager viewManager, IOrder order,
            IOperationService operationService)
        {
            UiDispatcher.DispatcherCallback(() =>
            {
                CertificateView = new CertificateView(viewManager, order,
                    operationService)
                {
                    AllowsTransparency = true,
                    Topmost = true
                };

                CertificateView.ShowDialog();
            });
        }
        /// <summary>
        /// Opens the transaction check window through UiDispatcher.
        /// </summary>
        public static void ShowCheckTransactionView(IViewManager vm)
        {
            UiDispatcher.DispatcherCallback(() =>
            {
                CheckTransactionView = new CheckTransactionView(vm)
                {
                    AllowsTransparency = true,
                    Owner = null,
                    Topmost = true,
                };

                CheckTransactionView.ShowDialog();
            });
        }

        #endregion
    }
}
