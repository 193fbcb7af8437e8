/*
 * Exposes kiosk JSON-RPC methods for identifying a guest, placing an authorization hold and a
 * payment hold with an external payment system, cancelling that payment, and registering an SMS
 * ready notification for an order. All of these share per-session state in
 * OrderService.UserSessionDictionary, keyed by the userSession string, whose inner dictionary
 * holds keys such as "identifyGuest", "holdAuth", "paymentTypeId", "holdPayment",
 * "holdTransactionId" and an "orderId" entry expected to be present already. The calls must come
 * in order: identifyGuest, then holdAuth, then holdPayment. A new identification or hold replaces
 * the earlier entries for that session.
 */
using AustinHarris.JsonRpc;
using LormeDor.Front.Plugin.SmartKiosk.Socket;
using LormeDor.Plugin.Front.SmartKiosk.ApiClient;
using LormeDor.Plugin.Front.SmartKiosk.DTOs;
using LormeDor.Plugin.Front.SmartKiosk.Services;
using LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Interfaces;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace LormeDor.Plugin.Front.SmartKiosk.Transport.Services
{
    /// <summary>
    /// Deriving from JsonRpcService lets the AustinHarris.JsonRpc library publish each
    /// JsonRpcMethod-attributed method under the name given in its attribute.
    /// </summary>
    public class GuestService : JsonRpcService, IGuestService
    {
        [JsonRpcMethod("identifyGuest")]
        public GuestIdentificationResult Identify(string identifier, string identifierType, string userSession)
        {
            // Of these methods, only identifyGuest checks authorization; a null result from
            // CheckAuthorization for the caller's context Guid means the caller is not authorized.
            if (RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value) == null)
            {
                throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
            }

            // When external identification is configured, only the remote lookup is used; a null
            // result from it falls through to the not-found error below, and the local client
            // search is not tried.
            if (RemoteCallService.HasForeignIdentification)
            {
                var authResult = RemoteCallService.IdentifyGuestExternal(identifier, identifierType);
                if (authResult != null)
                {
                    AddIdentifyToCache(authResult, userSession);
                    return authResult;
                }
            }
            else
            {
                // The local path logs in with the configured PIN and does a substring search over
                // phone, name and card, so a fragment such as "123" that occurs in two clients'
                // phones yields the multiple-guests error rather than a guess.
                var iikoSession = PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.iikoPin);
                var clients = PluginContext.Operations.SearchClients(iikoSession, identifier, Resto.Front.Api.Data.Search.SearchType.Contains, Resto.Front.Api.Data.Search.ClientFields.Phone | Resto.Front.Api.Data.Search.ClientFields.Name | Resto.Front.Api.Data.Search.ClientFields.Card);
                if (clients.Count > 1)
                {
                    throw new JsonRpcException(3001, "Found multiple guests with " + identifier + ".", null);
                }
                if (clients.Count == 1)
                {
                    IClient client = clients[0];
                    // A locally found guest gets an empty Wallet, points disabled and an empty
                    // LockCode, because the client record supplies only an id and a name.
                    GuestIdentificationResult authDefault = new GuestIdentificationResult()
                    {
                        Id = client.Id.ToString(),
                        Name = client.Name,
                        Wallet = new Wallet()
                        {
                        },
                        PointsEnabled = false,
                        LockCode = ""
                    };
                    AddIdentifyToCache(authDefault, userSession);
                    return authDefault;
                }
            }
            // Reached when the external lookup returns null or the local search finds no client.
            throw new JsonRpcException(3001, "Guest with identifier " + identifier + " not found.", null);
        }

        [JsonRpcMethod("holdPayment")]
        public PaymentHoldResult HoldPayment(string customerId, int paymentSum, string walletId, string paymentSystemKey, string userSession)
        {
            // Zero and negative sums are rejected before the session is looked up.
            if (paymentSum <= 0)
            {
                throw new JsonRpcException(3001, "Hold payment for guest " + customerId + " at " + paymentSystemKey + " failed. Payment sum must be greater than 0.", null);
            }
            // Check the availability of an internal or external holdAuth and return an exception if neither exists
            if (RemoteCallService.HasForeignPayment)
            {
                Dictionary<string, object> sessionInfo;
                // A missing session is created here, but it cannot yet contain "holdAuth", so such
                // a call ends with the HoldAuth error.
                if (!OrderService.UserSessionDictionary.TryGetValue(userSession, out sessionInfo))
                {
                    sessionInfo = new Dictionary<string, object> { };
                    OrderService.UserSessionDictionary.Add(userSession, sessionInfo);
                }
                if (!sessionInfo.ContainsKey("holdAuth"))
                {
                    throw new JsonRpcException(3001, "Hold payment for guest " + customerId + " at " + paymentSystemKey + " failed. First you need to send a HoldAuth request.", null);
                }
                PaymentHoldResult paymentResult = new PaymentHoldResult();
                var orderId = sessionInfo["orderId"].ToString();
                paymentResult = RemoteCallService.HoldPaymentExternal(customerId, orderId, paymentSystemKey, walletId, paymentSum, userSession);
                if (paymentResult != null)
                {
                    paymentResult.PaymentSystemKey = paymentSystemKey;
                    // Removing the earlier hold first, which also cancels it remotely, must happen
                    // before the Add calls below, because Dictionary.Add throws on a key that
                    // already exists, and CancelPayment must still see the old transaction id
                    // rather than the new one.
                    RemoveOldHoldPayment(paymentSystemKey, userSession);

                    // A receipt with the "transactionId" template carries the id needed for
                    // cancellation. It is stored separately and then blanked, so both the stored
                    // hold and the returned result have an empty Receipt.
                    if (paymentResult.Receipt != null && paymentResult.Receipt.Template == "transactionId")
                    {
                        sessionInfo.Add("holdTransactionId", paymentResult.Receipt.Arguments["transactionId"]);
                        paymentResult.Receipt = new Receipt { };
                    }

                    // The whole result is stored as JSON, and CancelPayment falls back to this
                    // string as the transaction id when no "holdTransactionId" was saved.
                    sessionInfo.Add("holdPayment", JsonConvert.SerializeObject(paymentResult));
                    return paymentResult;
                }
            }
            // Reached when foreign payment is not configured or the remote hold returned null.
            throw new JsonRpcException(3001, "Hold payment for guest " + customerId + " at " + paymentSystemKey + " failed.", null);
        }

        [JsonRpcMethod("holdAuth")]
        public AuthHoldResult HoldAuth(string extPaymentId, string paymentSystemKey, string extPaymentPass, string userSession)
        {
            Dictionary<string, object> sessionInfo;
            // Unlike HoldPayment, a missing session is an error here and is not created.
            if (!OrderService.UserSessionDictionary.TryGetValue(userSession, out sessionInfo))
            {
                throw new JsonRpcException(3001, "Hold auth at " + paymentSystemKey + " failed.", null);
            }

            // Check whether a request has been made to identifyGuest
            if (!sessionInfo.ContainsKey("identifyGuest"))
            {
                throw new JsonRpcException(3001, "Hold auth at " + paymentSystemKey + " failed. First you need to send a identifyGuest request.", null);
            }

            if (RemoteCallService.HasForeignAuth)
            {
                var orderId = sessionInfo["orderId"].ToString();
                var authHoldResult = RemoteCallService.HoldAuthExternal(extPaymentId, paymentSystemKey, extPaymentPass, orderId);
                if (authHoldResult != null)
                {
                    authHoldResult.PaymentSystemKey = paymentSystemKey;
                    // If either value is zero, both are replaced by the cached wallet balance. For
                    // example, Points 50 and PointsEquiv 0 with a balance of 120 both become 120.
                    // With no wallet cached, the remote values stay as they are.
                    if (authHoldResult.Points == 0 || authHoldResult.PointsEquiv == 0)
                    {
                        var guestResult = JsonConvert.DeserializeObject<GuestIdentificationResult>(sessionInfo["identifyGuest"].ToString());
                        if (guestResult.Wallet != null)
                        {
                            authHoldResult.Points = guestResult.Wallet.Balance;
                            authHoldResult.PointsEquiv = guestResult.Wallet.Balance;
                        }
                    }
                    // Clearing the old auth and any held payment, which is cancelled with the new
                    // paymentSystemKey, keeps the following Add calls from hitting existing keys.
                    RemoveOldHoldAuthAndPayment(paymentSystemKey, userSession);
                    sessionInfo.Add("holdAuth", JsonConvert.SerializeObject(authHoldResult));
                    sessionInfo.Add("paymentTypeId", authHoldResult.PaymentTypeId);
                    return authHoldResult;
                }
            }
            // Reached when foreign auth is not configured or the remote auth hold returned null.
            throw new JsonRpcException(3001, "Hold auth at " + paymentSystemKey + " failed.", null);
        }

        [JsonRpcMethod("cancelPayment")]
        public string CancelPayment(string paymentSystemKey, string userSession)
        {
            if (RemoteCallService.HasForeignPayment)
            {
                Dictionary<string, object> sessionInfo;
                if (!OrderService.UserSessionDictionary.TryGetValue(userSession, out sessionInfo))
                {
                    throw new JsonRpcException(3001, "Failed to cancel payment via " + paymentSystemKey + " - no sessionInfo.", null);
                }
                object transactionId;
                // The separately saved transaction id is preferred, and the serialized hold result
                // is used only when no such id was saved.
                if (!sessionInfo.TryGetValue("holdTransactionId", out transactionId))
                {
                    if (!sessionInfo.TryGetValue("holdPayment", out transactionId))
                    {
                        throw new JsonRpcException(3001, "Failed to cancel payment via " + paymentSystemKey + " - no transaction.", null);
                    }
                }
                var abortResult = RemoteCallService.CancelPaymentExternal(paymentSystemKey, transactionId.ToString(), true);
                // Passing false only drops the session entries; passing true would call
                // CancelPayment again from inside RemoveOldHoldPayment.
                RemoveOldHoldPayment(paymentSystemKey, userSession, false);
                return abortResult;
            }
            throw new JsonRpcException(3001, "Cancel payment at " + paymentSystemKey + " failed.", null);
        }

        [JsonRpcMethod("notifyOnReady")]
        public bool NotifyOnReady(string notifyId, string notifyMethod, string userSession)
        { 
            // Only WebException is translated here; the JsonRpcExceptions thrown inside the block
            // propagate unchanged.
            try
            {
                Guid guidUserSession;
                // A userSession that does not parse leaves Guid.Empty, and a missing order leaves
                // orderGuid empty; both end in the EMPTY GUID ORDER error below.
                Guid.TryParse(userSession, out guidUserSession);

                OrderService.OrdersDictionary.TryGetValue(guidUserSession, out Guid orderGuid);

                if(!orderGuid.Equals(Guid.Empty))
                {
                    // SMS is the only method accepted, compared case-insensitively, so "SMS" and
                    // "sms" both pass.
                    if (notifyMethod.ToLower() == "sms")
                    {
                        if (IsPhoneNumber(notifyId, notifyMethod))
                        {
                            bool resultStatus = RestApi.NotifyOnReadyRequest(notifyId, orderGuid);

                            // A false status is also turned into an error, so a successful call
                            // only ever returns true.
                            if(!resultStatus)
                            {
                                throw new JsonRpcException((int)ErrorStatus.NotifyOnReadyError, "Error while registering notification", null);
                            }

                            return resultStatus;
                        }
                        else
                        {
                            throw new JsonRpcException((int)ErrorStatus.NotifyOnReadyIncorrectMethod, "Invalid notifyId for notifyMethod " + notifyMethod + ": " + notifyId, null);
                        }
                    }
                    else
                    {
                        throw new JsonRpcException((int)ErrorStatus.NotifyOnReadyInvalidMethod, "Unknown notifyMethod: " + notifyMethod, null);
                    }
                }
                else
                {
                    throw new JsonRpcException((int)ErrorStatus.NotifyOnReadyError, "EMPTY GUID ORDER - Error while registering notification", null);
                }   
            }
            catch (WebException e)
            {
                PluginContext.Log.Error(e.Message, e);
                throw new JsonRpcException((int)ErrorStatus.NotifyOnReadyError, "Error while registering notification", null);
            }
        }

        /// <summary>
        /// Stores the identification result as JSON, replacing any earlier one, so HoldAuth can
        /// later read the cached wallet balance.
        /// </summary>
        private void AddIdentifyToCache(GuestIdentificationResult authResult, string userSession)
        {
            Dictionary<string, object> sessionInfo;
            if (!OrderService.UserSessionDictionary.TryGetValue(userSession, out sessionInfo))
            {
                sessionInfo = new Dictionary<string, object> { };
                OrderService.UserSessionDictionary.Add(userSession, sessionInfo);
            }
            if (sessionInfo.ContainsKey("identifyGuest"))
            {
                sessionInfo.Remove("identifyGuest");
            }
            sessionInfo.Add("identifyGuest", JsonConvert.SerializeObject(authResult));

            // After a new identification, we return the payment to its original state.
            RemoveOldHoldAuthAndPayment(string.Empty, userSession, false);
        }

        /// <summary>
        /// Auth entries are removed before the payment entries; the flag controls only whether a
        /// held payment is cancelled remotely.
        /// </summary>
        private void RemoveOldHoldAuthAndPayment(string paymentSystemKey, string userSession, bool cancelPayment = true)
        {
            RemoveOldHoldAuth(userSession);
            RemoveOldHoldPayment(paymentSystemKey, userSession, cancelPayment);
        }
        private void RemoveOldHoldPayment(string paymentSystemKey, string userSession, bool cancelPayment = true)
        {
            PluginContext.Log.Info("Try removing old hold payment...");
            Dictionary<string, object> sessionInfo;
            // Each caller in this class has already ensured the session entry exists before
            // reaching this lookup.
            OrderService.UserSessionDictionary.TryGetValue(userSession, out sessionInfo);

            if (sessionInfo.ContainsKey("holdPayment"))
            {
                // A failed cancellation is only logged as a warning, so the local entries are
                // removed even when the remote call fails.
                if (cancelPayment)
                {
                    try
                    {
                        PluginContext.Log.Info("Try cancel hold payment...");
                        this.CancelPayment(paymentSystemKey, userSession);
                        PluginContext.Log.Info("Hold payment canceled.");
                    }
                    catch (Exception ex)
                    {
                        PluginContext.Log.Warn("Cancel payment error: " + ex.Message);
                    }
                }
                sessionInfo.Remove("holdPayment");

                // The saved transaction id goes together with the hold, so a later cancel cannot
                // pick up an id from an earlier payment.
                if (sessionInfo.ContainsKey("holdTransactionId"))
                {
                    sessionInfo.Remove("holdTransactionId");
                }

                PluginContext.Log.Info("Hold payment removed from session.");
            }
            else
            {
                PluginContext.Log.Info("The session has not been hold payment before.");
            }
        }

        /// <summary>
        /// Removes the auth hold together with its companion payment type keys, so the next
        /// HoldAuth can add fresh values without duplicate keys.
        /// </summary>
        private void RemoveOldHoldAuth(string userSession)
        {
            PluginContext.Log.Info("Try removing old hold auth...");
            Dictionary<string, object> sessionInfo;
            OrderService.UserSessionDictionary.TryGetValue(userSession, out sessionInfo);

            if (sessionInfo.ContainsKey("holdAuth"))
            {
                sessionInfo.Remove("holdAuth");

                if (sessionInfo.ContainsKey("paymentTypeId"))
                {
                    sessionInfo.Remove("paymentTypeId");
                }

                if (sessionInfo.ContainsKey("holdPaymentTypeId"))
                {
                    sessionInfo.Remove("holdPaymentTypeId");
                }

                PluginContext.Log.Info("Hold auth removed from session.");
            }
            else
            {
                PluginContext.Log.Info("The session has not been hold auth before.");
            }
        }

        /// <summary>
        /// Accepts an optional leading plus followed by exactly eleven digits. "+79991234567"
        /// matches, but a ten-digit number or one with spaces or dashes does not. A null or
        /// whitespace-only value throws instead of returning false.
        /// </summary>
        public static bool IsPhoneNumber(string number,string notifyMethod)
        {
            string regex = @"^[\+]?[0-9]{11}$";

            if (number != null && !string.IsNullOrWhiteSpace(number))
            {
                if (Regex.IsMatch(number, regex))
                {
                    return true;
                }
            }
            else
            {
                throw new JsonRpcException((int)ErrorStatus.NotifyOnReadyIncorrectMethod, "Null notifyId for notifyMethod " + notifyMethod, null);
            }

            return false;
        }
    }
}
