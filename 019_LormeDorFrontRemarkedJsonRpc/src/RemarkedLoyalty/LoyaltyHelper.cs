/*
 * Static helpers that connect front orders and clients with an external loyalty server. Guest
 * lookups post a phone or card number to loyalty/guest/get, and the returned guest data drives
 * finding, creating or updating the matching front client. Orders are converted by ItemConverter,
 * filled with applied discounts and certificate data read from order external data, and posted to
 * loyalty/order/update or loyalty/transaction/makeorupdate. Payment helpers find the bonus and
 * certificate payment types by their processor keys and add or resize the matching payment items.
 * Much of the shared state is kept as strings in order external data under keys such as GuestInfo,
 * AddedTransactionId, CertificateData and AddedBonuses, several of them JSON.
 */
using AustinHarris.JsonRpc;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
using LormeDor.Front.Remarked.JsonRpc.PluginSettings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Certificate;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.DiscountsAndGifts;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.GetGuest;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Transaction;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.TransportApi;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Models;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpfs.Certificates;
using LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic;
using LormeDor.Front.Remarked.JsonRpc.Properties;
using SetOrderDTO = LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic.SetOrderDTO;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty
{
    /// <summary>
    /// All members are static and read plugin settings, the current screen and the API client
    /// singletons at call time, so results depend on the settings active when a method runs.
    /// </summary>
    public static class LoyaltyHelper
    {
        /// <summary>
        /// Prefix added to some log messages from this class so they can be picked out of the
        /// shared plugin log.
        /// </summary>
        private static readonly string Sourse = "[RemarkedLoyalty.LoyaltyHelper]:";

        #region Guests

        /// <summary>
        /// Looks up a front client whose phone starts with the guest's phone. If there is none, it
        /// creates a client. If there is one, it syncs the name, surname and email from the guest
        /// data. Only the first search hit is used, so when several clients match the prefix, the
        /// first one returned wins. It returns the created or existing client.
        /// </summary>
        public static IClient GetOrCreateOrChangeInfoClientByPhone(GuestRegistrationResponse guestInfo, IOperationService operations)
        {
            // FirstOrDefault yields null when nothing matches, and that sends control into the
            // creation branches below.
            var resultClient = operations.SearchClients(guestInfo.Phone, LoyaltyProvider.Credentials, SearchType.StartsWith, ClientFields.Phone).FirstOrDefault();

            if (resultClient == null)
            {
                // With the transport API active, a successful transport lookup lets the client be
                // created with the transport-side id. Every other path uses a fresh random Guid.
                if (RemarkedPlugin.CurrentPluginSettings.TransportSettings.Active)
                {
                    // .Result blocks the calling thread until the transport lookup completes.
                    var transportApiResult = TransportApiClient.GetInstance.GetGuestInfo(guestInfo.Phone, CustomerSearchType.Phone).Result;
                    // A non-null response with an empty Message and Description counts as a
                    // successful lookup. Anything else falls through to creation from the loyalty
                    // guest data alone.
                    if (transportApiResult != null && string.IsNullOrEmpty(transportApiResult.Message) &&
                        string.IsNullOrEmpty(transportApiResult.Description))
                    {
                        var phoneDtos = new List<PhoneDto>
                        {
                            new PhoneDto
                            {
                                IsMain = true,
                                PhoneValue = transportApiResult.Phone ?? guestInfo.Phone
                            }
                        };
                        // The guest's first card becomes the client card. A guest with no cards
                        // gets a client without a card.
                        var cardNumber = guestInfo.Cards.Count > 0 ? guestInfo.Cards?.First() : null;
                        PluginContext.Log.Info(Sourse + $"Starting to create client in front, using data from iiko transport with id {transportApiResult.Id}...");
                        // Guid.Parse throws FormatException when the transport id is not a Guid,
                        // and that exception reaches the caller.
                        return operations.CreateClient(Guid.Parse(transportApiResult.Id), name: guestInfo.Name,
                            phoneDtos: phoneDtos,
                            cardNumber: cardNumber, birthday: DateTime.Now,
                            credentials: LoyaltyProvider.Credentials);
                    }

                    // Reached when the transport lookup returned null or carried a message or
                    // description. The client then gets a new id and the loyalty phone.
                    PluginContext.Log.Info(Sourse + $"Starting to create client in front, using data from Remarked server...");
                    var phoneDtos2 = new List<PhoneDto>
                    {
                        new PhoneDto
                        {
                            IsMain = true,
                            PhoneValue = guestInfo.Phone
                        }
                    };
                    var cardNumber2 = guestInfo.Cards.Count > 0 ? guestInfo.Cards?.First() : null;
                    return operations.CreateClient(Guid.NewGuid(), name: guestInfo.Name, phoneDtos: phoneDtos2,
                        cardNumber: cardNumber2, birthday: DateTime.Now,
                        credentials: LoyaltyProvider.Credentials);
                }

                // Transport API inactive: same creation as above, with a random id and the loyalty
                // phone.
                PluginContext.Log.Info(Sourse + $"Starting to create client in front, using data from Remarked server...");
                var phoneDtos3 = new List<PhoneDto>
                {
                    new PhoneDto
                    {
                        IsMain = true,
                        PhoneValue = guestInfo.Phone
                    }
                };
                var cardNumber3 = guestInfo.Cards.Count > 0 ? guestInfo.Cards?.First() : null;
                return operations.CreateClient(Guid.NewGuid(), name: guestInfo.Name, phoneDtos: phoneDtos3,
                    cardNumber: cardNumber3, birthday: DateTime.Now,
                    credentials: LoyaltyProvider.Credentials);
            }

            // The name comparison is ordinal and case-sensitive, so a change in letter case alone
            // triggers a rename. The surname check below ignores case.
            if (!resultClient.Name.Equals(guestInfo.Name, StringComparison.Ordinal))
            {
                operations.ChangeClientName(guestInfo.Name, resultClient, LoyaltyProvider.Credentials);
            }

            if (!string.Equals(resultClient.Surname, guestInfo.Surname, StringComparison.OrdinalIgnoreCase))
            {
                operations.ChangeClientSurname(guestInfo.Surname, resultClient, LoyaltyProvider.Credentials);
            }

            // A new email is appended only when the client already has at least one email, none of
            // them equals the guest email exactly, and the guest email is non-empty. A client with
            // no emails is left as it is.
            if (resultClient.Emails.Count > 0 && !resultClient.Emails.Any(e => e.Value.Equals(guestInfo.Email, StringComparison.Ordinal)) && !string.IsNullOrEmpty(guestInfo.Email))
            {
                // The existing emails are copied into DTOs so the list sent back keeps them, with
                // the guest email added after them as a non-main entry.
                var newEmails = resultClient.Emails.Select(e => new EmailDto
                {
                    Comment = e.Comment,
                    EmailValue = e.Value,
                    IsMain = e.IsMain
                }).ToList();
                newEmails.Add(new EmailDto
                {
                    Comment = "Remarked Loyalty",
                    EmailValue = guestInfo.Email,
                    IsMain = false
                });
                operations.ChangeClientEmails(newEmails, resultClient, LoyaltyProvider.Credentials);
            }

            return resultClient;
        }

        /// <summary>
        /// Looks up a loyalty guest synchronously by phone or by card number, picking the field
        /// with a phone-like pattern. It throws ApplicationException when the chosen search mode is
        /// turned off in settings.
        /// </summary>
        public static GuestRegistrationResponse GetGuestInfo(string searchData)
        {
            var getGuestRequest = new GetGuestRequest();
            // The pattern is unanchored, so any run of 8, +7 or 7 followed by 7 to 10 digits
            // anywhere in the input counts as a phone. For example, a card number 5578123456
            // contains 7 followed by seven digits, so it is routed as a phone search.
            var phoneMatches = new Regex(@"(8|\+7|7)[0-9]{7,10}").IsMatch(searchData);
            if (phoneMatches)
            {

                if (RemarkedPlugin.CurrentPluginSettings.Loyalty.SearchByPhone == false)
                {
                    throw new ApplicationException(Resource.SearchByCardExceptionMessage);
                }

                // Only one of Phone or CardNumber is set per request, so the server receives
                // exactly one search key.
                getGuestRequest.Phone = searchData;
            }
            else
            {
                if (RemarkedPlugin.CurrentPluginSettings.Loyalty.SearchByCard == false)
                {
                    throw new ApplicationException(Resource.SearchByPhoneExceptionMessage);
                }

                getGuestRequest.CardNumber = searchData;
            }

            // .Result blocks until the POST completes. Whatever PostRequestAsync yields is
            // returned unchanged.
            var body = ApiClient.Instance.PostRequestAsync<GetGuestRequest, GuestRegistrationResponse>(getGuestRequest,
                "loyalty/guest/get", "GetGuestInfo", makeMessageForDesignerEnabled: false, useDelayIndicator: false).Result;
            return body;
        }

        /// <summary>
        /// Builds the search from the dialog result type. Card track 2, free string and barcode all
        /// search by card number, and phone input searches by phone. A null result returns null
        /// without any request. Any other result type falls through and posts a request with
        /// neither field set.
        /// </summary>
        public static async Task<GuestRegistrationResponse> GetGuestInfoByInputResultAsync(
            IInputDialogResult balanceCheckDialogResult)
        {
            var getGuestRequest = new GetGuestRequest();
            switch (balanceCheckDialogResult)
            {
                case CardInputDialogResult cardResult:
                    getGuestRequest.CardNumber = cardResult.Track2;
                    break;
                case PhoneInputDialogResult phoneResult:
                    getGuestRequest.Phone = phoneResult.PhoneNumber;
                    break;
                case StringInputDialogResult stringResult:
                    getGuestRequest.CardNumber = stringResult.Result;
                    break;
                case BarcodeInputDialogResult barcodeResult:
                    getGuestRequest.CardNumber = barcodeResult.Barcode;
                    break;
                case null:
                    return null;
            }

            var body = await ApiClient.Instance.PostRequestAsync<GetGuestRequest, GuestRegistrationResponse>(getGuestRequest,
                "loyalty/guest/get", "GetGuestInfoByInputResultAsync", makeMessageForDesignerEnabled: false, useDelayIndicator: false);
            return body;
        }
        #endregion

        #region GiftsAndDiscounts

        /// <summary>
        /// Sends the current order to loyalty/order/update and returns the server's discounts and
        /// gifts. Promocodes default to an empty list, so the request does not carry a null list.
        /// </summary>
        public static MakeDiscountsResponse GetDiscountsAndGiftsInfo(IOrder order, int guestId, List<string> promocodes = null)
        {
            // Both this request and CreateTransactionRequest convert items with
            // isNeedToSplitOrder: true, so they describe order lines the same way.
            var itemConverter = new ItemConverter(order, isNeedToSplitOrder: true);
            // This must run after conversion, because it fills Discounts on the converted items in
            // place.
            FillDiscountsForItems(order, itemConverter.ResultList);
            var certificatesData = GetCertificatesDataFromOrder(order);
            var getDiscountsRequest = new MakeDiscountsRequest
            {
                GuestId = guestId,
                Order = new BaseOrder(
                    orderId: order.Id,
                    openDate: order.OpenTime,
                    resultSum: order.ResultSum,
                    items: itemConverter.ResultList,
                    promocodes: promocodes ?? new List<string>(),
                    certificatesInfo: certificatesData
                )
            };

            // The three false flags are positional arguments. .Result blocks the caller until the
            // server answers.
            var body = ApiClient.Instance.PostRequestAsync<MakeDiscountsRequest, MakeDiscountsResponse>(getDiscountsRequest,
                "loyalty/order/update", "GetDiscountsAndGiftsInfo", false, false, false).Result;

            // && binds tighter than ||, so each screen type is paired with its own order id check.
            // Server info is shown only while this same order is open for editing or payment.
            if (RemarkedPlugin.CurrentScreen is IOrderEditScreen editScreen && editScreen.Order.Id.Equals(order.Id) ||
                RemarkedPlugin.CurrentScreen is IOrderPayScreen payScreen && payScreen.Order.Id.Equals(order.Id))
            {
                // The handler is called only when the response has a window or a popup to show.
                if (body.ShowInfo.Windows != null || body.ShowInfo.Popup != null)
                {
                    CustomInfoViewHandler.Handle(body.ShowInfo, order.Id);
                }
            }

            return body;
        }

        /// <summary>
        /// Attaches to each converted item the discounts the order applied to it, matched by order
        /// item id. Each match becomes a Discount carrying the discount type id and the sum that
        /// discount assigned to this item. Any exception, such as an ItemId that is not a Guid, is
        /// logged and swallowed. Items processed before the failure keep their filled lists, and
        /// later items are left untouched.
        /// </summary>
        public static void FillDiscountsForItems(IOrder order, IList<SetOrderDTO.Item> items)
        {
            try
            {
                var discountOrderItems = order.AppliedDiscounts;
                foreach (var item in items)
                {
                    // Сделано для работы со "старым" поведением
                    item.Discounts = new List<Discount>();
                    // Keeps only the applied discounts whose per-item sums include this item's id.
                    // Guid.Parse runs again for every entry checked.
                    var suitableAppliedDiscountItems = discountOrderItems
                        .Where(d => d.DiscountSumByOrderItemId.Any(i => i.Key.Equals(Guid.Parse(item.ItemId)))).ToList();
                    if (suitableAppliedDiscountItems.Any())
                    {
                        // Example: a discount type that gave 50 to this item and 30 to another
                        // item yields one Discount here, carrying 50.
                        foreach (var discount in suitableAppliedDiscountItems.Select(discountOrderItem =>
                                     new Discount(discountOrderItem.Discount.DiscountType.Id.ToString(), discountOrderItem
                                         .DiscountSumByOrderItemId.FirstOrDefault(d => d.Key.Equals(Guid.Parse(item.ItemId))).Value)))
                        {
                            item.Discounts.Add(discount);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Got {ex.GetType()} in {nameof(FillDiscountsForItems)}", ex);
            }
        }

        /// <summary>
        /// Reads the gifted order item ids, stored as a JSON Guid array under GiftsIdsInOrders.
        /// When the key is missing or empty, it returns a new empty list.
        /// </summary>
        public static List<Guid> GetGiftedOrderItemsIds(IOrder order)
        {
            var giftedOrderItemsData = order.TryGetOrderExternalDataByKey("GiftsIdsInOrders");
            if (!String.IsNullOrEmpty(giftedOrderItemsData))
            {
                var giftedOrderItems = JsonConvert.DeserializeObject<List<Guid>>(giftedOrderItemsData);
                return giftedOrderItems;
            }

            return new List<Guid>();
        }
        #endregion

        #region Payments

        /// <summary>
        /// Returns the first active payment type registered under the bonus processor key, or null
        /// when none is active.
        /// </summary>
        public static IPaymentType GetRemarkedPaymentType()
        {
            var remarkedPayment = PluginContext.Operations.GetActivePaymentTypes(RemarkedPlugin.BonusesPaymentProcessor.PaymentSystemKey)
                .FirstOrDefault();
            return remarkedPayment;
        }

        /// <summary>
        /// Maps the processor kind to its payment system key. Only Bonuses and Certificates are
        /// handled, and any other value throws ArgumentOutOfRangeException. It returns null when no
        /// active payment type exists for the key.
        /// </summary>
        public static IPaymentType GetRemarkedPaymentType(PaymentProcessorTypes paymentProcessorType)
        {
            IPaymentType remarkedPayment;
            switch (paymentProcessorType)
            {
                case PaymentProcessorTypes.Bonuses:
                    remarkedPayment = PluginContext.Operations.GetActivePaymentTypes(RemarkedPlugin.BonusesPaymentProcessor.PaymentSystemKey).FirstOrDefault();
                    break;
                case PaymentProcessorTypes.Certificates:
                    remarkedPayment = PluginContext.Operations.GetActivePaymentTypes(RemarkedPlugin.CertificatePaymentProcessor.PaymentSystemKey).FirstOrDefault();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(paymentProcessorType), paymentProcessorType, null);
            }

            return remarkedPayment;
        }

        /// <summary>
        /// Try-style lookup for the first order payment whose type matches the processor's payment
        /// type and whose sum is above zero. Zero-sum items of that type are ignored, so an item
        /// set to 0 reads as absent. Exceptions are logged with their full text and rethrown.
        /// </summary>
        public static bool GetPaymentItem(IOrder order, PaymentProcessorTypes paymentProcessorType, out IPaymentItem paymentItem)
        {
            try
            {
                var remarkedPayment = GetRemarkedPaymentType(paymentProcessorType);
                paymentItem = order.Payments.FirstOrDefault(
                    x => x.Type.Id == remarkedPayment.Id && x.Sum > 0m
                    );
                return paymentItem != null;
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error($"[{nameof(GetPaymentItem)}] - error:\n{exception.ToString()}");
                throw;
            }
        }

        /// <summary>
        /// An order counts as a loyalty order when it stores any non-empty GuestInfo string. The
        /// content itself is not parsed.
        /// </summary>
        public static bool IsOrderWithLoyalty(IOrder order)
        {
            return !String.IsNullOrEmpty(order.TryGetOrderExternalDataByKey("GuestInfo"));
        }

        /// <summary>
        /// Sets the bonus payment to the amount stored under AddedBonuses, either resizing the
        /// existing bonus payment item or adding a new one. The tuple parameter is a value copy, so
        /// reassigning obj.order below affects only this method.
        /// </summary>
        public static void AddOrChangeBonusPaymentItem((IOrder order, IPointOfSale pos, IOperationService operation, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context) obj)
        {
            var fromIikoExternalDataVariable = obj.order.TryGetOrderExternalDataByKey("AddedBonuses");
            if (!string.IsNullOrEmpty(fromIikoExternalDataVariable))
            {
                // Convert.ToDecimal parses with the current culture, so the decimal separator in
                // the stored string matters. A non-numeric value throws FormatException.
                var defaultBonusSum = Convert.ToDecimal(fromIikoExternalDataVariable);
                var bonusPayment = GetRemarkedPaymentType(PaymentProcessorTypes.Bonuses);
                if (GetPaymentItem(obj.order, PaymentProcessorTypes.Bonuses, out var bonusPaymentItem))
                {
                    // The same amount is passed for all three sum arguments.
                    obj.operation.ChangePaymentItemSum(defaultBonusSum, defaultBonusSum, defaultBonusSum, bonusPaymentItem, obj.order, LoyaltyProvider.Credentials);
                    var orderAfterChange = PluginContext.Operations.GetOrderById(obj.order.Id);
                }
                else
                {
                    // For a newly added item, the order is read again so the sum change is applied
                    // to an order state that already contains the item.
                    bonusPaymentItem = obj.operation.AddPaymentItem(defaultBonusSum, null, bonusPayment, obj.order, LoyaltyProvider.Credentials);
                    obj.order = PluginContext.Operations.GetOrderById(obj.order.Id);
                    obj.operation.ChangePaymentItemSum(defaultBonusSum, defaultBonusSum, defaultBonusSum, bonusPaymentItem, obj.order, LoyaltyProvider.Credentials);
                }
            }
        }

        /// <summary>
        /// Pays part of the order with the money certificates in CertificateData. The payment sum
        /// is their total nominal, capped at the order's result sum. When the surplus is at least
        /// one certificate's full nominal, the user is asked whether to revisit the selection. On
        /// yes, the certificate view is shown and the method runs again on the updated data.
        /// Non-money certificates are excluded.
        /// </summary>
        public static void AddOrChangeCertificatePaymentItem((IOrder order, IPointOfSale pos, IOperationService operation, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context) navigateToPaymentScreenContext)
        {
            // The order is read again first, so the external data and sums reflect changes made
            // before navigation.
            navigateToPaymentScreenContext.order = PluginContext.Operations.GetOrderById(navigateToPaymentScreenContext.order.Id);
            var certificatesData = navigateToPaymentScreenContext.order.TryGetOrderExternalDataByKey("CertificateData");

            if (string.IsNullOrEmpty(certificatesData))
            {
                return;
            }

            var moneyCertificates = JsonConvert.DeserializeObject<List<CertificateModel>>(certificatesData)
                .Where(c => c.IsMoneyCertificate).ToList();

            if (!moneyCertificates.Any())
            {
                return;
            }

            // Null nominals are skipped by Sum.
            var certificatesSum = moneyCertificates.Sum(c => c.Nominal);
            var orderSum = navigateToPaymentScreenContext.order.ResultSum;

            // Example: certificates of 1000 and 500 on a 1200 order give a sum of 1500 and a delta
            // of 300. No nominal is 300 or less, so there is no prompt and 1200 is paid. On an 800
            // order the delta is 700, which is at least 500, so the user is asked.
            if ((certificatesSum ?? 0) > orderSum && certificatesSum != null)
            {
                var delta = (certificatesSum ?? 0) - orderSum;
                // && short-circuits, so the popup appears only when some single certificate fits
                // inside the surplus.
                if (moneyCertificates.Any(c => delta >= c.Nominal) &&
                    navigateToPaymentScreenContext.viewManager.ShowYesNoPopup(Resource.LoyaltyHelperCertificateDialogWindowWarningTitle,
                        string.Format(Resource.LoyaltyHelperCertificateDialogWindowMessage, orderSum, RemarkedPlugin.RestaurantCurrency,
                            certificatesSum, RemarkedPlugin.RestaurantCurrency),
                        Resource.LoyaltyHelperCertificateDialogWindowWarningButtonYes, Resource.LoyaltyHelperCertificateDialogWindowWarningButtonNo))
                {
                    LoyaltyProvider.ShowCertificateView(navigateToPaymentScreenContext.viewManager, navigateToPaymentScreenContext.order,
                        navigateToPaymentScreenContext.operation);
                    // The recursive call re-reads the order and repeats the check. The prompt can
                    // reappear as long as a whole certificate still fits in the surplus and the
                    // user answers yes.
                    AddOrChangeCertificatePaymentItem(navigateToPaymentScreenContext);
                    return;
                }
            }

            var certificatePayment = GetRemarkedPaymentType(PaymentProcessorTypes.Certificates);
            // Pays the full certificate total when it fits within the order sum, and otherwise
            // pays the order's result sum.
            var paymentSum = navigateToPaymentScreenContext.order.ResultSum >= certificatesSum && certificatesSum != null
                ? (decimal) certificatesSum
                : navigateToPaymentScreenContext.order.ResultSum;

            // The order is read again before looking for an existing certificate payment, so the
            // lookup sees current payments.
            navigateToPaymentScreenContext.order = PluginContext.Operations.GetOrderById(navigateToPaymentScreenContext.order.Id);
            if (GetPaymentItem(navigateToPaymentScreenContext.order,
                    PaymentProcessorTypes.Certificates, out var certificatePaymentItem))
            {
                navigateToPaymentScreenContext.operation.ChangePaymentItemSum(paymentSum, paymentSum, paymentSum, certificatePaymentItem,
                    navigateToPaymentScreenContext.order, LoyaltyProvider.Credentials);
                var after = PluginContext.Operations.GetOrderById(navigateToPaymentScreenContext.order.Id);
            }
            else
            {
                // As with bonuses, a newly added item gets its sum set again after the order is
                // re-read.
                certificatePaymentItem = navigateToPaymentScreenContext.operation.AddPaymentItem(paymentSum, null, certificatePayment,
                    navigateToPaymentScreenContext.order, LoyaltyProvider.Credentials);
                navigateToPaymentScreenContext.order = PluginContext.Operations.GetOrderById(navigateToPaymentScreenContext.order.Id);
                navigateToPaymentScreenContext.operation.ChangePaymentItemSum(paymentSum, paymentSum, paymentSum, certificatePaymentItem,
                    navigateToPaymentScreenContext.order, LoyaltyProvider.Credentials);
            }
        }

        #endregion

        #region ScanType

        //Обьявление методов определения какое сочетание цифр должно быть в считанной с карточки последовательности для автоматического перехода к окну поиска и расчета баланса
        public static bool ParseScannedCard(string scannedCardValue)
        {
            // Decides whether a scanned value should trigger automatic lookup. Prefix does a
            // case-sensitive, invariant-culture StartsWith against the configured value. Regex
            // treats the configured value as an unanchored pattern, so a match anywhere in the
            // scan counts. Any other type throws ArgumentException.
            switch (RemarkedPlugin.CurrentPluginSettings.Loyalty.AutoScan.Type)
            {
                case ScanType.Prefix:
                {
                    return scannedCardValue.StartsWith(RemarkedPlugin.CurrentPluginSettings.Loyalty.AutoScan.Value, StringComparison.InvariantCulture);
                }
                case ScanType.Regex:
                {
                    // An invalid pattern in settings makes Regex.IsMatch throw ArgumentException
                    // when a card is scanned.
                    return Regex.IsMatch(scannedCardValue, RemarkedPlugin.CurrentPluginSettings.Loyalty.AutoScan.Value);
                }
            }

            throw new ArgumentException("Unknown card scan type!", nameof(ScanType));
        }
        #endregion

        #region Transactions & something certificate providers related

        /// <summary>
        /// Builds the makeorupdate request from several parts: promocodes from PromocodeData JSON,
        /// or an empty list when absent; converted items with their discounts filled; and
        /// certificate data. It also carries the optional transaction id and bonus withdrawal
        /// amount. The SplittedOrder string is passed through unparsed.
        /// </summary>
        public static MakeOrUpdateTransactionRequest CreateTransactionRequest(IOrder order, int guestId, int? transactionId = null, int? withdrawBonuses = null)
        {
            var promocodeData = order.TryGetOrderExternalDataByKey("PromocodeData");
            ICollection<string> promocodes = new List<string>();
            if (!string.IsNullOrEmpty(promocodeData))
            {
                // The JSON is deserialized as an ObservableCollection but held as ICollection, so
                // either collection type can reach the request.
                promocodes = JsonConvert.DeserializeObject<ObservableCollection<string>>(promocodeData);
            }
            var isOrderSplitString = order.TryGetOrderExternalDataByKey("SplittedOrder");
            var itemConverter = new ItemConverter(order,isNeedToSplitOrder: true);
            FillDiscountsForItems(order, itemConverter.ResultList);
            var certificatesData = GetCertificatesDataFromOrder(order);
            
            return new MakeOrUpdateTransactionRequest(guestId,
                new BaseOrder(order.Id, order.OpenTime, order.ResultSum, itemConverter.ResultList, promocodes, certificatesData),
                transactionId, withdrawBonuses, isOrderSplitString);
        }

        /// <summary>
        /// Returns the guest id from the GuestInfo JSON, or 0 when the external data lookup returns
        /// null. Orders without a guest therefore send guest id 0.
        /// </summary>
        public static int GetGuestIdFromOrder(IOrder order)
        {
            var guestInfoString = order.TryGetOrderExternalDataByKey("GuestInfo");
            if (guestInfoString == null)
            {
                return 0;
            }
            var guestInfo = JsonConvert.DeserializeObject<GuestRegistrationResponse>(guestInfoString);
            return guestInfo.Id;
        }

        /// <summary>
        /// Collects the certificate info for server requests. Applied certificates come from
        /// CertificateData: dish certificates carry the product ids of their selected dishes, and
        /// money certificates carry only their id. Certificates being sold come from
        /// SellingCertificateData. Absent keys leave both lists empty.
        /// </summary>
        public static OrderCertificatesInfo GetCertificatesDataFromOrder(IOrder order)
        {
            var certificatesData = order.TryGetOrderExternalDataByKey("CertificateData");
            var sellingCertificatesData = order.TryGetOrderExternalDataByKey("SellingCertificateData");
            var appliedCertificates = new List<AppliedCertificate>();
            var sellingCertificates = new List<SellingCertificate>();
            if (!String.IsNullOrEmpty(certificatesData))
            {
                appliedCertificates = JsonConvert.DeserializeObject<List<CertificateModel>>(certificatesData).Select(
                    c =>
                    {
                        if (!c.IsMoneyCertificate)
                        {
                            return new  AppliedCertificate(c.Id, c.Dishes.Where(d => d.IsSelected).Select(d => d.ProductId).ToList());
                        }
                        
                        return new  AppliedCertificate(c.Id);
                    } ).ToList();
            }

            if (!String.IsNullOrEmpty(sellingCertificatesData))
            {
                sellingCertificates = JsonConvert.DeserializeObject<List<SellingCertificate>>(sellingCertificatesData);
            }
            var certificatesInfo = new OrderCertificatesInfo(appliedCertificates, sellingCertificates);
            return certificatesInfo;
        }
        
        #endregion
        
        #region Iiko waiter
        
        /// <summary>
        /// Creates a loyalty transaction for an order closed through the waiter path and returns
        /// its id, or null when nothing was sent. A request goes out only when AddedTransactionId
        /// holds no transaction id, and either the order has a guest or settings allow sending
        /// unauthorized orders.
        /// </summary>
        public static async Task<int?> CreateTransactionIfOrderClosedFromIikoWaiterAsync(IOrder order)
        {
            PluginContext.Log.Info($"Trying to create transactions from Iiko Waiter...");
            var guestInfoString = order.TryGetOrderExternalDataByKey("GuestInfo");
            var appliedTransactionData = order.TryGetOrderExternalDataByKey("AddedTransactionId");
            var appliedTransaction = string.IsNullOrEmpty(appliedTransactionData) ? null : JsonConvert.DeserializeObject<Transaction>(appliedTransactionData);
            // The bonus payment already on the order becomes the withdrawal amount. The int? cast
            // below truncates fractions, so 150.75 becomes 150.
            var defaultBonusSum = GetPaymentItem(order, PaymentProcessorTypes.Bonuses, out var bonusPaymentItem) ? bonusPaymentItem.Sum : 0m;
            PluginContext.Log.Info($"Existed bonus payment sum: {defaultBonusSum} added from iiko waiter");

            var canSendUnauthorizedOrders = RemarkedPlugin.CurrentPluginSettings.Loyalty.SendNotAuthorizedOrder;
            // A stored transaction whose TransactionId is null counts as not created, so a request
            // is sent again.
            var isTransactionNotCreatedEarly = appliedTransaction is null || appliedTransaction.TransactionId is null;
            var isOrderNotContainsRemarkedGuest = string.IsNullOrEmpty(guestInfoString);
                
            PluginContext.Log.Info(
                $"canSendUnauthorizedOrders : {canSendUnauthorizedOrders} isTransactionNotCreatedEarly: {isTransactionNotCreatedEarly} isOrderNotContainsRemarkedGuest: {isOrderNotContainsRemarkedGuest}");

            // Guest present with no transaction: send. No guest, no transaction and the setting
            // on: send with guest id 0. A recorded transaction id: no request.
            if ((isOrderNotContainsRemarkedGuest && isTransactionNotCreatedEarly && canSendUnauthorizedOrders) ||
                (!isOrderNotContainsRemarkedGuest && isTransactionNotCreatedEarly))
            {
                var transactionRequest = LoyaltyHelper.CreateTransactionRequest(order, LoyaltyHelper.GetGuestIdFromOrder(order), withdrawBonuses: (int?) defaultBonusSum);
                var transaction = await ApiClient.Instance.PostRequestAsync<MakeOrUpdateTransactionRequest, Transaction>(
                    transactionRequest, "loyalty/transaction/makeorupdate", "CreateTransactionIfOrderClosedFromIikoWaiterAsync",
                    makeMessageForDesignerEnabled: false, useDelayIndicator: false);

                // Null when the server returns no transaction.
                return transaction?.TransactionId;
            }

            return null;
        }

        /// <summary>
        /// Compares the bonus amount stored in external data with the bonus payment on the order.
        /// When they differ, or there is no bonus payment, it re-sends the transaction with the
        /// order's current bonus sum. Whenever appliedBonusesExternalData is non-empty,
        /// AddedTransactionId and GuestInfo are deserialized and used without null checks.
        /// </summary>
        public static async Task SendUpdateTransactionIfBonusSumChangedAsync(string appliedBonusesExternalData, IOrder order)
        {
            if (!String.IsNullOrEmpty(appliedBonusesExternalData))
            {
                // Convert.ToInt32 rejects fractional strings such as "150.5" with FormatException.
                var externalDataValueBonusSum = Convert.ToInt32(appliedBonusesExternalData);
                // Matches by bonus payment type id only, unlike GetPaymentItem, so a zero-sum
                // bonus item still counts as present here.
                var paymentItem = order.Payments.FirstOrDefault(p => p.Type.Id.Equals(GetRemarkedPaymentType().Id));
                // The decimal sum is truncated to int, and a missing payment gives 0. Example:
                // stored 200 and payment 150.9 give 150, which differs from 200, so an update
                // carrying 150 is sent.
                var orderBonusSum = ((int?) paymentItem?.Sum) ?? 0;
                if (externalDataValueBonusSum != orderBonusSum || paymentItem is null)
                {
                    var addedTransactionId =
                        JsonConvert
                            .DeserializeObject<Transaction>(order.TryGetOrderExternalDataByKey("AddedTransactionId"))
                            .TransactionId;
                    var guestInfo = JsonConvert.DeserializeObject<GuestRegistrationResponse>(order.TryGetOrderExternalDataByKey("GuestInfo"));
                    var itemConverter = new ItemConverter(order, isNeedToSplitOrder: true);
                    FillDiscountsForItems(order, itemConverter.ResultList);
                    // The recorded transaction id and the current bonus sum go into the request.
                    // The response is awaited but not inspected.
                    var request = CreateTransactionRequest(order, guestInfo.Id, addedTransactionId, orderBonusSum);
                    await ApiClient.Instance.PostRequestAsync<MakeOrUpdateTransactionRequest, Transaction>(request,
                        "loyalty/transaction/makeorupdate", "SendUpdateTransactionIfBonusSumChangedAsync", makeMessageForDesignerEnabled: false, useDelayIndicator: false);
                }
            }
        }
        
        #endregion
        
        /// <summary>
        /// Returns the bonus payment sum on the order, or 0 when there is no bonus payment item
        /// with a positive sum.
        /// </summary>
        public static decimal TryGetBonusesPaymentSumFromOrder(IOrder order)
        {
            if (!GetPaymentItem(order, PaymentProcessorTypes.Bonuses, out var paymentItem))
            {
                return 0m;
            }

            return paymentItem.Sum;
        }
    }
}
