/*
 * Forwards kiosk requests for guest identification, auth holds, payment holds, payment
 * cancellation and additional print info to external operations registered with the front host.
 * FillRegistry must run first. It records, for each supported operation name, which providers
 * expose it, and the Has* properties and every call method read that registry. Each call builds an
 * RpcRequest with named params, converts it to bytes, invokes the provider through
 * CallExternalOperation and decodes the byte response. Most calls first resolve the calling
 * terminal from the JSON-RPC session so the terminal code and id travel with the request. Failures
 * are logged and give null or an empty list, except cancellation, which throws a JsonRpcException.
 */
using AustinHarris.JsonRpc;
using LormeDor.Binaries.ExternalOperations.RPC;
using LormeDor.Front.Plugin.SmartKiosk.Socket;
using LormeDor.Plugin.Front.SmartKiosk.DTOs;
using LormeDor.Plugin.Front.SmartKiosk.Services;
using LormeDor.SST.Data.DTO;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Plugin.Front.SmartKiosk.Utils
{
    internal static class RemoteCallService
    {
        /// <summary>
        /// Each operation name serves two roles: it is a key in externalServices and the operation
        /// argument passed to CallExternalOperation.
        /// </summary>
        private static readonly String identifyOperation = "identifyGuest";
        private static readonly String holdPaymentOperation = "holdPayment";
        private static readonly String cancelPaymentOperation = "cancelPayment";
        private static readonly String holdAuthOperation = "holdAuth";
        private static readonly string additionallPrintOperation = "GetOrderAdditionalPrintInfoExternal";
        /// <summary>
        /// Allow-list of operation names that FillRegistry accepts; it is rebuilt on every
        /// FillRegistry call.
        /// </summary>
        private static List<string> externalCommands;
        /// <summary>
        /// Maps an operation name to the provider keys that offer it. A name is added only when a
        /// provider is found, so ContainsKey doubles as an "available" check.
        /// </summary>
        private static readonly Dictionary<string, List<string>> externalServices = new Dictionary<string, List<string>>();

        /// <summary>
        /// Becomes true only once FillRegistry has found at least one provider exposing
        /// identifyGuest; the three properties below work the same way for their operations.
        /// </summary>
        public static bool HasForeignIdentification => externalServices.ContainsKey(identifyOperation);

        public static bool HasForeignAuth => externalServices.ContainsKey(holdAuthOperation);

        public static bool HasForeignPayment => externalServices.ContainsKey(holdPaymentOperation);

        public static bool HasAdditionalPrint => externalServices.ContainsKey(additionallPrintOperation);

        /// <summary>
        /// Scans the host's map of provider key to operation names and inverts it for the allowed
        /// names. For example, {"A": ["identifyGuest","x"], "B": ["identifyGuest","holdPayment"]}
        /// gives identifyGuest -&gt; [A, B] and holdPayment -&gt; [B], and "x" is dropped.
        /// </summary>
        public static void FillRegistry()
        {
            var data = PluginContext.Operations.GetExternalOperations();
            externalCommands = new List<string>() { additionallPrintOperation, identifyOperation, holdPaymentOperation, holdAuthOperation, cancelPaymentOperation };
            foreach (var pair in data)
            {
                foreach (var function in pair.Value)
                {
                    if (externalCommands.Contains(function))
                    {
                        // The provider list is created on the first sighting of an operation, so
                        // lists in the registry are never empty.
                        if (!externalServices.ContainsKey(function))
                        {
                            externalServices[function] = new List<string>();
                        }

                        externalServices[function].Add(pair.Key);

                        PluginContext.Log.Info("Adding external processor for " + function + " from " + pair.Key + ".");
                    }
                }
            }
        }

        /// <summary>
        /// Tries the identify providers in registration order and returns the first successful
        /// result. A provider that fails or throws is logged and skipped, and null is returned if
        /// none succeeds. The dictionary is indexed directly, so HasForeignIdentification must be
        /// true or the lookup throws KeyNotFoundException.
        /// </summary>
        public static GuestIdentificationResult IdentifyGuestExternal(string identifier, IdentifierType identifierType, string userSession)
        {
            foreach (var func in externalServices[identifyOperation])
            {
                PluginContext.Log.Info("Calling " + func + " for " + identifyOperation);
                try
                {
                    // The current JSON-RPC context value is cast to a Guid session token. An
                    // unauthorized session throws here, but the catch below logs it and the loop
                    // moves on, so the caller gets null rather than the exception.
                    var authResult = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
                    if (!authResult.HasValue)
                    {
                        throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
                    }

                    // A session with no stored terminal config still proceeds: terminalCode falls
                    // back to "DEFAULT" and sstId to Guid.Empty.
                    var terminal = ConfigStorage.GetConfigById(authResult.Value);

                    var command = new RpcRequest()
                    {
                        Params = new Dictionary<string, dynamic>() {{ "identifier", identifier }, { "identifierType", identifierType }, { "userSession", userSession },
                            { "terminalCode", terminal?.Code ?? "DEFAULT" }, { "sstId", terminal?.Id ?? Guid.Empty } }
                    };
                    // Round trip: the request is encoded to bytes, sent to provider func under the
                    // operation name, and the byte reply is decoded into a response with Success,
                    // Params and Exception.
                    var answer = Helper.ByteArrayToResponse(PluginContext.Operations.CallExternalOperation(func, identifyOperation, Helper.RequestToByteArray(command)));

                    if (!answer.Success)
                    {
                        PluginContext.Log.Error("Couldn`t call external operation " + func + " " + identifyOperation, answer.Exception);
                    }
                    else
                    {
                        // Params is serialized back to JSON and deserialized into the typed
                        // result, turning whatever loose shape the provider returned into
                        // GuestIdentificationResult.
                        return JsonConvert.DeserializeObject<GuestIdentificationResult>(JsonConvert.SerializeObject(answer.Params));
                    }
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error("Couldn`t call external operation " + func + " " + identifyOperation, ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Exactly one provider is chosen, whose key equals paymentSystemKey ignoring case; "bonus"
        /// would match a provider registered as "Bonus". If that provider fails, there is no
        /// fallback and the result is null.
        /// </summary>
        internal static AuthHoldResult HoldAuthExternal(string extPaymentId, string paymentSystemKey, string extPaymentPass, string userSession)
        {
            // func stays null when no provider offers holdAuth at all, and the method then takes
            // the warning branch.
            var func = externalServices.ContainsKey(holdAuthOperation) ? externalServices[holdAuthOperation].FirstOrDefault(h => h.Equals(paymentSystemKey, StringComparison.OrdinalIgnoreCase)) : null;
            if (!string.IsNullOrWhiteSpace(func))
            {
                try
                {
                    PluginContext.Log.Info("Calling " + func + " for " + holdAuthOperation);
                    var authResult = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
                    if (!authResult.HasValue)
                    {
                        throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
                    }

                    var terminal = ConfigStorage.GetConfigById(authResult.Value);
                    var command = new RpcRequest()
                    {
                        Params = new Dictionary<string, dynamic>() {{ "extPaymentId", extPaymentId }, { "extPaymentPass", extPaymentPass }, { "userSession", userSession },
                            { "terminalCode", terminal?.Code ?? "DEFAULT" }, { "sstId", terminal?.Id ?? Guid.Empty } }
                    };
                    var answer = Helper.ByteArrayToResponse(PluginContext.Operations.CallExternalOperation(func, holdAuthOperation, Helper.RequestToByteArray(command)));

                    if (!answer.Success)
                    {
                        PluginContext.Log.Error("Couldn`t call external operation " + func + " " + holdAuthOperation, answer.Exception);
                    }
                    else
                    {
                        return JsonConvert.DeserializeObject<AuthHoldResult>(JsonConvert.SerializeObject(answer.Params));
                    }
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error("Couldn`t call external operation " + func + " " + holdAuthOperation, ex);
                }
            }
            else
            {
                // An unknown, empty or whitespace key logs a warning and the method returns null
                // without calling anything.
                PluginContext.Log.Warn("No handler with key " + paymentSystemKey + " found for " + holdAuthOperation + " function.");
            }

            return null;
        }

        /// <summary>
        /// Same selection and call pattern as HoldAuthExternal. The guest id and the integer sum
        /// are sent unchanged, and null means no match or a failed call.
        /// </summary>
        public static PaymentHoldResult HoldPaymentExternal(string guestId, string paymentSystemKey, int paymentSum, string userSession)
        {
            var func = externalServices.ContainsKey(holdPaymentOperation) ? externalServices[holdPaymentOperation].FirstOrDefault(h => h.Equals(paymentSystemKey, StringComparison.OrdinalIgnoreCase)) : null;
            if (!string.IsNullOrWhiteSpace(func))
            {
                PluginContext.Log.Info("Calling " + func + " for " + holdPaymentOperation);
                try
                {
                    var authResult = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
                    if (!authResult.HasValue)
                    {
                        throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
                    }

                    var terminal = ConfigStorage.GetConfigById(authResult.Value);
                    var command = new RpcRequest()
                    {
                        Params = new Dictionary<string, dynamic>() {{ "guestId", guestId }, { "paymentSum", paymentSum }, { "userSession", userSession },
                            { "terminalCode", terminal?.Code ?? "DEFAULT" }, { "sstId", terminal?.Id ?? Guid.Empty } }
                    };
                    var answer = Helper.ByteArrayToResponse(PluginContext.Operations.CallExternalOperation(func, holdPaymentOperation, Helper.RequestToByteArray(command)));

                    if (!answer.Success)
                    {
                        PluginContext.Log.Error("Couldn`t call external operation " + func + " " + holdPaymentOperation, answer.Exception);
                    }
                    else
                    {
                        return JsonConvert.DeserializeObject<PaymentHoldResult>(JsonConvert.SerializeObject(answer.Params));
                    }
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error("Couldn`t call external operation " + func + " " + holdPaymentOperation, ex);
                }
            }
            else
            {
                PluginContext.Log.Warn("No handler with key " + paymentSystemKey + " found for " + holdPaymentOperation + " function.");
            }

            return null;
        }

        /// <summary>
        /// Unlike the hold methods, every failure here is reported by throwing JsonRpcException
        /// with code 3301, and success returns the literal "OK".
        /// </summary>
        public static string CancelPaymentExternal(string paymentSystemKey, string userSession)
        {
            string func = null;
            func = externalServices.ContainsKey(cancelPaymentOperation) ? externalServices[cancelPaymentOperation].FirstOrDefault(h => h.Equals(paymentSystemKey, StringComparison.OrdinalIgnoreCase)) : null;
            if (string.IsNullOrWhiteSpace(func))
            {
                PluginContext.Log.Warn("No handler with key " + paymentSystemKey + " found for " + cancelPaymentOperation + " function.");
                // The missing-provider case is thrown before the try block, so it reaches the
                // caller without being re-wrapped.
                throw new JsonRpcException(3301, "Could not cancel external payment", "No external payment system with key " + paymentSystemKey + " found");
            }

            PluginContext.Log.Info("Calling " + func + " for " + cancelPaymentOperation);
            try
            {
                var authResult = RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
                if (!authResult.HasValue)
                {
                    throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
                }

                var terminal = ConfigStorage.GetConfigById(authResult.Value);
                var command = new RpcRequest()
                {
                    Params = new Dictionary<string, dynamic>() {{ "userSession", userSession },
                            { "terminalCode", terminal?.Code ?? "DEFAULT" }, { "sstId", terminal?.Id ?? Guid.Empty } }
                };
                var answer = Helper.ByteArrayToResponse(PluginContext.Operations.CallExternalOperation(func, cancelPaymentOperation, Helper.RequestToByteArray(command)));

                if (!answer.Success)
                {
                    PluginContext.Log.Error("Couldn`t call external operation " + func + " " + cancelPaymentOperation, answer.Exception);
                    // This throw sits inside the try, so the catch below wraps it again. The same
                    // happens to the unauthorized exception, so the caller sees code 3301 for
                    // every failure after provider lookup.
                    throw new JsonRpcException(3301, "Could not cancel external payment", answer.Exception.Message);
                }

                return "OK";
            }
            catch (Exception ex)
            {
                throw new JsonRpcException(3301, "Could not cancel external payment", ex.Message);
            }
        }

        /// <summary>
        /// Calls every registered print provider in order and gathers each successful reply. Unlike
        /// the other calls, it does no session or terminal lookup and sends only orderId. If no
        /// provider is registered or all of them fail, it returns an empty list.
        /// </summary>
        public static List<object> GetAdditionalPrintInfo(Guid orderId)
        {
            List<object> ListForPrint = new List<object>();
            // An empty list stands in for a missing registry entry, so the loop simply does not
            // run.
            var funcList = externalServices.ContainsKey(additionallPrintOperation) ? externalServices[additionallPrintOperation] : new List<string>();
            foreach (var func in funcList)
            {
                PluginContext.Log.Info("Calling " + func + " for " + additionallPrintOperation);
                try
                {
                    var command = new RpcRequest()
                    {
                        Params = new Dictionary<string, dynamic>() { { "orderId", orderId } }
                    };
                    var answer = Helper.ByteArrayToResponse(PluginContext.Operations.CallExternalOperation(func, additionallPrintOperation, Helper.RequestToByteArray(command)));

                    if (!answer.Success)
                    {
                        PluginContext.Log.Error("Couldn`t call external operation " + func + " " + additionallPrintOperation, answer.Exception);
                    }
                    else
                    {
                        var ListPrintInfo = answer.Params;
                        // The raw Params object is added without conversion, one entry per
                        // provider that succeeded; failed providers leave no placeholder.
                        ListForPrint.Add(ListPrintInfo);
                    }
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error("Couldn`t call external operation " + func + " " + additionallPrintOperation, ex);
                }
            }

            return ListForPrint;
        }
    }
}
