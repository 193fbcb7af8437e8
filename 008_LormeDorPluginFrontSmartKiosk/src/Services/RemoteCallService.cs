/*
 * Forwards kiosk requests to other front plugins through the host's external-operation calls.
 * FillRegistry reads the operations that other plugins publish and records, for each known command
 * name, the plugin names that offer it. The Has* properties and every call method read that shared
 * dictionary, so FillRegistry has to run first. Each call method picks a handler plugin, packs its
 * arguments into an RpcRequest, serializes it with Helper and invokes the plugin under module id
 * 0. It then decodes the UTF-8 JSON reply and either maps its Params to a typed result or raises
 * JsonRpcException 3301 on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AustinHarris.JsonRpc;
using LormeDor.Binaries.ExternalOperations.RPC;
using LormeDor.Front.Plugin.SmartKiosk.Socket;
using LormeDor.Plugin.Front.SmartKiosk.DTO;
using LormeDor.Plugin.Front.SmartKiosk.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace LormeDor.Plugin.Front.SmartKiosk.Services
{
    /// <summary>
    /// Holds no instance state: the registry lives in static fields, so every caller in the process
    /// sees the same handlers.
    /// </summary>
    internal static class RemoteCallService
    {
        /// <summary>
        /// Each flag becomes true once FillRegistry has seen at least one plugin publish that
        /// command; before then all of them are false. No flag exists for cancelPayment.
        /// </summary>
        public static bool HasForeignIdentification => externalServices.ContainsKey(identifyOperation);
        public static bool HasForeignAuth => externalServices.ContainsKey(holdAuthOperation);
        public static bool HasForeignPayment => externalServices.ContainsKey(holdPaymentOperation);
        public static bool HasAdditionalPrint => externalServices.ContainsKey(additionallPrintOperation);
        public static bool HasCalculateAndHold => externalServices.ContainsKey(calculateAndHoldMoney);
        public static bool HasCheckin => externalServices.ContainsKey(checkin);
        public static bool HasCalculate => externalServices.ContainsKey(calculate);
        public static bool HasChangeOrderExternalNumber => externalServices.ContainsKey(changeOrderExternalNumber);

        /// <summary>
        /// The only plugin name that ChangeOrderExternalNumberExternal sends to, compared ignoring
        /// case.
        /// </summary>
        private static readonly string additionalPluginName = "GET_KIOSK_ADDITIONAL";

        /// <summary>
        /// Command names serve both as dictionary keys and as the operation name passed to
        /// CallExternalOperation; FillRegistry matches them case-sensitively through List.Contains.
        /// </summary>
        private static readonly string identifyOperation = "identifyGuest";
        private static readonly string holdPaymentOperation = "holdPayment";
        private static readonly string cancelPaymentOperation = "cancelPayment";
        private static readonly string holdAuthOperation = "holdAuth";
        private static readonly string additionallPrintOperation = "GetOrderAdditionalPrintInfoExternal";
        private static readonly string calculateAndHoldMoney = "calculateAndHoldMoney";
        private static readonly string calculate = "calculate";
        private static readonly string checkin = "checkin";
        private static readonly string changeOrderExternalNumber = "changeOrderExternalNumber";

        /// <summary>
        /// Maps a command name to the names of the plugins that offer it, in the order the host
        /// reported them; only commands from externalCommands ever get a key.
        /// </summary>
        private static readonly Dictionary<string, List<string>> externalServices = new Dictionary<string, List<string>>();

        /// <summary>
        /// Allow-list of command names, built inside FillRegistry and null until then.
        /// </summary>
        private static List<string> externalCommands;
        /// <summary>
        /// Module id passed as the first argument of every CallExternalOperation call here.
        /// </summary>
        private const int externelPluginModulId = 0;

        /// <summary>
        /// Must run before any Has* property or call method gives a meaningful answer. Calling it
        /// again appends the same plugin names a second time, so GetAdditionalPrintInfo would then
        /// call each plugin twice.
        /// </summary>
        public static void FillRegistry()
        {
            var externalOperations = PluginContext.Operations.GetExternalOperations();
            externalCommands = new List<string>
            {
                additionallPrintOperation,
                identifyOperation,
                holdPaymentOperation,
                holdAuthOperation,
                cancelPaymentOperation,
                calculateAndHoldMoney,
                calculate,
                checkin,
                changeOrderExternalNumber
            };

            // Each published operation arrives as a (pluginId, pluginName, command) tuple.
            // Commands outside the allow-list are ignored, and the later calls reach the handler
            // by plugin name, not by id.
            foreach (var (pluginId, pluginName, command) in externalOperations)
                if (externalCommands.Contains(command))
                {
                    // The list is created on the first plugin seen for a command, so a key exists
                    // only with at least one name in it.
                    if (!externalServices.ContainsKey(command))
                        externalServices[command] = new List<string>();

                    externalServices[command].Add(pluginName);
                    PluginContext.Log.Info($"Adding external processor for {command} from {pluginName}[{pluginId}].");
                }
        }
        /// <summary>
        /// Sends an order's new external number to the GET_KIOSK_ADDITIONAL plugin only, and
        /// reports failures to the log rather than to the caller.
        /// </summary>
        public static void ChangeOrderExternalNumberExternal(System.Guid orderId, string newOrderExternalNumber)
        {
            // Indexed without a ContainsKey check, so if no plugin published
            // changeOrderExternalNumber this throws KeyNotFoundException before the try and the
            // exception reaches the caller. If plugins exist but none has that name, handlerPlugin
            // is null.
            var handlerPlugin = externalServices[changeOrderExternalNumber].FirstOrDefault(h =>
                       h.Equals(additionalPluginName, StringComparison.OrdinalIgnoreCase));
            try
            {
                PluginContext.Log.Info("Calling " + handlerPlugin + " for " + changeOrderExternalNumber);

                var request = new RpcRequest
                {
                    Params = new Dictionary<string, object>()
                    {
                        ["orderId"] = orderId,
                        ["extOrderNumber"] = newOrderExternalNumber
                    }
                };
                var serializedRequest = Helper.RequestToByteArray(request);

                var result = PluginContext.Operations.CallExternalOperation(
                    externelPluginModulId,
                    handlerPlugin,
                     changeOrderExternalNumber,
                    serializedRequest);

                // Unlike the other methods here, the reply is decoded by
                // Helper.ByteArrayToResponse instead of by JsonConvert directly.
                var response = Helper.ByteArrayToResponse(result);
                if (!response.Success)
                {
                    PluginContext.Log.Error(
                        "Couldn`t call external operation " + handlerPlugin + " " + changeOrderExternalNumber,
                        response.Exception);
                    // A failed reply ends the method without an exception, so the caller gets no
                    // signal beyond the log entry.
                    return;
                }
                PluginContext.Log.Info("External operation " + handlerPlugin + " " + changeOrderExternalNumber + " success");
            }
            catch (Exception exception)
            {
                // Any exception, whether from serialization, the host call or decoding, is logged
                // and swallowed.
                PluginContext.Log.Error("Couldn`t call external operation " + handlerPlugin + " " + changeOrderExternalNumber
                                                    , exception);
            }
        }

        /// <summary>
        ///     Call identifyGuest operation in external plugins
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="identifierType"></param>
        /// <returns></returns>
        public static GuestIdentificationResult IdentifyGuestExternal(string identifier, string identifierType)
        {
            // Every path through the loop body returns or throws, so only the first registered
            // plugin is ever called, and the trailing null is reached only when the list is empty.
            // Indexing without ContainsKey throws KeyNotFoundException when no plugin published
            // identifyGuest.
            foreach (var handlerPlugin in externalServices[identifyOperation])
            {
                PluginContext.Log.Info("Calling " + handlerPlugin + " for " + identifyOperation);
                try
                {
                    // The current JSON-RPC context value is unboxed as the session Guid. If it is
                    // missing or not a Guid, the cast throws and the general catch below reports
                    // it as error 3301.
                    var authSession = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
                    // A null session means the caller has not authorized. The -32604 error is
                    // raised inside the try but passes through the JsonRpcException catch
                    // unchanged.
                    if (authSession == null)
                        throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");

                    var request = new RpcRequest
                    {
                        Params = new Dictionary<string, object>()
                        {
                            ["identifier"] = identifier,
                            ["identifierType"] = identifierType
                        }
                    };
                    var serializedRequest = Helper.RequestToByteArray(request);

                    var result = PluginContext.Operations.CallExternalOperation(
                        externelPluginModulId,
                        handlerPlugin,
                         identifyOperation,
                        serializedRequest);
                    // The reply is UTF-8 JSON read into a shape with a Success flag, an Exception
                    // and Params.
                    var response =
                        JsonConvert.DeserializeObject<LormeDor.Plugin.Front.SmartKiosk.DTO.ExternalPluginExceptionResponse>(Encoding.UTF8.GetString(result));
                    if (!response.Success)
                    {
                        // If Success is false but Exception is null, reading Message throws here,
                        // and the general catch turns that into a 3301 error.
                        PluginContext.Log.Error("Couldn`t call external operation " + handlerPlugin + " " + identifyOperation + " \n" + response.Exception.Message);
                        throw new JsonRpcException(3301, "Couldn`t call external operation " + handlerPlugin + " " + identifyOperation,
                            response.Exception.Message);
                    }

                    // Params is written back to JSON and parsed again as
                    // GuestIdentificationResult, which maps whatever object the first parse
                    // produced onto the typed result by matching property names.
                    return JsonConvert.DeserializeObject<GuestIdentificationResult>(
                        JsonConvert.SerializeObject(response.Params));
                }
                catch (JsonRpcException ex)
                {
                    // rethrow
                    throw ex;
                }
                catch (Exception ex)
                {
                    // Errors other than JsonRpcException are logged and wrapped, so the RPC caller
                    // sees code 3301 with the original message as data.
                    PluginContext.Log.Error("Couldn`t call external operation " + handlerPlugin + " " + identifyOperation,
                        ex);
                    throw new JsonRpcException(3301, "Couldn`t call external operation " + handlerPlugin + " " + identifyOperation,
                        ex.Message);
                }
            }

            return null;
        }

        /// <summary>
        /// Routes to the plugin whose registered name equals paymentSystemKey ignoring case; for
        /// example, the key "abc" selects a plugin named "ABC". Returns null with a warning when
        /// none matches, and throws JsonRpcException on any failure after a match.
        /// </summary>
        internal static AuthHoldResult HoldAuthExternal(string extPaymentId,
            string paymentSystemKey,
            string extPaymentPass,
            string orderId)
        {
            // ContainsKey guards the lookup here, so a command no plugin published yields null
            // instead of an exception.
            var holdAuthPluginName = externalServices.ContainsKey(holdAuthOperation) ?
                externalServices[holdAuthOperation].FirstOrDefault(h =>
                        h.Equals(paymentSystemKey, StringComparison.OrdinalIgnoreCase)) : null;

            // A name that is empty or only whitespace is treated the same as no match.
            if (!string.IsNullOrWhiteSpace(holdAuthPluginName))
            {
                try
                {
                    PluginContext.Log.Info("Calling " + holdAuthPluginName + " for " + holdAuthOperation);
                    // Authorization is checked before anything is built or sent, so an
                    // unauthorized caller never reaches the payment plugin.
                    var authSession = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
                    if (authSession == null)
                        throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");

                    var request = new RpcRequest
                    {
                        Params = new Dictionary<string, object>()
                        {
                            ["extPaymentId"] = extPaymentId,
                            ["extPaymentPass"] = extPaymentPass,
                            ["paymentSystemKey"] = paymentSystemKey,
                            ["orderId"] = orderId
                        }
                    };
                    var serializedRequest = Helper.RequestToByteArray(request);
                    var result = PluginContext.Operations.CallExternalOperation(
                        externelPluginModulId,
                        holdAuthPluginName,
                         holdAuthOperation,
                        serializedRequest);

                    var response =
                        JsonConvert.DeserializeObject<ExternalPluginExceptionResponse>(
                            Encoding.UTF8.GetString(result));
                    if (!response.Success)
                    {
                        // The whole Exception object is serialized into the log and passed as the
                        // error data, not just its message.
                        PluginContext.Log.Error("Couldn`t call external operation " + holdAuthPluginName + " " + holdAuthOperation + "\n" + JsonConvert.SerializeObject(response.Exception));
                        throw new JsonRpcException(3301,
                            "Couldn`t call external operation " + holdAuthPluginName + " " + holdAuthOperation, response.Exception);
                    }

                    // The JSON round trip converts the loosely typed Params into AuthHoldResult by
                    // property names.
                    return JsonConvert.DeserializeObject<AuthHoldResult>(JsonConvert.SerializeObject(response.Params));
                }
                catch (JsonRpcException ex)
                {
                    // rethrow
                    throw ex;
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error("Couldn`t call external operation " + holdAuthPluginName + " " + holdAuthOperation,
                        ex);
                    // Here only the exception's message goes into the error data.
                    throw new JsonRpcException(3301, "Couldn`t call external operation " + holdAuthPluginName + " " + holdAuthOperation,
                        ex.Message);
                }
            }

            // Reached when no plugin name matches paymentSystemKey, including when no plugin
            // published holdAuth at all.
            PluginContext.Log.Warn(
                "No handler with key " + paymentSystemKey + " found for " + holdAuthOperation + " function.");
            return null;
        }

        /// <summary>
        ///     Calls holdPayment operation in external plugins
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="orderId"></param>
        /// <param name="paymentSystemKey"></param>
        /// <param name="walletId"></param>
        /// <returns></returns>
        public static PaymentHoldResult HoldPaymentExternal(string customerId, string orderId, string paymentSystemKey,
            string walletId, int paymentSum, string userSession)
        {
            // Handler selection works as in HoldAuthExternal: the plugin name must equal
            // paymentSystemKey ignoring case, otherwise the result is null.
            var holdPaymentPluginName = externalServices.ContainsKey(holdPaymentOperation) ?
                externalServices[holdPaymentOperation].FirstOrDefault(h =>
                        h.Equals(paymentSystemKey, StringComparison.OrdinalIgnoreCase)) : null;
            if (!string.IsNullOrWhiteSpace(holdPaymentPluginName))
            {
                PluginContext.Log.Info("Calling " +holdPaymentPluginName + " for " + holdPaymentOperation);
                try
                {
                    var authSession = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
                    if (authSession == null)
                        throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");

                    // paymentSum is sent as the given int with no scaling or conversion here,
                    // together with the wallet and user session strings.
                    var request = new RpcRequest
                    {
                        Params = new Dictionary<string, object>()
                        {
                            ["customerId"] = customerId,
                            ["orderId"] = orderId,
                            ["paymentSum"] = paymentSum,
                            ["walletId"] = walletId,
                            ["userSession"] = userSession,
                            ["paymentSystemKey"] = paymentSystemKey
                        }
                    };
                    var serializedRequest = Helper.RequestToByteArray(request);
                    var result = PluginContext.Operations.CallExternalOperation(
                        externelPluginModulId,
                        holdPaymentPluginName,
                        holdPaymentOperation,
                        serializedRequest);
                    var response = JsonConvert.DeserializeObject<ExternalPluginExceptionResponse>(Encoding.UTF8.GetString(result));
                    if (!response.Success)
                    {
                        PluginContext.Log.Error("Couldn`t call external operation " + holdPaymentPluginName + " " + holdPaymentOperation + " \n" + response.Exception.Message);
                        throw new JsonRpcException(3301,
                            "Couldn`t call external operation " + holdPaymentPluginName + " " + holdPaymentOperation, response.Exception);
                    }

                    return JsonConvert.DeserializeObject<PaymentHoldResult>(
                        JsonConvert.SerializeObject(response.Params));
                }
                catch (JsonRpcException ex)
                {
                    // rethrow
                    throw ex;
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error("Couldn`t call external operation " + holdPaymentPluginName + " " + holdPaymentOperation,
                        ex);
                    // Unlike HoldAuthExternal, the full exception rather than its message becomes
                    // the error data.
                    throw new JsonRpcException(3301, "Couldn`t call external operation " + holdPaymentPluginName + " " + holdPaymentOperation,
                        ex);
                }
            }

            PluginContext.Log.Warn(
                "No handler with key " + paymentSystemKey + " found for " + holdPaymentOperation + " function.");
            // Callers must handle null, which means no matching payment plugin rather than a
            // failed hold.
            return null;
        }

        /// <summary>
        ///     Calls cancelPayment operation in external plugins
        /// </summary>
        /// <param name="paymentSystemKey"></param>
        /// <param name="holdPaymentResponse"></param>
        /// <returns></returns>
        public static string CancelPaymentExternal(string paymentSystemKey, string holdPaymentResponse, bool isRPCRequest = true)
        {
            // Same case-insensitive match of paymentSystemKey against registered plugin names as
            // the hold methods.
            string cancelPaymentPluginName = null;
            cancelPaymentPluginName = externalServices.ContainsKey(cancelPaymentOperation) ?
                externalServices[cancelPaymentOperation].FirstOrDefault(h =>
                        h.Equals(paymentSystemKey, StringComparison.OrdinalIgnoreCase)) : null;
            // A missing handler is an error here, unlike the hold and calculate methods, which
            // return null.
            if (string.IsNullOrWhiteSpace(cancelPaymentPluginName))
            {
                PluginContext.Log.Warn(
                    "No handler with key " + paymentSystemKey + " found for " + cancelPaymentOperation + " function.");
                throw new JsonRpcException(3301, "Could not cancel external payment",
                    "No external payment system with key " + paymentSystemKey + " found");
            }

            PluginContext.Log.Info("Calling " + cancelPaymentPluginName + " for " + cancelPaymentOperation);
            try
            {
                // Passing false skips the session check, so the method can be used from code that
                // is not serving a JSON-RPC call and has no context to read.
                if (isRPCRequest)
                {
                    var authSession = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
                    if (authSession == null)
                        throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
                }
                // Only the stored hold reply is sent, so the handler gets nothing else to identify
                // the payment by.
                var request = new RpcRequest
                {
                    Params = new Dictionary<string, object>()
                    {
                        ["holdPaymentResponse"] = holdPaymentResponse
                    }
                };
                var serializedRequest = Helper.RequestToByteArray(request);
                var result = PluginContext.Operations.CallExternalOperation(
                    externelPluginModulId,
                    cancelPaymentPluginName,
                    cancelPaymentOperation,
                    serializedRequest);

                var response = JsonConvert.DeserializeObject<ExternalPluginExceptionResponse>(Encoding.UTF8.GetString(result));
                if (!response.Success)
                {
                    PluginContext.Log.Error($"Couldn`t call external operation {cancelPaymentPluginName} {cancelPaymentOperation} \n{response.Exception}");
                    throw new JsonRpcException(3301,
                        "Could not cancel external payment", response.Exception.Message);
                }

                // A fixed "OK" is the only success value; every failure leaves by exception.
                return "OK";
            }
            catch (JsonRpcException ex)
            {
                // rethrow
                throw ex;
            }
            catch (Exception ex)
            {
                // General failures are wrapped without a log entry, with only the message as data.
                throw new JsonRpcException(3301, "Could not cancel external payment",
                    ex.Message);
            }
        }

        /// <summary>
        ///     Calls calculate operation in external plugins
        /// </summary>
        /// <param name="paymentSystemKey"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public static CalculateResult CalculateExternal(string paymentSystemKey, Guid orderId)
        {
            // No authorization check is made here, unlike in the identify, hold and cancel calls;
            // the handler is chosen by matching paymentSystemKey ignoring case.
            string calculatePaymentPluginName = null;
            calculatePaymentPluginName = externalServices.ContainsKey(calculate) ?
                externalServices[calculate].FirstOrDefault(h =>
                        h.Equals(paymentSystemKey, StringComparison.OrdinalIgnoreCase)) : null;
            if (string.IsNullOrWhiteSpace(calculatePaymentPluginName))
            {
                PluginContext.Log.Warn(
                    "No handler with key " + paymentSystemKey + " found for " + calculate + " function.");
                // Null means no matching plugin; a failed call throws instead.
                return null;
            }

            PluginContext.Log.Info("Calling " + calculatePaymentPluginName + " for " + calculate);
            try
            {
                var request = new RpcRequest
                {
                    Params = new Dictionary<string, object>()
                    {
                        ["orderId"] = orderId,
                    }
                };
                var serializedRequest = Helper.RequestToByteArray(request);
                var result = PluginContext.Operations.CallExternalOperation(
                    externelPluginModulId,
                    calculatePaymentPluginName,
                    calculate,
                    serializedRequest);
                var response =
                       JsonConvert.DeserializeObject<ExternalPluginExceptionResponse>(Encoding.UTF8.GetString(result));
                if (!response.Success)
                {
                    PluginContext.Log.Error("Error response of call external operation " + calculatePaymentPluginName + " " + calculate + "+ \n" + response.Exception.Message);
                    throw new JsonRpcException(3301,
                        "Couldn`t call external operation " + calculatePaymentPluginName + " " + calculate, response.Exception);
                }

                return JsonConvert.DeserializeObject<CalculateResult>(
                           JsonConvert.SerializeObject(response.Params));
            }
            catch (JsonRpcException ex)
            {
                // rethrow
                throw ex;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Couldn`t call external operation " + calculatePaymentPluginName + " " + calculate,
                    ex);
                throw new JsonRpcException(3301, "Couldn`t call external operation " + calculatePaymentPluginName + " " + calculate,
                    ex);
            }
        }

        /// <summary>
        ///     Calls checkin operation in external plugins
        /// </summary>
        /// <param name="paymentSystemKey"></param>
        /// <param name="orderId"></param>
        /// <param name="customerId"></param>
        /// <param name="phone"></param>
        /// <param name="isDeliveryOrder"></param>
        /// <returns></returns>
        public static CheckinResult CheckinExternal(string paymentSystemKey, Guid orderId, Guid customerId, string phone, bool isDeliveryOrder)
        {
            // Same handler selection as CalculateExternal, keyed by the checkin command, also
            // without an authorization check.
            string checkinPaymentPluginName = null;
            checkinPaymentPluginName = externalServices.ContainsKey(checkin) ?
                externalServices[checkin].FirstOrDefault(h =>
                        h.Equals(paymentSystemKey, StringComparison.OrdinalIgnoreCase)) : null;
            if (string.IsNullOrWhiteSpace(checkinPaymentPluginName))
            {
                PluginContext.Log.Warn(
                    "No handler with key " + paymentSystemKey + " found for " + checkin + " function.");
                return null;
            }

            PluginContext.Log.Info("Calling " + checkinPaymentPluginName + " for " + checkin);
            try
            {
                // Both Guids and the delivery flag go in as typed values next to the phone string;
                // Helper.RequestToByteArray decides how they are written.
                var request = new RpcRequest
                {
                    Params = new Dictionary<string, object>()
                    {
                        ["orderId"] = orderId,
                        ["customerId"] = customerId,
                        ["phone"] = phone,
                        ["isDeliveryOrder"] = isDeliveryOrder,
                    }
                };
                var serializedRequest = Helper.RequestToByteArray(request);
                var result = PluginContext.Operations.CallExternalOperation(
                    externelPluginModulId,
                    checkinPaymentPluginName,
                    checkin,
                    serializedRequest);
                var response =
                       JsonConvert.DeserializeObject<ExternalPluginExceptionResponse>(Encoding.UTF8.GetString(result));
                if (!response.Success)
                {
                    PluginContext.Log.Error("Error response of call external operation " + checkinPaymentPluginName + " " + checkin + " \n " + response.Exception.Message);
                    throw new JsonRpcException(3301,
                        "Couldn`t call external operation " + checkinPaymentPluginName + " " + checkin, response.Exception);
                }

                return JsonConvert.DeserializeObject<CheckinResult>(
                           JsonConvert.SerializeObject(response.Params));
            }
            catch (JsonRpcException ex)
            {
                // rethrow
                throw ex;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Couldn`t call external operation " + checkinPaymentPluginName + " " + checkin,
                    ex);
                throw new JsonRpcException(3301, "Couldn`t call external operation " + checkinPaymentPluginName + " " + checkin,
                    ex);
            }
        }

        /// <summary>
        /// Calls calculateAndHold operation in external plugins
        /// </summary>
        /// <param name="paymentSystemKey"></param>
        /// <param name="orderId"></param>
        /// <param name="holdTransactionId"></param>
        /// <param name="maxSum"></param>
        /// <returns></returns>
        public static CalculateAndHoldResult CalculateAndHoldExternal(string paymentSystemKey, Guid orderId, string holdTransactionId = null, int? maxSum = null)
        {
            // Same handler selection and null-on-no-match rule as CalculateExternal, keyed by
            // calculateAndHoldMoney.
            string calculatePaymentPluginName = null;
            calculatePaymentPluginName = externalServices.ContainsKey(calculateAndHoldMoney) ?
                externalServices[calculateAndHoldMoney].FirstOrDefault(h =>
                        h.Equals(paymentSystemKey, StringComparison.OrdinalIgnoreCase)) : null;
            if (string.IsNullOrWhiteSpace(calculatePaymentPluginName))
            {
                PluginContext.Log.Warn(
                    "No handler with key " + paymentSystemKey + " found for " + calculateAndHoldMoney + " function.");
                return null;
            }

            PluginContext.Log.Info("Calling " + calculatePaymentPluginName + " for " + calculateAndHoldMoney);
            try
            {
                // Optional arguments left out by the caller are still sent, as null values under
                // holdTransactionId and maxSum.
                var request = new RpcRequest
                {
                    Params = new Dictionary<string, object>()
                    {
                        ["orderId"] = orderId,
                        ["holdTransactionId"] = holdTransactionId,
                        ["maxSum"] = maxSum
                    }
                };
                var serializedRequest = Helper.RequestToByteArray(request);
                var result = PluginContext.Operations.CallExternalOperation(
                    externelPluginModulId,
                    calculatePaymentPluginName,
                    calculateAndHoldMoney,
                    serializedRequest);

                var response = JsonConvert.DeserializeObject<ExternalPluginExceptionResponse>(Encoding.UTF8.GetString(result));

                if (!response.Success)
                {
                    PluginContext.Log.Error("Error response of call external operation " + calculatePaymentPluginName + " " + calculateAndHoldMoney + "\n " + response.Exception.Message);
                    throw new JsonRpcException(3301,
                        "Couldn`t call external operation " + calculatePaymentPluginName + " " + calculateAndHoldMoney, response.Exception);
                }
                return JsonConvert.DeserializeObject<CalculateAndHoldResult>(
                           JsonConvert.SerializeObject(response.Params));
            }
            catch (JsonRpcException ex)
            {
                // rethrow
                throw ex;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Couldn`t call external operation " + calculatePaymentPluginName + " " + calculateAndHoldMoney,
                    ex);
                throw new JsonRpcException(3301, "Couldn`t call external operation " + calculatePaymentPluginName + " " + calculateAndHoldMoney,
                    ex);
            }
        }

        /// <summary>
        /// Asks every plugin that published the print command for extra print data, in registry
        /// order, with no authorization check.
        /// </summary>
        public static List<object> GetAdditionalPrintInfo(Guid orderId)
        {
            var additionalPrintInfo = new List<object>();

            // Falls back to an empty list, so when no plugin is registered no call is made and an
            // empty result is returned.
            var handlerPlugins = externalServices.ContainsKey(additionallPrintOperation) ? externalServices[additionallPrintOperation] : new List<string>();
            foreach (var handlerPlugin in handlerPlugins)
            {
                PluginContext.Log.Info("Calling " + handlerPlugin + " for " + additionallPrintOperation);
                try
                {
                    var request = new RpcRequest
                    {
                        Params = new Dictionary<string, object>()
                        {
                            ["orderId"] = orderId
                        }
                    };
                    var serializedRequest = Helper.RequestToByteArray(request);
                    var result = PluginContext.Operations.CallExternalOperation(
                        externelPluginModulId,
                        handlerPlugin,
                        additionallPrintOperation,
                        serializedRequest);
                    var response = JsonConvert.DeserializeObject<ExternalPluginExceptionResponse>(Encoding.UTF8.GetString(result));
                    // A failure from any one plugin aborts the whole call, and entries already
                    // collected from earlier plugins are dropped.
                    if (!response.Success)
                    {
                        PluginContext.Log.Error("Couldn`t call external operation " + handlerPlugin + " " + additionallPrintOperation + " \n" + response.Exception.Message);
                        throw new JsonRpcException(3301,
                           "Couldn`t call external operation " + handlerPlugin + " " + additionallPrintOperation, response.Exception);
                    }

                    // Params is added as it is, without conversion to a typed result, so its shape
                    // is whatever the JSON parse produced.
                    object item = response.Params;
                    additionalPrintInfo.Add(item);
                }
                catch (JsonRpcException ex)
                {
                    // rethrow
                    throw ex;
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error("Couldn`t call external operation " + handlerPlugin + " " + additionallPrintOperation,
                        ex);
                    throw new JsonRpcException(3301, "Couldn`t call external operation " + handlerPlugin + " " + additionallPrintOperation,
                        ex);
                }
            }

            // One entry per registered plugin, in the same order as handlerPlugins.
            return additionalPrintInfo;
        }
    }
}
