/*
 * Relays the order lifecycle in the front office to the Remarked loyalty API: bill printing, entry
 * to the payment screen, splitting, closing, storno, deletion and card swipes, plus an optional
 * web window for new orders. The handlers pass state to each other through order external data
 * keys. "GuestInfo" holds the checked-in guest. "AddedTransactionId" holds the serialized server
 * transaction, which the bill and payment-screen handlers write and the close, storno, bill-cancel
 * and delete handlers read to confirm or roll back. "AddedBonuses" holds the chosen write-off and
 * "ConfirmedTransaction" a confirmation flag. The constructor subscribes the instance handlers,
 * and Dispose ends every subscription it made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AustinHarris.JsonRpc;
using LormeDor.Front.UI;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Transaction;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Models;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.UI;
using Resto.Front.Api.Extensions;
using LormeDor.Front.Remarked.JsonRpc.Methods;
using LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.GetGuest;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Transaction.CheckTransaction;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.SplittedOrderLogic;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.SplittedOrderLogic.Models;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.OperationContexts;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty
{
    /// <summary>
    /// Перехватчик событий iiko
    /// </summary>
    public class SubscriptionsHandler : IDisposable
    {
        /// <summary>
        /// Origin name that the first-opening window filter excludes, so orders with this origin
        /// never get the custom window.
        /// </summary>
        private const string IikoWaiterOrderOriginName = "Waiter";
        /// <summary>
        /// Collects the constructor's subscriptions and the optional ones added after it, so that
        /// one Dispose call releases them all.
        /// </summary>
        private readonly CompositeDisposable _subscribers;
        /// <summary>
        /// Ids of orders whose confirm request is in flight. The field is static, so every handler
        /// instance shares it, and it is only touched under a lock on itself. It stops a second
        /// Closed notification from sending a duplicate confirm while the first one is still
        /// awaiting the server.
        /// </summary>
        private static readonly HashSet<Guid> OrdersBeingConfirmed = new HashSet<Guid>();

        /// <summary>
        /// Bill-time flow in which the cashier picks bonuses from a balance window; the constructor
        /// does not subscribe it. It stops on the pay screen, when a transaction is already stored,
        /// or when no guest is attached. Otherwise it stores the chosen write-off under
        /// "AddedBonuses". When transaction checking is off, it also adds a payment of the Remarked
        /// payment type for that amount right away.
        /// </summary>
        public static void BeforeOrderBillHandler1(
            (IOrder Order, IUser User, IOperationService OperationService, IViewManager ViewManager) obj)
        {
            try
            {
                if((RemarkedPlugin.CurrentScreen is IOrderPayScreen))
                    return;
                
                // A stored transaction id means this order was already sent to Remarked, so the
                // balance window is not shown a second time.
                if (!string.IsNullOrEmpty(obj.Order.TryGetOrderExternalDataByKey("AddedTransactionId")))
                {
                    PluginContext.Log.Info(LoyaltyProvider.Sourse +
                                           "Return from before order bill handler, because transaction for this order was send early");
                    return;
                }
            
                string guestInfoAsString = obj.Order.TryGetOrderExternalDataByKey("GuestInfo");
                // Only a missing key (null) stops here; the guest JSON is then deserialized to get
                // the guest id for the limits below.
                if (guestInfoAsString == null)
                {
                    PluginContext.Log.Info(LoyaltyProvider.Sourse +
                                           "Return from before order bill handler, because guest external data equals null");
                    return;
                }

                var order = obj.Order;
                var guestInfo = JsonConvert.DeserializeObject<GuestRegistrationResponse>(guestInfoAsString);
				
                // The withdraw limit is computed from the order and the guest id, then passed into
                // the balance window that the cashier uses to choose bonuses.
                int withdrawBonusLimit = LoyaltyHelper.GetDiscountsAndGiftsInfo(order ,guestInfo.Id).WithdrawBonusLimit;
                LoyaltyProvider.ShowBalance(obj.ViewManager, guestInfo, obj.Order, withdrawBonusLimit);
                
                var remarkedLoyaltyPaymentType = LoyaltyHelper.GetRemarkedPaymentType();
                PluginContext.Log.Info(remarkedLoyaltyPaymentType == null 
                    ? "Get remarked payment type equals null" 
                    : "Get remarked payment type " + JsonConvert.SerializeObject(remarkedLoyaltyPaymentType));
                
                // Bonuses chosen above the order total are capped at the total, truncated to a
                // whole number. For example, 1500 bonuses on a 1200.60 order become 1200.
                if (LoyaltyProvider.ShowBalanceWindow.BonusesToWriteOff > 0)
                {
                    // BonusesToWriteOff is state of the window opened by ShowBalance just above,
                    // read here after that call returns.
                    if (LoyaltyProvider.ShowBalanceWindow.BonusesToWriteOff > obj.Order.ResultSum)
                        LoyaltyProvider.ShowBalanceWindow.BonusesToWriteOff = Convert.ToInt32(Math.Truncate(obj.Order.ResultSum));
					
                    // The chosen amount is written before any payment is added, so that later
                    // handlers reading "AddedBonuses" see the same number.
                    obj.OperationService.AddOrderExternalDataWithRetries("AddedBonuses", LoyaltyProvider.ShowBalanceWindow.BonusesToWriteOff.ToString(), false, order, LoyaltyProvider.Credentials);
                    
                    if (!RemarkedPlugin.CurrentPluginSettings.Loyalty.EnableCheckTransaction)
                    {
                        // The order is fetched again because the external data write above
                        // produced a newer order state, and the payment must be added to that
                        // state.
                        order = PluginContext.Operations.GetOrderById(order.Id);
                        obj.OperationService.AddPaymentItem(Convert.ToDecimal(LoyaltyProvider.ShowBalanceWindow.BonusesToWriteOff), null, remarkedLoyaltyPaymentType, order, LoyaltyProvider.Credentials, null);
					
                        PluginContext.Log.Info(string.Format("{0}Payment item for the amount {1} was added to order {2}",
                            LoyaltyProvider.Sourse, LoyaltyProvider.ShowBalanceWindow.BonusesToWriteOff, order.Number));
					
                    }
				
                }

                var promocodes = order.TryGetOrderExternalDataByKey("PromocodeData");
                if (!string.IsNullOrEmpty(promocodes))
                {
                var promocodesList = JsonConvert.DeserializeObject<System.Collections.ObjectModel.ObservableCollection<String>>(promocodes);
                }

                var certificateDataAsString = order.TryGetOrderExternalDataByKey("CertificateData");
                if (!string.IsNullOrEmpty(certificateDataAsString))
                {
                    var certificate = JsonConvert.DeserializeObject<Certificate>(certificateDataAsString);
                    var itemsCert = new List<int>{Convert.ToInt32(certificate.Id)};
                }

                var itemsList = new ItemConverter(order, true);  //список отправляемых товаров                    
                LoyaltyHelper.FillDiscountsForItems(order, itemsList.ResultList);
            }
            catch (AggregateException exception)
            {
                // Each inner exception is checked in turn: an ApiResponseException becomes an
                // error message for the cashier and counts as handled. Any other exception is
                // thrown out of Handle and leaves the method, because the sibling catch below does
                // not cover exceptions raised inside this catch.
                exception.Handle(ex =>
                {
                    if ((ex is ApiResponseException apiEx))
                    {
                        PluginContext.Operations.AddErrorMessage($"Не удалось получить успешный ответ от сервера Remarked!{Environment.NewLine}{apiEx.Message}\"",
                            "Remarked Loyalty");
                        return true;
                    }

                    throw ex;
                });
            }
            catch (Exception exception)
            {
                // Non-aggregate failures are only logged, so billing continues without loyalty
                // processing.
                PluginContext.Log.Error(
                    $"{LoyaltyProvider.Sourse}" +
                    $"[{nameof(BeforeOrderBillHandler1)}] - error:\n" + exception
                );
            }
        }

        /// <summary>
        /// Undoes a sent transaction when the bill is cancelled. It deletes "AddedTransactionId"
        /// and "AddedBonuses" from the order being edited, so the next bill starts without them. It
        /// then asks the server to roll the transaction back. For split orders, the rollback
        /// happens only when SplittedOrdersBehavior.IsAllSplittedOrderNotClosedAndCancelBill
        /// returns true.
        /// </summary>
        public static void OrderBillCancelled((IOrder Order, IUser User) obj)
        {
            try
            {
                // The transaction JSON is read before the keys are deleted below, because the
                // rollback request still needs its id.
                var transactionInfo = obj.Order.TryGetOrderExternalDataByKey("AddedTransactionId");
                if (string.IsNullOrEmpty(transactionInfo))
                {
                    PluginContext.Log.Info(LoyaltyProvider.Sourse +
                                           "Return from before order bill cancelled handler, because he didn't send in remarked");
                    return;
                }
                // The deletion runs in an edit session on the current order and is submitted with
                // the plugin credentials, which is why it uses a separate session rather than
                // obj.Order directly.
                PluginContext.Operations.TryEditCurrentOrder(tuple =>
                {
                    var editSession = tuple.OperationService.CreateEditSession();
                    editSession.DeleteOrderExternalData("AddedTransactionId", (IOrderStub)tuple.Order);
                    editSession.DeleteOrderExternalData("AddedBonuses", (IOrderStub)tuple.Order);
                    tuple.OperationService.SubmitChanges(editSession, LoyaltyProvider.Credentials);
                    PluginContext.Operations.AddNotificationMessage("Данные предварительной транзакции успешно удалены из заказа!", "Remarked Loyalty");
                });
                
                if (SplittedOrdersBehavior.IsSplittedOrder(obj.Order) && 
                    !SplittedOrdersBehavior.IsAllSplittedOrderNotClosedAndCancelBill(obj.Order))
                    return;
                
                // Only the transaction id is taken from the stored JSON; null is passed in place
                // of the payments list that the confirm request in OrderClosed carries.
                var cancelTransactionObject = new Transaction(JsonConvert.DeserializeObject<Transaction>(transactionInfo).TransactionId, null);
                // .Result blocks until the server answers; a failed request arrives as an
                // AggregateException and is handled by the first catch.
                var response = ApiClient.Instance.PostRequestAsync<Transaction, Transaction>(cancelTransactionObject, "loyalty/transaction/rollback", "OnOrderStorned", false, false, true).Result;
                // TransactionId is a nullable int, and ToString of a null nullable is an empty
                // string. The success line is therefore logged only when the server returned an
                // id, for example 42.
                if (!string.IsNullOrEmpty(response.TransactionId.ToString()))
                {
                    PluginContext.Log.Info($"Return request completed successfully for transaction id {response.TransactionId}!");
                }
            }
            catch (AggregateException exception)
            {
                exception.Handle(ex =>
                {
                    if ((ex is ApiResponseException apiEx))
                    {
                        PluginContext.Operations.AddErrorMessage($"Не удалось получить успешный ответ от сервера Remarked!{Environment.NewLine}{apiEx.Message}\"",
                            "Remarked Loyalty");
                        return true;
                    }

                    throw ex;
                });
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error(
                    $"{LoyaltyProvider.Sourse}" +
                    $"[{nameof(OrderBillCancelled)}] - error:\n" + exception
                );
            }
        }

        /// <summary>
        /// Payment-screen flow that the constructor does not subscribe. It first applies a bonus
        /// sum waiting for a split part and moves split orders to the Bill state, then adds the
        /// certificate payment. When transaction checking is enabled, it confirms the transaction
        /// with the server, possibly with an SMS-style code entered by the cashier, before the
        /// bonus payment is added. Otherwise it adds the bonus payment directly.
        /// </summary>
        public static void OnNavigateToPaymentScreen1((IOrder Order, IPointOfSale PointOfSale, IOperationService OperationService, IViewManager ViewManager, INavigatingToPaymentScreenOperationContext context) obj)
        {
            try
            {
                // The waiting sum is removed right after use, so it is applied only once even if
                // the cashier returns to the payment screen.
                if (SplittedOrdersBehavior.OrdersByBonusSum.TryGetValue(obj.Order.Id, out var sum))
                {
                    SplittedOrdersBehavior.AddBonusExternalDataToSplittedOrder(obj.OperationService, sum, obj.Order);
                    SplittedOrdersBehavior.OrdersByBonusSum.Remove(obj.Order.Id);
                }

                if (SplittedOrdersBehavior.IsSplittedOrder(obj.Order))
                {
                    SplittedOrdersBehavior.ChangeState(obj.Order,SpittedOrderState.Bill);
                }
                
                LoyaltyHelper.AddOrChangeCertificatePaymentItem(obj);

                if (RemarkedPlugin.CurrentPluginSettings.Loyalty.EnableCheckTransaction)
                {
                    var confirmedTransaction = false;
                    var confirmedTransactionAsString = obj.Order.TryGetOrderExternalDataByKey("ConfirmedTransaction");
                    // The flag is kept as "True" or "False", as produced by bool.ToString, so
                    // bool.Parse reads it back. A missing flag is written as False so that later
                    // reads find an explicit value.
                    if (!string.IsNullOrEmpty(confirmedTransactionAsString))
                    {
                        confirmedTransaction = bool.Parse(confirmedTransactionAsString);
                    }
                    else
                    {
                        obj.OperationService.AddOrderExternalDataWithRetries("ConfirmedTransaction", false.ToString(), false, obj.Order, LoyaltyProvider.Credentials);
                    }

                    // An already confirmed transaction only needs its bonus payment item
                    // refreshed; the server is not asked again.
                    if (confirmedTransaction)
                    {
                        LoyaltyHelper.AddOrChangeBonusPaymentItem(obj);
                        return;
                    }
                
                    
                    var transactionInfo = obj.Order.TryGetOrderExternalDataByKey("AddedTransactionId");
                    if (string.IsNullOrEmpty(transactionInfo))
                    {
                        PluginContext.Log.Warn(LoyaltyProvider.Sourse + "Transaction external data is empty!");
                        return;
                    }
                
                    // Precondition: the stored transaction carries a TransactionId. Otherwise
                    // .Value throws InvalidOperationException, which reaches the general catch and
                    // is rethrown.
                    int? transactionId = JsonConvert.DeserializeObject<Transaction>(transactionInfo).TransactionId;
                    var checkTransactionObject = new CheckTransactionRequest(transactionId.Value);
                
                    var checkTransaction = ApiClient.Instance.PostRequestAsync<CheckTransactionRequest, CheckTransactionResponse>(checkTransactionObject, "loyalty/transaction/check", "OnNavigateToPaymentScreen", false, false, true).Result;
                
                    if(checkTransaction == null)
                        return;
                    
                    // Ok adds the bonus payment and marks the order confirmed. View means the
                    // server wants a confirmation code, so a code dialog is shown and the check is
                    // repeated with that code. Any other status changes nothing and leaves the
                    // flag False.
                    switch (checkTransaction.CheckTransactionStatus)
                    {
                        case CheckTransactionStatus.Ok:
                            LoyaltyHelper.AddOrChangeBonusPaymentItem(obj);
                            obj.OperationService.AddOrderExternalDataWithRetries("ConfirmedTransaction", true.ToString(), false, obj.Order, LoyaltyProvider.Credentials);
                            break;
                        case CheckTransactionStatus.View:
                            LoyaltyProvider.ShowCheckTransactionView(obj.ViewManager);
                            // If the dialog closes without a code, the flag stays False, so the
                            // next visit to the payment screen checks the transaction again.
                            if (!LoyaltyProvider.CheckTransactionView.ConfirmationCodeEntered) 
                                return;
                            var checkTransactionObjectWithConfirmationCode = new CheckTransactionRequest(transactionId.Value, LoyaltyProvider.CheckTransactionView.ConfirmationCode);
                
                            var checkTransactionWithCofirmationCode = ApiClient.Instance.PostRequestAsync<CheckTransactionRequest, CheckTransactionResponse>(checkTransactionObjectWithConfirmationCode, "loyalty/transaction/check", "OnNavigateToPaymentScreen", false, false, true).Result;

                            if (checkTransactionWithCofirmationCode != null &&
                                checkTransactionWithCofirmationCode.CheckTransactionStatus ==
                                CheckTransactionStatus.Ok)
                            {
                                // The order is re-read before and after adding the bonus payment.
                                // Each edit yields a newer order state, and the flag write must
                                // target the latest one.
                                obj.Order = obj.OperationService.GetOrderById(obj.Order.Id);
                                LoyaltyHelper.AddOrChangeBonusPaymentItem(obj);
                                obj.Order = obj.OperationService.GetOrderById(obj.Order.Id);
                                obj.OperationService.AddOrderExternalDataWithRetries("ConfirmedTransaction", true.ToString(), false, obj.Order, LoyaltyProvider.Credentials);
                            } 
                            else if (checkTransactionWithCofirmationCode != null &&
                                     checkTransactionWithCofirmationCode.CheckTransactionStatus ==
                                     CheckTransactionStatus.Error)
                            {
                                // Only the Error status shows a popup. A null response or any
                                // other status leaves the order unconfirmed without a message.
                                obj.ViewManager.ShowErrorPopup("Код подтверждения не верен или просрочен!");
                            }
                            break;
                    }

                    // This return keeps the checking path from reaching the unconditional bonus
                    // payment below, which serves only the path where checking is disabled.
                    return;
                }
                
                LoyaltyHelper.AddOrChangeBonusPaymentItem(obj);
            }
            catch (AggregateException exception)
            {
                exception.Handle(ex =>
                {
                    if ((ex is ApiResponseException apiEx))
                    {
                        PluginContext.Operations.AddErrorMessage($"Не удалось получить успешный ответ от сервера Remarked!{Environment.NewLine}{apiEx.Message}\"",
                            "Remarked Loyalty");
                        return true;
                    }

                    throw ex;
                });
            }
            catch (Exception exception)
            {
                // Unlike the other handlers, this one logs the exception and then rethrows it to
                // the notification source.
                PluginContext.Log.Error(LoyaltyProvider.Sourse + "Got exception in OnNavigateToPaymentScreen", exception);
                throw;
            }
        }
        
        /// <summary>
        /// Wires the instance handlers to front-office notifications. The OrderChanged filter
        /// passes every non-removal change of an order whose status is Closed, not just the
        /// transition to Closed. OrderClosed therefore guards against repeats itself.
        /// </summary>
        public SubscriptionsHandler()
        {
            var subscribers = new CompositeDisposable
            {
                PluginContext.Notifications.BeforeOrderBill.Subscribe(BeforeOrderBillHandler),
                PluginContext.Notifications.NavigatingToPaymentScreen.Subscribe(OnNavigateToPaymentScreen),
                PluginContext.Notifications.OrderSplittedByCashRegisters.Subscribe(OnOrderSplitted),
                PluginContext.Notifications.OrderStorned.Subscribe(OnOrderStorned),
                PluginContext.Notifications.OrderChanged
                .Where(e => 
                    e.EventType != EntityEventType.Removed && 
                    e.Entity.Status == OrderStatus.Closed)
                .Subscribe(OrderClosed)
                , PluginContext.Notifications.BeforeDeleteOrder.Subscribe(OnBeforeDeleteOrder)
            };
            _subscribers = subscribers;
            // Settings are read once here, so turning the first-opening window or auto-scan on or
            // off takes effect only for a handler created afterwards.
            if (RemarkedPlugin.CurrentPluginSettings.ShowPages.ShowOnFirstOpening.Active)
            {
                // Only creation events are considered. The order must have a non-empty origin that
                // is not the waiter origin, status New, and must not be a delivery order.
                _subscribers.Add(PluginContext.Notifications.OrderChanged
                    .Where(e => e.EventType == EntityEventType.Created)
                    .Select(e => e.Entity)
                    // Т.к. заказ в этот момент может иметь неизвестный OriginName, то фильтр не очень работает...
                    .Where(o => !string.IsNullOrEmpty(o.OriginName))
                    .Where(o => !string.Equals(o.OriginName, IikoWaiterOrderOriginName))
                    .Where(o => o.Status == OrderStatus.New)
                    .Where(o => !(o is IDeliveryOrder))
                    .Subscribe(OnCreateOrderWithCustomWindow)
                );
            }
            
            // With auto-scan enabled, card swipes in the order editor go to OnOrderEditCardSlided.
            if (RemarkedPlugin.CurrentPluginSettings.Loyalty.AutoScan.Active)
            {
                _subscribers.Add(PluginContext.Notifications.OrderEditCardSlided
                    .Subscribe(OnOrderEditCardSlided));
            }
        }

        /// <summary>
        /// Sends the order to "loyalty/order/bill" before the bill is printed when a guest is
        /// attached, and stores the server's transaction under "AddedTransactionId". If an id was
        /// stored earlier, it is applied to the new response through ChangeTransactionId before
        /// saving, so the earlier id is passed into the new response on repeated bills.
        /// </summary>
        public void BeforeOrderBillHandler((IOrder Order, IUser User, IOperationService OperationService, IViewManager ViewManager) obj)
        {
            try
            {
                var order = obj.Order;
                var guestInfoAsString = obj.Order.TryGetOrderExternalDataByKey("GuestInfo");
                if (guestInfoAsString == null)
                {
                    PluginContext.Log.Info(LoyaltyProvider.Sourse + "Order not contains info about guest, external data is null");
                    return;
                }

                var guestInfo = JsonConvert.DeserializeObject<GuestRegistrationResponse>(guestInfoAsString);
                var itemsList = new ItemConverter(order, true);  //список отправляемых товаров                    
                // Discounts are filled into the item list before the request is built.
                LoyaltyHelper.FillDiscountsForItems(order, itemsList.ResultList);
                
                var transaction = LoyaltyHelper.CreateTransactionRequest(order, guestInfo.Id);
                // The call blocks on .Result; any failure ends in the catch below, where it is
                // only logged and printing goes on without a transaction.
                var response = ApiClient.Instance.PostRequestAsync<MakeOrUpdateTransactionRequest, Transaction>(transaction, "loyalty/order/bill", "BeforeOrderBillHandler", false, false, true).Result;
                if (response.ShowInfo.Windows != null || response.ShowInfo.Popup != null)
                {
                    CustomInfoViewHandler.Handle(response.ShowInfo, order.Id);
                }
                
                // The order is re-read so the external data write uses its state after the
                // request, and so any previously stored transaction id is current.
                order = PluginContext.Operations.GetOrderById(order.Id);
                var transactionInfo = order.TryGetOrderExternalDataByKey("AddedTransactionId");
                if (!string.IsNullOrEmpty(transactionInfo))
                {
                    var transactionObject = JsonConvert.DeserializeObject<Transaction>(transactionInfo);
                    if (transactionObject.TransactionId.HasValue)
                    {
                        response.ChangeTransactionId(transactionObject.TransactionId.Value);
                    }
                }
                obj.OperationService.AddOrderExternalDataWithRetries("AddedTransactionId", JsonConvert.SerializeObject(response), false, order, LoyaltyProvider.Credentials);
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error("Got exception in BeforeOrderBillHandler",exception);
            }
        }
        
        /// <summary>
        /// Prepares the order for payment. It adds or changes the certificate and bonus payment
        /// items, records the source id for split orders, and removes certificate data from split
        /// parts. It then sends the order, the guest, the earlier transaction id if any, and the
        /// bonus write-off to "loyalty/transaction/makeorupdate". The returned transaction replaces
        /// "AddedTransactionId".
        /// </summary>
        public void OnNavigateToPaymentScreen((IOrder Order, IPointOfSale PointOfSale, IOperationService OperationService, IViewManager ViewManager, INavigatingToPaymentScreenOperationContext context) navigateToPaymentScreenContext)
        {
            try
            {
                LoyaltyHelper.AddOrChangeCertificatePaymentItem(navigateToPaymentScreenContext);
                LoyaltyHelper.AddOrChangeBonusPaymentItem(navigateToPaymentScreenContext);
                
                SplittedOrdersBehavior.AddSourceSpittedOrderIdExternalData(navigateToPaymentScreenContext.OperationService, navigateToPaymentScreenContext.Order);
                
                CertificateSellService.DeleteExternalDataFromSplittedOrder(navigateToPaymentScreenContext.OperationService, navigateToPaymentScreenContext.Order);
                
                var transactionInfo = navigateToPaymentScreenContext.Order.TryGetOrderExternalDataByKey("AddedTransactionId");
                // No stored transaction gives a null id, which is passed to
                // CreateTransactionRequest as is.
                int? transactionId = string.IsNullOrEmpty(transactionInfo) ? null : JsonConvert.DeserializeObject<Transaction>(transactionInfo).TransactionId;
                
                IOrder currentOrder = navigateToPaymentScreenContext.Order;
                var guestId = LoyaltyHelper.GetGuestIdFromOrder(currentOrder);
                
                // A guest id of 0 means no guest. Such orders are sent only when
                // SendNotAuthorizedOrder is enabled.
                if (!RemarkedPlugin.CurrentPluginSettings.Loyalty.SendNotAuthorizedOrder && guestId.Equals(0))
                {
                    PluginContext.Log.Info(String.Format($"{LoyaltyProvider.Sourse}Order id:{currentOrder.Id} number:{currentOrder.Number} not contains info about guest(external data is null) and current plugin settings prohibit sending orders without a guest"));
                    return;
                }
                
                string writeOffBonusSum = currentOrder.TryGetOrderExternalDataByKey("AddedBonuses");
                // The stored "AddedBonuses" value takes priority; without it, the bonus payment
                // sum is read from the order. A stored "300" gives 300, and a non-numeric value
                // throws FormatException into the catch. The (int) cast below drops fractions, so
                // 150.75 becomes 150.
                decimal bonusSum = string.IsNullOrEmpty(writeOffBonusSum) ? LoyaltyHelper.TryGetBonusesPaymentSumFromOrder(currentOrder) : Convert.ToInt32(writeOffBonusSum);

                var itemsList = new ItemConverter(currentOrder, true);  //список отправляемых товаров
                LoyaltyHelper.FillDiscountsForItems(currentOrder, itemsList.ResultList);
                
                var transaction = LoyaltyHelper.CreateTransactionRequest(currentOrder, guestId, transactionId, (int)bonusSum);
                
                var response = ApiClient.Instance.PostRequestAsync<MakeOrUpdateTransactionRequest, Transaction>(transaction, "loyalty/transaction/makeorupdate", "OnNavigateToPaymentScreen", false, false, true).Result;
                if (response != null)
                {
                    if (response.ShowInfo.Windows != null || response.ShowInfo.Popup != null)
                    {
                        CustomInfoViewHandler.Handle(response.ShowInfo, currentOrder.Id);
                    }
                    
                    // The order is re-read after the request so the write targets its newest
                    // state.
                    currentOrder = PluginContext.Operations.GetOrderById(currentOrder.Id);
                    navigateToPaymentScreenContext.OperationService.AddOrderExternalDataWithRetries("AddedTransactionId", JsonConvert.SerializeObject(response), false, currentOrder, LoyaltyProvider.Credentials);
                }
            }
            catch (Exception exception)
            {
                // The ViewManager is passed along with the exception, unlike in the handlers that
                // have no screen context.
                HandleExceptionHelper.Handle(exception, nameof(OnNavigateToPaymentScreen), navigateToPaymentScreenContext.ViewManager);
            }
        }

        /// <summary>
        /// Confirms the loyalty transaction of a closed order. Bonus sum changes are sent first. A
        /// missing transaction is created for orders closed from the waiter app, and the confirm
        /// request carries the order's payments. A non-null response puts the order into
        /// ClosedOrdersCache, which makes later Closed events for it return early. The method is
        /// async void, so every exception must be caught here.
        /// </summary>
        public async void OrderClosed(EntityChangedEventArgs<IOrder> obj)
        {
            var confirming = false;
            try
            {
                var order = obj.Entity;
                // This cheap check happens outside the lock. The check is repeated inside the lock
                // because another call may cache the order in between.
                if (ClosedOrdersCache.TryGet(order)) return;
                lock (OrdersBeingConfirmed)
                {
                    // HashSet.Add returns false when the id is already present, meaning another
                    // call is confirming this order, so this one leaves without setting
                    // confirming.
                    if (ClosedOrdersCache.TryGet(order) || !OrdersBeingConfirmed.Add(order.Id)) return;
                    confirming = true;
                }

                await LoyaltyHelper.SendUpdateTransactionIfBonusSumChangedAsync(order.TryGetOrderExternalDataByKey("AddedBonuses"),
                    order);

                var transactionInfo = order.TryGetOrderExternalDataByKey("AddedTransactionId");
                int? transactionId = string.IsNullOrEmpty(transactionInfo) ? null : JsonConvert.DeserializeObject<Transaction>(transactionInfo).TransactionId;
                
                if (transactionId == null)
                {
                    transactionId = await LoyaltyHelper.CreateTransactionIfOrderClosedFromIikoWaiterAsync(order);
                }
                // A transaction is still missing when neither a stored one nor a newly created one
                // exists; no confirm is sent and the order is not cached.
                if (!transactionId.HasValue)
                {
                    PluginContext.Log.Warn($"Confirmation transaction will be not send for order number: {order.Number} id: {order.Id}, because transaction id is null!");
                    return;
                }
                
                var confirm =  new Transaction(transactionId, order.Payments);

                // If the request throws, the order is not cached. The finally block still frees
                // its id, so a later Closed event for the same order tries again.
                var response =  await ApiClient.Instance.PostRequestAsync<Transaction, Transaction>(confirm, "loyalty/transaction/confirm", "OrderClosed", false, false, true);
                
                if (response != null)
                {
                    ClosedOrdersCache.AddOrUpdate(order);
                }
                
                if (response.ShowInfo.Windows != null || response.ShowInfo.Popup != null)
                {
                    CustomInfoViewHandler.Handle(response.ShowInfo, order.Id);
                }
            }
            catch (Exception exception)
            {
                HandleExceptionHelper.Handle(exception, nameof(OrderClosed));
            }
            finally
            {
                // Only the call that added the id removes it, and it does so under the same lock
                // that guarded the Add.
                if (confirming)
                    lock (OrdersBeingConfirmed) OrdersBeingConfirmed.Remove(obj.Entity.Id);
            }
        }
        
        /// <summary>
        /// Maps each new order id produced by a split to the id of the order it came from, for use
        /// by SplittedOrdersBehavior.
        /// </summary>
        public void OnOrderSplitted((IOrder order, Guid[] newOrdersIds, IUser contextUser) obj)
        {
            try
            {
                obj.newOrdersIds.ToList().ForEach(i =>
                    SplittedOrdersBehavior.NewOrderIdsBySourceOrderId.Add(i, obj.order.Id));
            }
            catch (Exception e)
            {
                HandleExceptionHelper.Handle(e, nameof(OnOrderSplitted));
            }
        }
        
        /// <summary>
        /// Rolls back the transaction of a storned order through "loyalty/transaction/rollback".
        /// The order is looked up by StornedOrderId, not by obj.Order. It is removed from
        /// ClosedOrdersCache so a later close can be confirmed again. When the server returns an
        /// id, a notification is shown and the guest is checked out.
        /// </summary>
        public void OnOrderStorned((IOrder Order, Guid StornedOrderId, IUser contextUser) obj)
        {
            try
            {
                IOrder storedOrder = PluginContext.Operations.TryGetOrderById(obj.StornedOrderId);
                var transactionInfo = storedOrder.TryGetOrderExternalDataByKey("AddedTransactionId");
                if (string.IsNullOrEmpty(transactionInfo))
                {
                    return;
                }
                var addedTransaction = JsonConvert.DeserializeObject<Transaction>(transactionInfo);
                // Convert.ToInt32 receives the nullable id boxed as an object, so a stored
                // transaction without an id becomes 0 here.
                var returnTransaction = new Transaction(Convert.ToInt32(addedTransaction.TransactionId), null);
                
                var response = ApiClient.Instance.PostRequestAsync<Transaction, Transaction>(returnTransaction, "loyalty/transaction/rollback", "OnOrderStorned", false, false, true).Result;
                ClosedOrdersCache.Remove(storedOrder);
                
                if (!string.IsNullOrEmpty(response.TransactionId.ToString()))
                {
                    PluginContext.Operations.AddNotificationMessage(
                        string.Format(Properties.Resource.SubscriptionsHandlerSuccessReturnTransactionMessage,
                            addedTransaction.TransactionId),
                        "RemarkedPlugin");
                     
                    LoyaltyProvider.TryUncheckinGuest();
                }
            }
            catch (Exception e)
            {
                HandleExceptionHelper.Handle(e, nameof(OnOrderStorned));
            }
        }
        
        /// <summary>
        /// Checks in the guest from a swiped card when LoyaltyHelper.ParseScannedCard accepts
        /// Track2. It returns true on check-in and false for an unparsed card or any exception, and
        /// that result goes back to the card-swipe subscription.
        /// </summary>
        public bool OnOrderEditCardSlided((CardInputDialogResult cardInfo, IOrder Order, IOperationService OperationService, IViewManager ViewManager) tuple)
        {
            try
            {
                var cardTrack = tuple.cardInfo.Track2;
                PluginContext.Log.Info($"Starting scanned card with track: {cardTrack}");
                if(LoyaltyHelper.ParseScannedCard(cardTrack))
                {
                    LoyaltyProvider.GuestCheckin(tuple.cardInfo, tuple.ViewManager, tuple.OperationService, tuple.Order);
                    return true;
                }

                PluginContext.Log.Warn($"Invalid card format, card parser return false");
                return false;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got exception in OnOrderEditCardSlided",e);
                return false;
            }
        }


        /// <summary>
        /// Rolls back the stored transaction of an order about to be deleted. Because this is async
        /// void, the handler returns to the notification source at the await below. The deletion
        /// can therefore go ahead before the server answers.
        /// </summary>
        public async void OnBeforeDeleteOrder((IOrder Order, IUser User, IViewManager ViewManager) obj)
        {
            try
            {
                var transactionInfo = obj.Order.TryGetOrderExternalDataByKey("AddedTransactionId");
                if (string.IsNullOrEmpty(transactionInfo))
                {
                    return;
                }
                
                var removeTransaction = JsonConvert.DeserializeObject<Transaction>(transactionInfo);
                var returnTransaction = new Transaction(Convert.ToInt32(removeTransaction.TransactionId), null);

                var response = await ApiClient.Instance.PostRequestAsync<Transaction, Transaction>(returnTransaction, "loyalty/transaction/rollback", "OnOrderStorned", false, false, true);
                // The notification appears only when the response has an id, since a null nullable
                // id turns into an empty string.
                if (!string.IsNullOrEmpty(response.TransactionId.ToString()))
                {
                    PluginContext.Operations.AddNotificationMessage(
                        string.Format(Properties.Resource.SubscriptionsHandlerSuccessRemoveTransactionMessage,
                            removeTransaction.TransactionId),
                        nameof(RemarkedPlugin));
                }
            }
            catch (Exception e)
            {
                HandleExceptionHelper.Handle(e, nameof(OnBeforeDeleteOrder));
            }
        }

        /// <summary>
        /// Builds HTML for the new order from the first-opening URL setting and shows it in a web
        /// browser view with the configured title.
        /// </summary>
        private void OnCreateOrderWithCustomWindow(IOrder order)
        {
            try
            {
                CustomButtonWithViewHandler.ShowWebBrowserView(
                    CustomButtonWithViewHandler.GetHtmlContentForOrder(order, RemarkedPlugin.CurrentPluginSettings.ShowPages.ShowOnFirstOpening.Url),
                    RemarkedPlugin.CurrentPluginSettings.ShowPages.ShowOnFirstOpening.WindowTitle);
            }
            catch (Exception e)
            {
                HandleExceptionHelper.Handle(e, nameof(OnCreateOrderWithCustomWindow));
            }
        }
        
        /// <summary>
        /// Ends every subscription made by the constructor, including the optional ones.
        /// </summary>
        public void Dispose()
        {
            _subscribers?.Dispose();
        }
        
    }
}
