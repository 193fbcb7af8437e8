/*
 * Converts front-end order data into the loyalty web API shapes. GetApiProductsFromOrder flattens
 * the order's live items into numbered ApiItem lines, using a per-item barcode map stored on the
 * order and skipping products whose number is a zero-item barcode. GetApiPaymentFromOrder turns
 * each payment into an ApiPayment whose type comes from the payment kind, any card data serialised
 * into its custom data, and its payment type name. The terminal helpers resolve terminal,
 * transaction source and operator ids from EvreVikPlugin's terminal tables. All money leaves here
 * as integer cents.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using LormeDor.Front.Plugins.EvreVik.WebApiClient.Dto;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;

#endregion

namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.Helpers
{
    public static class Converter
    {
        private const string BarcodeExternalDataKey = "barcode";

        /// <summary>
        /// Matches a 1 followed by exactly four digits, e.g. "10023" matches and "100234" or
        /// "20023" do not. Null or whitespace input throws, so an item whose product number is
        /// empty makes the item conversion throw.
        /// </summary>
        public static bool IsZeroItemsBarcode(string barcode)
        {
            var regex = "^1((\\d){4})\\b$";
            if (barcode == null || string.IsNullOrWhiteSpace(barcode))
            {
                throw new Exception("The IsZeroItemsBarcode method received an empty string as input");
            }
            return Regex.IsMatch(barcode, regex);
        }

        /// <summary>
        /// Returns the first payment whose custom data deserialises as SSTPaymentInfo, or null when
        /// none does. Because its properties are Required.Always, custom data missing any of them
        /// throws, the exception is swallowed, and the search moves on to the next payment.
        /// </summary>
        public static SSTPaymentInfo TryGetSSTPaymentInfoFromOrder(this IOrder order)
        {
            foreach (var payment in order.Payments)
            {
                if (payment.AdditionalData != null && payment.AdditionalData is ExternalPaymentItemAdditionalData)
                {
                    var data = payment.AdditionalData as ExternalPaymentItemAdditionalData;
                    if (!String.IsNullOrEmpty(data.CustomData))
                    {
                        try
                        {
                            var paymentInfo = JsonConvert.DeserializeObject<SSTPaymentInfo>(data.CustomData);
                            PluginContext.Log.Info(
                                $"Order contains sst payment with custom data {data.CustomData}");
                            return paymentInfo;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The loyalty terminal id of the order: the kiosk's SST code when a kiosk paid it, else the id of the terminal
        /// table entry named like the order's origin, else the basic terminal's id.
        /// </summary>
        public static string GetApiTerminalId(IOrder order, SSTPaymentInfo sstInfo)
        {
            if (sstInfo != null)
                return sstInfo.SSTCode;
            // When several table entries share an origin name, the first one wins.
            var terminal = EvreVikPlugin.TerminalsInfo.FirstOrDefault(x => x.OriginName == order.OriginName);
            return terminal != null ? terminal.TerminalId : EvreVikPlugin.BasicTerminalInfo.TerminalId;
        }

        /// <summary>
        /// For an id with no table entry, the source is the id's first character, e.g. "K0012"
        /// gives "K". An empty id makes Substring throw.
        /// </summary>
        public static String GetApiTrxSource(String terminalId)
        {
            var terminal =
                EvreVikPlugin.TerminalsInfo
                    .FirstOrDefault(x => x.TerminalId == terminalId);
            if (terminal == null)
            {
                return terminalId.Substring(0, 1);
            }
            else
            {
                return terminal.TrxSource;
            }
        }

        /// <summary>
        /// Falls back to the cashier's code when no entry matches or its OperatorId is exactly
        /// empty. The fallback drops the first three characters, e.g. "0001234" gives "1234", while
        /// "123" is kept whole. A null OperatorId is returned as it is, and an order without a
        /// cashier yields an empty string.
        /// </summary>
        public static String GetApiOperatorId(IOrder order, String terminalId)
        {
            var terminal =
                EvreVikPlugin.TerminalsInfo
                    .FirstOrDefault(x => x.TerminalId == terminalId);
            if (terminal == null || terminal.OperatorId == String.Empty)
            {
                if (order.Cashier == null)
                {
                    return string.Empty;
                }
                return order.Cashier.Code.Length > 3 ? order.Cashier.Code.Substring(3) : order.Cashier.Code;
            }
            else
            {
                return terminal.OperatorId;
            }
        }

        /// <summary>
        /// Builds one ApiPayment per payment, in the order's payment order. The card argument is
        /// used only as the masked number of gift card payments. Later checks overwrite the type
        /// set by earlier ones, so a Card-kind payment ends up as OFFLINE_CARD or AGGREGATORS even
        /// when its custom data set CARD.
        /// </summary>
        public static List<ApiPayment> GetApiPaymentFromOrder(IOrder order, String card)
        {
            var paymentsList = new List<ApiPayment>();

            foreach (var payment in order.Payments)
            {
                var masked_card_number = String.Empty;
                // Converts to cents with Math.Round's default banker's rounding on decimal, e.g.
                // 12.345 gives 1234.5, which rounds to 1234.
                var amount = (int)Math.Round(payment.Sum * 100);
                

                // Defaults to the kind's name in upper case, e.g. CASH or EXTERNAL, and stays that
                // way unless a later rule replaces it.
                var paymentKind = payment.Type != null ? payment.Type.Kind.ToString().ToUpper() : String.Empty;

                if (payment.Type.Kind == PaymentTypeKind.Cash)
                {
                    // A cash payment's amount is the order total minus all non-cash payments and
                    // earlier cash payments, capped at its own sum, so tendered change is not
                    // reported. E.g. total 50.00, card 20.00, cash tendered 40.00 sends 3000.
                    var cash = order.ResultSum;
                    foreach (var notCashPayment in order.Payments.Where(p => p.Type.Kind != PaymentTypeKind.Cash))
                    {
                        cash -= notCashPayment.Sum;
                    }

                    // TakeWhile stops at the current payment, so only cash payments listed before
                    // it are subtracted.
                    foreach (var earlierCashPayment in order.Payments.TakeWhile(p => p.Id != payment.Id)
                        .Where(p => p.Type.Kind == PaymentTypeKind.Cash))
                    {
                        cash -= earlierCashPayment.Sum;
                    }

                    // Clamps the amount to between zero and the payment's own sum, so overpaid
                    // cash never reports more than was entered and never goes negative.
                    cash = Math.Max(0m, Math.Min(cash, payment.Sum));

                    amount = (int)Math.Round(cash * 100);
                }

                if (payment.AdditionalData != null && payment.AdditionalData is ExternalPaymentItemAdditionalData)
                {
                    var data = payment.AdditionalData as ExternalPaymentItemAdditionalData;
                    if (!String.IsNullOrEmpty(data.CustomData))
                    {
                        PluginContext.Log.Info(
                            $"Order contains payment with custom data {data.CustomData}");
                        var cardPayment = false;
                        if (!cardPayment)
                        {
                            try
                            {
                                // SSTPaymentInfo is tried before MashreqPaymentInfo. Their
                                // Required.Always properties make JSON of the other shape throw,
                                // and that exception is what lets control fall through to the next
                                // attempt.
                                var paymentInfo = JsonConvert.DeserializeObject<SSTPaymentInfo>(data.CustomData);
                                // A missing MaskCardNumber leaves the masked number empty, and a
                                // non-string value becomes null through the as cast.
                                paymentInfo.TransactionData.TryGetValue("MaskCardNumber", out var cardNumber);
                                if (cardNumber != null)
                                {
                                    masked_card_number = cardNumber as string;
                                }

                                paymentKind = "CARD";
                                PluginContext.Log.Info(
                                    $"Payment with custom data is sst payment");
                                cardPayment = true;
                            }
                            catch (Exception)
                            {
                            }
                        }

                        if (!cardPayment)
                        {
                            try
                            {
                                var paymentInfo = JsonConvert.DeserializeObject<MashreqPaymentInfo>(data.CustomData);
                                paymentKind = "CARD";
                                masked_card_number = paymentInfo.MaskedCardNumber;
                                PluginContext.Log.Info(
                                    $"Payment with custom data is mashreq payment");
                                cardPayment = true;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                if (payment.Type.Kind == PaymentTypeKind.External)
                {
                    // Lower-cases the name and removes its spaces before matching, e.g. "Gift
                    // Card" becomes "giftcard". Cases are tried top to bottom, so the first
                    // matching substring decides. Names that match no case keep whatever type was
                    // set earlier.
                    var name = payment.Type.Name.ToLower().Replace(" ", String.Empty);
                    switch (name)
                    {
                        case var nameStr when name.Contains("sharepoints"):
                            // Share points payments send no masked number, even when custom data
                            // supplied one.
                            paymentKind = "SHARE_POINTS";
                            masked_card_number = String.Empty;
                            break;
                        case var nameStr when name.Contains("sharewallet"):
                            paymentKind = "SHARE_WALLET";
                            break;
                        case var nameStr when name.Contains("giftcard"):
                            paymentKind = "GIFT";
                            masked_card_number = card;
                            break;
                        case var nameStr when name.Contains("kiosk"):
                            paymentKind = "CARD";
                            break;
                    }
                }

                if (payment.Type.Kind == PaymentTypeKind.Card)
                {
                    // Uses the same normalisation, so "Paid To Aggregator" matches.
                    if (payment.Type.Name.ToLower().Replace(" ", String.Empty).Contains("paidtoaggregator"))
                    {
                        paymentKind = "AGGREGATORS";                        
                    }
                    else
                    {
                        paymentKind = "OFFLINE_CARD";
                    }
                }

                // payment_id carries the masked card number, empty when there is none, and the
                // status is always ACCEPT.
                var apiPayment = new ApiPayment
                {
                    payment_id = masked_card_number,
                    payment_reference = payment.Id.ToString(),
                    payment_status = "ACCEPT",
                    paidby = payment.PointOfSale != null ? payment.PointOfSale.Name : String.Empty,
                    payment_type = paymentKind,
                    payment_amount = amount.ToString()
                };
                
                paymentsList.Add(apiPayment);
            }
            return paymentsList;
        }

        /// <summary>
        /// Lines are emitted in this order: standalone modifiers, then products each followed by
        /// their assigned modifiers, then compound items. They are numbered from 1 afterwards.
        /// </summary>
        public static List<ApiItem> GetApiProductsFromOrder(IOrder order)
        {
            var result = new List<ApiItem>();
            var resultList = new List<ApiItem>();
            // The order's "barcode" external data is a JSON map from item id to barcode. When it
            // is absent the map is empty, and every item keeps its product number.
            String barcodeJson = PluginContext.Operations.TryGetOrderExternalDataByKey(order, BarcodeExternalDataKey);
            var barcodesDict = new Dictionary<Guid, String>();
            if (!String.IsNullOrEmpty(barcodeJson))
            {
                barcodesDict = JsonConvert.DeserializeObject<Dictionary<Guid, String>>(barcodeJson);
            }
            string barcode;
            var items = order.Items.Where(i => !i.Deleted);
            foreach (var item in items.Where(i => i is IOrderModifierItem).Select(i => i as IOrderModifierItem).ToList())
            {
                if (!IsZeroItemsBarcode(item.Product.Number))
                {
                    result.Add(IikoModifierToApiProduct(item));
                }
            }

            foreach (var item in items.Where(i => i is IOrderProductItem).Select(i => i as IOrderProductItem).ToList())
            {
                barcode = barcodesDict.TryGetValue(item.Id, out var barcodeFromDic) ? barcodeFromDic : null;
                if (!IsZeroItemsBarcode(item.Product.Number))
                {
                    result.AddRange(IikoProductToApiProducts(item, barcode));
                }
            }

            foreach (var item in items.Where(i => i is IOrderCompoundItem).Select(i => i as IOrderCompoundItem)
                .ToList())
            {
                barcode = barcodesDict.TryGetValue(item.Id, out var barcodeFromDic) ? barcodeFromDic : null;
                // Compound items without a secondary component are sent with the primary only.
                if (!IsZeroItemsBarcode(item.PrimaryComponent.Product.Number) &&
                    (item.SecondaryComponent == null ||
                    !IsZeroItemsBarcode(item.SecondaryComponent.Product.Number)))
                {
                    result.AddRange(IikoCompoundProductToApiProducts(item, barcode));
                }
            }

            // Numbers lines consecutively after all filtering, e.g. three emitted lines get 1, 2
            // and 3.
            var index = 1;
            result.ForEach(value =>
            {
                value.trx_line_num = index;
                index++;
                resultList.Add(value);
            });
            return resultList;
        }

        /// <summary>
        /// A custom name such as "Tea | AB-123 45" sends the name "Tea" and the barcode "12345". A
        /// barcode from the map then replaces that, but only when it is non-empty and not 13
        /// characters long, e.g. a 12-character code is used and a 13-character one is ignored.
        /// </summary>
        private static List<ApiItem> IikoProductToApiProducts(IOrderProductItem item, String barcode = null)
        {
            var result = new List<ApiItem>();

            string barcodeStr = item.Product.Number;
            string productName = item.Product.Name;

            if (item.ProductCustomName != null && !string.IsNullOrEmpty(item.ProductCustomName)
                                               && item.ProductCustomName.Contains(" | "))
            {
                // Needs at least two non-empty parts, and anything after the second part is
                // ignored.
                var customNameArray = item.ProductCustomName.Split(new[] { " | " }, StringSplitOptions.RemoveEmptyEntries);
                if (customNameArray.Length >= 2)
                {
                    productName = customNameArray[0];
                    
                    var  barcodeWithoutLetters = new StringBuilder();

                    var originBarcode = customNameArray[1];
                    
                    foreach (var c in originBarcode)
                    {
                        if ((char.IsDigit(c) && !char.IsWhiteSpace(c)))
                        { 
                            barcodeWithoutLetters.Append(c);
                        }

                    }
                    
                    barcodeStr = barcodeWithoutLetters.ToString();
                }
            }
            
            if (!String.IsNullOrEmpty(barcode) && barcode.Length != 13)
            {
                barcodeStr = barcode;
            }
            
            var apiItem = new ApiItem
            {
                item_brcode = barcodeStr,
                item_name_eng = productName,
                sal_amt_wtax = barcodeStr.StartsWith("21") 
                    ? (int) Math.Round(item.ResultSum * 100)
                    : (int) Math.Round(item.Price * 100),
                sal_unit_qty = barcodeStr.StartsWith("21") ? "1" : ((int) Math.Round(item.Amount)).ToString()
            };

            result.Add(apiItem);
            foreach (var modifier in item.AssignedModifiers.Select(m => m).ToList())
            {
                if (!IsZeroItemsBarcode(modifier.Product.Number))
                {
                    result.Add(IikoModifierToApiProduct(modifier));
                }
            }

            return result;
        }


        /// <summary>
        /// Uses the same "21" pricing rule as products, but tested on the product number, since
        /// modifiers get no barcode override.
        /// </summary>
        private static ApiItem IikoModifierToApiProduct(IOrderModifierItem item)
        {
            return new ApiItem
            {
                item_brcode = item.Product.Number,
                item_name_eng = item.Product.Name,
                sal_amt_wtax = item.Product.Number.StartsWith("21")
                    ? (int) Math.Round(item.ResultSum * 100)
                    : (int) Math.Round(item.Price * 100),
                sal_unit_qty = item.Product.Number.StartsWith("21") ? "1" : ((int) Math.Round(item.Amount)).ToString()
            };
        }

        /// <summary>
        /// Emits the primary component, its modifiers, the secondary component if present, its
        /// modifiers, and then the common modifiers. The map barcode replaces only the primary's
        /// barcode. The "21" test uses each component's own product number, while both quantities
        /// use the compound item's amount.
        /// </summary>
        private static List<ApiItem> IikoCompoundProductToApiProducts(IOrderCompoundItem item, String barcode = null)
        {
            var result = new List<ApiItem>();

            string barcodeStr = item.PrimaryComponent.Product.Number;
            
            if (!String.IsNullOrEmpty(barcode) && barcode.Length != 13)
            {
                barcodeStr = barcode;
            }
            
            var apiItem = new ApiItem
            {
                item_brcode = barcodeStr,
                item_name_eng = item.PrimaryComponent.Product.Name,
                sal_amt_wtax = item.PrimaryComponent.Product.Number.StartsWith("21")
                    ? (int) Math.Round(item.PrimaryComponent.ResultSum * 100)
                    : (int) Math.Round(item.PrimaryComponent.Price * 100),
                sal_unit_qty = item.PrimaryComponent.Product.Number.StartsWith("21")
                    ? "1"
                    : ((int) Math.Round(item.Amount)).ToString()
            };
            result.Add(apiItem);

            foreach (var modifier in item.PrimaryComponent.Modifiers.Select(m => m).ToList())
            {
                if (!IsZeroItemsBarcode(modifier.Product.Number))
                {
                    result.Add(IikoModifierToApiProduct(modifier));
                }
            }

            if (item.SecondaryComponent != null)
            {
                var secondApiItem = new ApiItem
                {
                    item_brcode = item.SecondaryComponent.Product.Number,
                    item_name_eng = item.SecondaryComponent.Product.Name,
                    sal_amt_wtax = item.SecondaryComponent.Product.Number.StartsWith("21")
                        ? (int) Math.Round(item.SecondaryComponent.ResultSum * 100)
                        : (int) Math.Round(item.SecondaryComponent.Price * 100),
                    sal_unit_qty = item.SecondaryComponent.Product.Number.StartsWith("21")
                        ? "1"
                        : ((int) Math.Round(item.Amount)).ToString()
                };
                result.Add(secondApiItem);
                foreach (var modifier in item.SecondaryComponent.Modifiers.Select(m => m).ToList())
                {
                    if (!IsZeroItemsBarcode(modifier.Product.Number))
                    {
                        result.Add(IikoModifierToApiProduct(modifier));
                    }
                }
            }

            // Common modifiers are added without the IsZeroItemsBarcode check applied to the other
            // modifiers.
            foreach (var modifier in item.CommonModifiers)
            {
                result.Add(IikoModifierToApiProduct(modifier));
            }

            return result;
        }

        /// <summary>
        /// Pads the balance to two decimals in place and returns the same object. For example,
        /// empty gives "0.00", "12" gives "12.00", "12.5" gives "12.50" and "12." gives "12.00".
        /// Values with three or more decimals, such as "12.345", are left unchanged.
        /// </summary>
        public static ApiMemberLookupResponse CheckBalanceResult(ApiMemberLookupResponse result)
        {
            if (string.IsNullOrEmpty(result.Res.Balance))
            {
                PluginContext.Log.Warn(
                    $"Balance for response {result.Res.FirstName} {result.Res.LastName} is null, convert it to 0.00");
                result.Res.Balance = "0.00";
                return result;
            }

            var balanceToks = result.Res.Balance.Split('.');

            if (balanceToks.Length > 1)
            {
                if (balanceToks[1].Length == 1)
                {
                    result.Res.Balance += "0";
                }

                if (balanceToks[1].Length == 0)
                {
                    result.Res.Balance += "00";
                }
            }
            else
            {
                result.Res.Balance += ".00";
            }

            return result;
        }
    }
}
