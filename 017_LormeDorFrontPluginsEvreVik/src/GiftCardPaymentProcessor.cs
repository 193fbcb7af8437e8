/*
 * Runs a gift card as a payment type in the front. CollectData scans the card, splits its track
 * into a gencode prefix and a card number, asks the gift card API for the balance and stores the
 * result per order in the gift card cache. OnPaymentAdded trims the new payment item to that
 * balance. Pay redeems the item's sum, confirms the redemption, writes a reconciliation record and
 * prints a cheque. Pay refuses an order with no cached checkin, so CollectData must run first. A
 * declined retry in Pay sends a reversal and drops the order's checkin. ReturnPayment,
 * OnPreliminaryPaymentEditing and both emergency cancellations throw NotSupportedException.
 */
using System;
using LormeDor.Common.Cache;
using LormeDor.Front.Plugins.EvreVik.Cache;
using LormeDor.Front.Plugins.EvreVik.Printer;
using LormeDor.Front.Plugins.EvreVik.Properties;
using LormeDor.Front.Plugins.EvreVik.WebApiClient;
using LormeDor.Front.Plugins.EvreVik.WebApiClient.GiftCardDTO;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace LormeDor.Front.Plugins.EvreVik
{
    class GiftCardPaymentProcessor : MarshalByRefObject, IPaymentProcessor
    {
        /// <summary>
        /// Checkins keyed by order id: CollectData writes them, and Pay reads each one and deletes
        /// it after a confirmed redemption or a declined retry.
        /// </summary>
        private readonly SerializableCache<GiftCardCheckin> _giftCardCache;
        /// <summary>
        /// One instance is shared by every CollectData call on this processor. Each successful
        /// balance check overwrites its fields and stores it in the cache, and OnPaymentAdded reads
        /// its Balance without checking which order it belongs to.
        /// </summary>
        GiftCardCheckin giftCardCheckin = new GiftCardCheckin();
        /// <summary>
        /// Reconciliation records keyed by order id. The current count plus one gives each new
        /// record's LineCount.
        /// </summary>
        private SerializableCache<ReconciliationRecord> _giftcardreconciliationCache;

        //MID
        private static readonly string _giftMerchantId = LormeDor.Front.Plugins.EvreVik.Properties.Settings.Default.GiftMerchantId;

        //CashierId/UserId
        private static readonly string _giftCashierId = LormeDor.Front.Plugins.EvreVik.Properties.Settings.Default.GiftCashierId;

        //Kiosk number
        private static readonly string _giftTerminalId = LormeDor.Front.Plugins.EvreVik.Properties.Settings.Default.GiftTerminalId;

        //Количество символов в начале трека, содержащих сублинк, внутренний номер и окончание по логике Тошибы
        private int _gencodeLenght = LormeDor.Front.Plugins.EvreVik.Properties.Settings.Default.GiftGencodeLenght;

        public string PaymentSystemKey { get; } = "GiftCard Payment";
        public string PaymentSystemName { get; } = "GiftCard Payment Api";

        /// <summary>
        /// With the card slider enabled, a swipe can return a CardInputDialogResult carrying
        /// Track2. Any other result type becomes null under the as-cast in CollectData and is
        /// treated as no card scanned.
        /// </summary>
        private readonly ExtendedInputDialogSettings _cardInputSettings = new ExtendedInputDialogSettings { EnableCardSlider = true };

        /// <summary>
        /// The caches are passed in rather than created here; this class only reads, adds to and
        /// deletes from them.
        /// </summary>
        public GiftCardPaymentProcessor(SerializableCache<GiftCardCheckin> giftCardCache, SerializableCache<ReconciliationRecord> giftcardreconciliationCache)
        {
            PluginContext.Log.Info("Initialization Gift Card Payment Processor");
            _giftCardCache = giftCardCache;
            _giftcardreconciliationCache = giftcardreconciliationCache;
        }

        /// <summary>
        /// Returns true only when an order id is given, the order is found and its OriginName
        /// contains "SST". A null id, an unknown order or a null OriginName all give false.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            if (orderId != null)
            {
                var order = PluginContext.Operations.TryGetOrderById((Guid)orderId);

                if (order != null)
                    return order.OriginName != null && order.OriginName.Contains("SST");
            }

            return false;
        }

        /// <summary>
        /// Оплата через карту
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="paymentTypeId"></param>
        /// <param name="cashier"></param>
        /// <param name="printer"></param>
        /// <param name="viewManager"></param>
        /// <param name="context"></param>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // A missing order fails the payment before any dialog is shown.
            var order = PluginContext.Operations.GetOrderById(orderId);
            if (order == null)
            {
                throw new PaymentActionFailedException(Resource.Failed2ReceiveOrder+" (Order == null)");
            }

            #region Карта
            // retry starts true so the body runs at least once. Each pass resets it, and only a
            // Yes to the retry popup sets it again.
            bool retry = true;
            try
            {
                while (retry)
                {
                    retry = false;

                    PluginContext.Log.Info($"Start collecting order data {order.Number} for Gift payment");

                    PluginContext.Log.Info("We start the client authorization process.");
                    CardInputDialogResult card = viewManager.ShowExtendedInputDialog(Resource.ScanCard, "", _cardInputSettings) as CardInputDialogResult;
                    PluginContext.Log.Info("Card scanning in progress");

                    // Cancelling the dialog or entering something other than a card swipe ends the
                    // payment here.
                    if (card == null)
                    {
                        PluginContext.Log.Error(Resource.CardNotScaned ?? "");

                        throw new PaymentActionFailedException(Resource.CardNotScaned ?? "");
                    }

                    // The first _gencodeLenght characters of Track2 are the gencode and the rest
                    // is the card number. For example, a length of 4 and Track2 "ABCD1234" give
                    // genCode "ABCD" and cardNumber "1234". A setting of 0 or less keeps the whole
                    // track as the card number, with an empty gencode.
                    string cardNumber = _gencodeLenght > 0 ? card.Track2.Substring(_gencodeLenght) : card.Track2;
                    string genCode = _gencodeLenght > 0 ? card.Track2.Substring(0, _gencodeLenght) : "";

                    PluginContext.Log.Info("Card scan completed successfully!");
                    PluginContext.Log.Info($"Card number: {cardNumber} GenCode: {genCode}");
                    // The order number followed by ten digits of two-digit year, month, day, hour
                    // and minute. For example, order 57 gives "57" plus those ten digits, so two
                    // scans for one order in the same minute get the same number.
                    string transactionNumber = $"{ order.Number }{ DateTime.Now.ToString("yyMMddHHmm") }" ;

                    PluginContext.Log.Info("Call Gift ApiBalanceRequest.");
                    // This transaction number is cached with the checkin and reused by Pay for its
                    // reconciliation record.
                    ApiBalanceResponse balanceResponse = GiftCardApiClient.ApiBalanceRequest(cardNumber, transactionNumber, genCode);
                    PluginContext.Log.Info($"End call.");
                    if (!balanceResponse.IsSuccessful)
                    {
                        if (balanceResponse.ErrorMessage != null)
                        {
                            viewManager.ShowErrorPopup($"{ balanceResponse.ErrorMessage.ToString() }" +
                                $"\nError Code: { balanceResponse.ErrorCode }");
                        }
                        // Declining the retry throws, which ends the loop; accepting sets retry and
                        // repeats the scan.
                        retry = viewManager.ShowYesNoPopup("Gift Card service is unavailable", "Try again?");
                        if (!retry)
                        {
                            throw new PaymentActionFailedException("The user canceled the repetition of the script.");
                        }
                    }
                    else
                    {
                        decimal result = decimal.Zero;
                        // The balance string is parsed with the current culture first, then again
                        // with dots turned into commas. If both attempts fail, TryParse leaves
                        // result at zero.
                        if (!decimal.TryParse(balanceResponse.Balance, out result))
                        {
                            decimal.TryParse(balanceResponse.Balance.Replace('.', ','), out result);
                        }

                        // These writes go to the shared checkin instance, so they also change what
                        // OnPaymentAdded will read.
                        giftCardCheckin.CardNumber = cardNumber;
                        giftCardCheckin.GenCode = genCode;
                        giftCardCheckin.TransactionNumber = transactionNumber;
                        giftCardCheckin.Balance = result;
                        // AddOrUpdate replaces any earlier checkin for this order, so the latest
                        // scan is the one Pay uses.
                        _giftCardCache.AddOrUpdate(orderId, giftCardCheckin);
                        // The notification shows the balance string as the API returned it, not
                        // the parsed value.
                        PluginContext.Operations.AddNotificationMessage("Gift Card №" + cardNumber + " balance: " + balanceResponse.Balance + " AED", "Solvimex.GiftCard", TimeSpan.FromSeconds(10));
                    }
                }

            }
            catch (PaymentActionFailedException ex)
            {
                // The failure is rethrown as a new exception that carries only the message.
                throw new PaymentActionFailedException(ex.Message);
            }
            #endregion

        }


        public void Dispose()
        {
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            throw new NotSupportedException();
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            throw new NotSupportedException();
        }


        //Добавляем платеж сразу на заказ
        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                // The new sum is the smaller of the card balance and the order total. For example,
                // a balance of 80 against a total of 120 gives 80, and a balance of 200 gives 120.
                var orderBalance = giftCardCheckin.Balance;
                decimal newSum = orderBalance > order.ResultSum ? order.ResultSum : orderBalance;

                IEditSession editSession = operationService.CreateEditSession();

                PluginContext.Log.Info("An attempt to apply payment for goods with bonuses.");
                // The sum change stays in the edit session and reaches the order only through
                // SubmitChanges below.
                editSession.ChangePaymentItemSum(0, 0, newSum, paymentItem, order);

                operationService.SubmitChanges(GetCredentials(operationService), editSession);
            }
            catch (Exception e)
            {
                // Any failure is only logged, so the payment item keeps the sum it was added with.
                PluginContext.Log.Error(e.Message);
            }

        }

        /// <summary>
        /// Gets the credentials that OnPaymentAdded passes to SubmitChanges, by authenticating
        /// through the given operation service with a PIN.
        /// </summary>
        public static ICredentials GetCredentials(IOperationService service) => service.AuthenticateByPin("<PIN>");

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            throw new NotSupportedException();
        }


        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            #region Оплата
            // Set only when redemption succeeded but the user declined to retry the confirmation.
            // The catch block then writes a reconciliation record built from the checkin.
            bool confirmationDeclined = false;
            // Held outside the try so the catch block can record it; it stays empty when no
            // redemption succeeded.
            string referenceNumber = "";

            // The checkin comes from CollectData. Without it there is no card number, gencode or
            // transaction number to redeem against.
            if (!_giftCardCache.TryGetById(order.Id, out GiftCardCheckin checkin))
            {
                PluginContext.Log.Warn("Payment is not possible. The guest card is not attached to the order.");
                throw new PaymentActionFailedException(Resource.PayNotPoss ?? "");
            }

            try
            {
                bool retry = true;
                // Declared outside the loop so that a successful redemption survives a retry of
                // the confirmation.
                ApiRedemptionResponse apiRedemptionResponse = null;
                while (retry)
                {
                    retry = false;

                    PluginContext.Log.Info("The process of order payment has started.");

                    // Amount becomes the sum of the payment item being paid; if none matches,
                    // it keeps its earlier value.
                    foreach (IPaymentItem item in order.Payments)
                    {
                        if (item.Id == paymentItem.Id) checkin.Amount = item.Sum;
                    }

                    PluginContext.Log.Info("Call Gift ApiRedemptionRequest.");
                    // The API is called only while there is no successful redemption yet. A failed
                    // one is sent again on retry, and a successful one is reused.
                    if (apiRedemptionResponse == null || !apiRedemptionResponse.IsSuccessful)
                        apiRedemptionResponse = GiftCardApiClient.ApiRedemptionRequest(checkin);
                    PluginContext.Log.Info($"End call.");

                    // A null balance in the response keeps the balance from the earlier check.
                    checkin.Balance = apiRedemptionResponse.Balance ?? checkin.Balance;

                    if (!apiRedemptionResponse.IsSuccessful)
                    {
                        if (apiRedemptionResponse.ErrorMessage != null)
                        {
                            viewManager.ShowErrorPopup($"{ apiRedemptionResponse.ErrorMessage.ToString() }" +
                                $"\nError Code: { apiRedemptionResponse.ErrorCode }");
                        }

                        retry = viewManager.ShowYesNoPopup("Gift Card service is unavailable", "Try again?");

                        if (!retry)
                        {
                            throw new PaymentActionFailedException("The user canceled the repetition of the script.");
                        }
                    }
                    else
                    {
                        // Confirmation is sent with the reference number of the successful
                        // redemption.
                        referenceNumber = apiRedemptionResponse.ReferenceNumber;

                        PluginContext.Log.Info("Call Gift ApiRedemptionRequest.");
                        ApiConfirmTransactionResponse confirmTransaction = GiftCardApiClient.ApiConfirmTransactionRequest(referenceNumber);
                        PluginContext.Log.Info($"End call.");

                        if (!confirmTransaction.IsSuccessful)
                        {
                            if (confirmTransaction.ErrorMessage != null)
                            {
                                viewManager.ShowErrorPopup($"{ confirmTransaction.ErrorMessage.ToString() }" +
                                    $"\nError Code: { confirmTransaction.ErrorCode }");
                            }

                            // A retry here repeats only the confirmation; the earlier
                            // successful redemption is kept.
                            retry = viewManager.ShowYesNoPopup("Gift Card service is unavailable", "Try again?");

                            if (!retry)
                            {
                                confirmationDeclined = true;
                                throw new PaymentActionFailedException("The user canceled the repetition of the script.");
                            }
                        }
                        else
                        {
                            // For example, with three records already cached the new one gets
                            // LineCount 4.
                            int number = _giftcardreconciliationCache.Items.Count + 1;

                            var reconciliationRecord = new ReconciliationRecord
                            {
                                Amount = apiRedemptionResponse.Amount,
                                Balance = confirmTransaction.Balance.ToString(),
                                CardNumber = apiRedemptionResponse.CardNumber,
                                CashierId = _giftCashierId,
                                Currency = "AED",
                                FinalStatus = "Y",
                                Gencode = checkin.GenCode,
                                HandlingFee = "0",
                                LineCount = number,
                                ReferenceNumber = referenceNumber,
                                TerminalId = _giftTerminalId,
                                TerminalTxNo = order.Number.ToString(),
                                TransactionNumber = checkin.TransactionNumber,
                                TransactionType = "P"
                            };

                            // AddOrUpdate keys the record by order id, so a second record for the
                            // same order replaces the first.
                            _giftcardreconciliationCache.AddOrUpdate(order.Id, reconciliationRecord);
                            PluginContext.Log.Info("Order added to Gift Card Cache: " + JsonConvert.SerializeObject(reconciliationRecord));
                            // Removing the checkin means a later Pay for this order fails at the
                            // cache lookup until the card is scanned again.
                            _giftCardCache.Delete(order.Id);

                            //Распечатка Cheque
                            ChequeHelper.PrintCheque(reconciliationRecord, apiRedemptionResponse.ExpireDate);
                        }
                    }
                }

            }
            catch (PaymentActionFailedException ex)
            {
                // A reversal is sent for every declined retry, after a failed redemption as well
                // as after a failed confirmation. It carries a transaction number freshly built
                // from the order number and current time. Exceptions of other types are not caught
                // here, so they skip the reversal and leave the checkin cached.
                PluginContext.Log.Info("Call Gift ApiReversalRequest.");
                GiftCardApiClient.ApiReversalRequest(checkin, $"{ order.Number }{ DateTime.Now.ToString("yyMMddHHmm") }");
                PluginContext.Log.Info($"End call.");

                if (confirmationDeclined)
                {
                    // Unlike the success path, this record takes the amount, balance and card
                    // number from the cached checkin.
                    int number = _giftcardreconciliationCache.Items.Count + 1;

                    var reconciliationRecord = new ReconciliationRecord
                    {
                        Amount = checkin.Amount.ToString(),
                        Balance = checkin.Balance.ToString(),
                        CardNumber = checkin.CardNumber,
                        CashierId = _giftCashierId,
                        Currency = "AED",
                        FinalStatus = "Y",
                        Gencode = checkin.GenCode,
                        HandlingFee = "0",
                        LineCount = number,
                        ReferenceNumber = referenceNumber,
                        TerminalId = _giftTerminalId,
                        TerminalTxNo = order.Number.ToString(),
                        TransactionNumber = checkin.TransactionNumber,
                        TransactionType = "P"
                    };

                    _giftcardreconciliationCache.AddOrUpdate(order.Id, reconciliationRecord);
                    PluginContext.Log.Info("Order added to Gift Card Cache: " + JsonConvert.SerializeObject(reconciliationRecord));
                }

                // The checkin is removed on every declined path, so paying again needs a new card
                // scan.
                _giftCardCache.Delete(order.Id);
                // A new exception with the same message fails the payment in the front.
                throw new PaymentActionFailedException(ex.Message);
            }
            #endregion
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            throw new NotSupportedException();
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {

        }

        /// <summary>
        /// A null lease makes this remoted object live as long as its application domain, so it is
        /// not collected while the front still calls it.
        /// </summary>
        public override object InitializeLifetimeService() => null;

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {

        }
    }
}
