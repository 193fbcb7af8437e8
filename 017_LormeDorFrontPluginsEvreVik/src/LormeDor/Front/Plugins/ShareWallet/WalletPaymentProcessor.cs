/*
 * Handles "Share Wallet" payments. CollectData stores the order total, and OnPaymentAdded writes
 * that total onto the new payment item. Pay sends a pay request to the wallet service, then polls
 * the transaction status until it reaches a success code, a failure code or the cashier gives up.
 * When Pay fails it sends a cancel request and always ends in PaymentActionFailedException. Silent
 * payment is offered only for orders whose origin name contains "SST", and refunds are refused.
 * The stored total is instance state, so CollectData must run before OnPaymentAdded on the same
 * instance.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using System;
using System.Linq;
using WebApiClient = LormeDor.Front.Plugins.EvreVik.WebApiClient;
using Properties = LormeDor.Front.Plugins.EvreVik.Properties;

namespace LormeDor.Front.Plugins.ShareWallet
{
    /// <summary>
    /// Shared wallet payment processor
    /// </summary>
    public class WalletPaymentProcessor : MarshalByRefObject, IPaymentProcessor, IDisposable
    {
        public string PaymentSystemKey { get; } = "Share Wallet";
        public string PaymentSystemName { get; } = "Share Wallet Api";

        /// <summary>
        /// Set by CollectData and read by OnPaymentAdded; it stays zero until CollectData has run.
        /// </summary>
        private decimal _amount;

        public WalletPaymentProcessor()
        {
            PluginContext.Log.Info("Initialization Share Wallet Payment Processor");
        }


        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            var order = orderId.HasValue ? PluginContext.Operations.TryGetOrderById(orderId.Value) : null;
            // Returns false when orderId is null, when the order is not found or when it has no
            // origin name. The "SST" match is case-sensitive and may occur anywhere in the name.
            return order != null && order.OriginName != null && order.OriginName.Contains("SST");
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier,
            IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context)
        {
            var order = PluginContext.Operations.GetOrderById(orderId);
            // Takes the whole order's result sum, not a remaining balance, so the payment item is
            // later set to the full total.
            _amount = order.ResultSum;
        }


        public void Dispose()
        {
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                var session = operationService.CreateEditSession();
                session.ChangePaymentItemSum(decimal.Zero, decimal.Zero, _amount, paymentItem, order);
                // The change is signed with credentials from GetCredentials, not with the cashier
                // passed in. Any error is only logged, and the payment item then keeps its
                // original sum.
                operationService.SubmitChanges(GetCredentials(operationService), session);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message);
            }

        }



        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            return false;
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Amounts go to the service multiplied by 100; for example, 12.50 is sent as 1250. A
            // null sum stays null after multiplying.
            const int decimalOffset = 100;
            decimal? sumAnnulled = null;
            // Takes the sum of the payment item being paid; if none match,
            // the sum stays null and so does the scaled amount.
            foreach (var payment in order.Payments)
            {
                if (payment.Id == paymentItem.Id)
                {
                    sumAnnulled = payment.Sum;
                }
            }
            var orderInfo = new WebApiClient.Dto.OrderCopy()
            {
                Id = order.Id,
                OpenTime = order.OpenTime,
                Number = order.Number,
            };
            // Set once the service has accepted the pay request. The catch-all handler below sends
            // a cancel request only when this is true.
            var payAccepted = false;


            try
            {
                var operation = "requestPay";
                var response = WebApiClient.SolvimexApiClient.ApiAuthPayCancelRequest(operation, orderInfo,
                    sumAnnulled * decimalOffset, true, null) as DTO.AuthPayCancelResponse;

                if (response == null)
                    throw new PaymentActionFailedException("Payment transaction error.");

                PluginContext.Log.Info(response.responseMessage);

                // The check is case-insensitive and looks for "success" anywhere in the message. A
                // null message throws a NullReferenceException, which the catch-all handler treats
                // as not accepted.
                if (!response.responseMessage.ToLower().Contains("success"))
                    throw new PaymentActionFailedException("Payment transaction error.");

                payAccepted = true;
                PluginContext.Log.Info($"Timeout between requests for transaction status = {Properties.Settings.Default.CheckStatusTimeoutSeconds} sec.");

                var counter = 0; // Number of unsuccessful checks
                var maxAttempt = 20; // Number of attempts to check the transaction status
                var isSuccess = false; // Is the transaction successful?
                var firstTime = true; // Flag for the first run of the transition state

                // Polling loop. With 20 useless replies in a row, the cashier is asked whether to
                // keep checking. The first transition reply resets the count and lowers the limit
                // to 9, so, for example, 5 useless replies followed by transition replies lead to
                // a prompt after 9 more counted polls.
                do
                {

                    var response1 = WebApiClient.SolvimexApiClient.WebhookApiRequest(orderInfo);

                    if (response1 == null)
                    {
                        PluginContext.Log.Info("Useless response");
                        counter++;

                        // Waits between polls for the configured timeout value.
                        System.Threading.Thread.Sleep(Properties.Settings.Default.CheckStatusTimeoutSeconds);
                    }
                    else if (!response1.response_code.HasValue)
                    {
                        PluginContext.Log.Info("Useless response");
                        counter++;
                        System.Threading.Thread.Sleep(Properties.Settings.Default.CheckStatusTimeoutSeconds);
                    }
                    else if (WebApiClient.ResponseCode.SUCCESS_STATES.Contains((WebApiClient.ResponseCode.WalletResponseCode)response1.response_code))
                    {
                        // A success code does not touch the counter, so the check below continues
                        // to the loop condition, which then ends the loop.
                        isSuccess = true;
                    }
                    else if (WebApiClient.ResponseCode.TRANSITION_STATES.Contains((WebApiClient.ResponseCode.WalletResponseCode)response1.response_code))
                    {
                        if (firstTime)
                        {
                            // Applied only on the first transition reply; later transition replies
                            // only count and wait.
                            maxAttempt = 9;
                            counter = 0;
                            viewManager.ChangeProgressBarMessage("Payment Loading.");
                            firstTime = false;
                            PluginContext.Log.Info("Server returned response code 001 - Processing");
                        }
                        counter++;
                        System.Threading.Thread.Sleep(Properties.Settings.Default.CheckStatusTimeoutSeconds);
                    }
                    else if (WebApiClient.ResponseCode.FAIL_STATES.Contains((WebApiClient.ResponseCode.WalletResponseCode)response1.response_code))
                    {
                        // A failure code ends polling at once. The handler below sends a cancel
                        // request and rethrows with this message.
                        throw new PaymentActionFailedException($"Response code {response1.response_code.ToString()} - {response1.response_message}");
                    }

                    else
                    {
                        PluginContext.Log.Warn("WTF?!");
                        counter++;
                        System.Threading.Thread.Sleep(Properties.Settings.Default.CheckStatusTimeoutSeconds);
                    }

                    // The counter is compared for equality, which works because every branch adds
                    // at most one and any reset sets it to zero.
                    if (counter != maxAttempt)
                        continue;

                    PluginContext.Log.Warn(
                        "Checking the status of the transaction did not give a valid result. You will be prompted to retry the check.");


                    var result1 = viewManager.ShowOkCancelPopup(
                        "Transactions status not success.",
                        "Want to check the transaction status again?");

                    if (result1)
                        counter = 0;
                    else
                    {
                        throw new PaymentActionFailedException("Transactions status not success.");
                    }
                } while (!isSuccess);
            }
            catch (PaymentActionFailedException ex)
            {
                // An exception thrown inside this handler, such as a failing cancel call, is not
                // caught by the sibling catch below and leaves Pay unchanged.
                var operation = "requestCancel";
                var response = WebApiClient.SolvimexApiClient.ApiAuthPayCancelRequest(operation, orderInfo,
                    sumAnnulled * decimalOffset, false, null) as DTO.AuthPayCancelResponse;

                if (response == null || !response.responseMessage.ToLower().Contains("success"))
                {
                    throw new PaymentActionFailedException("SNAFU: failed transaction could not be cancelled.");
                }

                PluginContext.Log.Info(response.responseMessage);

                // Rethrown with the original message once the cancel has been confirmed.
                throw new PaymentActionFailedException(ex.Message);
            }
            catch (Exception ex)
            {
                // Handles every other exception, such as network errors or null references, after
                // logging it. A cancel is attempted only if the pay request had been accepted.
                PluginContext.Log.Error("Wallet payment exception", ex);
                if (payAccepted)
                {
                    DTO.AuthPayCancelResponse response = null;
                    try
                    {
                        response = WebApiClient.SolvimexApiClient.ApiAuthPayCancelRequest("requestCancel", orderInfo,
                            sumAnnulled * decimalOffset, false, null) as DTO.AuthPayCancelResponse;
                    }
                    catch (Exception cancelEx)
                    {
                        // A failing cancel call is logged and then reported through the null
                        // response as a failed cancellation.
                        PluginContext.Log.Error("Wallet cancel exception", cancelEx);
                    }
                    if (response == null || response.responseMessage == null || !response.responseMessage.ToLower().Contains("success"))
                        throw new PaymentActionFailedException("SNAFU: failed transaction could not be cancelled.");
                    PluginContext.Log.Info(response.responseMessage);
                }
                // Every path through this handler ends with a PaymentActionFailedException, so the
                // caller sees the payment as failed.
                throw new PaymentActionFailedException("Transaction error");
            }
        }




        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Refunds always fail with this message, whatever the amount or order.
            throw new PaymentActionFailedException("Refunds aren't available for this payment type");
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
        }

        public static ICredentials GetCredentials(IOperationService service)
        {
            var pin = "YOUR_PIN";
            // Authenticates with a fixed PIN. OnPaymentAdded uses the result to submit its edit
            // session.
            return service.AuthenticateByPin(pin);
        }

        public override object InitializeLifetimeService()
        {
            // A null lease keeps the remoting object alive for as long as the host references it.
            return null;
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IPaymentDataContext context)
        {
        }
    }
}
