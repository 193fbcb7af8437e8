/*
 * Forwards guest identification, authorization hold, payment hold, payment cancel and
 * additional-print requests to operations exposed by other plugins. FillRegistry must run first:
 * it reads the front's external operations and records, for each known operation name, the plugins
 * that provide it, and the Has* properties report on that registry. Most call methods check the
 * current JSON-RPC caller through RPCServer.CheckAuthorization, add terminal data from
 * ConfigStorage, serialize an RpcRequest with Helper and call the plugin's operation. The response
 * Params are then mapped onto a typed result through a JSON round trip. Identification and print
 * info try every registered plugin, while hold and cancel pick the one plugin whose name matches
 * paymentSystemKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AustinHarris.JsonRpc;
using Resto.Front.Api;
using LormeDor.Front.Helpers.ExternalOperations.RPC;
using LormeDor.Front.Plugins.JsonRPC.DTO;
using LormeDor.Front.Plugins.JsonRPC.Services;
using LormeDor.Front.Plugins.RPC.JSON.Socket;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.JsonRPC.Utils
{
    internal static class RemoteCallService
    {
        /// <summary>
        /// Operation names that must match the operation names other plugins register; FillRegistry
        /// ignores any operation not in this set.
        /// </summary>
        private static readonly string identifyOperation = "identifyGuest";
        private static readonly string holdPaymentOperation = "holdPayment";
        private static readonly string cancelPaymentOperation = "cancelPayment";
        private static readonly string holdAuthOperation = "holdAuth";
        private static readonly string additionallPrintOperation = "GetOrderAdditionalPrintInfoExternal";

        /// <summary>
        /// Set on each FillRegistry call and used only there as the filter of known operations.
        /// </summary>
        private static List<string> externalCommands;

        /// <summary>
        /// Maps an operation name to the names of plugins that expose it, in the order the front
        /// reported them; the hold and cancel methods match paymentSystemKey against these plugin
        /// names.
        /// </summary>
        private static readonly Dictionary<string, List<string>> externalServices = new Dictionary<string, List<string>>();

        /// <summary>
        /// True once FillRegistry has found at least one plugin offering identifyGuest;
        /// IdentifyGuestExternal needs this, because it indexes the registry without a key check.
        /// </summary>
        public static bool HasForeignIdentification => externalServices.ContainsKey(identifyOperation);

        public static bool HasForeignAuth => externalServices.ContainsKey(holdAuthOperation);

        public static bool HasForeignPayment => externalServices.ContainsKey(holdPaymentOperation);

        public static bool HasAdditionalPrint => externalServices.ContainsKey(additionallPrintOperation);

        /// <summary>
        /// Adds to externalServices without clearing it first.
        /// </summary>
        public static void FillRegistry()
        {
            //getting list of existing operations
            var operations = PluginContext.Operations.GetExternalOperations().GroupBy(o => o.pluginName, o => o.operationName).ToDictionary(g => g.Key, g => g.ToList());

            //list of known operations
            externalCommands = new List<string> { additionallPrintOperation, identifyOperation, holdPaymentOperation, holdAuthOperation, cancelPaymentOperation } ;

            foreach (var operation in operations)
            {
                foreach (var command in operation.Value)
                {
                    // Only operation names in externalCommands are registered.
                    if (externalCommands.Contains(command))
                    {
                        if (!externalServices.ContainsKey(command))
                        {
                            externalServices[command] = new List<string>();
                        }

                        // A plugin offering the same known operation twice is added twice, and the
                        // registry keeps both entries.
                        externalServices[command].Add(operation.Key);
                        PluginContext.Log.Info($"Adding external processor for {command} from {operation.Key}.");
                    }
                }
            }
        }

        /// <summary>
        /// Tries each identifyGuest plugin in registry order and returns the first successful
        /// result. Failures are logged and the next plugin is tried, and null comes back when every
        /// plugin fails. A missing registry entry throws KeyNotFoundException before the loop
        /// starts.
        /// </summary>
        public static GuestIdentificationResult IdentifyGuestExternal(string identifier, IdentifierType identifierType, string userSession)
        {
            foreach (var service in externalServices[identifyOperation])
            {
                PluginContext.Log.Info($"Calling {service} for {identifyOperation}");

                try
                {
                    // The value on the current JSON-RPC context is cast to Guid and checked. A
                    // null result means the caller is not authorized.
                    var authorizationStatus = RPCServer.CheckAuthorization((Guid) JsonRpcContext.Current().Value);

                    if (!authorizationStatus.HasValue)
                    {
                        // This exception is caught by the catch below, logged, and the loop moves
                        // on to the next plugin, so the caller sees null rather than an error.
                        throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
                    }

                    // A null config still yields a request, with terminalCode "DEFAULT" and sstId
                    // Guid.Empty.
                    var config = ConfigStorage.GetConfigById(authorizationStatus.Value);

                    //Сериализация запроса и вызов операции и также десериализация результата
                    byte[] data = Helper.RequestToByteArray(new RpcRequest
                    {
                        Params = new Dictionary<string, object>
                    {
                        { "identifier", identifier },
                        { "identifierType", identifierType },
                        { "userSession", userSession },
                        { "terminalCode", config?.Code ?? "DEFAULT"},
                        { "sstId", config?.Id ?? Guid.Empty},
                    }
                    });

                    // The plugin name and operation name select the target, and the serialized
                    // request travels as raw bytes.
                    var resultSource = PluginContext.Operations.CallExternalOperation(service, identifyOperation, data);
                    var response = Helper.ByteArrayToResponse(resultSource);

                    if (!response.Success)
                    {
                        // логирование
                        PluginContext.Log.Error($"Couldn`t call external operation {service} {identifyOperation}", response.Exception);
                        // An unsuccessful response moves on to the next plugin instead of
                        // returning.
                        continue;
                    }

                    // Params are round-tripped through JSON so that an untyped dictionary maps
                    // onto the result type by property name.
                    var identificationResult = JsonConvert.DeserializeObject<GuestIdentificationResult>(JsonConvert.SerializeObject(response.Params));
                    return identificationResult;

                }
                catch (Exception e)
                {
                    // логирование
                    PluginContext.Log.Error($"Couldn`t call external operation {service} {identifyOperation}", e);
                }
            }

            // Reached only when no plugin returned a successful response.
            return null;
        }

        /// <summary>
        /// Calls only the holdAuth plugin whose name equals paymentSystemKey, ignoring case. It
        /// returns null when there is no such plugin, when the call fails, or when authorization
        /// fails. For example, key "bonus" matches a plugin registered as "Bonus".
        /// </summary>
        internal static AuthHoldResult HoldAuthExternal(string extPaymentId, string paymentSystemKey, string extPaymentPass, string userSession)
        {
            var service = externalServices.ContainsKey(holdAuthOperation) ? externalServices[holdAuthOperation].FirstOrDefault(h => h.Equals(paymentSystemKey, StringComparison.OrdinalIgnoreCase)) : null;

            if (!string.IsNullOrWhiteSpace(service))
            {
                try
                {
                    PluginContext.Log.Info($"Calling {service} for {holdAuthOperation}");

                    var authorizationStatus = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);

                    if (!authorizationStatus.HasValue)
                    {
                        // Caught by the catch below and logged, so the method returns null.
                        throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
                    }

                    var config = ConfigStorage.GetConfigById(authorizationStatus.Value);

                    //Сериализация запроса и вызов операции и также десериализация результата
                    byte[] data = Helper.RequestToByteArray(new RpcRequest
                    {
                        Params = new Dictionary<string, object>
                    {
                        { "extPaymentId", extPaymentId },
                        { "extPaymentPass", extPaymentPass },
                        { "userSession", userSession },
                        { "terminalCode", config?.Code ?? "DEFAULT"},
                        { "sstId", config?.Id ?? Guid.Empty},
                    }
                    });

                    var resultSource = PluginContext.Operations.CallExternalOperation(service, holdAuthOperation, data);
                    var response = Helper.ByteArrayToResponse(resultSource);

                    if (!response.Success)
                    {
                        // логирование
                        PluginContext.Log.Error($"Couldn`t call external operation {service} {holdAuthOperation}", response.Exception);
                        // Unlike identification, a failed response ends the method; no other
                        // plugin is tried.
                        return null;
                    }

                    return JsonConvert.DeserializeObject<AuthHoldResult>(JsonConvert.SerializeObject(response.Params));

                }
                catch (Exception e)
                {
                    // логирование
                    PluginContext.Log.Error($"Couldn`t call external operation {service} {holdAuthOperation}", e);
                }
            }
            else
            {
                // With no holdAuth plugins registered at all, service is null and this branch also
                // runs.
                PluginContext.Log.Warn($"No handler with key {paymentSystemKey} found for {holdAuthOperation} function.");
            }

            return null;
        }

        /// <summary>
        /// Works like HoldAuthExternal, but it sends guestId and paymentSum and calls the
        /// holdPayment plugin whose name matches paymentSystemKey, ignoring case. Every failure
        /// yields null instead of an exception.
        /// </summary>
        public static PaymentHoldResult HoldPaymentExternal(string guestId, string paymentSystemKey, int paymentSum, string userSession)
        {
            var service = externalServices.ContainsKey(holdPaymentOperation) ? externalServices[holdPaymentOperation].FirstOrDefault(h => h.Equals(paymentSystemKey, StringComparison.OrdinalIgnoreCase)) : null;

            if (!string.IsNullOrWhiteSpace(service))
            {
                PluginContext.Log.Info($"Calling {service} for {holdPaymentOperation}");

                try
                {

                    var authorizationStatus = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);

                    if (!authorizationStatus.HasValue)
                    {
                        throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
                    }

                    var config = ConfigStorage.GetConfigById(authorizationStatus.Value);

                    //Сериализация запроса и вызов операции и также десериализация результата
                    byte[] data = Helper.RequestToByteArray(new RpcRequest
                    {
                        Params = new Dictionary<string, object>
                        {
                            { "guestId", guestId },
                            { "paymentSum", paymentSum },
                            { "userSession", userSession },
                            { "terminalCode", config?.Code ?? "DEFAULT"},
                            { "sstId", config?.Id ?? Guid.Empty},
                        }
                    });

                    var resultSource = PluginContext.Operations.CallExternalOperation(service, holdPaymentOperation, data);
                    var response = Helper.ByteArrayToResponse(resultSource);

                    if (!response.Success)
                    {
                        // логирование
                        PluginContext.Log.Error($"Couldn`t call external operation {service} {holdPaymentOperation}", response.Exception);
                        return null;
                    }

                    // Params are mapped onto PaymentHoldResult by property name through the JSON
                    // round trip.
                    return JsonConvert.DeserializeObject<PaymentHoldResult>(JsonConvert.SerializeObject(response.Params));

                }
                catch (Exception e)
                {
                    // логирование
                    PluginContext.Log.Error($"Couldn`t call external operation {service} {holdPaymentOperation}", e);
                }
            }
            else
            {
                PluginContext.Log.Warn($"No handler with key {paymentSystemKey} found for {holdPaymentOperation} function.");
            }

            return null;
        }

        /// <summary>
        /// Unlike the hold methods, this reports every failure as a JsonRpcException with code 3301
        /// and returns "OK" on success. It sends only the session and terminal data, not a payment
        /// id.
        /// </summary>
        public static string CancelPaymentExternal(string paymentSystemKey, string userSession)
        {
            string service = null;

            service = externalServices.ContainsKey(cancelPaymentOperation)
                ? externalServices[cancelPaymentOperation].FirstOrDefault(h =>
                    h.Equals(paymentSystemKey, StringComparison.OrdinalIgnoreCase))
                : null;

            if (string.IsNullOrWhiteSpace(service))
            {
                PluginContext.Log.Warn(
                    $"No handler with key {paymentSystemKey} found for {cancelPaymentOperation} function.");
                // Thrown before the try block, so it reaches the caller with its own message and
                // is not wrapped again.
                throw new JsonRpcException(3301, "Could not cancel external payment",
                    $"No external payment system with key {paymentSystemKey} found");
            }

            PluginContext.Log.Info($"Calling {service} for {cancelPaymentOperation}");

            try
            {
                var authorizationStatus = RPCServer.CheckAuthorization((Guid) JsonRpcContext.Current().Value);

                if (!authorizationStatus.HasValue)
                {
                    // The catch below rethrows this as code 3301, so the caller sees 3301 with the
                    // message "Authorize first!" and not -32604.
                    throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
                }

                var config = ConfigStorage.GetConfigById(authorizationStatus.Value);

                var data = Helper.RequestToByteArray(new RpcRequest
                {
                    Params = new Dictionary<string, object>
                    {
                        {"userSession", userSession},
                        {"terminalCode", config?.Code ?? "DEFAULT"},
                        {"sstId", config?.Id ?? Guid.Empty},
                    }
                });

                var resultSource = PluginContext.Operations.CallExternalOperation(service, cancelPaymentOperation,
                    data);
                var response = Helper.ByteArrayToResponse(resultSource);

                if (!response.Success)
                {
                    // логирование
                    PluginContext.Log.Error($"Couldn`t call external operation {service} {cancelPaymentOperation}",
                        response.Exception);

                    // Reaches the catch below, which rethrows it as a new 3301 exception carrying
                    // only its Message.
                    throw new JsonRpcException(3301, "Could not cancel external payment",
                        response.Exception.Message);
                }

                return "OK";
            }
            catch (Exception e)
            {
                // Every exception from the try block, including those thrown within it, is turned
                // into code 3301 carrying the original message.
                throw new JsonRpcException(3301, "Could not cancel external payment",
                    $"{e.Message}");
            }
        }

        /// <summary>
        /// Gathers print data from every plugin offering the print operation and returns an empty
        /// list when none is registered. Unlike the other calls, it does no authorization check and
        /// sends only the order id. Plugins that fail are logged and skipped.
        /// </summary>
        public static List<Object> GetAdditionalPrintInfo(Guid orderId)
        {
            var result = new List<Object>();
            var services = externalServices.ContainsKey(additionallPrintOperation)
                ? externalServices[additionallPrintOperation]
                : new List<string>();
            foreach (var service in services)
            {
                PluginContext.Log.Info($"Calling {service} for {additionallPrintOperation}");

                try
                {
                    //Сериализация запроса и вызов операции и также десериализация результата
                    byte[] data = Helper.RequestToByteArray(new RpcRequest
                    {
                        Params = new Dictionary<string, object>
                        {
                            { "orderId", orderId }
                        }
                    });

                    var resultSource =
                        PluginContext.Operations.CallExternalOperation(service, additionallPrintOperation, data);
                    var response = Helper.ByteArrayToResponse(resultSource);

                    if (!response.Success)
                    {
                        // логирование
                        PluginContext.Log.Error($"Couldn`t call external operation {service} {additionallPrintOperation}",
                            response.Exception);
                        continue;
                    }

                    // Each element of the response Params is appended as an object; two plugins
                    // returning 2 and 3 elements give a list of 5, in registry order.
                    var dictResponse = response.Params;
                    var resultResponse = dictResponse.Cast<object>().ToList();
                    result.AddRange(resultResponse);
                }
                catch (Exception e)
                {
                    // логирование
                    PluginContext.Log.Error($"Couldn`t call external operation {service} {additionallPrintOperation}",
                        e);
                }
            }

            // Holds only data from plugins that returned a successful response.
            return result;
        }
    }
}
