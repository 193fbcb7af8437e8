/*
 * Wires a front-office plugin into the host: it registers three payment systems (loyalty points,
 * gift card and wallet) and a cheque task processor, and it exposes external operations that the
 * kiosk calls over a byte-encoded RPC protocol. The constructor builds seven JSON-file-backed
 * caches in the plugin data directory and passes them to the processors, observer and queue, so
 * all of these work on the same records. Each external handler decodes the request with Helper,
 * reads its parameters by name and calls the points/wallet or gift card API client. It updates
 * caches keyed by the user session Guid and returns an encoded RpcResponse. registerOrder later
 * moves those entries from the session key to the submitted order's id. Card swipes and barcode
 * scans on an open order look up the loyalty member and attach them to the order through the
 * checkin cache.
 */
using LormeDor.Common.Cache;
using LormeDor.Front.Helpers.ExternalOperations;
using LormeDor.Front.Helpers.ExternalOperations.RPC;
using LormeDor.Front.Plugins.ShareWallet.DTO;
using LormeDor.Front.Plugins.EvreVik.Cache;
using static LormeDor.Front.Plugins.EvreVik.PaymentProcessor;
using LormeDor.Front.Plugins.EvreVik.Properties;
using LormeDor.Front.Plugins.EvreVik.WebApiClient;
using LormeDor.Front.Plugins.EvreVik.WebApiClient.Dto;
using LormeDor.Front.Plugins.EvreVik.WebApiClient.GiftCardDTO;
using LormeDor.Front.Plugins.EvreVik.WebApiClient.Helpers;
using LormeDor.Plugin.Front.SmartKiosk.DTOs;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.PlatformServices;
using System.Threading;
using System.Threading.Tasks;

namespace LormeDor.Front.Plugins.EvreVik
{
    /// <summary>
    /// The plugin entry point. The constructor does all registration, and Dispose releases every
    /// subscription it collected.
    /// </summary>
    [PluginLicenseModuleId(21016318)]
    public sealed class EvreVikPlugin : IFrontPlugin
    {
        // не поменяются
        private static readonly string StoreKey = Properties.Settings.Default.ApiStoreKey;
        /// <summary>
        /// Read once from settings and copied into every gift-card reconciliation record that this
        /// class builds.
        /// </summary>
        private static readonly string _giftCashierId = Properties.Settings.Default.GiftCashierId;
        /// <summary>
        /// Read once from settings like the cashier id. It is used only as the TerminalId of
        /// reconciliation records.
        /// </summary>
        private static readonly string _giftTerminalId = Properties.Settings.Default.GiftTerminalId;

        #region Переменные

        //список существующих терминалов
        public static List<TerminalInfo> TerminalsInfo;

        //текущий терминал
        public static TerminalInfo BasicTerminalInfo;

        //список подписок
        private readonly List<IDisposable> _subscriptions;

        //кэш данных карты лояльности
        private readonly SerializableCache<OrderCheckin> _checkinCache;

        //кэш данных для оплаты с помощью бопнусов
        private readonly SerializableCache<OrderCheckin> _purchaseCache;

        //кэш для отмены
        private readonly SerializableCache<ApiCancelPointsShareRequest> _cancelCache;

        //кэш данных карты Gift
        private readonly SerializableCache<GiftCardCheckin> _giftCardCache;
        //кэш данных для оплаты Gift
        private readonly SerializableCache<ReconciliationRecord> _giftcard_reconciliation_cache;

        /// <summary>
        /// Holds gift-card records whose void could not be completed. Each is stored with
        /// FinalStatus "N" under its session id. It is given to ChequeTaskProcessor together with
        /// the reconciliation cache.
        /// </summary>
        private readonly SerializableCache<ReconciliationRecord> _giftcard_cancellation_cache;

        //тестовый кэш
        private readonly SerializableCache<ApiPaymentCache> _apiCache;

        /// <summary>
        /// One shared instance that is reused for every card swipe or barcode scan.
        /// TryGetGuestAndShowBalance overwrites its client, card and earn/burn fields before
        /// storing it under the current order id.
        /// </summary>
        private OrderCheckin checkinToAdd;

        /// <summary>
        /// Number of leading characters of a gift-card identifier that are split off as the gen
        /// code. For example, with 3, "1234567890" gives gen code "123" and card number "4567890".
        /// With 0 or less, the whole identifier is the card number and the gen code is empty.
        /// </summary>
        private int _gencodeLenght;

        /// <summary>
        /// Kept in a field and also added to _subscriptions, so Dispose releases it with the rest.
        /// </summary>
        private readonly Observer _orderObserver;
        #endregion

        /// <summary>
        /// The order matters here. The caches must exist before the processors, observer, queue and
        /// API client receive them, and the terminal list must be loaded before BasicTerminalInfo
        /// is chosen from it.
        /// </summary>
        public EvreVikPlugin()
        {
            PluginContext.Log.Info("Initializing EvreVik plugin");
            _subscriptions = new List<IDisposable>();

            // Every cache file and terminalsInfo.json live in the host-provided data storage
            // directory, so the records persist across restarts.
            var dataDirectory = PluginContext.Integration.GetDataStorageDirectoryPath();
            _checkinCache = new SerializableCache<OrderCheckin>(Path.Combine(dataDirectory, "checkinCache.json"));
            _purchaseCache = new SerializableCache<OrderCheckin>(Path.Combine(dataDirectory, "purchaseCache.json"));
            _cancelCache = new SerializableCache<ApiCancelPointsShareRequest>(Path.Combine(dataDirectory, "cancelCache.json"));
            _giftCardCache = new SerializableCache<GiftCardCheckin>(Path.Combine(dataDirectory, "giftCardCache.json"));
            _giftcard_reconciliation_cache = new SerializableCache<ReconciliationRecord>(Path.Combine(dataDirectory, "giftCardReconciliationCache.json"));
            _giftcard_cancellation_cache = new SerializableCache<ReconciliationRecord>(Path.Combine(dataDirectory, "giftCardCancellationCache.json"));
            _apiCache = new SerializableCache<ApiPaymentCache>(Path.Combine(dataDirectory, "apiCache.json"));

            // Created once here. It is the shared object that every later scan mutates, not a
            // fresh checkin per order.
            checkinToAdd = new OrderCheckin();
            // Gift-card identifiers received by holdAuth and holdPayment are split at this length.
            _gencodeLenght = Properties.Settings.Default.GiftGencodeLenght;
            // The static terminal fields are overwritten each time a plugin instance is
            // constructed.
            TerminalsInfo = GetTerminalsInfo();
            // Picks the terminal whose OriginName is "Basic" and otherwise uses a
            // default-constructed TerminalInfo(true). GetOrderAdditionalPrintInfoExternal uses its
            // TerminalId when an order carries no SST payment info.
            BasicTerminalInfo = TerminalsInfo.FirstOrDefault(t => t.OriginName == "Basic") ?? new TerminalInfo(true);
            // Gives the API client the API cache before any payment system that calls the client
            // is registered.
            SolvimexApiClient.CacheForSolvimexApiClient(_apiCache);

            // The points processor shares the checkin, purchase and cancel caches with the
            // external points operations below. As a result, a burn held through the kiosk can be
            // cancelled from either side.
            _subscriptions.Add(PluginContext.Operations.RegisterPaymentSystem(new PaymentProcessor(_checkinCache, _purchaseCache, _cancelCache)));
            // The gift card processor shares the card cache and reconciliation cache that holdAuth
            // and holdPayment write.
            _subscriptions.Add(PluginContext.Operations.RegisterPaymentSystem(new GiftCardPaymentProcessor(_giftCardCache, _giftcard_reconciliation_cache)));
            _subscriptions.Add(PluginContext.Operations.RegisterPaymentSystem(new ShareWallet.WalletPaymentProcessor()));
            // The cheque task processor receives both reconciliation-style caches: the successful
            // records and the parked voids.
            _subscriptions.Add(PluginContext.Operations.RegisterChequeTaskProcessor(new ChequeTaskProcessor(_giftcard_reconciliation_cache, _giftcard_cancellation_cache)));

            // The handler, queue and observer are all IDisposable. They sit in the same list so
            // that Dispose releases them in registration order.
            _subscriptions.Add(new SubscriptionHandler(_purchaseCache, _checkinCache, _cancelCache, _giftCardCache));
            _subscriptions.Add(new RequestQueueShareLoyalty(_purchaseCache, _checkinCache, _apiCache));
            _orderObserver = new Observer(_checkinCache, _purchaseCache, _giftcard_reconciliation_cache);
            _subscriptions.Add(_orderObserver);

            // Swipes and scans in order edit are routed to the handlers that attach a loyalty
            // member to the order.
            _subscriptions.Add(PluginContext.Notifications.OrderEditCardSlided.Subscribe(OrderEditCardSlider));
            _subscriptions.Add(PluginContext.Notifications.OrderEditBarcodeScanned.Subscribe(OrderEditBarcodeScanned));

            // The kiosk calls these by its payment system key (the group) and the operation name.
            _subscriptions.Add(PluginContext.Operations.RegisterExternalOperation("SHARE_POINTS", "identifyGuest", IdentifyGuest));
            // holdPayment burns points and caches the cancel data that cancelPayment later needs.
            _subscriptions.Add(PluginContext.Operations.RegisterExternalOperation("SHARE_POINTS", "holdPayment", HoldPaymentPoints));
            _subscriptions.Add(PluginContext.Operations.RegisterExternalOperation("SHARE_POINTS", "cancelPayment", CancelOrderPointsPayments));
            // registerOrder must run after the hold operations. It re-keys every cache entry
            // written under the session id to the real order id.
            _subscriptions.Add(PluginContext.Operations.RegisterExternalOperation("SHARE_POINTS", "registerOrder", RegisterShareOrder));
            _subscriptions.Add(PluginContext.Operations.RegisterExternalOperation("SHARE_POINTS", "GetOrderAdditionalPrintInfoExternal", GetOrderAdditionalPrintInfoExternal));
            // For gift cards, holdAuth performs the balance lookup and holdPayment performs the
            // redemption with confirmation. Both split the identifier by _gencodeLenght.
            _subscriptions.Add(PluginContext.Operations.RegisterExternalOperation("GIFT_CARD", "holdAuth", holdAuthGiftCard));
            _subscriptions.Add(PluginContext.Operations.RegisterExternalOperation("GIFT_CARD", "holdPayment", holdPaymentGiftCard));
            _subscriptions.Add(PluginContext.Operations.RegisterExternalOperation("GIFT_CARD", "cancelPayment", CancelOrderGiftPayments));
            // Only holdPayment exists for the wallet group. A failed wallet payment is cancelled
            // inside that handler itself.
            _subscriptions.Add(PluginContext.Operations.RegisterExternalOperation("SHARE_WALLET", "holdPayment", HoldPaymentWallet));

            PluginContext.Log.Info("EvreVik plugin is initialized");
        }

        /// <summary>
        /// Voids one gift-card transaction. On success, the session's card entry and reconciliation
        /// entry are removed and the record is re-added with FinalStatus "N" under a new random
        /// Guid. The voided record therefore stays in the reconciliation cache but can no longer be
        /// found by session id. A call that throws leaves both caches untouched.
        /// </summary>
        public void CallApiVoidRequest(Guid userSessionId, ReconciliationRecord giftCardCheckin)
        {
            PluginContext.Log.Info("Call Gift ApiVoidRequest.");

            var response = GiftCardApiClient.ApiVoidRequest(giftCardCheckin);

            // An unsuccessful response with a null ErrorMessage is not treated as a failure here.
            // It falls through to the success path.
            if (!(response.IsSuccessful))
            {
                if (response.ErrorMessage != null)
                {
                    PluginContext.Log.Error($"ApiVoidRequest returne Status: {response.IsSuccessful} Message: {response.ErrorMessage}");
                    // A WebException built from a message carries status UnknownError. In
                    // CancelOrderGiftPayments it therefore takes the non-timeout branch, which
                    // parks the void.
                    throw new WebException(Resource.RefundFailed ?? "");
                }
            }

            PluginContext.Log.Info("End call.");
            _giftCardCache.Delete(userSessionId);

            _giftcard_reconciliation_cache.Delete(userSessionId);
            // The caller's record object itself is marked voided before it is stored again.
            giftCardCheckin.FinalStatus = "N";
            _giftcard_reconciliation_cache.AddOrUpdate(Guid.NewGuid(), giftCardCheckin);
        }

        private byte[] CancelOrderGiftPayments((byte[] bytesRequest, string address, int port, Guid sessionId) arg)
        {
            // Cancels the gift-card payment held for a session. Only an unknown session or an
            // exception other than WebException reports failure to the kiosk; parked voids still
            // report success.
            var rpcResponse = new RpcResponse();
            try
            {
                PluginContext.Log.Info("CancelOrderPayments External called");
                var rpcRequest = Helper.ByteArrayToRequest(arg.bytesRequest);

                rpcRequest.Params.TryGetValue("userSession", out var userSessUnparsed);
                // A missing or malformed userSession makes ToString or Guid.Parse throw. The outer
                // catch turns that into a failure response.
                var userSessionId = Guid.Parse(userSessUnparsed.ToString());

                rpcRequest.Params.TryGetValue("terminalCode", out var terminalCodeUnparsed);

                // The record is looked up by session id, so this works only before registerOrder
                // has moved the entry to the order id.
                if(_giftcard_reconciliation_cache.TryGetById(userSessionId, out var giftCardCheckin))
                {
                    try
                    {
                        CallApiVoidRequest(userSessionId, giftCardCheckin);
                    }
                    catch (WebException ex)
                    {
                        // A timeout from the client triggers two more void calls. If one of them
                        // throws a WebException, the record is parked in the cancellation cache
                        // instead.
                        if (ex.Status == WebExceptionStatus.Timeout)
                        {
                            try
                            {
                                for (int i = 0; i < 2; i++)
                                {
                                    CallApiVoidRequest(userSessionId, giftCardCheckin);
                                }
                            }
                            //if final response is null or not success cache these data
                            catch (WebException)
                            {
                                // Parking means: drop the session's card and reconciliation
                                // entries, mark the record "N" and store it under the session id
                                // in the cancellation cache for ChequeTaskProcessor.
                                _giftCardCache.Delete(userSessionId);

                                _giftcard_reconciliation_cache.Delete(userSessionId);
                                giftCardCheckin.FinalStatus = "N";
                                _giftcard_cancellation_cache.AddOrUpdate(userSessionId, giftCardCheckin);
                                PluginContext.Log.Info($"Cancellation of the operation is saved in the cache and will be performed when the cash register shift is closed");
                                PluginContext.Log.Info($"RefNo: {giftCardCheckin.ReferenceNumber}. CardNo: {giftCardCheckin.Gencode}{giftCardCheckin.CardNumber}");
                            }
                        }
                        else
                        {
                            // Any other WebException parks the record in the same way without
                            // retrying.
                            _giftCardCache.Delete(userSessionId);

                            _giftcard_reconciliation_cache.Delete(userSessionId);
                            giftCardCheckin.FinalStatus = "N";
                            _giftcard_cancellation_cache.AddOrUpdate(userSessionId, giftCardCheckin);
                            PluginContext.Log.Info($"Cancellation of the operation is saved in the cache and will be performed when the cash register shift is closed");
                            PluginContext.Log.Info($"RefNo: {giftCardCheckin.ReferenceNumber}. CardNo: {giftCardCheckin.Gencode}{giftCardCheckin.CardNumber}");
                        }
                    }
                }
                else
                {
                    // Caught by the catch below, so the kiosk receives this message as the RPC
                    // exception.
                    throw new Exception("No external payment assosiated with userSession found");
                }

                // Reached after a direct void, after the retries, or after the record was parked
                // in the cancellation cache.
                rpcResponse.Success = true;

                return Helper.ResponseToByteArray(rpcResponse);
            }
            catch (Exception ex)
            {
                rpcResponse.Success = false;
                rpcResponse.Exception = new RpcException(ex.Message);

                return Helper.ResponseToByteArray(rpcResponse);
            }
        }


        //Внешняя операция Отмена операции
        private byte[] CancelOrderPointsPayments((byte[] bytesRequest, string address, int port, Guid sessionId) arg)
        {
            // Cancels a points burn held for a session. It uses the burn id and member id that
            // HoldPaymentPoints stored in the cancel cache.
            var rpcResponse = new RpcResponse();

            try
            {
                PluginContext.Log.Info("CancelOrderPayments External called");
                //блок запроса
                var rpcRequest = Helper.ByteArrayToRequest(arg.bytesRequest);

                rpcRequest.Params.TryGetValue("userSession", out var userSessUnparsed);
                // A missing or malformed userSession throws here. The catch reports it as a failed
                // cancel.
                var userSessionId = Guid.Parse(userSessUnparsed.ToString());

                rpcRequest.Params.TryGetValue("terminalCode", out var terminalCodeUnparsed);

                //берем данные из кэша
                if(_cancelCache.TryGetById(userSessionId, out var cancelCheckin))
                {
                    // A new request is sent with the cached burn id and member id, and its date is
                    // set to the current time rather than the time of the burn.
                    var cancelRequest = new ApiCancelPointsShareRequest();
                    cancelRequest.cancel_bit_id = cancelCheckin.cancel_bit_id;
                    cancelRequest.h_member_id = cancelCheckin.h_member_id;
                    cancelRequest.h_bit_date = DateTime.Now;

                    //делаем запрос на отмену
                    PluginContext.Log.Info("Call Points ApiCancelPurchase.");

                    // A false result throws before any cache is touched, so the kiosk can retry
                    // the cancel with the same session.
                    if (!SolvimexApiClient.ApiCancelPurchase(cancelRequest))
                    {
                        throw new Exception(Resource.RefundFailed ?? "");
                    }

                    //удаляем из локального кэша
                    PluginContext.Log.Info("End call.");
                    // After a successful cancel, the session is removed from all three points
                    // caches. The checkin and purchase caches may have no entry for it.
                    _cancelCache.Delete(userSessionId);
                    _checkinCache.Delete(userSessionId);
                    _purchaseCache.Delete(userSessionId);
                }
                else
                {
                    // An unknown session is only logged. The operation still reports success.
                    PluginContext.Log.Error($"No transactions were found associated with userSessionId in SharePoints. ID - {userSessionId}");
                }
                
                rpcResponse.Success = true;

                return Helper.ResponseToByteArray(rpcResponse);
            }
            catch (Exception exception)
            {
                rpcResponse.Success = false;
                rpcResponse.Exception = new RpcException(exception.Message);

                return Helper.ResponseToByteArray(rpcResponse);
            }
        }

        //Вызов клиентом, установление соответствия между временным идентификатором заказа и фиксированным
        private byte[] RegisterShareOrder((byte[] bytesRequest, string address, int port, Guid sessionId) arg)
        {
            // Re-keys everything cached under the kiosk's temporary user session to the id of the
            // order that was actually submitted. Each cache is handled independently, so an
            // exception partway through leaves the earlier caches already moved.
            var rpcResponse = new RpcResponse();

            try
            {
                PluginContext.Log.Info("RegisterShareOrder External called");
                //блок запроса
                var rpcRequest = Helper.ByteArrayToRequest(arg.bytesRequest);

                rpcRequest.Params.TryGetValue("userSession", out var userSessUnparsed);
                var userSessionId = Guid.Parse(userSessUnparsed.ToString());

                rpcRequest.Params.TryGetValue("submittedOrderId", out var submittedOrderId);
                // Both ids must be valid Guids. Otherwise Guid.Parse throws and nothing is
                // re-keyed.
                var submittedOrderGuid = Guid.Parse(submittedOrderId.ToString());

                //подменяем ключ в кэше
                if(_checkinCache.TryGetById(userSessionId, out var chekinCache))
                {
                    // The checkin is rebuilt rather than just moved. It gets a snapshot of the
                    // submitted order, has its points to spend cleared and is set to Earn.
                    _checkinCache.Delete(userSessionId);
                    
                    var submittedOrder = PluginContext.Operations.GetOrderById(submittedOrderGuid);

                    var products = new List<ProductsCache>();

                    // Only product items are snapshotted. Each contributes its amount, cost and
                    // product fast code; other item kinds are skipped.
                    foreach (var item in submittedOrder.Items.ToList().Where(i => i is IOrderProductItem).Select(i => i as IOrderProductItem))
                    {
                        products.Add(
                            new ProductsCache
                            {
                                Amount = item.Amount,
                                Cost = item.Cost,
                                FastCode = item.Product.FastCode
                            });
                    }
                    chekinCache.Order = new OrderCache
                    {
                        Id = submittedOrder.Id,
                        FullSum = submittedOrder.FullSum,
                        Products = products
                    };
                    chekinCache.PointsToSpend = Decimal.Zero;
                    chekinCache.EarnOrBurn = PayOption.Earn;
                    _checkinCache.AddOrUpdate(submittedOrderGuid, chekinCache);
                }

                // The remaining caches are moved unchanged: the entry under the session id is
                // deleted and re-added under the order id.
                if(_giftcard_reconciliation_cache.TryGetById(userSessionId, out var giftCheckin))
                {
                    _giftcard_reconciliation_cache.Delete(userSessionId);
                    _giftcard_reconciliation_cache.AddOrUpdate(submittedOrderGuid, giftCheckin);
                }

                if(_cancelCache.TryGetById(userSessionId, out var cancelCheckin))
                {
                    _cancelCache.Delete(userSessionId);
                    _cancelCache.AddOrUpdate(submittedOrderGuid, cancelCheckin);
                }

                if(_purchaseCache.TryGetById(userSessionId, out var purchaseCheckin))
                {
                    _purchaseCache.Delete(userSessionId);
                    _purchaseCache.AddOrUpdate(submittedOrderGuid, purchaseCheckin);
                }
                if (_giftCardCache.TryGetById(userSessionId, out var giftCardCheckin))
                {
                    _giftCardCache.Delete(userSessionId);
                    _giftCardCache.AddOrUpdate(submittedOrderGuid, giftCardCheckin);
                }

                // Success is reported even when no cache held anything for the session.
                rpcResponse.Success = true;
                return Helper.ResponseToByteArray(rpcResponse);
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error(exception.Message ?? "");
                rpcResponse.Success = false;
                rpcResponse.Exception = new RpcException(exception.Message);

                return Helper.ResponseToByteArray(rpcResponse);
            }
        }

        //Внешняя операция Холд покупки по Gift
        private byte[] holdPaymentGiftCard((byte[] bytesRequest, string address, int port, Guid sessionId) arg)
        {
            // Redeems a gift-card amount. It sends a redemption, then a confirmation by reference
            // number, and records a reconciliation line. The flags and fields declared before the
            // try survive into the catch, which uses them to decide whether to reverse the
            // redemption and whether to still write a record.
            PluginContext.Log.Info("holdPaymentGiftCard External called");
            var rpcResponse = new RpcResponse();
            var rpcRequest = Helper.ByteArrayToRequest(arg.bytesRequest);
            var tmpCache = new GiftCardCheckin();
            var reference = "";
            bool isFailedToConfirm = false;
            bool isApproved = false;
            string terminalTxNo = "";
            try
            {
                rpcRequest.Params.TryGetValue("guestId", out var guest);
                rpcRequest.Params.TryGetValue("paymentSum", out var paymentSumRaw);
                rpcRequest.Params.TryGetValue("terminalCode", out var terminalCode);
                rpcRequest.Params.TryGetValue("userSession", out var userSession);
                // A session id that fails to parse is not rejected at this point.
                Guid.TryParse(userSession.ToString(), out Guid userSessParsed);

                // A missing parameter leaves its out value null, so ToString throws and control
                // goes to the catch.
                if (String.IsNullOrEmpty(guest.ToString()))
                    throw new Exception("Parameter \"guestId\" don't has value.");
                if (String.IsNullOrEmpty(paymentSumRaw.ToString()))
                    throw new Exception("Parameter \"paymentSum\" don't has value.");
                // The terminal code is limited to 10 characters and becomes the prefix of the
                // transaction number.
                if (String.IsNullOrEmpty(terminalCode.ToString()) || terminalCode.ToString().Length > 10)
                    throw new Exception("Parameter \"terminalCode\" don't has value or length > 10.");

                // An identifier shorter than the gen code length makes Substring throw, which ends
                // in the catch.
                string cardNum = _gencodeLenght > 0 ? guest.ToString().Substring(_gencodeLenght) : guest.ToString();
                string genCode = _gencodeLenght > 0 ? guest.ToString().Substring(0, _gencodeLenght) : "";

                PluginContext.Log.Info($"Card number: {cardNum} GenCode: {genCode}");

                // Terminal code followed by a 10-digit minute timestamp. For example, "K01" gives
                // a 13-character number. Two holds from the same terminal in the same minute
                // produce the same number.
                terminalTxNo = $"{terminalCode}{DateTime.Now.ToString("yyMMddHHmm")}";
                PluginContext.Log.Info($"Transaction number: {terminalTxNo}");

                // paymentSum arrives in minor units. For example, "2550" becomes an Amount of
                // 25.50. decimal.Parse uses the current culture.
                tmpCache.Amount = decimal.Parse(paymentSumRaw.ToString()) / 100;
                tmpCache.TransactionNumber = terminalTxNo;
                tmpCache.CardNumber = cardNum;
                tmpCache.GenCode = genCode;

                PluginContext.Log.Info("Call Gift ApiRedemptionRequest.");
                var redemptionResponse = GiftCardApiClient.ApiRedemptionRequest(tmpCache);
                PluginContext.Log.Info("End call.");

                // When the response has no balance, the default Balance of the new checkin is
                // kept.
                tmpCache.Balance = redemptionResponse.Balance.HasValue ? redemptionResponse.Balance.Value : tmpCache.Balance;

                // An unsuccessful redemption with a null ErrorMessage continues to the
                // confirmation step. With a message, isApproved is set first so that the catch
                // sends a reversal.
                if (!redemptionResponse.IsSuccessful)
                {
                    if (redemptionResponse.ErrorMessage != null)
                    {
                        isApproved = true;
                        throw new Exception(redemptionResponse.ErrorMessage.ToString());
                    }
                }

                // Stored before the confirmation call so that the catch's fallback record also
                // carries the reference.
                reference = redemptionResponse.ReferenceNumber;

                PluginContext.Log.Info("Call Gift ApiRedemptionRequest.");
                var confirmationResponse = GiftCardApiClient.ApiConfirmTransactionRequest(reference);
                PluginContext.Log.Info("End call.");

                // When this branch throws, both flags are set. The catch then reverses the
                // redemption and still writes a reconciliation record built from tmpCache.
                if (!confirmationResponse.IsSuccessful)
                {
                    if (redemptionResponse.ErrorMessage != null)
                    {
                        isApproved = true;
                        isFailedToConfirm = true;
                        throw new Exception(redemptionResponse.ErrorMessage.ToString());
                    }
                }

                int count = _giftcard_reconciliation_cache.Items.Count + 1;
                //пишем успешные транзакции в кэш
                var reconciliationRecord = new ReconciliationRecord
                {
                    Amount = redemptionResponse.Amount,
                    Balance = confirmationResponse.Balance.ToString(),
                    CardNumber = redemptionResponse.CardNumber,
                    CashierId = _giftCashierId,
                    Currency = "AED",
                    FinalStatus = "Y",
                    Gencode = tmpCache.GenCode,
                    HandlingFee = "0",
                    LineCount = count,
                    ReferenceNumber = reference,
                    TerminalId = _giftTerminalId,
                    TerminalTxNo = terminalTxNo,
                    TransactionNumber = tmpCache.TransactionNumber,
                    TransactionType = "P"
                };

                // Both entries are keyed by the session for now. registerOrder or a gift cancel
                // later finds them under that key.
                _giftcard_reconciliation_cache.AddOrUpdate(userSessParsed, reconciliationRecord);

                _giftCardCache.AddOrUpdate(userSessParsed, tmpCache);
                PluginContext.Log.Info($"Order added to Gift Card Cache: {Newtonsoft.Json.JsonConvert.SerializeObject(reconciliationRecord)}");

                const string templateName = "giftcard";

                var receipt = new Receipt();

                receipt.Template = templateName;
                receipt.Arguments = new Dictionary<string, string>();

                // The last five characters of the card number are replaced by "*****" and the gen
                // code is prefixed. For example, gen code "123" and card "4567890123" give
                // "12345678*****". A card number shorter than five characters makes Remove throw.
                receipt.Arguments.Add("cardNumber", (reconciliationRecord.Gencode + reconciliationRecord.CardNumber.Remove(reconciliationRecord.CardNumber.Length - 5) + "*****"));
                receipt.Arguments.Add("transactionNumber", reconciliationRecord.TransactionNumber);
                receipt.Arguments.Add("referenceNumber", reconciliationRecord.ReferenceNumber);
                receipt.Arguments.Add("merchantId", Properties.Settings.Default.GiftMerchantId); 
                receipt.Arguments.Add("cardBalance", reconciliationRecord.Balance);
                // The expiry must be exactly yyyyMMdd, or ParseExact throws into the catch. By
                // then the redemption is already confirmed and both caches are written.
                DateTime expireDate = DateTime.ParseExact(redemptionResponse.ExpireDate, "yyyyMMdd", CultureInfo.InvariantCulture);
                receipt.Arguments.Add("expireDate", expireDate.ToString("MM/dd/yyyy", CultureInfo.CreateSpecificCulture("en-US")));
                rpcResponse.Success = true;
                // approvedSum echoes the raw minor-unit paymentSum parameter rather than the
                // parsed Amount.
                rpcResponse.Params = new Dictionary<string, object> {
                    { "approvedSum", paymentSumRaw },
                    { "receipt", receipt }
                };

                return Helper.ResponseToByteArray(rpcResponse);
            }
            catch (Exception ex)
            {
                // The parameters are read again because the variables of the try block are out of
                // scope here.
                rpcRequest.Params.TryGetValue("userSession", out var userSession);
                rpcRequest.Params.TryGetValue("terminalCode", out var terminalCode);

                Guid.TryParse(userSession.ToString(), out Guid userSessionId);

                if (isApproved)
                {
                    PluginContext.Log.Info("Call Gift ApiReversalRequest.");
                    // The reversal uses a fresh timestamp with "1" appended as its transaction
                    // number. Its result is not checked.
                    GiftCardApiClient.ApiReversalRequest(tmpCache, $"{terminalCode}{DateTime.Now.ToString("yyMMddHHmm")}1");
                    PluginContext.Log.Info("End call.");
                }
                // Only the confirmation-failure path writes a record here. It is built from
                // tmpCache and reference, with FinalStatus "Y".
                if (isFailedToConfirm)
                {
                    int count = _giftcard_reconciliation_cache.Items.Count + 1;

                    var reconciliationRecord = new ReconciliationRecord
                    {
                        Amount = tmpCache.Amount.ToString(),
                        Balance = tmpCache.Balance.ToString(),
                        CardNumber = tmpCache.CardNumber,
                        CashierId = _giftCashierId,
                        Currency = "AED",
                        FinalStatus = "Y",
                        Gencode = tmpCache.GenCode,
                        HandlingFee = "0",
                        LineCount = count,
                        ReferenceNumber = reference,
                        TerminalId = _giftTerminalId,
                        TerminalTxNo = terminalTxNo,
                        TransactionNumber = tmpCache.TransactionNumber,
                        TransactionType = "P"
                    };
                    
                    _giftcard_reconciliation_cache.AddOrUpdate(userSessionId, reconciliationRecord);

                    PluginContext.Log.Info($"Order added to Gift Card Cache: {Newtonsoft.Json.JsonConvert.SerializeObject(reconciliationRecord)}");
                }

                PluginContext.Log.Error(ex.Message ?? "");
                rpcResponse.Success = false;
                rpcResponse.Exception = new RpcException(ex.Message);

                return Helper.ResponseToByteArray(rpcResponse);
            }
        }

        //Внешняя операция Авторизация пользователя по Gift
        private byte[] holdAuthGiftCard((byte[] bytesRequest, string address, int port, Guid sessionId) arg)
        {
            // Performs a gift-card balance inquiry for the kiosk. The card identifier arrives as
            // extPaymentId and is split by _gencodeLenght. The parsed card is cached under the
            // session for the later holdPayment.
            PluginContext.Log.Info("IdentifyGiftCard External called");
            var rpcResponse = new RpcResponse();
            var rpcRequest = Helper.ByteArrayToRequest(arg.bytesRequest);
            var tmpCache = new GiftCardCheckin();

            try
            {
                rpcRequest.Params.TryGetValue("extPaymentId", out var processId);
                rpcRequest.Params.TryGetValue("terminalCode", out var terminalCode);
                rpcRequest.Params.TryGetValue("userSession", out var userSession);
                Guid.TryParse(userSession.ToString(), out Guid userSessionId);

                // A missing parameter leaves its out value null, so ToString throws and the catch
                // returns a failure response.
                if (String.IsNullOrEmpty(processId.ToString()))
                    throw new Exception("Parameter \"extPaymentId\" does not have value.");
                if (String.IsNullOrEmpty(terminalCode.ToString()) || terminalCode.ToString().Length > 10)
                    throw new Exception("Parameter \"terminalCode\" don't has value or length > 10.");

                string cardNum = _gencodeLenght > 0 ? processId.ToString().Substring(_gencodeLenght) : processId.ToString();
                string genCode = _gencodeLenght > 0 ? processId.ToString().Substring(0, _gencodeLenght) : "";

                PluginContext.Log.Info($"Card number: {cardNum} GenCode: {genCode}");

                // Built the same way as in holdPaymentGiftCard: terminal code plus yyMMddHHmm.
                string transactionNumber = $"{terminalCode.ToString()}{DateTime.Now.ToString("yyMMddHHmm")}";
                PluginContext.Log.Info($"Transaction number: {transactionNumber}");

                PluginContext.Log.Info("Call Gift ApiBalanceRequest.");
                var balanceResponse = GiftCardApiClient.ApiBalanceRequest(cardNum, transactionNumber, genCode);
                PluginContext.Log.Info("End call.");

                // Just as with redemption, an unsuccessful response without an ErrorMessage is not
                // rejected.
                if (!balanceResponse.IsSuccessful)
                {
                    if (balanceResponse.ErrorMessage != null)
                        throw new Exception(balanceResponse.ErrorMessage.ToString());
                }

                // Parsing uses the current culture. If the result is 0, the text is retried with
                // ',' as the separator. For example, "150.75" under a comma-decimal culture first
                // fails and then yields 150.75. A real zero balance simply parses to 0 twice.
                decimal.TryParse(balanceResponse.Balance, out decimal balance);
                if (balance == 0)
                    decimal.TryParse(balanceResponse.Balance.Replace('.', ','), out balance);
                
                tmpCache.CardNumber = cardNum;
                tmpCache.GenCode = genCode;
                tmpCache.TransactionNumber = transactionNumber;
                tmpCache.Balance = balance;

                _giftCardCache.AddOrUpdate(userSessionId, tmpCache);

                // Points are returned in minor units, truncated toward zero. For example, 150.75
                // gives 15075, and pointsEquiv carries the same number.
                rpcResponse.Success = true;
                rpcResponse.Params = new Dictionary<string, object>
                {
                    {"guestId",       cardNum},
                    {"points",        decimal.ToInt32(balance * 100)},
                    {"pointsEquiv",   decimal.ToInt32(balance * 100)},
                };

                return Helper.ResponseToByteArray(rpcResponse);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message ?? "");
                rpcResponse.Success = false;
                rpcResponse.Exception = new RpcException(ex.Message);

                return Helper.ResponseToByteArray(rpcResponse);
            }
        }



        //Внешняя операция Холд оплаты по кошельку
        private byte[] HoldPaymentWallet((byte[] bytesRequest, string address, int port, Guid sessionId) arg)
        {
            // Pays from the wallet. It first sends a pay request for a throwaway order copy and
            // then polls the webhook status until it sees a success state or the attempt logic
            // gives up. Giving up sends a cancel request. Only PaymentActionFailedException is
            // caught, so any other exception type propagates to the caller.
            PluginContext.Log.Info("HoldPaymentWallet External called");

            var guestCheckin = new OrderCopy();
            var rpcResponse = new RpcResponse();

            // The order copy gets a fresh Guid, the current time and a random number from 1 to
            // 9998. Random.Next excludes its upper bound.
            guestCheckin.Id = Guid.NewGuid();
            guestCheckin.OpenTime = DateTime.Now;
            Random rnd = new Random();
            guestCheckin.Number = rnd.Next(1, 9999);
            //блок запроса
            var rpcRequest = Helper.ByteArrayToRequest(arg.bytesRequest);
            // Read outside the try. A missing paymentSum or terminalCode surfaces later as an
            // exception that is not a PaymentActionFailedException.
            rpcRequest.Params.TryGetValue("paymentSum", out var paymentSumRaw);
            rpcRequest.Params.TryGetValue("terminalCode", out var terminalCode);
            rpcRequest.Params.TryGetValue("sstId", out var sstId);

            try
            {
                // The sum is passed as parsed, without the division by 100 that the points and
                // gift card holds apply.
                var response = SolvimexApiClient.ApiAuthPayCancelRequest("requestPay", guestCheckin,
                    decimal.Parse(paymentSumRaw.ToString()), true, terminalCode.ToString()) as AuthPayCancelResponse;
                PluginContext.Log.Info(response.responseMessage);
                // Success is judged only by whether the message contains "success", ignoring case.
                // Otherwise a failure is returned without polling.
                if (!response.responseMessage.ToLower().Contains("success"))
                {
                    rpcResponse.Success = false;
                    rpcResponse.Exception = new RpcException("Payment transaction error. " + response.responseMessage);
                    return Helper.ResponseToByteArray(rpcResponse);
                }

                PluginContext.Log.Info(
                    $"Timeout between requests for transaction status = {Properties.Settings.Default.CheckStatusTimeoutSeconds} sec.");
                int attempt = 0;

                int numberOfAttempts = 20;
                bool isPaid = false;
                WebhookApiResponse webhook = new WebhookApiResponse();

                // Each null response or response without a code counts one attempt and sleeps for
                // the configured CheckStatusTimeoutSeconds value before polling again.
                do
                {
                    try
                    {

                        webhook = SolvimexApiClient.WebhookApiRequest(guestCheckin);
                        if (webhook == null)
                        {
                            PluginContext.Log.Info("Useless response");
                            attempt++;
                            Thread.Sleep(Properties.Settings.Default.CheckStatusTimeoutSeconds);
                        }
                        else if (!webhook.response_code.HasValue)
                        {
                            PluginContext.Log.Info("Useless response");
                            attempt++;
                            Thread.Sleep(Properties.Settings.Default.CheckStatusTimeoutSeconds);
                        }
                        else if (ResponseCode.SUCCESS_STATES.Contains(
                            (ResponseCode.WalletResponseCode)webhook.response_code.Value))
                        {
                            isPaid = true;
                        }
                        else if (ResponseCode.TRANSITION_STATES.Contains(
                            (ResponseCode.WalletResponseCode)webhook.response_code.Value))
                        {
                            // A transition state raises the attempt limit from 20 to 28 on a
                            // task-pool thread. It does not advance the attempt counter.
                            Task.Factory.StartNew(() =>
                            {
                                numberOfAttempts = 28;
                            });
                        }
                        else
                        {
                            // A fail state raises PaymentActionFailedException only on the attempt
                            // just before the limit. Earlier fail states, and codes in no known
                            // set, throw WebException. The catch below turns that into one more
                            // counted attempt with a sleep.
                            if (ResponseCode.FAIL_STATES.Contains(
                                (ResponseCode.WalletResponseCode)webhook.response_code.Value))
                            {
                                if (attempt == numberOfAttempts - 1)
                                {
                                    throw new PaymentActionFailedException(string.Format(
                                        $"Response code {webhook.response_code} - {webhook.response_message}"));
                                }
                            }

                            throw new WebException();
                        }

                        // Reached only when the branch above did not throw. When the counter
                        // equals the limit, the payment is abandoned and cancelled in the outer
                        // catch.
                        if (attempt == numberOfAttempts)
                        {
                            PluginContext.Log.Warn(
                                "Checking the status of the transaction did not give a valid result. You will be prompted to retry the check.");
                            throw new PaymentActionFailedException("Transactions status not success.");
                        }
                    }
                    catch (WebException)
                    {
                        attempt++;
                        Thread.Sleep(Properties.Settings.Default.CheckStatusTimeoutSeconds);
                    }

                } while (!isPaid);


                rpcResponse.Success = true;

                // The approved sum comes from the webhook's amount, not from the requested
                // paymentSum.
                rpcResponse.Params = new Dictionary<string, object> {{"approvedSum", webhook.amount.Value}};


                return Helper.ResponseToByteArray(rpcResponse);
            }
            catch (PaymentActionFailedException e)
            {
                // Cancels the same order copy and sum. A failed cancel replaces the original error
                // message with "Request Cancel not success."
                var response = SolvimexApiClient.ApiAuthPayCancelRequest("requestCancel", guestCheckin,
                    decimal.Parse(paymentSumRaw.ToString()), false, terminalCode.ToString()) as AuthPayCancelResponse;
                PluginContext.Log.Info(response.responseMessage);
                if (!response.responseMessage.ToLower().Contains("success"))
                {
                    rpcResponse.Success = false;
                    rpcResponse.Exception = new RpcException("Request Cancel not success.");
                    return Helper.ResponseToByteArray(rpcResponse);
                }

                rpcResponse.Success = false;
                rpcResponse.Exception = new RpcException(e.Message);

                return Helper.ResponseToByteArray(rpcResponse);
            }
        }

        //Внешняя операция Холд оплаты по баллам
        private byte[] HoldPaymentPoints((byte[] bytesRequest, string address, int port, Guid sessionId) arg)
        {
            // Burns loyalty points for the kiosk under a temporary order id. On success, it stores
            // the burn id in the cancel cache under the session so that cancelPayment can undo the
            // burn.
            PluginContext.Log.Info("HoldPaymentPoints External called");
            var rpcResponse = new RpcResponse();
            var rpcRequest = Helper.ByteArrayToRequest(arg.bytesRequest);
            var guestCheckin = new OrderCheckin();
            rpcRequest.Params.TryGetValue("guestId", out var guestRaw).ToString();
            rpcRequest.Params.TryGetValue("paymentSum", out var paymentSumRaw).ToString();
            rpcRequest.Params.TryGetValue("userSession", out var userSession);
            // Parsing happens before the try. A malformed paymentSum throws out of the handler
            // without an encoded response.
            Guid.TryParse(userSession.ToString(), out Guid userSessionGuid);

            // Minor units become points to spend. For example, "1000" gives 10.00.
            guestCheckin.PointsToSpend = decimal.Parse(paymentSumRaw.ToString()) / 100;
            guestCheckin.ClientInfo = new ApiMemberLookupResponse
            {
                Res = new Res
                {
                    MemberId = guestRaw.ToString()
                }
            };
            // A temporary id is used here. registerOrder later moves the session-keyed entries to
            // the real order.
            Guid tmpOrderGuid = Guid.NewGuid();
            guestCheckin.Order = new OrderCache() {Id = tmpOrderGuid};
            guestCheckin.CardInfo = guestRaw.ToString();
            try
            {
                //запрашиваем оплату баллами
                PluginContext.Log.Info("The process of order payment has started.");

                var response =
                    SolvimexApiClient.ApiBurnRequest(null, null, null, null, guestCheckin) as
                        ApiBurnPointsShareResponse;
                // Success is judged by the Status text containing "success", ignoring case. Any
                // other status returns the BurnFalse resource message.
                if (response.Status.ToLower().Contains("success"))
                {
                    var apiCancel = new ApiCancelPointsShareRequest
                    {
                        cancel_bit_id = response.Burn_Bit_id,
                        h_bit_date = DateTime.Now,
                        h_member_id = guestCheckin.CardInfo
                    };

                    _cancelCache.AddOrUpdate(userSessionGuid, apiCancel);
                    rpcResponse.Success = true;
                    // approvedSum echoes the requested minor-unit sum as an int. A value outside
                    // int range would make int.Parse throw after the points were already burned
                    // and cached.
                    rpcResponse.Params = new Dictionary<string, object> {{"approvedSum", int.Parse(paymentSumRaw.ToString())}};
                    return Helper.ResponseToByteArray(rpcResponse);
                }

                PluginContext.Log.Error(Resource.BurnFalse ?? "");
                rpcResponse.Success = false;
                rpcResponse.Exception = new RpcException(Resource.BurnFalse ?? "");

                return Helper.ResponseToByteArray(rpcResponse);
            }
            catch (PaymentActionFailedException)
            {
                PluginContext.Log.Error(Resource.BurnFalse ?? "");
                rpcResponse.Success = false;
                rpcResponse.Exception = new RpcException(Resource.BurnFalse ?? "");

                return Helper.ResponseToByteArray(rpcResponse);
            }
        }

        //Внешняя операция Идентификации пользователя
        private byte[] IdentifyGuest((byte[] bytesRequest, string address, int port, Guid sessionId) arg)
        {
            // Looks up a loyalty member by identifier and returns the name and balances to the
            // kiosk. When the member is found, it caches a checkin under the session id.
            PluginContext.Log.Info("IdentifyGuest External called");

            var rpcResponse = new RpcResponse();

            //блок запроса
            var rpcRequest = Helper.ByteArrayToRequest(arg.bytesRequest);
            rpcRequest.Params.TryGetValue("identifier", out var cardId);
            rpcRequest.Params.TryGetValue("userSession", out var userSess);

            PluginContext.Log.Info($"Card number: {cardId}");

            try
            {
                PluginContext.Log.Info("Call ApiMemberRequest.");
                // Reads the same identifier key as above.
                rpcRequest.Params.TryGetValue("identifier", out var cardIdUnparsed);
                var guest = SolvimexApiClient.ApiMemberRequest(cardIdUnparsed.ToString());

                // The balance text must contain a '.'. Its fractional part is normalised to two
                // digits, so the integer holds hundredths.
                var balanceBreakdown = guest.Res.Balance.Split('.');

                int balance = 0;
                int eq = 0;
                if (balanceBreakdown.Length > 1)
                {
                    switch (balanceBreakdown[1].Length)
                    {
                        // Three fractional digits drop the last one. For example, "123.456" gives
                        // 12345 and eq 1234 by integer division by 10.
                        case 3:
                            balance = int.Parse(balanceBreakdown[0] + balanceBreakdown[1].Remove(balanceBreakdown[1].Length - 1));
                            eq = balance / 10;
                            break;
                        case 2:
                            balance = int.Parse(balanceBreakdown[0] + balanceBreakdown[1]);
                            eq = balance / 10;
                            break;
                        // One fractional digit is padded. For example, "123.4" gives 12340 and eq
                        // 1234. A balance with no '.' or with four or more fractional digits
                        // throws.
                        case 1:
                            balance = int.Parse(balanceBreakdown[0] + balanceBreakdown[1] + "0");
                            eq = balance / 10;
                            break;
                        default:
                            throw new PaymentActionFailedException("Incorrect user balance.");
                    }
                }
                else
                {
                    throw new PaymentActionFailedException("Incorrect user balance.");
                }

                // The balance is parsed before this check, so a malformed balance fails with
                // "Incorrect user balance." even for an unknown member. An unknown member gets
                // Success false without an exception object.
                if (!guest.FindClient)
                {
                    PluginContext.Log.Error("The server returned a negative response to the request.");
                    rpcResponse.Success = false;
                }
                else
                {
                    rpcResponse.Success = true;
                    rpcResponse.Params = new Dictionary<string, object>
                    {
                        {"guestId", guest.Res.MemberId},
                        {"guestName", guest.Res.FirstName + " " + guest.Res.LastName},
                        {"lockCode", ""},
                        {"points", balance},
                        {"pointsEquiv", eq},
                        {"pointsEnabled", true}
                    };

                    // The checkin is keyed by the session id. The points flow and registerOrder
                    // look it up there.
                    _checkinCache.AddOrUpdate(Guid.Parse(userSess.ToString()), new OrderCheckin
                    {
                        ClientInfo = guest,
                        CardInfo = cardId.ToString()
                    });
                }
                PluginContext.Log.Info("End call.");
                return Helper.ResponseToByteArray(rpcResponse);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(Resource.Failed2GetClient ?? "");
                rpcResponse.Success = false;
                rpcResponse.Exception = new RpcException(ex.Message);

                return Helper.ResponseToByteArray(rpcResponse);
            }
        }

        //Вызывается клиентом, когда заказ закрыт и осталась только печать. Возвращает печатную информацию, которая будет напечатана по итогу работы плагина
        public byte[] GetOrderAdditionalPrintInfoExternal((byte[] bytesRequest, string address, int port, Guid sessionId) arg)
        {
            // Builds the extra text printed on the receipt of a closed order: an invoice number
            // and, for orders with a points purchase, the masked card and loyalty lines. Every
            // path ends in the single return at the bottom.
            PluginContext.Log.Info("GetOrderAdditionalPrintInfoExternal called");
            var rpcResponse = new RpcResponse();
            try
            {
                var rpcRequest = Helper.ByteArrayToRequest(arg.bytesRequest);
                rpcRequest.Params.TryGetValue("orderId", out var orderIdUnparsed);
                // new Guid throws on a missing or malformed orderId, and the catch reports it.
                var orderGuid = new Guid(orderIdUnparsed.ToString());

                var order = PluginContext.Operations.TryGetOrderById(orderGuid);
                if (order != null)
                {
                    var printInfo = new List<string>();

                    var sstInfo = order.TryGetSSTPaymentInfoFromOrder();

                    // The order's SST payment info, when present, supplies the terminal and card.
                    // Otherwise the basic terminal and the purchase cache entry for this order are
                    // used.
                    string terminalId = sstInfo != null ? sstInfo.SSTCode : BasicTerminalInfo.TerminalId;
                    string cardId = sstInfo != null ? sstInfo.GuestId : _purchaseCache.GetById(orderGuid).CardInfo;

                    // Built from "60", the store key, the terminal id, the order number as four
                    // digits (7 gives "0007") and the order open time as yyMMddHHmm.
                    var invoceNumber = $"60{StoreKey}{terminalId}{GenerateChequeNumber(order.Number)}{order.OpenTime.ToString("yyMMddHHmm")}";

                    printInfo.Add($"INVOICE NO: {invoceNumber}");

                    if (_purchaseCache.Contains(orderGuid))
                    {
                        string maskedCardId = "";
                        // For cards longer than 7 characters, the first 2 and last 5 are kept and
                        // the middle is starred. For example, 16 characters become 2 + 9 stars +
                        // 5. Shorter cards print unmasked.
                        if (cardId.Length > 7)
                        {
                            maskedCardId += cardId.Substring(0, 2);
                            for (int i = 0; i < cardId.Length - 7; i++)
                            {
                                maskedCardId += "*";
                            }
                            maskedCardId += cardId.Substring(cardId.Length - 5, 5);
                        }
                        else
                        {
                            maskedCardId = cardId;
                        }

                        printInfo.Add($"CARD NO: {maskedCardId}");

                        printInfo.Add($"LOYALTY POINTS HAVE BEEN CREDITED TO YOUR ACCOUNT");
                        printInfo.Add($"CHECK THE MOBILE APP FOR POINTS BALANCE & LATEST OFFERS");
                    }

                    // The kiosk receives one text print operation whose lines are joined with
                    // "\n".
                    var result = new Dictionary<string, object>
                    {
                        {"Operation", "Print"},
                        {"Type", "Text"},
                        {"Data", string.Join("\n", printInfo)}
                    };

                    rpcResponse.Success = true;
                    rpcResponse.Params = result;
                }
                else
                {
                    rpcResponse.Success = false;
                    rpcResponse.Exception = new RpcException($"There`s no order with id {orderGuid}");
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got Error while trying to call GetOrderAdditionalPrintInfoExternal", ex);
                rpcResponse.Success = false;
                rpcResponse.Exception = new RpcException(ex.Message);
            }

            return Helper.ResponseToByteArray(rpcResponse);
        }

        #region Методы

        //метод реакции на скан карты
        private bool OrderEditCardSlider((CardInputDialogResult result, IOrder order, IOperationService os, IViewManager vm) arg)
        {
            // Handles a card swipe in order edit. Only Track2 data that starts with "947" and is
            // 16 characters long is treated as a loyalty card. Any other card returns false
            // without a popup.
            PluginContext.Log.Info("Card scanning in progress");

            if (arg.result.Track2 == null)
            {
                PluginContext.Log.Error(Resource.CardNotScaned ?? "");
                arg.vm.ShowOkPopup("", Resource.CardNotScaned ?? "");
                return false;
            }

            try
            {
                string cardId = arg.result.Track2;

                if (!cardId.StartsWith("947") || cardId.Length != 16)
                    return false;

                PluginContext.Log.Info($"Card scan completed successfully!");
                PluginContext.Log.Info($"Card number: {cardId}");

                return TryGetGuestAndShowBalance(cardId, arg.order, arg.os);
            }
            catch (PaymentActionFailedException e)
            {
                PluginContext.Log.Error(Resource.Failed2GetClient ?? "");
                arg.vm.ShowOkPopup("", e.Message ?? "");
                return false;
            }
            catch(Exception ex)
            {
                PluginContext.Log.Error($"Got {ex.GetType().Name} in OrderEditCardSlider", ex);
                return false;
            }

        }

        //метод реакции на сканирование штрихкода
        private bool OrderEditBarcodeScanned((string barcode, IOrder order, IOperationService os, IViewManager vm) arg)
        {
            // Handles a barcode scan with the same prefix and length rule and the same error
            // handling as a card swipe.
            PluginContext.Log.Info($"Barcode scanning in progress.");
            
            if (arg.barcode == null)
            {
                PluginContext.Log.Error(Resource.CardNotScaned ?? "");
                arg.vm.ShowOkPopup("", Resource.CardNotScaned ?? "");
                return false;
            }

            try
            {
                if (!arg.barcode.StartsWith("947") || arg.barcode.Length != 16)
                    return false;

                PluginContext.Log.Info($"Barcode scan completed successfully!");
                PluginContext.Log.Info($"Card number: {arg.barcode}");

                return TryGetGuestAndShowBalance(arg.barcode, arg.order, arg.os);
            }
            catch (PaymentActionFailedException e)
            {
                PluginContext.Log.Error(Resource.Failed2GetClient ?? "");
                arg.vm.ShowOkPopup("", e.Message ?? "");
                return false;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Got {ex.GetType().Name} in OrderEditBarcodeScanned", ex);
                return false;
            }
        }

        //метод запроса данных карт
        private bool TryGetGuestAndShowBalance(string cardId, IOrder order, IOperationService os)
        {
            // Looks up the member for a scanned card, attaches it to the order as an Earn checkin
            // and shows the balance as a notification. It returns false only when the client
            // returns null. An unknown member throws so that the caller shows a popup.
            PluginContext.Log.Info("Call ApiMemberRequest.");
            var guest = SolvimexApiClient.ApiMemberRequest(cardId);
            if(guest == null)
            {
                PluginContext.Log.Error($"Can't cast ApiMemberRequest to ApiMemberLookupResponse");
                return false;
            }

            if (!guest.FindClient)
            {
                PluginContext.Log.Error("The server returned a negative response to the request.");
                throw new PaymentActionFailedException(Resource.NotFindClient ?? "");
            }

            // The shared checkinToAdd is mutated and stored under the order id. Every scan reuses
            // the same object.
            checkinToAdd.ClientInfo = guest;

            checkinToAdd.CardInfo = cardId;
            checkinToAdd.EarnOrBurn = PayOption.Earn;
            _checkinCache.AddOrUpdate(order.Id, checkinToAdd);

            PluginContext.Log.Info("End call.");

            Thread.Sleep(1);

            // The same culture retry as the gift balance: a zero parse is retried with ',' as the
            // separator.
            decimal.TryParse(guest.Res.Balance, out decimal balanceRaw);
            //если не получилось получить значение из-за проблем с типом разделителя дробной части, меняем его
            if (balanceRaw == 0)
                decimal.TryParse(guest.Res.Balance.Replace('.', ','), out balanceRaw);
            // The raw balance is divided by 10 and truncated to two decimals. For example,
            // 1234.567 becomes 12345.67, is truncated to 12345 and is shown as 123.45.
            decimal balance = Math.Truncate(100 * balanceRaw / 10) / 100;
            // Shown for five seconds with the plugin name as the source.
            os.AddNotificationMessage(
                $"{Resource.AddCardOnOrder} Balance: {balance} AED", "EvreVik",
                new TimeSpan(0, 0, 5));
            return true;
        }

        /// <summary>
        /// Gives the last four digits of the order number, left-padded with zeros. For example, 42
        /// gives "0042" and 123456 gives "3456".
        /// </summary>
        private static string GenerateChequeNumber(int number)
        {
            string numberStr = number.ToString();

            if (numberStr.Length <= 4)
            {
                string str = string.Empty;

                for (int i = 4 - numberStr.Length; i > 0; i--)
                {
                    str += "0";
                }

                str += numberStr;
                return str;
            }

            return numberStr.Substring(numberStr.Length - 4, 4);
        }

        //получение данных по терминалам из файла
        private static List<TerminalInfo> GetTerminalsInfo()
        {
            // The file name is appended with a backslash, not with Path.Combine.
            string pathToTerminalsInfo = PluginContext.Integration.GetDataStorageDirectoryPath() + @"\terminalsInfo.json";

            // On first run, a list with one default terminal is written as indented JSON and
            // returned. Later runs deserialize the file, so a malformed file throws from the
            // constructor.
            if (!File.Exists(pathToTerminalsInfo))
            {
                var listTerminal = new List<TerminalInfo>
                {
                    new TerminalInfo(true)
                };
                File.WriteAllText(pathToTerminalsInfo, Newtonsoft.Json.JsonConvert.SerializeObject(listTerminal, Newtonsoft.Json.Formatting.Indented));

                return listTerminal;
            }

            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<TerminalInfo>>(File.ReadAllText(pathToTerminalsInfo));
        }
        #endregion

        /// <summary>
        /// Disposes every collected subscription in registration order. An exception from one is
        /// logged and does not stop the others.
        /// </summary>
        public void Dispose()
        {
            foreach (var subscription in _subscriptions)
            {
                try
                {
                    PluginContext.Log.Info($"Trying to dispose {subscription.GetType()}");
                    subscription.Dispose();
                    PluginContext.Log.Info($"{subscription.GetType()} disposed");
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"Got error while disposing {subscription.GetType()}", ex);
                }
            }
        }
    }
}
