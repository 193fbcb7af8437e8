/*
 * Exposes guest identification and payment operations as JSON-RPC methods, and each method hands
 * the request to RemoteCallService when that service's matching foreign flag is set. Only
 * identification checks the session, and it falls back to an exact client search in the front API
 * when foreign identification is off. Paths that produce no result end in a JsonRpcException with
 * code 3001.
 */
using System;
using AustinHarris.JsonRpc;
using LormeDor.Front.Plugins.JsonRPC.DTO;
using LormeDor.Front.Plugins.JsonRPC.Transport.Services.Interfaces;
using LormeDor.Front.Plugins.JsonRPC.Utils;
using LormeDor.Front.Plugins.RPC.JSON.Socket;
using Resto.Front.Api;
using Resto.Front.Api.Data.Search;

namespace LormeDor.Front.Plugins.JsonRPC.Transport.Services
{
#pragma warning disable CS1591
// No need to document as it explains itself.
    public class GuestService : JsonRpcService, IGuestService
    {
        [JsonRpcMethod("identifyGuest")]
        public GuestIdentificationResult Identify(string identifier, IdentifierType identifierType, string userSession)
        {
            // The current JSON-RPC context value is cast to a Guid and used as the session key. A
            // null from CheckAuthorization is rejected with -32604 before any lookup runs.
            if (RPCServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value) == null)
                throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");

            // With foreign identification on, a null external result skips the local search and
            // falls through to the not-found error.
            if (RemoteCallService.HasForeignIdentification)
            {
                GuestIdentificationResult external = RemoteCallService.IdentifyGuestExternal(identifier, identifierType, userSession);
                if (external != null)
                {
                    return external;
                }
            }
            else
            {
                var clients = PluginContext.Operations.SearchClients(identifier, SearchType.Exact);
                // An exact search that matches two or more clients is ambiguous, so the call is
                // rejected instead of picking one.
                if (clients.Count > 1)
                    throw new JsonRpcException(3001, "Found multiple guests with " + identifier + ".", null);
                if (clients.Count == 1)
                {
                    var client = clients[0];
                    // Local clients carry no loyalty data here, so points are zero, points are
                    // disabled and the lock code is empty.
                    return new GuestIdentificationResult()
                    {
                        Id = client.Id.ToString(),
                        Name = client.Name,
                        Points = 0,
                        PointsEquiv = 0,
                        PointsEnabled = false,
                        LockCode = "",
                    };
                }
            }
            
            // Reached when the external lookup returns null or the local search finds no client.
            throw new JsonRpcException(3001, "Guest with identifier " + identifier + " not found.", null);
        }

        [JsonRpcMethod("holdPayment")]
        public PaymentHoldResult HoldPayment(string guestId, string paymentSystemKey, int paymentSum, string userSession)
        {
            if (RemoteCallService.HasForeignPayment)
            {
                PaymentHoldResult external = RemoteCallService.HoldPaymentExternal(guestId, paymentSystemKey, paymentSum, userSession);
                if (external != null) {
                    // The result is stamped with the key the caller sent, which replaces any key
                    // the external service set.
                    external.PaymentSystemKey = paymentSystemKey;
                    return external;
                }
            }
            // Reached when foreign payment is off or the external hold returns null.
            throw new JsonRpcException(3001, "Payment for guest " + guestId + " at " + paymentSystemKey + " failed.", null);
        }

        [JsonRpcMethod("holdAuth")]
        public AuthHoldResult HoldAuth(string extPaymentId, string paymentSystemKey, string extPaymentPass, string userSession)
        {
            if (RemoteCallService.HasForeignAuth)
            {
                AuthHoldResult external = RemoteCallService.HoldAuthExternal(extPaymentId, paymentSystemKey, extPaymentPass, userSession);
                if (external != null)
                {
                    // As with payment holds, the result carries the caller's payment system key.
                    external.PaymentSystemKey = paymentSystemKey;
                    return external;
                }
            }
            throw new JsonRpcException(3001, "Payment for guest " + extPaymentId + " at " + paymentSystemKey + " failed.", null);
        }

        [JsonRpcMethod("cancelPayment")]
        public string CancelPayment(string paymentSystemKey, string userSession)
        {
            if (RemoteCallService.HasForeignPayment)
            {
                // The external result string is returned unchanged. The error below applies only
                // when foreign payment is off.
                return RemoteCallService.CancelPaymentExternal(paymentSystemKey, userSession);
            }
            throw new JsonRpcException(3001, "Cancel payment at " + paymentSystemKey + " failed.", null);
        }
    }
}
