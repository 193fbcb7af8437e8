/*
 * Sends orders, loyalty-point operations and wallet payments from the point-of-sale plugin to
 * remote HTTP/JSON services, and logs each request and response. Settings are read once into
 * static fields when the class is first used, so later changes to the settings are not seen until
 * the plugin reloads. The PostRequest, ApiRequest and WalletApiRequest builders attach the body
 * and Basic authorization, and each public operation calls GetResponse on what they return.
 * SetStatus stores the payment request in the shared cache when the send fails, and
 * SetStatusFromCache can resend it later, so CacheForSolvimexApiClient must be called before any
 * SetStatus call.
 */
namespace LormeDor.Front.Plugins.EvreVik.WebApiClient
{
    using System;
    using LormeDor.Common.Cache;
    using LormeDor.Front.Plugins.ShareWallet.DTO;
    using LormeDor.Front.Plugins.EvreVik.Cache;
    using LormeDor.Front.Plugins.EvreVik.Properties;
    using LormeDor.Front.Plugins.EvreVik.WebApiClient.Dto;
    using LormeDor.Front.Plugins.EvreVik.WebApiClient.Helpers;
    using Newtonsoft.Json;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Common;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.Data.View;
    using Resto.Front.Api.Exceptions;
    using Resto.Front.Api.UI;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;

    public class SolvimexApiClient
    {
        private static readonly string Username = Settings.Default.ApiUsername;
        private static readonly string StoreKey = Settings.Default.ApiStoreKey;
        private static readonly string Location = Settings.Default.Location;
        private static readonly string CashierId = Settings.Default.CashierId;

        /// <summary>
        /// The Uri constructors run during type initialization, so a malformed endpoint setting
        /// fails the first use of any member with a TypeInitializationException.
        /// </summary>
        private static readonly Uri ApiEndpoint = new Uri(Settings.Default.ApiEndPoint);
        private static readonly Uri ShareApiEndpoint = new Uri(Settings.Default.ShareApiEndPoint);

        /// <summary>
        /// Only PostRequest applies this timeout; requests built by ApiRequest, WalletApiRequest
        /// and WebhookApiRequest keep the HttpWebRequest default.
        /// </summary>
        private static readonly int RequestTimeoutMilliseconds = Settings.Default.TimeoutSeconds * 1000;
        private static readonly string Credentials = Settings.Default.ApiCredentials;
        private static readonly string CredentialsSolvimex = Settings.Default.ApiCredentialsSolvimex;

        private static readonly string _terminalId = Settings.Default.TerminalIdWallet;
        private static readonly string _terminalMid = Settings.Default.TerminalMidWallet;

        private static readonly string _integratorId = Settings.Default.IntegratorIdWallet;
        private static readonly Uri ShareApiEndpointWallet = new Uri(Settings.Default.ShareApiEndpointWallet);
        private static readonly string WalletCredentials = Settings.Default.CredentialsWallet;

        /// <summary>
        /// This is shared by every caller and stays null until CacheForSolvimexApiClient assigns
        /// it; SetStatus writes to it only when a send fails.
        /// </summary>
        private static SerializableCache<ApiPaymentCache> _cache;

        /// <summary>
        /// Must run before the first failing SetStatus call, because that call dereferences the
        /// stored cache without a null check.
        /// </summary>
        public static void CacheForSolvimexApiClient(SerializableCache<ApiPaymentCache> _apiCache)
        {
            _cache = _apiCache;
        }

        /// <summary>
        /// Builds the payment request from the order, posts it, and returns the deserialized reply;
        /// on a WebException it caches the request under the order id and rethrows, so callers see
        /// the failure and can retry later with SetStatusFromCache.
        /// </summary>
        public static ApiResponse SetStatus(IOrder order, string card = null, string goGreen = "N", string giftCard = null)
        {
            var sstInfo = Converter.TryGetSSTPaymentInfoFromOrder(order);

            // Because && binds tighter than || and the conditional operator is lowest, the result
            // is "Y" if either the SST receipt method equals "Go_Green" in any letter case or the
            // order type name contains "GoGreen" (case-sensitive); otherwise the caller's value
            // stays, which defaults to "N".
            goGreen =
                (sstInfo != null && !string.IsNullOrWhiteSpace(sstInfo.ReceiptDeliveryMethod) &&
                sstInfo.ReceiptDeliveryMethod.Equals("Go_Green", StringComparison.OrdinalIgnoreCase)) ||
                order.OrderType != null && order.OrderType.Name.Contains("GoGreen")
                ? "Y"
                : goGreen;

            var terminalId = Converter.GetApiTerminalId(order, sstInfo);

            // basket_id joins "60", the store key, the terminal id, the four-digit cheque number
            // and the open time as yyMMddHHmm. A resend from the cache therefore carries the same
            // basket id as the first attempt.
            var parameters = new ApiPaymentRequest
            {
                username = Username,
                store_key = StoreKey,
                card_key = card ?? "",
                basket_id = "60" + StoreKey + terminalId + GenerateChequeNumber(order.Number) + order.OpenTime.ToString("yyMMddHHmm"),
                total_trx_sal_amt_wtax = ((int)Math.Round(order.ResultSum * 100)).ToString(), //system should multiply amount from iiko by 100 and round it to integer
                terminal_id = terminalId,
                trx_source = Converter.GetApiTrxSource(terminalId),
                operator_id = Converter.GetApiOperatorId(order, terminalId),
                item = Converter.GetApiProductsFromOrder(order),
                payment = Converter.GetApiPaymentFromOrder(order, giftCard),
                go_green = goGreen
            };


            try
            {
                // The helper has already written the JSON body, so GetResponse here only sends it
                // and waits; a non-success HTTP status arrives as a WebException.
                var response = (HttpWebResponse)PostRequest(parameters, "/efood/efoodpayment").GetResponse();
                var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();

                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseString);
                PluginContext.Log.Info("---------------------");

                // The response is logged before it is deserialized, so the raw text stays in the
                // log even if JsonConvert throws on it.
                return JsonConvert.DeserializeObject<ApiResponse>(responseString);
            }
            catch (WebException webException)
            {
                PluginContext.Log.Error($"Got Error while sending order {order.Id}. Error: {webException.Message}");

                // A WebException from a timeout or connection failure has no Response, so the
                // server body is logged only when the server actually answered.
                if (webException.Response != null)
                {
                    var errorString = new StreamReader(webException.Response.GetResponseStream()).ReadToEnd();

                    PluginContext.Log.Info("-------RESPONSE------");
                    PluginContext.Log.Info(errorString);
                    PluginContext.Log.Info("---------------------");
                }

                // AddOrUpdate keyed by order id replaces any earlier cached attempt for the same
                // order, so only the latest parameters are retried.
                _cache.AddOrUpdate(order.Id, new ApiPaymentCache
                {
                    OrderId = order.Id,
                    RequestParameters = parameters
                });

                PluginContext.Log.Error($"Order {order.Id} was added to Api Cache.");

                // Rethrowing with throw webException resets the exception's stack trace to this
                // line.
                throw webException;
            }
        }

        /// <summary>
        /// Resends a request stored by SetStatus without rebuilding it from the order. Unlike
        /// SetStatus, a failure returns null and does not touch the cache, so the caller decides
        /// whether to keep or drop the entry.
        /// </summary>
        public static ApiResponse SetStatusFromCache(ApiPaymentRequest parameters)
        {
            try
            {
                var response = (HttpWebResponse)PostRequest(parameters, "/efood/efoodpayment").GetResponse();
                var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();

                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseString);
                PluginContext.Log.Info("---------------------");

                return JsonConvert.DeserializeObject<ApiResponse>(responseString);
            }
            catch (WebException webException)
            {
                PluginContext.Log.Error("Got Error while sending order " + parameters.basket_id + " from cache. Error: " + webException.Message);

                return null;
            }
        }

        /// <summary>
        /// Returns exactly four characters. Shorter numbers are left-padded with zeros and longer
        /// ones keep their last four digits, so 12 gives "0012" and 123456 gives "3456". A negative
        /// number such as -5 keeps its sign, giving "00-5".
        /// </summary>
        private static string GenerateChequeNumber(int number)
        {
            /*
                number = 12
                order_no = "0012"
            */

            var chequeString = number.ToString();

            if (chequeString.Length <= 4)
            {
                var order = string.Empty;

                // Adds 4 - length zeros: for "12" the loop runs twice.
                for (var i = 4 - chequeString.Length; i > 0; i--)
                {
                    order += "0";
                }

                order += chequeString;

                return order;
            }
            else
            {
                return chequeString.Substring(chequeString.Length - 4, 4);
            }

        }

        /// <summary>
        /// Builds the POST for the payment service, writes the JSON body, and returns the request
        /// without sending it, so the caller must call GetResponse.
        /// </summary>
        public static HttpWebRequest PostRequest(object parameters, string requestPath)
        {
            // The request path starts with "/", so it replaces the whole path of the configured
            // endpoint and keeps only its scheme, host and port.
            var endpoint = new Uri(ApiEndpoint, requestPath);
            var request = (HttpWebRequest)WebRequest.Create(endpoint);

            PluginContext.Log.Info("-----POST REQUEST----");
            PluginContext.Log.Info($"Uri: {endpoint}");

            request.Method = "POST";
            request.Headers.Add(HttpRequestHeader.Authorization, "Basic " + CredentialsSolvimex);

            PluginContext.Log.Info("--------HEADERS------");
            // Headers are logged with the Authorization value masked as "***". Content-Type is set
            // afterwards, so it never appears in this log block.
            foreach (var headerName in request.Headers.AllKeys)
            {
                PluginContext.Log.Info(headerName + ": " + (string.Equals(headerName, "Authorization", StringComparison.OrdinalIgnoreCase) ? "***" : request.Headers.Get(headerName)));
            }
            PluginContext.Log.Info("---------------------");

            request.Timeout = RequestTimeoutMilliseconds;
            request.ContentType = "application/json";

            var bodyStr = JsonConvert.SerializeObject(parameters);
            var bodyBytes = Encoding.UTF8.GetBytes(bodyStr);

            PluginContext.Log.Info("---------BODY--------");
            PluginContext.Log.Info(bodyStr);
            // GetRequestStream must come after Method, headers, Timeout and ContentType are set,
            // because the request cannot be changed once its stream is open.
            using (var stream = request.GetRequestStream())
            {
                stream.Write(bodyBytes, 0, bodyBytes.Length);
            }
            PluginContext.Log.Info("---------------------");

            return request;
        }

        /// <summary>
        /// Generic builder for the share API that uses the share credentials. It accepts any HTTP
        /// method and writes a body only when parameters is not null. GET callers pass no
        /// parameters, since HttpWebRequest refuses a request stream for GET.
        /// </summary>
        public static HttpWebRequest ApiRequest(Uri uriWithQuerry, string method, object parameters = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(uriWithQuerry);

            PluginContext.Log.Info("-----" + method + " REQUEST----");
            PluginContext.Log.Info($"Uri: {uriWithQuerry}");

            request.Method = method;
            request.Headers.Add(HttpRequestHeader.Authorization, "Basic " + Credentials);

            PluginContext.Log.Info("--------HEADERS------");
            foreach (var headerName in request.Headers.AllKeys)
            {
                PluginContext.Log.Info(headerName + ": " + (string.Equals(headerName, "Authorization", StringComparison.OrdinalIgnoreCase) ? "***" : request.Headers.Get(headerName)));
            }
            PluginContext.Log.Info("---------------------");

            request.ContentType = "application/json";

            // A null object serializes to the text "null", but that string is only used inside the
            // non-null branch below.
            var bodyStr = JsonConvert.SerializeObject(parameters);

            if (parameters != null)
            {
                var bodyBytes = Encoding.UTF8.GetBytes(bodyStr);

                PluginContext.Log.Info("---------BODY--------");
                PluginContext.Log.Info(bodyStr);
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bodyBytes, 0, bodyBytes.Length);
                }
                PluginContext.Log.Info("---------------------");
            }

            return request;
        }

        /// <summary>
        /// Same as ApiRequest but signs with the wallet credentials and adds the Integrator-Id
        /// header. The body text is logged after it is written, not before.
        /// </summary>
        public static HttpWebRequest WalletApiRequest(Uri uriWithQuerry, string method, object parameters = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(uriWithQuerry);

            PluginContext.Log.Info("-----" + method + " REQUEST----");
            PluginContext.Log.Info($"Uri: {uriWithQuerry}");

            request.Method = method;
            request.Headers.Add(HttpRequestHeader.Authorization, "Basic " + WalletCredentials);
            // This overload of Headers.Add takes a single "Name: value" string and splits it at
            // the colon.
            request.Headers.Add("Integrator-Id: " + _integratorId);

            PluginContext.Log.Info("--------HEADERS------");
            foreach (var headerName in request.Headers.AllKeys)
            {
                PluginContext.Log.Info(headerName + ": " + (string.Equals(headerName, "Authorization", StringComparison.OrdinalIgnoreCase) ? "***" : request.Headers.Get(headerName)));
            }
            PluginContext.Log.Info("---------------------");

            request.ContentType = "application/json";

            var bodyStr = JsonConvert.SerializeObject(parameters);

            if (parameters != null)
            {
                var bodyBytes = Encoding.UTF8.GetBytes(bodyStr);

                PluginContext.Log.Info("---------BODY--------");
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bodyBytes, 0, bodyBytes.Length);
                }
                PluginContext.Log.Info(bodyStr);
                PluginContext.Log.Info("---------------------");
            }
            return request;
        }

        /// <summary>
        /// Reloads the order by the cached id and reports a SPEND for it to the share service.
        /// Items and payments are converted from the hundredths-based strings that Converter
        /// produces into decimal strings with a dot separator. Any WebException is turned into a
        /// PaymentActionFailedException.
        /// </summary>
        public static object ApiEarnRequest(OrderCache orderCache, OrderCheckin orderCheckin)
        {
            const string methodUri = "pos-share/earnpoints";
            const string methodCall = "POST";
            PluginContext.Log.Info("Call API Earn Share Points.");

            var order = PluginContext.Operations.GetOrderById(orderCache.Id);

            List<Itemdata> productInfos = new List<Itemdata>();
            var productList = Converter.GetApiProductsFromOrder(order);

            // The en-US number format fixes the decimal separator as "." whatever the terminal's
            // culture is.
            NumberFormatInfo numberFormatInfo = new CultureInfo("en-US", false).NumberFormat;

            foreach (var product in productList)
            {
                // sal_amt_wtax is in hundredths: "1234" becomes 12.34 and, with format "F" (two
                // decimals), the string "12.34".
                var priceStr = (Convert.ToDecimal(product.sal_amt_wtax) / 100).ToString("F", numberFormatInfo);

                productInfos.Add(new Itemdata
                {
                    Itemcode = product.item_brcode,
                    ItemQty = product.sal_unit_qty.Replace(",", "."),
                    Base_Price = priceStr
                });
            }

            var paymentList = Converter.GetApiPaymentFromOrder(order, orderCheckin.CardInfo);

            List<PaymentDetails> paymentDetails = new List<PaymentDetails>();
            foreach (var paymentType in paymentList)
            {
                // decimal.Parse uses the current culture, which is harmless here because the
                // payment amount is an integer string in hundredths: "2500" gives 25.00.
                decimal paymentAmount = decimal.Parse(paymentType.payment_amount) / 100;

                paymentDetails.Add(new PaymentDetails
                {
                    payment_method = paymentType.payment_type,
                    amount = paymentAmount.ToString("F", numberFormatInfo)
                });
            }

            var parameters = new ApiEarnPointsShareRequest
            {
                h_member_id = orderCheckin.ClientInfo.Res.MemberId,
                h_order_id = orderCache.Id.ToString(),
                h_bit_date = DateTime.Now,
                h_bit_type = "SPEND",
                h_bit_amount = orderCache.FullSum.ToString().Replace(",", "."),
                h_location = Location,
                h_pos_terminal_id = EvreVikPlugin.BasicTerminalInfo.TerminalId,
                h_pos_cashier_id = CashierId,
                h_device = "POS",
                Itemdata = productInfos,
                payment_details = paymentDetails
            };

            try
            {
                var response = (HttpWebResponse)ApiRequest(new Uri(ShareApiEndpoint, methodUri), methodCall, parameters).GetResponse();
                var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();

                var result = JsonConvert.DeserializeObject<ApiEarnPointsShareResponse>(responseString);

                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseString);
                PluginContext.Log.Info("---------------------");

                return result;
            }
            catch (WebException webException)
            {
                if (webException.Response != null)
                {
                    var errorString = new StreamReader(webException.Response.GetResponseStream()).ReadToEnd();

                    PluginContext.Log.Info("-------EX RESPONSE------");
                    PluginContext.Log.Info(errorString);
                    PluginContext.Log.Info("---------------------");
                }

                throw new PaymentActionFailedException(webException.Message);
            }
        }

        /// <summary>
        /// Sends a cancel for an earlier points transaction and returns true only if the reply
        /// status contains "success" in any letter case. Only the member id and cancel id are
        /// copied from the argument; the date is taken fresh from DateTime.Now.
        /// </summary>
        internal static bool ApiCancelPurchase(ApiCancelPointsShareRequest cancelCache)
        {
            const string method = "pos-share/cancel";
            const string methodCall = "POST";
            PluginContext.Log.Info("Call API Cancel Purchase");

            var parameters = new ApiCancelPointsShareRequest
            {
                h_member_id = cancelCache.h_member_id,
                h_bit_date = DateTime.Now,
                cancel_bit_id = cancelCache.cancel_bit_id
            };

            try
            {
                var response = (HttpWebResponse)ApiRequest(new Uri(ShareApiEndpoint, method), methodCall, parameters).GetResponse();

                var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();

                var result = JsonConvert.DeserializeObject<ApiCancelPointsShareResponse>(responseString);
                // Lower-casing before Contains makes "SUCCESS" and "Success" both count.
                var isSuccess = result.Status.ToLower().Contains("success");

                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseString);
                PluginContext.Log.Info("---------------------");

                return isSuccess;
            }
            catch (WebException webException)
            {
                if (webException.Response != null)
                {
                    var errorString = new StreamReader(webException.Response.GetResponseStream()).ReadToEnd();

                    PluginContext.Log.Info("-------EX RESPONSE------");
                    PluginContext.Log.Info(errorString);
                    PluginContext.Log.Info("---------------------");
                }

                throw new PaymentActionFailedException(webException.Message);
            }
        }

        /// <summary>
        /// Looks up a member by id with a GET on the share service. FindClient becomes false when
        /// the status code contains "error". A status containing "success" is passed through
        /// Converter.CheckBalanceResult, and FindClient is then set again to true in case that call
        /// changed it.
        /// </summary>
        public static ApiMemberLookupResponse ApiMemberRequest(string id)
        {
            const string methodUri = "pos-share/memberid/";
            const string methodCall = "GET";

            ApiMemberLookupResponse result = new ApiMemberLookupResponse();
            PluginContext.Log.Info("Call API Member Share.");
            try
            {

                // The id is appended to the relative path unescaped, so characters such as "/" or
                // "?" in it change the resolved URI.
                var requestUri = methodUri + id;
                var response = (HttpWebResponse)ApiRequest(new Uri(ShareApiEndpoint, requestUri), methodCall).GetResponse();
                var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();

                result = JsonConvert.DeserializeObject<ApiMemberLookupResponse>(responseString);

                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseString);
                PluginContext.Log.Info("---------------------");

                result.FindClient = !result.StatusCode.ToLower().Contains("error");

                if (result.StatusCode.ToLower().Contains("success"))
                {
                    result = Converter.CheckBalanceResult(result);
                    result.FindClient = true;
                }

                return result;
            }
            catch (WebException webException)
            {
                if (webException.Response != null)
                {
                    var errorString = new StreamReader(webException.Response.GetResponseStream()).ReadToEnd();

                    PluginContext.Log.Info("-------EX RESPONSE------");
                    PluginContext.Log.Info(errorString);
                    PluginContext.Log.Info("---------------------");
                }

                throw new PaymentActionFailedException(webException.Message);
            }
        }

        /// <summary>
        /// Requests a PAYMENT_WITH_POINTS burn for the points held in orderCache.PointsToSpend. The
        /// order id comes from the order argument when it is given, otherwise from the order stored
        /// in the check-in data. The card, os and vm parameters are not read here.
        /// </summary>
        public static object ApiBurnRequest(CardInputDialogResult card, IOrder order, IOperationService os, IViewManager vm, OrderCheckin orderCache)
        {
            const string methodUri = "pos-share/burnpoints";
            const string methodCall = "POST";
            PluginContext.Log.Info("Call API Burn Share Points.");
            var parameters = new ApiBurnPointsShareRequest
            {
                h_member_id = orderCache.ClientInfo.Res.MemberId,
                h_bit_date = DateTime.Now,
                h_bit_type = "PAYMENT_WITH_POINTS",
                h_location = Location,
                h_pos_cashier_id = CashierId,
                h_pos_terminal_id = EvreVikPlugin.BasicTerminalInfo.TerminalId,
                h_order_id = order != null ? order.Id.ToString() : orderCache.Order.Id.ToString(),
                h_points_burn = orderCache.PointsToSpend.ToString().Replace(",", "."),
                device = "POS"
            };

            try
            {
                var response = (HttpWebResponse)ApiRequest(new Uri(ShareApiEndpoint, methodUri), methodCall, parameters).GetResponse();
                var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();

                var result = JsonConvert.DeserializeObject<ApiBurnPointsShareResponse>(responseString);

                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseString);
                PluginContext.Log.Info("---------------------");

                return result;
            }
            catch (WebException webException)
            {
                if (webException.Response != null)
                {
                    var errorString = new StreamReader(webException.Response.GetResponseStream()).ReadToEnd();

                    PluginContext.Log.Info("-------EX RESPONSE------");
                    PluginContext.Log.Info(errorString);
                    PluginContext.Log.Info("---------------------");
                }

                throw new PaymentActionFailedException(webException.Message);
            }
        }

        /// <summary>
        /// Sends one wallet command and returns an AuthPayCancelResponse on success, the raw error
        /// body string when the server answered with an error, or null when there was no response.
        /// The return type is object, so callers must check which one they got.
        /// </summary>
        public static object ApiAuthPayCancelRequest(string apiMethod, OrderCopy order, decimal? pluginSum, bool itsPayMethod, string sstCode = null)
        {
            const string methodUri = "api";
            const string methodCall = "POST";

            PluginContext.Log.Info("Call API Auth/Pay/Cancel Share Wallet.");

            // Both config sections are Hashtables mapping an SST code, or "DEFAULT", to a terminal
            // id or MID. They are read again on every call, so edits to the config file take
            // effect without a restart.
            var walletMids = ((Hashtable)ConfigurationManager.GetSection("userSettings/WalletTerminalMId")).Cast<DictionaryEntry>()
                 .ToDictionary(d => (string)d.Key, d => (string)d.Value);

            var terminalIds = ((Hashtable)ConfigurationManager.GetSection("userSettings/WalletTerminalId")).Cast<DictionaryEntry>()
                .ToDictionary(d => (string)d.Key, d => (string)d.Value);

            string terminalId;
            string terminalMid;

            // An unknown code is not retried with "DEFAULT": TryGetValue then leaves terminalId
            // and terminalMid null, and they are serialized that way.
            if (!string.IsNullOrEmpty(sstCode))
            {
                terminalIds.TryGetValue(sstCode, out terminalId);

                walletMids.TryGetValue(sstCode, out terminalMid);
            }
            else
            {
                terminalIds.TryGetValue("DEFAULT", out terminalId);

                walletMids.TryGetValue("DEFAULT", out terminalMid);
            }

            try
            {
                object parameters;

                // Pay and auth requests carry the looked-up terminal, the amount and the currency.
                // Otherwise a CancelRequest is built that uses the static wallet terminal settings
                // instead of the per-SST lookup.
                if (itsPayMethod)
                {
                    parameters = new AuthPayRequest
                    {
                        command = apiMethod,
                        integratorReference = new StringBuilder("60" + StoreKey + EvreVikPlugin.BasicTerminalInfo.TerminalId +
                            order.Number.ToString("0000") + order.OpenTime.ToString("yyMMddHHmm")).ToString(),
                        terminalId = terminalId,
                        terminalMid = terminalMid,
                        amount = decimal.ToInt32(pluginSum.Value).ToString(),
                        currency = "AED",
                        extraData = new AuthPayRequest.ExtraData
                        {
                            iikoOrderId = order.Id.ToString()
                        }
                    };
                }
                else
                {
                    parameters = new CancelRequest
                    {
                        command = apiMethod,
                        integratorReference = new StringBuilder("60" + StoreKey + EvreVikPlugin.BasicTerminalInfo.TerminalId +
                            order.Number.ToString("0000") + order.OpenTime.ToString("yyMMddHHmm")).ToString(),
                        terminalId = _terminalId,
                        terminalMid = _terminalMid
                    };
                }

                var response = (HttpWebResponse)WalletApiRequest(new Uri(ShareApiEndpointWallet, methodUri), methodCall, parameters).GetResponse();
                var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();

                var result = JsonConvert.DeserializeObject<AuthPayCancelResponse>(responseString);

                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseString);
                PluginContext.Log.Info("---------------------");

                return result;
            }
            catch (WebException webException)
            {
                // Logs the exception but returns instead of rethrowing, so callers never see a
                // WebException from this method.
                PluginContext.Log.Error($"Got error, requesting trx:", webException);

                if (webException.Response != null)
                {
                    var errorString = new StreamReader(webException.Response.GetResponseStream()).ReadToEnd();

                    PluginContext.Log.Info("-------EX RESPONSE------");
                    PluginContext.Log.Info(errorString);
                    PluginContext.Log.Info("---------------------");

                    return errorString;
                }

                return null;
            }
        }
        /// <summary>
        /// Polls the wallet status service for the order's transaction with a plain GET. It sends
        /// no Authorization header and catches every exception, so any failure, including bad JSON
        /// or a bad endpoint setting, comes back as null.
        /// </summary>
        public static WebhookApiResponse WebhookApiRequest(OrderCopy order)
        {
            try
            {
                const string methodUri = "api/transactions/";
                const string methodCall = "GET";

                // The status endpoint is read from settings on each call, not cached in a static
                // field.
                Uri uriApi = new Uri(Settings.Default.WalletStatusEndPoint);

                PluginContext.Log.Info("Call API Auth/Pay/Cancel Share Wallet.");

                var fullUrl = methodUri + order.Id.ToString();
                // The relative path has no leading slash and resolves against the base URI, so a
                // base without a trailing slash loses its last path segment.
                var requestUri = new Uri(uriApi, fullUrl);

                var request = (HttpWebRequest)WebRequest.Create(requestUri);

                PluginContext.Log.Info("-----" + methodCall + " REQUEST----");
                PluginContext.Log.Info($"Uri: {requestUri}");

                request.Method = methodCall;

                PluginContext.Log.Info("---------------------");

                var response = (HttpWebResponse)request.GetResponse();
                var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();

                var result = JsonConvert.DeserializeObject<WebhookApiResponse>(responseString);

                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseString);
                PluginContext.Log.Info("---------------------");

                return result;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Got error, requesting trx status:", ex);

                return null;
            }
        }

        /// <summary>
        /// Returns credentials from the operation service's PIN authentication, using the PIN held
        /// in code, for calls that need a logged-in user.
        /// </summary>
        public static Resto.Front.Api.Data.Security.ICredentials GetCredentials(IOperationService service)
        {
            return service.AuthenticateByPin("<PIN_PLACEHOLDER>");
        }
    }
}
