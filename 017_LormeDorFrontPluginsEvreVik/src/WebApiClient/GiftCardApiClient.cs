using LormeDor.Front.Plugins.EvreVik.Cache;
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using LormeDor.Front.Plugins.EvreVik.WebApiClient.GiftCardDTO;

namespace LormeDor.Front.Plugins.EvreVik.WebApiClient
{
    public class GiftCardApiClient
    {
        private static readonly Uri ApiGiftEndPoint = new Uri(LormeDor.Front.Plugins.EvreVik.Properties.Settings.Default.ApiGiftEndPoint);
        private static readonly string _giftMerchantId = LormeDor.Front.Plugins.EvreVik.Properties.Settings.Default.GiftMerchantId;
        private static readonly string _giftCashierId = LormeDor.Front.Plugins.EvreVik.Properties.Settings.Default.GiftCashierId;
        private static readonly string _giftTerminalId = LormeDor.Front.Plugins.EvreVik.Properties.Settings.Default.GiftTerminalId;
        private static readonly string _giftCredentials = LormeDor.Front.Plugins.EvreVik.Properties.Settings.Default.GiftApiCredentials;

        private static HttpWebRequest ApiRequest(Uri uriWithQuerry, String method, object parameters = null)
        {
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(uriWithQuerry);
#if DEBUG

            Resto.Front.Api.PluginContext.Log.Info("-----" + method + " REQUEST----");
            Resto.Front.Api.PluginContext.Log.Info(string.Format("Uri: {0}", uriWithQuerry));
#endif
            request.Method = method;

            request.Headers.Add(HttpRequestHeader.Authorization, "Basic " + _giftCredentials);
#if DEBUG
            Resto.Front.Api.PluginContext.Log.Info("--------HEADERS------");
            foreach (var header in request.Headers.AllKeys)
            {
                var headerValue = string.Equals(header, "Authorization", StringComparison.OrdinalIgnoreCase) ? "***" : request.Headers.Get(header);
                Resto.Front.Api.PluginContext.Log.Info(header + ": " + headerValue);
            }
            Resto.Front.Api.PluginContext.Log.Info("---------------------");
#endif
            request.ContentType = "application/json";
            var json = JsonConvert.SerializeObject(parameters);
            if (json != "null")
            {  // We need to be sure that there is something to send
                byte[] formDataBytes = Encoding.UTF8.GetBytes(json);
#if DEBUG
                Resto.Front.Api.PluginContext.Log.Info("---------BODY--------");
                Resto.Front.Api.PluginContext.Log.Info(json);
#endif

                using (Stream postStream = request.GetRequestStream())
                {
                    postStream.Write(formDataBytes, 0, formDataBytes.Length);
                }

#if DEBUG
                Resto.Front.Api.PluginContext.Log.Info("---------------------");
#endif
            }

            return request;
        }
        public static ApiRedemptionResponse ApiRedemptionRequest(GiftCardCheckin checkin)
        {
            // build the uri with query
            string path = "redemption";
            var method = "POST";
            var body = new ApiRedemptionRequest
            {
                CashierId = _giftCashierId,
                TerminalId = _giftTerminalId,
                MerchantId = _giftMerchantId,
                TransactionNumber = checkin.TransactionNumber,
                Gencode = checkin.GenCode,
                CardNumber = checkin.CardNumber,
                Amount = checkin.Amount.ToString().Replace(",", ".")
            };

            try
            {
                var webResponse = (HttpWebResponse)ApiRequest(new Uri(ApiGiftEndPoint, path), method, body).GetResponse();

                using (var responseStream = new StreamReader(webResponse.GetResponseStream()))
                {
                    var responseContent = responseStream.ReadToEnd();

                    var result = JsonConvert.DeserializeObject<ApiRedemptionResponse>(responseContent);
#if DEBUG
                    Resto.Front.Api.PluginContext.Log.Info("-------RESPONSE------");
                    Resto.Front.Api.PluginContext.Log.Info(responseContent);
                    Resto.Front.Api.PluginContext.Log.Info("---------------------");
#endif
                    return result;
                }
            }
            catch (WebException e)
            {

#if DEBUG
                if (e.Response != null)
                {
                    using (var responseStream = new StreamReader(e.Response.GetResponseStream()))
                    {
                        var responseContent = responseStream.ReadToEnd();
                        Resto.Front.Api.PluginContext.Log.Info("-------EX RESPONSE------");
                        Resto.Front.Api.PluginContext.Log.Info(responseContent);
                        Resto.Front.Api.PluginContext.Log.Info("---------------------");
                    }
                }
#endif
                if (e.Response != null)
                {
                    e.Response.Dispose();
                }

                // return fail response
                return new ApiRedemptionResponse
                {
                    IsSuccessful = false,
                    ErrorCode = e.Status.ToString(),
                    ErrorMessage = e.Message
                };
            }
        }

        public static ApiReversalResponse ApiReversalRequest(GiftCardCheckin checkin, string newTransNum)
        {
            // build the uri with query
            string path = "reversal";
            var method = "POST";
            var body = new ApiReversalRequest
            {
                CashierId = _giftCashierId,
                TerminalId = _giftTerminalId,
                MerchantId = _giftMerchantId,
                OriginalCashierId = _giftCashierId,
                OriginalMerchantId = _giftMerchantId,
                OriginalTerminalId = _giftTerminalId,
                OriginalTransNumber = checkin.TransactionNumber,
                TransactionNumber = newTransNum,
                CardNo = checkin.CardNumber
            };

            try
            {
                var webResponse = (HttpWebResponse)ApiRequest(new Uri(ApiGiftEndPoint, path), method, body).GetResponse();

                using (var responseStream = new StreamReader(webResponse.GetResponseStream()))
                {
                    var responseContent = responseStream.ReadToEnd();

                    var result = JsonConvert.DeserializeObject<ApiReversalResponse>(responseContent);
#if DEBUG
                    Resto.Front.Api.PluginContext.Log.Info("-------RESPONSE------");
                    Resto.Front.Api.PluginContext.Log.Info(responseContent);
                    Resto.Front.Api.PluginContext.Log.Info("---------------------");
#endif
                    return result;
                }
            }
            catch (WebException e)
            {

#if DEBUG
                if (e.Response != null)
                {
                    using (var responseStream = new StreamReader(e.Response.GetResponseStream()))
                    {
                        var responseContent = responseStream.ReadToEnd();
                        Resto.Front.Api.PluginContext.Log.Info("-------EX RESPONSE------");
                        Resto.Front.Api.PluginContext.Log.Info(responseContent);
                        Resto.Front.Api.PluginContext.Log.Info("---------------------");
                    }
                }
#endif
                if (e.Response != null)
                {
                    e.Response.Dispose();
                }

                // return fail response
                return new ApiReversalResponse
                {
                    IsSuccessful = false,
                    ErrorCode = e.Status.ToString(),
                    ErrorMessage = e.Message
                };     
            }

        }
        public static ApiVoidResponse ApiVoidRequest(ReconciliationRecord checkin)
        {
            // build the uri with query
            string path = "voidTransaction";
            var method = "POST";
            var body = new ApiVoidRequest
            {
                CashierId = _giftCashierId,
                TerminalId = _giftTerminalId,
                MerchantId = _giftMerchantId,
                OriginalCashierId = _giftCashierId,
                OriginalMerchantId = _giftMerchantId,
                OriginalTerminalId = _giftTerminalId,
                TransactionNumber = "420" + checkin.TransactionNumber,
                ReferenceNumber = checkin.ReferenceNumber
            };

            try
            {
                var webResponse = (HttpWebResponse)ApiRequest(new Uri(ApiGiftEndPoint, path), method, body).GetResponse();

                using (var responseStream = new StreamReader(webResponse.GetResponseStream()))
                {
                    var responseContent = responseStream.ReadToEnd();

                    var result = JsonConvert.DeserializeObject<ApiVoidResponse>(responseContent);
#if DEBUG
                    Resto.Front.Api.PluginContext.Log.Info("-------RESPONSE------");
                    Resto.Front.Api.PluginContext.Log.Info(responseContent);
                    Resto.Front.Api.PluginContext.Log.Info("---------------------");
#endif
                    return result;
                }
            }
            catch (WebException e)
            {
#if DEBUG
                if (e.Response != null)
                {
                    using (var responseStream = new StreamReader(e.Response.GetResponseStream()))
                    {
                        var responseContent = responseStream.ReadToEnd();
                        Resto.Front.Api.PluginContext.Log.Info("-------EX RESPONSE------");
                        Resto.Front.Api.PluginContext.Log.Info(responseContent);
                        Resto.Front.Api.PluginContext.Log.Info("---------------------");
                    }
                }
#endif
                if (e.Response != null)
                {
                    e.Response.Dispose();
                }
                // return fail response
                return new ApiVoidResponse
                {
                    IsSuccessful = false,
                    ErrorCode = e.Status.ToString(),
                    ErrorMessage = e.Message
                };
            }
        }

        public static ApiBalanceResponse ApiBalanceRequest(string cardNo, string number, string genCode)
        {
            // build the uri with query
            string path = "balance";
            var method = "POST";
            var body = new ApiBalanceRequest
            {
                CashierId = _giftCashierId,
                TerminalId = _giftTerminalId,
                MerchantId = _giftMerchantId,
                CardNumber = cardNo,
                TransactionNumber = number,
                Gencode = genCode,
            };

            try
            {
                var webResponse = (HttpWebResponse)ApiRequest(new Uri(ApiGiftEndPoint, path), method, body).GetResponse();

                using (var responseStream = new StreamReader(webResponse.GetResponseStream()))
                {
                    var responseContent = responseStream.ReadToEnd();

                    var result = JsonConvert.DeserializeObject<ApiBalanceResponse>(responseContent);
#if DEBUG
                    Resto.Front.Api.PluginContext.Log.Info("-------RESPONSE------");
                    Resto.Front.Api.PluginContext.Log.Info(responseContent);
                    Resto.Front.Api.PluginContext.Log.Info("---------------------");
#endif
                    return result;
                }
            }
            catch (WebException e)
            {

#if DEBUG
                if (e.Response != null)
                {
                    using (var responseStream = new StreamReader(e.Response.GetResponseStream()))
                    {
                        var responseContent = responseStream.ReadToEnd();
                        Resto.Front.Api.PluginContext.Log.Info("-------EX RESPONSE------");
                        Resto.Front.Api.PluginContext.Log.Info(responseContent);
                        Resto.Front.Api.PluginContext.Log.Info("---------------------");
                    }
                }
#endif
                if (e.Response != null)
                {
                    e.Response.Dispose();
                }

                // return fail response
                return new ApiBalanceResponse
                {
                    IsSuccessful = false,
                    ErrorCode = e.Status.ToString(),
                    ErrorMessage = e.Message
                };
            }
        }

        public static ApiConfirmTransactionResponse ApiConfirmTransactionRequest(string referenceNumber)
        {
            // build the uri with query
            string path = "confirmTransaction";
            var method = "POST";
            var body = new ApiConfirmTransactionRequest
            {
                CashierId = _giftCashierId,
                TerminalId = _giftTerminalId,
                MerchantId = _giftMerchantId,
                ReferenceNumber = referenceNumber,
            };

            try
            {
                var webResponse = (HttpWebResponse)ApiRequest(new Uri(ApiGiftEndPoint, path), method, body).GetResponse();

                using (var responseStream = new StreamReader(webResponse.GetResponseStream()))
                {
                    var responseContent = responseStream.ReadToEnd();

                    var result = JsonConvert.DeserializeObject<ApiConfirmTransactionResponse>(responseContent);
#if DEBUG
                    Resto.Front.Api.PluginContext.Log.Info("-------RESPONSE------");
                    Resto.Front.Api.PluginContext.Log.Info(responseContent);
                    Resto.Front.Api.PluginContext.Log.Info("---------------------");
#endif
                    return result;
                }
            }
            catch (WebException e)
            {

#if DEBUG
                if (e.Response != null)
                {
                    using (var responseStream = new StreamReader(e.Response.GetResponseStream()))
                    {
                        var responseContent = responseStream.ReadToEnd();
                        Resto.Front.Api.PluginContext.Log.Info("-------EX RESPONSE------");
                        Resto.Front.Api.PluginContext.Log.Info(responseContent);
                        Resto.Front.Api.PluginContext.Log.Info("---------------------");
                    }
                }
#endif
                if (e.Response != null)
                {
                    e.Response.Dispose();
                }

                // return fail response
                return new ApiConfirmTransactionResponse
                {
                    IsSuccessful = false,
                    ErrorCode = e.Status.ToString(),
                    ErrorMessage = e.Message
                };
            }
        }

        public static object ApiReconciliationRequest(ApiReconciliationRequest apiReconciliationParameters)
        {
            string path = "reconciliation";

            var method = "POST";

            try
            {
                var webResponse = (HttpWebResponse)ApiRequest(new Uri(ApiGiftEndPoint, path), method, apiReconciliationParameters).GetResponse();
                using (var responseStream = new StreamReader(webResponse.GetResponseStream()))
                {
                    var responseContent = responseStream.ReadToEnd();
                    var result = JsonConvert.DeserializeObject<ApiReconciliationResponse>(responseContent);
#if DEBUG
                    Resto.Front.Api.PluginContext.Log.Info("-------RESPONSE------");
                    Resto.Front.Api.PluginContext.Log.Info(responseContent);
                    Resto.Front.Api.PluginContext.Log.Info("---------------------");
#endif
                    return result;
                }
            }
            catch (WebException e)
            {
#if DEBUG
                if (e.Response != null)
                {
                    using (var responseStream = new StreamReader(e.Response.GetResponseStream()))
                    {
                        var responseContent = responseStream.ReadToEnd();
                        Resto.Front.Api.PluginContext.Log.Info("-------EX RESPONSE------");
                        Resto.Front.Api.PluginContext.Log.Info(responseContent);
                        Resto.Front.Api.PluginContext.Log.Info("---------------------");
                    }
                }
#endif
                if (e.Response != null)
                {
                    e.Response.Dispose();
                }
                throw new Resto.Front.Api.Exceptions.CafeSessionException(e.Message);
            }
        }
    }
}
