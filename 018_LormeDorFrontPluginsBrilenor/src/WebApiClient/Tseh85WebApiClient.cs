/*
 * Sends loyalty operations from the point-of-sale front to a remote JSON HTTP API: shop
 * registration, client lookup, card issue and replacement, product upload, and purchase check, add
 * and cancel. Each public method first makes sure there is a token (Authenticate) and, except
 * SyncShopId itself, a shop id (SyncShopId); both are kept in static fields shared by every call.
 * The method then builds a parameter dictionary and passes it to one of three transport helpers
 * that return the raw HttpWebResponse. Responses are read as text, logged and deserialized with
 * Json.NET into the DTO types. A 401 answer triggers re-authentication and a repeat of the same
 * public call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using LormeDor.Front.Plugins.Brilenor.Cache;
using LormeDor.Front.Plugins.Brilenor.WebApiClient.Dto;
using LormeDor.Front.Plugins.Brilenor.WebApiClient.Helpers;
using Newtonsoft.Json;
using Resto.Front.Api.V5;
using Resto.Front.Api.V5.Data.Assortment;
using Resto.Front.Api.V5.Data.Orders;
using Resto.Front.Api.V5.Data.Payments;

namespace LormeDor.Front.Plugins.Brilenor.WebApiClient
{
    /// <summary>
    /// All state lives in the static fields below, so every caller in the process shares one token,
    /// one shop id and one pool of unsent purchases.
    /// </summary>
    internal class Tseh85WebApiClient
    {
        /// <summary>
        /// Read once from application settings when the type is initialized; sent only by
        /// Authenticate.
        /// </summary>
        private static readonly String ClientId = Properties.Settings.Default.ClientID;
        private static readonly String ClientSecret = Properties.Settings.Default.ClientSecret;
        /// <summary>
        /// Request paths are resolved relative to this with new Uri(Host, path), following standard
        /// relative resolution. Example: a base ending in "/api/" plus "cashdesk/shops/set" gives
        /// ".../api/cashdesk/shops/set", while a base ending in "/api" without the slash would drop
        /// "api" from the result.
        /// </summary>
        private static readonly Uri Host = new Uri(Properties.Settings.Default.ApiEndpoint);
        /// <summary>
        /// Example: a TimeoutSeconds setting of 30 gives 30000. It is applied to every request, and
        /// expiry surfaces as a WebException whose Status is Timeout, which the purchase methods
        /// turn into Result -1.
        /// </summary>
        private static readonly int RequestTimeoutMilliseconds = Properties.Settings.Default.TimeoutSeconds * 1000; //milliseconds

        /// <summary>
        /// Holds purchases that timed out. It is filled only by the order-based AddPurchase when
        /// points is 0, and is handed off through SendPool.
        /// </summary>
        private static readonly FailedPaymentsRequestsPool _pool = new FailedPaymentsRequestsPool();

        /// <summary>
        /// Null until SyncShopId gets Result 0; after that it holds the host terminals group id as
        /// a string. Every method checks it for null before building ShopGUID.
        /// </summary>
        private static string _shopId = null;
        /// <summary>
        /// Null until Authenticate runs; it is replaced again whenever a call gets a 401 response.
        /// </summary>
        private static string _token = null;

        /// <summary>
        /// Posts ClientID and ClientSecret with no headers and takes the token from the response's
        /// Token header, not from the body. If that header is missing, Headers.Get returns null,
        /// _token stays null, and the next public call authenticates again. WebExceptions are
        /// logged and rethrown, so callers see the original failure.
        /// </summary>
        private static void Authenticate()
        {
            var headers = new System.Collections.Generic.Dictionary<string, string>();
            var parameters = new System.Collections.Generic.Dictionary<string, object>
            {
                {"ClientID", ClientId},
                {"ClientSecret", ClientSecret}
            };

            try
            {
                // Because these parameters contain ClientSecret, PostRequest writes *** instead of
                // the body to the log.
                var response = PostRequest(headers, parameters, "AuthenticateIIKO");

                _token = response.Headers.Get("Token");
            }
            catch (WebException e)
            {
                PluginContext.Log.Error("Could not get token: ", e);
                throw;
            }
        }

        public static void SyncShopId()
        {
            // The token must exist before the header dictionary is built, because the dictionary
            // captures the current _token value.
            if (_token == null)
            {
                Authenticate();
            }
            var headers = new System.Collections.Generic.Dictionary<string, string>
            {
                {"Token", _token}
            };

            // The terminals group's name and id are sent, and on success the id also becomes the
            // shop id used by all other calls.
            var terminalsGroup = PluginContext.Operations.GetHostTerminalsGroup();
            var parameters = new System.Collections.Generic.Dictionary<string, object>
            {
                {"Name", terminalsGroup.Name},
                {"GUID", terminalsGroup.Id.ToString()}
            };
            try
            {
                var response = PostRequest(headers, parameters, "cashdesk/shops/set");

                // The body is read fully into one string, which is then both deserialized and
                // written to the log.
                var responseFromServer = (new StreamReader(response.GetResponseStream())).ReadToEnd();
                var data = JsonConvert.DeserializeObject<Dto.ApiResponse>(responseFromServer);
                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseFromServer);
                PluginContext.Log.Info("---------------------");

                // Result 0 counts as success here and in AddProducts; any other value is a
                // server-side refusal, raised as ApiException with the server's message.
                if (data.Result == 0)
                {
                    // The shop id is not taken from the response; it is the local group id that
                    // was just sent.
                    _shopId = terminalsGroup.Id.ToString();
                    PluginContext.Log.Info($"Shop Id установлен: {_shopId}");
                }
                else
                {
                    PluginContext.Log.Warn("Could not set shop id: " + data.ErrorMessage);
                    throw new ApiException(data.ErrorMessage);
                }
            }
            catch (WebException e)
            {
                // Only HTTP 401 is retried, by re-authenticating and repeating the whole
                // registration. A timeout has no HttpWebResponse, so the null-conditional gives
                // null, the test fails, and the exception is logged and rethrown.
                if ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    PluginContext.Log.Info("Обновляем токен");
                    Authenticate();
                    SyncShopId();
                }
                else
                {
                    PluginContext.Log.Error("Could not set shop id: ", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Looks up a client for the current shop with a GET whose parameters go in the query
        /// string. It returns the deserialized InfoResponse, or null when the server answers 400. A
        /// 401 re-authenticates and repeats the lookup; any other WebException propagates to the
        /// caller.
        /// </summary>
        public static InfoResponse GetClientInfo(string clientId)
        {
            if (_token == null)
            {
                Authenticate();
            }
            var headers = new System.Collections.Generic.Dictionary<string, string>
            {
                {"Token", _token}
            };

            // SyncShopId runs after the headers are built. It may throw ApiException, which this
            // method does not catch.
            if (_shopId == null)
            {
                SyncShopId();
            }

            // Example: ShopGUID g1 and ClientGUID c1 become
            // "cashdesk/client/info?ShopGUID=g1&ClientGUID=c1".
            var parameters = new System.Collections.Generic.Dictionary<string, object>
            {
                {"ShopGUID", _shopId},
                {"ClientGUID", clientId},
            };

            try
            {
                var response = GetRequest(headers, parameters, "cashdesk/client/info");

                var responseFromServer = (new StreamReader(response.GetResponseStream())).ReadToEnd();
                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseFromServer);
                PluginContext.Log.Info("---------------------");
                return JsonConvert.DeserializeObject<Dto.InfoResponse>(responseFromServer);
            }
            catch (WebException e)
            {
                // A 400 response is turned into a null result instead of an exception. The 401
                // branch below handles a different code, so the order of these two tests does not
                // change the outcome.
                if ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.BadRequest) return null;
                if ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    PluginContext.Log.Info("Обновляем токен");
                    Authenticate();
                    return GetClientInfo(clientId);
                }

                throw;
            }
        }

        /// <summary>
        /// Binds a new card to a phone number for the current shop. Token and shop setup sit inside
        /// the try, so a WebException thrown by them is handled by the same catch as the request. A
        /// 401 re-authenticates and repeats the call, and any other WebException propagates. A
        /// server-side refusal comes back only in the returned ApiResponse fields.
        /// </summary>
        public static ApiResponse RegisterNewClient(string phoneNumber, string newCard)
        {
            try
            {
                if (_token == null)
                {
                    Authenticate();
                }
                var headers = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"Token", _token}
                };

                if (_shopId == null)
                {
                    SyncShopId();
                }

                var parameters = new System.Collections.Generic.Dictionary<string, object>
                {
                    {"ShopGUID", _shopId},
                    {"Phone", phoneNumber},
                    {"CardGUID", newCard}
                };

                // Sends the parameters twice, in the query string and as a JSON body. Unlike
                // PostRequest, this helper logs the body without masking.
                var response = PostRequestWithQuerry(headers, parameters, "cashdesk/client/card/new");

                var responseFromServer = (new StreamReader(response.GetResponseStream())).ReadToEnd();
                var data = JsonConvert.DeserializeObject<Dto.ApiResponse>(responseFromServer);
                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseFromServer);
                PluginContext.Log.Info("---------------------");
                return data;
            }
            catch (WebException e)
            {
                if ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    PluginContext.Log.Info("Обновляем токен");
                    Authenticate();
                    return RegisterNewClient(phoneNumber, newCard);
                }
                throw;
            }
        }

        /// <summary>
        /// Moves a client from an old card number to a new card id. The flow and error handling
        /// match RegisterNewClient, including sending the parameters both in the query string and
        /// in the body.
        /// </summary>
        public static ApiResponse ReplaceClientCard(string oldCard, string newCard)
        {
            try
            {
                if (_token == null)
                {
                    Authenticate();
                }
                var headers = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"Token", _token}
                };

                if (_shopId == null)
                {
                    SyncShopId();
                }

                var parameters = new System.Collections.Generic.Dictionary<string, object>
                {
                    {"ShopGUID", _shopId},
                    {"OldCardNumber", oldCard},
                    {"NewCardGUID", newCard}
                };

                var response = PostRequestWithQuerry(headers, parameters, "cashdesk/client/card/change");

                var responseFromServer = (new StreamReader(response.GetResponseStream())).ReadToEnd();
                var data = JsonConvert.DeserializeObject<Dto.ApiResponse>(responseFromServer);
                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseFromServer);
                PluginContext.Log.Info("---------------------");
                return data;
            }
            catch (WebException e)
            {
                if ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    PluginContext.Log.Info("Обновляем токен");
                    Authenticate();
                    return ReplaceClientCard(oldCard, newCard);
                }
                throw;
            }
        }

        /// <summary>
        /// Uploads products for the shop after merging entries that convert to the same Code. It
        /// returns true only when the server reports Result 0. A 401 re-authenticates and calls
        /// again with the original list, which is converted and merged again from scratch.
        /// </summary>
        public static bool AddProducts(List<IProduct> products)
        {
            if (_token == null)
            {
                Authenticate();
            }
            var headers = new System.Collections.Generic.Dictionary<string, string>
            {
                {"Token", _token}
            };

            if (_shopId == null)
            {
                SyncShopId();
            }

            var parameters = new System.Collections.Generic.Dictionary<string, object>
            {
                {"ShopGUID", _shopId}
            };

            // The first converted product with a given Code is kept; later ones only add their
            // Quantity to it. Example: codes A(1), B(2), A(3) give A(4), B(2), in first-seen
            // order.
            var productsList = new List<ApiProduct>();

            foreach (var product in products)
            {
                var convertedProduct = Converter.IikoProductToApiProduct(product);

                if (productsList.Exists(p => p.Code == convertedProduct.Code))
                {
                    var item = productsList.First(p => p.Code == convertedProduct.Code);
                    item.Quantity += convertedProduct.Quantity;
                }
                else
                {
                    productsList.Add(convertedProduct);
                }
            }
            try
            {
                // Products is added inside the try, but a retry builds a fresh dictionary, so the
                // key is never added twice.
                parameters.Add("Products", productsList);
                var response = PostRequest(headers, parameters, "cashdesk/products/add");

                var responseFromServer = (new StreamReader(response.GetResponseStream())).ReadToEnd();
                var data = JsonConvert.DeserializeObject<Dto.ApiResponse>(responseFromServer);
                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseFromServer);
                PluginContext.Log.Info("---------------------");
                return (data.Result == 0);
            }
            catch (WebException e)
            {
                if ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    PluginContext.Log.Info("Обновляем токен");
                    Authenticate();
                    return AddProducts(products);
                }
                throw;
            }
        }

        /// <summary>
        /// Records a completed order for a client: payment type, order total, points and the
        /// non-deleted product lines, plus OrderFlag when it is given. It returns the server's
        /// ApiResponse, or on failure one built locally. A 401 re-authenticates and repeats the
        /// call. A timeout returns Result -1 with a connection-lost message. Other WebExceptions
        /// are logged along with the request parameters and return a new ApiResponse with no fields
        /// set.
        /// </summary>
        public static ApiResponse AddPurchase(string clientId, int points, IOrder order, int? orderFlag)
        {
            if (_token == null)
            {
                Authenticate();
            }
            var headers = new System.Collections.Generic.Dictionary<string, string>
            {
                {"Token", _token}
            };

            if (_shopId == null)
            {
                SyncShopId();
            }

            var parameters = new System.Collections.Generic.Dictionary<string, object>
            {
                {"ShopGUID", _shopId},
                {"ClientGUID", clientId},
            };

            var payments = order.Payments.ToList();
            // Card is the default, and one matching payment is enough to switch to Cash. Example:
            // an order paid partly by card and partly in cash reports Cash. A non-cash payment
            // type whose name equals the PaymentName setting also counts.
            var convertedPaymentType = ApiPaymentType.Card;
            //Платежка наличными
            if (payments.Exists(p => p.Type.IsCash  || p.Type.Name == Properties.Settings.Default.PaymentName))
            {
                convertedPaymentType = ApiPaymentType.Cash;
            }
            // Sent as the enum's integer value.
            parameters.Add("TypePayment", (int)convertedPaymentType);

            parameters.Add("Price", order.ResultSum);
            parameters.Add("Points", points);

            // Only product items are sent; other order item kinds fail the type test and are
            // dropped, and deleted product lines are skipped below.
            var items = order.Items.ToList();
            var orderedItems = items
                .Where(i => i is IOrderProductItem)
                .Select(i => i as IOrderProductItem);

            var convertedOrder = new List<ApiProduct>();

            foreach (var product in orderedItems.Where(p => !p.Deleted))
            {
                var convertedProduct = Converter.ProcessedProductToApiProduct(product);
                convertedOrder.Add(convertedProduct);
            }

            parameters.Add("Products", convertedOrder);
            // When orderFlag is null, the OrderFlag key is left out of the JSON entirely rather
            // than sent as null.
            if (orderFlag.HasValue)
                parameters.Add("OrderFlag", orderFlag.Value);

            try
            {
                var response = PostRequest(headers, parameters, "cashdesk/purchase/add");

                var responseFromServer = (new StreamReader(response.GetResponseStream())).ReadToEnd();
                var data = JsonConvert.DeserializeObject<Dto.ApiResponse>(responseFromServer);
                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseFromServer);
                PluginContext.Log.Info("---------------------");
                return data;
            }
            catch (WebException e)
            {
                // Created before the branches so that the timeout path and the generic error path
                // both return this same object.
                var response = new ApiResponse();

                if ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    PluginContext.Log.Info("Обновляем токен");
                    Authenticate();
                    return AddPurchase(clientId, points, order, orderFlag);
                }
                
                // A timeout has no HTTP response, so it is recognised by the exception status; in
                // that case the 401 test above is false.
                if (e.Status == WebExceptionStatus.Timeout)
                {
                    // Only zero-point purchases are buffered; a purchase that spends points is
                    // reported as failed but not queued. The buffered ApiPurchase carries the same
                    // fields that were sent, in the shape read by the AddPurchase(ApiPurchase)
                    // overload.
                    if (points == 0)
                    {
                        var failedPayment = new ApiPurchase
                        {
                            ShopGUID = _shopId,
                            ClientGUID = clientId,
                            Points = points,
                            Price = order.ResultSum,
                            Products = convertedOrder.ToArray(),
                            TypePayment = convertedPaymentType,
                            OrderFlag = orderFlag
                        };
                        //Добавляем запрос в буфер
                        _pool.Add(failedPayment);
                    }

                    // -1 marks a local connection failure, separate from the server's Result 0
                    // success.
                    response.Result = -1;
                    response.ErrorMessage = "Потеряно соединение с интернетом.";
                }
                else
                {
                    PluginContext.Log.Error("Не удалось отправить заказ.");
                    PluginContext.Log.Error($"Status Code {(e.Response as HttpWebResponse)?.StatusCode}", e);
                    // The whole parameter set, products included, is logged as JSON.
                    PluginContext.Log.Info(JsonConvert.SerializeObject(parameters));
                }
                return response;
            }
        }

        /// <summary>
        /// Sends the same purchase data as AddPurchase, but to cashdesk/purchase/check, and returns
        /// the server's ApiCheckResponse. TypePayment is always Cash here, whatever the order's
        /// payments are. A 401 re-authenticates and repeats the call. Every other WebException,
        /// timeouts included, is logged and returns a new ApiCheckResponse with nothing set, and
        /// nothing is queued.
        /// </summary>
        public static ApiCheckResponse CheckPurchase(string clientId, int points, IOrder order, int? orderFlag)
        {
            if (_token == null)
            {
                Authenticate();
            }
            var headers = new System.Collections.Generic.Dictionary<string, string>
            {
                {"Token", _token}
            };

            if (_shopId == null)
            {
                SyncShopId();
            }

            var parameters = new System.Collections.Generic.Dictionary<string, object>
            {
                {"ShopGUID", _shopId},
                {"ClientGUID", clientId},
            };

            var payments = order.Payments.ToList();
            var convertedPaymentType = ApiPaymentType.Cash;
            parameters.Add("TypePayment", (int)convertedPaymentType);

            parameters.Add("Price", order.ResultSum);
            parameters.Add("Points", points);

            var items = order.Items.ToList();
            var orderedItems = items
                .Where(i => i is IOrderProductItem)
                .Select(i => i as IOrderProductItem);

            var convertedOrder = new List<ApiProduct>();

            foreach (var product in orderedItems.Where(p => !p.Deleted))
            {
                var convertedProduct = Converter.ProcessedProductToApiProduct(product);
                convertedOrder.Add(convertedProduct);
            }

            parameters.Add("Products", convertedOrder);
            if (orderFlag.HasValue)
                parameters.Add("OrderFlag", orderFlag.Value);

            try
            {
                var response = PostRequest(headers, parameters, "cashdesk/purchase/check");

                var responseFromServer = (new StreamReader(response.GetResponseStream())).ReadToEnd();
                var data = JsonConvert.DeserializeObject<Dto.ApiCheckResponse>(responseFromServer);
                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseFromServer);
                PluginContext.Log.Info("---------------------");
                return data;
            }
            catch (WebException e)
            {
                var response = new ApiCheckResponse();

                if ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    PluginContext.Log.Info("Обновляем токен");
                    Authenticate();
                    return CheckPurchase(clientId, points, order, orderFlag);
                }

                PluginContext.Log.Error("Не удалось отправить заказ.");
                PluginContext.Log.Error($"Status Code {(e.Response as HttpWebResponse)?.StatusCode}", e);
                PluginContext.Log.Info(JsonConvert.SerializeObject(parameters));
                return response;
            }
        }

        /// <summary>
        /// Cancels the purchase for a client in the current shop. Setup is inside the try, so
        /// WebExceptions from Authenticate or SyncShopId are handled here as well. The timeout test
        /// comes before the 401 test. A timeout returns Result -1 with the connection-lost message,
        /// a 401 re-authenticates and repeats the call, and any other WebException is logged and
        /// returns an ApiResponse with nothing set.
        /// </summary>
        public static ApiResponse CancelPurchase(string clientId)
        {
            try
            {
                if (_token == null)
                {
                    Authenticate();
                }
                var headers = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"Token", _token}
                };

                if (_shopId == null)
                {
                    SyncShopId();
                }

                var parameters = new System.Collections.Generic.Dictionary<string, object>
                {
                    {"ShopGUID", _shopId},
                    {"ClientGUID", clientId},
                };

                var response = PostRequest(headers, parameters, "cashdesk/purchase/cancel");

                var responseFromServer = (new StreamReader(response.GetResponseStream())).ReadToEnd();
                var data = JsonConvert.DeserializeObject<Dto.ApiResponse>(responseFromServer);
                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseFromServer);
                PluginContext.Log.Info("---------------------");
                return data;
            }
            catch (WebException e)
            {
                var response = new ApiResponse();
                
                if (e.Status == WebExceptionStatus.Timeout)
                {
                    response.Result = -1;
                    response.ErrorMessage = "Потеряно соединение с интернетом.";
                }
                else
                {
                    if ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        PluginContext.Log.Info("Обновляем токен");
                        Authenticate();
                        return CancelPurchase(clientId);
                    }
                    PluginContext.Log.Error("Не удалось отправить заказ.");
                }
                return response;
            }
        }

        /// <summary>
        /// Sends a purchase already packed as an ApiPurchase, using the current _shopId rather than
        /// the ShopGUID stored in the object. Unlike the order-based overload, it catches
        /// ApiException from SyncShopId and returns it as an ErrorMessage. It never queues
        /// anything: a timeout only returns Result -1.
        /// </summary>
        public static ApiResponse AddPurchase(ApiPurchase purchase)
        {
            try
            {
                if (_token == null)
                {
                    Authenticate();
                }
                var headers = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"Token", _token}
                };

                if (_shopId == null)
                {
                    SyncShopId();
                }

                // TypePayment is passed as the enum itself, so its JSON form depends on Json.NET's
                // handling of ApiPaymentType; the other overload casts it to int.
                var parameters = new System.Collections.Generic.Dictionary<string, object>
                {
                    {"ShopGUID", _shopId},
                    {"ClientGUID", purchase.ClientGUID},
                    {"TypePayment", purchase.TypePayment},
                    {"Price", purchase.Price},
                    {"Points", purchase.Points},
                    {"Products", purchase.Products}
                };
                if (purchase.OrderFlag.HasValue)
                    parameters.Add("OrderFlag", purchase.OrderFlag.Value);

                var response = PostRequest(headers, parameters, "cashdesk/purchase/add");

                var responseFromServer = (new StreamReader(response.GetResponseStream())).ReadToEnd();
                var data = JsonConvert.DeserializeObject<Dto.ApiResponse>(responseFromServer);
                PluginContext.Log.Info("-------RESPONSE------");
                PluginContext.Log.Info(responseFromServer);
                PluginContext.Log.Info("---------------------");
                return data;
            }
            catch (WebException e)
            {
                var response = new ApiResponse();

                if (e.Status == WebExceptionStatus.Timeout)
                {
                    response.Result = -1;
                    response.ErrorMessage = "Потеряно соединение с интернетом.";
                }
                else
                {
                    if ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        PluginContext.Log.Info("Обновляем токен");
                        Authenticate();
                        return AddPurchase(purchase);
                    }
                    PluginContext.Log.Error("Не удалось отправить заказ.");
                }
                return response;
            }
            catch (ApiException e)
            {
                return new ApiResponse { ErrorMessage = e.Error };
            }
        }

        /// <summary>
        /// Hands every buffered purchase to the pool's SendAll. Retry and removal rules are decided
        /// by FailedPaymentsRequestsPool.
        /// </summary>
        public static void SendPool()
        {
            _pool.SendAll();
        }

        #region API Methods
        /// <summary>
        /// Builds a GET to Host plus requestMethod with all parameters in the query string, adds
        /// each header, and returns the response. Header values are logged as ***, so the token
        /// never reaches the log. GetResponse throws WebException for error statuses and for
        /// timeouts, and the callers' catch blocks inspect that exception.
        /// </summary>
        private static HttpWebResponse GetRequest(System.Collections.Generic.IDictionary<string, string> headers,
            System.Collections.Generic.IDictionary<string, object> parameters, string requestMethod)
        {
            // Each pair becomes key=value using ToString, joined with &, in the dictionary's
            // enumeration order. Values are inserted as text, with only the Uri constructor's own
            // escaping. A null value gives "key=", and with no parameters no "?" is added.
            // Example: {A:1, B:null} gives "?A=1&B=".
            var urlParameters = parameters.Count > 0 ? "?" + String.Join("&",
                parameters.Select(prm => prm.Key + "=" + prm.Value?.ToString())
                ) : "";

            var uri = new Uri(Host, $"{requestMethod}{urlParameters}");

            var request = (HttpWebRequest)WebRequest.Create(uri);
            PluginContext.Log.Info("-----GET REQUEST-----");
            PluginContext.Log.Info($"Uri: {uri}");
            request.Method = "GET";
            request.Timeout = RequestTimeoutMilliseconds;
            PluginContext.Log.Info("-------HEADERS-------");
            foreach (var header in headers)
            {
                request.Headers.Add(header.Key, header.Value);
                PluginContext.Log.Info($"{header.Key}: ***");
            }
            PluginContext.Log.Info("---------------------");

            var response = (HttpWebResponse)request.GetResponse();
            return response;
        }

        /// <summary>
        /// Builds the same query string as GetRequest, then POSTs the same parameters again as a
        /// JSON object body. Headers are masked in the log, but the body is logged in full.
        /// </summary>
        private static HttpWebResponse PostRequestWithQuerry(System.Collections.Generic.IDictionary<string, string> headers,
            System.Collections.Generic.IDictionary<string, object> parameters, string requestMethod)
        {
            var urlParameters = parameters.Count > 0 ? "?" + String.Join("&",
                parameters.Select(prm => prm.Key + "=" + prm.Value?.ToString())
                ) : "";

            var uri = new Uri(Host, $"{requestMethod}{urlParameters}");

            var request = (HttpWebRequest)WebRequest.Create(uri);
            PluginContext.Log.Info("-----POST REQUEST----");
            PluginContext.Log.Info($"Uri: {uri}");
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Timeout = RequestTimeoutMilliseconds;
            PluginContext.Log.Info("-------HEADERS-------");
            foreach (var header in headers)
            {
                request.Headers.Add(header.Key, header.Value);
                PluginContext.Log.Info($"{header.Key}: ***");
            }

            var postData = JsonConvert.SerializeObject(parameters);
            var byteArray = Encoding.UTF8.GetBytes(postData);

            PluginContext.Log.Info("---------BODY--------");
            PluginContext.Log.Info(postData);
            PluginContext.Log.Info("---------------------");

            // The body must be written and the stream closed before GetResponse; the using block
            // closes it.
            using (var dataStream = request.GetRequestStream())
            {
                dataStream.Write(byteArray, 0, byteArray.Length);
            }

            var response = (HttpWebResponse)request.GetResponse();
            return response;
        }

        /// <summary>
        /// POSTs the parameters as a JSON object body to Host plus requestMethod, with no query
        /// string. The logged body is replaced by *** whenever a ClientSecret key is present, which
        /// happens on the Authenticate call.
        /// </summary>
        private static HttpWebResponse PostRequest(System.Collections.Generic.IDictionary<string, string> headers,
            System.Collections.Generic.IDictionary<string, object> parameters, string requestMethod)
        {
            var uri = new Uri(Host, $"{requestMethod}");

            var request = (HttpWebRequest)WebRequest.Create(uri);
            PluginContext.Log.Info("-----POST REQUEST----");
            PluginContext.Log.Info($"Uri: {uri}");
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Timeout = RequestTimeoutMilliseconds;
            PluginContext.Log.Info("-------HEADERS-------");
            foreach (var header in headers)
            {
                request.Headers.Add(header.Key, header.Value);
                PluginContext.Log.Info($"{header.Key}: ***");
            }

            // Json.NET writes the dictionary as one object whose property names are the keys, for
            // example {"ShopGUID":"g1","Points":0}. Nested lists such as Products become JSON
            // arrays.
            var postData = JsonConvert.SerializeObject(parameters);
            var byteArray = Encoding.UTF8.GetBytes(postData);
            PluginContext.Log.Info("---------BODY--------");
            PluginContext.Log.Info(parameters.ContainsKey("ClientSecret") ? "***" : postData);
            PluginContext.Log.Info("---------------------");

            using (var dataStream = request.GetRequestStream())
            {
                dataStream.Write(byteArray, 0, byteArray.Length);
            }

            // Non-success statuses and timeouts throw WebException here rather than returning, so
            // callers read the body only on success.
            return (HttpWebResponse)request.GetResponse();
        }
        #endregion
    }
}
