/*
 * Connects a POS payment type to an external points service so that an attached guest card can pay
 * an order by spending ("burning") points. CollectData runs first: it requires a card already
 * cached for the order, and it fills the shared checkinToAdd field. OnPaymentAdded then reads that
 * field to size the payment item from the card balance and caches it under the order id. Pay sends
 * the burn request and, on success, stores a cancel request per order. ReturnPayment later replays
 * that stored request to refund the points. Three caches handed in by the caller carry state
 * between these calls.
 */
using LormeDor.Common.Cache;
using LormeDor.Front.Plugins.EvreVik.WebApiClient;
using LormeDor.Front.Plugins.EvreVik.WebApiClient.Dto;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using LormeDor.Front.Plugins.EvreVik.Cache;
using System.Linq;

namespace LormeDor.Front.Plugins.EvreVik
{
    public class PaymentProcessor : MarshalByRefObject, IPaymentProcessor, IDisposable
    {
        /// <summary>
        /// Read once per process from settings; GetCredentials uses it to authenticate every
        /// SubmitChanges done by this processor.
        /// </summary>
        private static readonly string UserPin = Properties.Settings.Default.PinForOperations;

        public string PaymentSystemKey { get; } = "Share Loyalty";

        public string PaymentSystemName { get; } = "Share Loyalty Api";

        /// <summary>
        /// Keyed by order id; holds the card, client lookup and order snapshot that CollectData and
        /// OnPaymentAdded write and Pay reads.
        /// </summary>
        private readonly SerializableCache<OrderCheckin> _orderCheckinCache;
        private readonly SerializableCache<OrderCheckin> _purchaseCache;
        /// <summary>
        /// Entries are added only after a successful burn in Pay and removed only after a
        /// successful refund in ReturnPayment.
        /// </summary>
        private readonly SerializableCache<ApiCancelPointsShareRequest> _cancelCache;
        private readonly ExtendedInputDialogSettings _cardInputSettings = new ExtendedInputDialogSettings { EnableCardSlider = true };
        private readonly ExtendedInputDialogSettings _barcodeInputSettings = new ExtendedInputDialogSettings { EnableBarcode = true };

        /// <summary>
        /// Set by AuthClient to the scanned Track2 value and copied into the checkin built by
        /// CollectData.
        /// </summary>
        private string _clientInput;
        /// <summary>
        /// Shared across calls and never recreated: CollectData mutates this one instance and
        /// OnPaymentAdded reads it, so the two must run in that order for the same order.
        /// </summary>
        private OrderCheckin checkinToAdd = new OrderCheckin();

        private List<string> _authOptions = new List<string> { Properties.Resource.ByCard };
        private List<string> _payOptions = new List<string>() { Properties.Resource.Burn, Properties.Resource.Earn };

        /// <summary>
        /// Only orderCheckinCache is null-checked; a null purchase or cancel cache surfaces later,
        /// when Pay or ReturnPayment first uses it.
        /// </summary>
        public PaymentProcessor(SerializableCache<OrderCheckin> orderCheckinCache, SerializableCache<OrderCheckin> purchaseCache, SerializableCache<ApiCancelPointsShareRequest> cancelCache)
        {
            PluginContext.Log.Info("Initialization Share Loyalty Payment Processor");

            if (orderCheckinCache == null)
            {
                throw new ArgumentNullException(nameof(orderCheckinCache));
            }
            _orderCheckinCache = orderCheckinCache;
            _purchaseCache = purchaseCache;
            _cancelCache = cancelCache;
        }

        public enum AuthOption
        {
            Card,
            Barcode
        }

        public enum PayOption
        {
            Burn,
            Earn
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Returning null gives the remoting lease no expiry, so the proxy the host holds to this
        /// MarshalByRefObject stays valid for the plugin's lifetime.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            try
            {
                PluginContext.Log.Info("The process of order payment has started.");

                // A cache entry exists only if CollectData or OnPaymentAdded stored one for this
                // order; the exception thrown here is caught below, which adds the popup and
                // clears the purchase entry.
                if (!_orderCheckinCache.TryGetById(order.Id, out var orderCheckinCache))
                {
                    PluginContext.Log.Warn("Payment is not possible. The guest card is not attached to the order.");
                    throw new PaymentActionFailedException(Properties.Resource.PayNotPoss);
                }

                // Takes the sum of the payment item being paid as the points to spend.
                foreach (var payment in order.Payments)
                {
                    if (payment.Id == paymentItem.Id)
                    {
                        orderCheckinCache.PointsToSpend = payment.Sum;
                    }
                }

                // Only Burn has a branch; any other option returns without contacting the service.
                switch (orderCheckinCache.EarnOrBurn)
                {
                    case PayOption.Burn:
                        {
                            var burnPointsShareResponse =
                                SolvimexApiClient.ApiBurnRequest(null, order, operationService, viewManager
                                    , orderCheckinCache) as ApiBurnPointsShareResponse;

                            // Success is detected by a case-insensitive substring match on the
                            // status text, e.g. "SUCCESS" or "Success_OK" both pass.
                            if (burnPointsShareResponse.Status.ToLower().Contains("success"))
                            {
                                _purchaseCache.Delete(order.Id);

                                // Keeps the burn transaction id and member card under the order id
                                // so a later ReturnPayment can cancel exactly this burn.
                                var cancelBurnRequest = new ApiCancelPointsShareRequest
                                {
                                    cancel_bit_id = burnPointsShareResponse.Burn_Bit_id,
                                    h_member_id = orderCheckinCache.CardInfo
                                };
                                _cancelCache.AddOrUpdate(order.Id, cancelBurnRequest);
                            }
                            else
                            {
                                PluginContext.Log.Error(Properties.Resource.BurnFalse);
                                viewManager.ShowOkPopup("Share Loyalty", Properties.Resource.BurnFalse);
                                // A cancelled exception is not caught by the handler below, so it
                                // reaches the host without clearing the purchase entry.
                                throw new PaymentActionCancelledException();
                            }

                            break;
                        }
                }
            }
            catch (PaymentActionFailedException e)
            {
                PluginContext.Log.Error(Properties.Resource.BurnFalse);
                viewManager.ShowOkPopup("Share Loyalty", Properties.Resource.BurnFalse);
                // Runs only for failed-payment exceptions, including the missing-card case above;
                // the original message is kept in the rethrown exception.
                _purchaseCache.Delete(order.Id);
                throw new PaymentActionFailedException(e.Message);
            }
        }


        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            if (orderId != null)
            {
                // An order without a stored cancel request cannot be refunded here.
                if (!_cancelCache.Contains((Guid)orderId))
                {
                    throw new InvalidOperationException(Properties.Resource.AnotherCheckout);
                }

                try
                {
                    _cancelCache.TryGetById((Guid)orderId, out var cancelPointsShareRequest);
                    var cancelPurchaseRequest = new ApiCancelPointsShareRequest
                    {
                        cancel_bit_id = cancelPointsShareRequest.cancel_bit_id,
                        h_member_id = cancelPointsShareRequest.h_member_id
                    };

                    // The cache entry is deleted only after the service confirms, so a failed
                    // refund leaves it in place for another attempt.
                    var cancelPurchaseResult = SolvimexApiClient.ApiCancelPurchase(cancelPurchaseRequest);

                    if (!cancelPurchaseResult)
                    {
                        throw new InvalidOperationException(Properties.Resource.RefundFailed);
                    }

                    _cancelCache.Delete((Guid)orderId);
                }
                catch (InvalidOperationException)
                {
                    throw new InvalidOperationException(Properties.Resource.RefundFailed);
                }
            }
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            try
            {
                // Throws if CollectData has not populated ClientInfo; the catch below logs it and
                // the payment item is left unchanged.
                string depositBalance = checkinToAdd.ClientInfo.Res.Balance;
                // Parses with the current culture first, then retries with ',' as decimal
                // separator. The result is a tenth of the balance truncated to two decimals:
                // "1234.567" → 123456.7 / 10 = 12345.67 → truncated 12345 → 123.45.
                var depositBalanceTruncated = Math.Truncate((100 *
                                                             (decimal.TryParse(depositBalance, out decimal parsedBalance)
                                                                 ? parsedBalance
                                                                 : decimal.Parse(depositBalance.Replace('.', ','))))
                                                            / 10) / 100;

                // Caps the payment at the order total, e.g. 123.45 available on an 80.00 order
                // pays 80.00.
                var secondPaySum = (depositBalanceTruncated > order.ResultSum) ? order.ResultSum : depositBalanceTruncated;

                var session
                    = operationService.CreateEditSession();
                // Stored before the sum is changed, so Pay can find the checkin even if
                // SubmitChanges later fails.
                _orderCheckinCache.AddOrUpdate(order.Id, checkinToAdd);
                PluginContext.Log.Info("An attempt to apply payment for goods with bonuses.");
                session.ChangePaymentItemSum(decimal.Zero, decimal.Zero, secondPaySum, paymentItem, order);
                // Any failure while editing or submitting is only logged; the host is not told the
                // payment could not be adjusted.
                operationService.SubmitChanges(GetCredentials(operationService), session);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message);
            }
        }

        public static ICredentials GetCredentials(IOperationService service)
        {
            return service.AuthenticateByPin(UserPin);
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context)
        {
            var order = PluginContext.Operations.GetOrderById(orderId);
            if (order == null)
            {
                throw new PaymentActionFailedException(Properties.Resource.Failed2ReceiveOrder + " (Order == null)");
            }

            PluginContext.Log.Info($"Start collecting order data {order.Number}");

            // Only the Order snapshot of this local object is carried over to checkinToAdd below.
            OrderCheckin orderCheckin = new OrderCheckin();
            var clientInfo = new ApiMemberLookupResponse();

            orderCheckin.EarnOrBurn = PayOption.Burn;
            orderCheckin.CardInfo = _clientInput;

            var productsCache = new List<ProductsCache>();

            // Skips non-product items such as modifiers; only amount, cost and fast code of each
            // product item are captured.
            foreach (var o in order.Items.ToList().Where(i => i is IOrderProductItem).Select(i => i as IOrderProductItem))
            {
                productsCache.Add(new ProductsCache
                {
                    Amount = o.Amount,
                    Cost = o.Cost,
                    FastCode = o.Product.FastCode,
                });
            }

            var orderCache = new OrderCache
            {
                Id = order.Id,
                FullSum = order.FullSum,
                Products = productsCache
            };

            orderCheckin.Order = orderCache;

            // The entry must already exist, holding a ClientInfo from an earlier card lookup;
            // otherwise the cashier is told to scan a card and the payment is cancelled.
            if (_orderCheckinCache.Contains(orderId))
            {
                clientInfo = _orderCheckinCache.GetById(orderId).ClientInfo;
                decimal depositBalance;
                // Same two-step parse as in OnPaymentAdded, but a failed second parse leaves the
                // balance at zero instead of throwing.
                if (!decimal.TryParse(clientInfo.Res.Balance, out depositBalance))
                {
                    decimal.TryParse(clientInfo.Res.Balance.Replace('.', ','), out depositBalance);
                }

                // Same scaling as OnPaymentAdded, e.g. balance 500 → 500 × 100 / 10 / 100 = 50.00
                // shown in the notification.
                decimal depositBalanceTruncated = Math.Truncate(100 * depositBalance / 10) / 100;

                PluginContext.Operations.AddNotificationMessage(
                    $"{Properties.Resource.AddCardOnOrder} Balance: {depositBalanceTruncated} AED", "EvreVik",
                    new TimeSpan(0, 0, 10));

                string bal = clientInfo.Res.Balance;

                if (!decimal.TryParse(bal, out decimal calculatedBalance))
                {
                    _ = decimal.Parse(bal.Replace('.', ',')) / 10;
                }
                else
                {
                    _ = calculatedBalance / 10;
                }

                // Each CollectData run resets the points to zero; Pay later sets them from the
                // payment item's sum.
                checkinToAdd.PointsToSpend = decimal.Zero;

                checkinToAdd.EarnOrBurn = PayOption.Burn;
                checkinToAdd.ClientInfo = clientInfo;
                // The card stored for Pay and ReturnPayment is the member id from the lookup, not
                // the scanned track data.
                checkinToAdd.CardInfo = clientInfo.Res.MemberId;
                checkinToAdd.Order = orderCheckin.Order;

                _orderCheckinCache.AddOrUpdate(orderId, checkinToAdd);
            }
            else
            {
                viewManager.ShowErrorPopup("Please go back to the order screen and scan a client's card.");
                throw new PaymentActionCancelledException();
            }
        }

        /// <summary>
        /// Shows a card-swipe dialog, remembers the raw Track2 in _clientInput, then looks the
        /// member up through the API client.
        /// </summary>
        public ApiMemberLookupResponse AuthClient(IViewManager viewManager)
        {
            var result = viewManager.ShowExtendedInputDialog(Properties.Resource.ScanCard, "", _cardInputSettings) as CardInputDialogResult;

            PluginContext.Log.Info("Card scanning in progress");

            // A null result covers both a cancelled dialog and a result of another dialog type,
            // because of the "as" cast.
            if (result == null)
            {
                PluginContext.Log.Error(Properties.Resource.CardNotScaned);
                throw new PaymentActionFailedException(Properties.Resource.CardNotScaned);
            }

            PluginContext.Log.Info("Card scan completed successfully!");
            PluginContext.Log.Info("Card number: " + MaskCardNumber(result.Track2));
            _clientInput = result.Track2;

            try
            {
                PluginContext.Log.Info("Call ApiMemberRequest.");
                var memberLookup = SolvimexApiClient.ApiMemberRequest(result.Track2);
                PluginContext.Log.Info("End call.");

                return memberLookup;
            }
            catch (PaymentActionFailedException e)
            {
                viewManager.ShowOkPopup("", Properties.Resource.Failed2GetClient);
                throw new PaymentActionFailedException(e.Message);
            }
        }

        /// <summary>
        /// Keeps only the last four characters visible for logging, e.g. "1234567890" →
        /// "******7890"; null, empty or strings of four or fewer characters become "****".
        /// </summary>
        private static string MaskCardNumber(string cardNumber)
        {
            if (string.IsNullOrEmpty(cardNumber) || cardNumber.Length <= 4)
            {
                return "****";
            }

            return new string('*', cardNumber.Length - 4) + cardNumber.Substring(cardNumber.Length - 4);
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            // Returning false leaves preliminary payment editing to the host.
            return false;
        }

        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            if (orderId != null)
            {
                var order = PluginContext.Operations.TryGetOrderById((Guid)orderId);
                if (order != null)
                {
                    // Silent payment is allowed only for existing orders whose origin name
                    // contains "SST" (case-sensitive); a null id, a missing order or a null origin
                    // name all give false.
                    return order.OriginName != null && order.OriginName.Contains("SST");
                }
            }
            return false;
        }
    }
}
