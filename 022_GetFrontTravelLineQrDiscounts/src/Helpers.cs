/*
 * Validates guest QR strings and adds or removes the matching discount on an order.
 * GetDiscountIds, called from the plugin constructor, fills the shared bonusDiscountTypes list
 * with pairs of a short code and an active, manual discount type named in settings. GetDiscount
 * later looks codes up in that list. GetScanResult checks a QR's format, dates and restaurant
 * segment before ApplyDiscountIfValid adds the discount and stores the QR as order external data.
 * DeleteDiscountFromOrder reads that stored QR back to find which discount to remove.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;

namespace Get.Front.TravelLineQrDiscounts
{
    public class Helpers
    {
        /// <summary>
        /// Configured restaurant id that is compared with the fourth '*' segment of a scanned QR.
        /// It is read once, when the class is first used.
        /// </summary>
        private static readonly string _restaurantId = Properties.Settings.Default.RestaurantId;

        /// <summary>
        /// Pairs of QR code prefix and discount type. It stays null until GetDiscountIds finds a
        /// non-empty settings list, and it is rebuilt from scratch on each such call.
        /// </summary>
        public static List<(string, IDiscountType)> bonusDiscountTypes = null;

        #region Helpers

        /// <summary>
        /// Each check that fails logs in English, shows the operator a message and returns. Later
        /// checks therefore run only on a well-formed QR whose dates cover today and whose
        /// restaurant segment matches. A false result from ApplyDiscountIfValid has already shown
        /// its own message, so nothing more is shown here.
        /// </summary>
        public static void GetScanResult(IOrder order, IOperationService os, string qr)
        {
            try
            {
                if (!IsValidQrFormat(qr, out DateTime startDate, out DateTime endDate))
                {
                    PluginContext.Log.Error("The string is not in the correct format. QR " + qr);
                    PluginContext.Operations.AddErrorMessage(
                        "Ошибка сканирования QR.\rПроверьте оборудование или повторите попытку ввода",
                        TravelLineQrDiscountsPlugin.PluginName);
                    
                    return;
                }

                var startDateStr = startDate.ToString("dd.MM.yyyy");
                var endDateStr = endDate.ToString("dd.MM.yyyy");

                // Expiry is checked before the start date, so a QR failing both reports only
                // expiry.
                if (IsQrExpired(endDate))
                {
                    PluginContext.Log.Error("QR validity period from " + startDateStr + " to " + endDateStr + ". QR is invalid");
                    PluginContext.Operations.AddErrorMessage(
                        "Срок действия QR с " + startDateStr + " по " + endDateStr + ".\r QR недействителен",
                        TravelLineQrDiscountsPlugin.PluginName);
                    
                    return;
                }

                if (IsQrNotYetValid(startDate))
                {
                    PluginContext.Log.Error("QR validity period from " + startDateStr + "  to  " + endDateStr + ". QR will be available during the specified time period");
                    PluginContext.Operations.AddErrorMessage(
                        "Срок действия QR с " + startDateStr + "  по  " + endDateStr + ".\r QR будет доступен в указанный период времени",
                        TravelLineQrDiscountsPlugin.PluginName);
                    
                    return;
                }

                // Index 3 is the fourth '*'-separated segment. The format check requires three
                // literal '*' separators, so at least four segments exist.
                string restaurantId = qr.Split('*')[3];
                if (!IsValidRestaurantId(restaurantId))
                {
                    PluginContext.Log.Error("The restaurant ID does not match the data in the config.");
                    PluginContext.Operations.AddErrorMessage(
                        $"Скидка не может быть применена в текущем заведении",
                        TravelLineQrDiscountsPlugin.PluginName);
                    
                    return;
                }

                if (ApplyDiscountIfValid(qr, order, os))
                {
                    PluginContext.Log.Info($"Discount applied to order {order.Number}. QR valid from {startDateStr} to {endDateStr}");
                    PluginContext.Operations.AddNotificationMessage(
                        "QR гостя успешно добавлен к заказу\r" +
                        "Скидка применена к заказу\r" +
                        $"Срок действия QR с {startDateStr} по {endDateStr}",
                        TravelLineQrDiscountsPlugin.PluginName);
                    
                    return;
                }
                    
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message + e.StackTrace);
                PluginContext.Operations.AddErrorMessage(
                    "Произошла ошибка. Обратитесь в техническую поддержку",
                    TravelLineQrDiscountsPlugin.PluginName);
            }
        }

        /// <summary>
        /// Builds bonusDiscountTypes from the DiscountIds setting, where each entry is 'code;guid'.
        /// For an entry '20;&lt;guid&gt;' whose guid matches a candidate type, the pair ("20", that
        /// type) is added, so a QR beginning '20*' later selects it. An unparsable guid or one with
        /// no match is reported and skipped. Returns true only if at least one pair was added, and
        /// the plugin needs that result to keep running.
        /// </summary>
        public static bool GetDiscountIds()
        {
            // Only active, non-automatic types are candidates, and all of them are logged before
            // matching.
            IEnumerable<IDiscountType> discountTypes = PluginContext.Operations.GetDiscountTypes()
                .Where(x => x.IsActive && !x.IsAutomatic);

            LogDiscountTypes(discountTypes);
            
            var discountIds = Properties.Settings.Default.DiscountIds
                ?.Cast<string>()
                .ToList();

            // A list holding only empty strings counts as missing. In that case the earlier list
            // of pairs is left as it was.
            if (discountIds == null || !discountIds.Any() || discountIds.All(string.IsNullOrEmpty))
            {
                PluginContext.Log.Warn("No discount IDs found in the settings.");
                return false;
            }

            bonusDiscountTypes = new List<(string, IDiscountType)>();

            foreach (string discountIdWithSource in discountIds)
            {
                string[] discountData = discountIdWithSource.Split(';');

                if (!Guid.TryParse(discountData[1], out Guid discountId))
                {
                    PluginContext.Log.Error("Discount with id " + discountData[1] + " not found");
                    PluginContext.Operations.AddErrorMessage("Скидка с ID " + discountData[1] + " не найдена", TravelLineQrDiscountsPlugin.PluginName);
                    continue;
                }

                // Guid.Empty counts as an unused entry and is skipped with no message.
                if (discountId == Guid.Empty)
                {
                    continue;
                }

                var bonusDiscountType = discountTypes.FirstOrDefault(a => a.Id == discountId);

                if (bonusDiscountType != null)
                {
                    bonusDiscountTypes.Add((discountData[0], bonusDiscountType));
                }
                else
                {
                    PluginContext.Log.Error("Discount with id " + discountData[1] + " not found");
                    PluginContext.Operations.AddErrorMessage("Скидка с ID " + discountData[1] + " не найдена", TravelLineQrDiscountsPlugin.PluginName);
                }
            }

            if (bonusDiscountTypes.Any())
            {
                PluginContext.Log.Info("Discount type ids in the config:");
                foreach ((string code, var discountType) in bonusDiscountTypes)
                {
                    PluginContext.Log.Info($"{code}. {discountType.Id} : {discountType.Name}");
                }
            }

            return bonusDiscountTypes.Any();
        }

        /// <summary>
        /// The stored QR is read first because its first segment names the discount. Then the
        /// external data is deleted, then the discount. If the code has no configured discount, the
        /// QR is still detached and false is returned. Printed orders are refused before anything
        /// changes.
        /// </summary>
        public static bool DeleteDiscountFromOrder(IOrder order, IOperationService os)
        {
            try
            {
                if (order.Status == OrderStatus.PRINTED)
                {
                    PluginContext.Log.Error($"To cancel the discount in order {order.Number}, cancel the check");
                    PluginContext.Operations.AddErrorMessage(
                        $"Для отмены скидки в заказе {order.Number} сделайте отмену пречека",
                        TravelLineQrDiscountsPlugin.PluginName);
                    
                    return false;
                }

                string externalData = os.TryGetOrderExternalDataByKey(order, TravelLineQrDiscountsPlugin.TravelLineQrExternalDataKey);
                
                // The order is fetched again by id before each edit, so the call works on the
                // order as it stands after the previous step.
                order = PluginContext.Operations.GetOrderById(order.Id);
                os.DeleteOrderExternalData(TravelLineQrDiscountsPlugin.TravelLineQrExternalDataKey, order, os.GetDefaultCredentials()); // Delete order external data
                PluginContext.Log.Info($"The guest's QR was detached from the order {order.Number}");

                // Get the discount from the bonus discount types
                IDiscountType discountType = GetDiscount(externalData.Split('*')[0]);
                if (discountType == null)
                {
                    PluginContext.Log.Error($"Discount {externalData.Split('*')[0]} not found.");
                    return false;
                }
                // The discount item is taken from the order read before the external data was
                // deleted. If the order has no discount of that type, discountItem is null and is
                // passed on as is; the catch below has a branch that reports a missing discount.
                IDiscountItem discountItem = order.Discounts.FirstOrDefault(i => i.DiscountType.Id == discountType.Id);
                
                order = PluginContext.Operations.GetOrderById(order.Id);
                os.DeleteDiscount(discountItem, order, os.GetDefaultCredentials()); // Delete discount
                PluginContext.Operations.AddNotificationMessage(
                    $"Скидка удалена из заказа № {order.Number}",
                    TravelLineQrDiscountsPlugin.PluginName);
                
                PluginContext.Log.Info($"Discount removed from order {order.Number}");
                
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are told apart only by message text. One specific message is reported
                // as the discount being absent from the order; anything else is reported as a
                // general removal error, with details in the log.
                if (ex.Message.Contains("Значение не может быть неопределенным."))
                {
                    PluginContext.Log.Error("Discount is not available in the order");
                    PluginContext.Operations.AddErrorMessage("Ошибка при удалении скидки. Скидка отсутствует в заказе",
                        TravelLineQrDiscountsPlugin.PluginName);
                }
                else
                {
                    PluginContext.Log.Error("Error deleting discount. " + ex.Message + " " + ex.StackTrace);
                    PluginContext.Operations.AddErrorMessage("Ошибка при удалении скидки",
                        TravelLineQrDiscountsPlugin.PluginName);
                }

                return false;
            }
        }

        #endregion

        #region QR Checking
        /// <summary>
        /// Compares calendar days only, so a QR whose end date is today is still valid, while one
        /// that ended yesterday is expired.
        /// </summary>
        static bool IsQrExpired(DateTime endDate)
        {
            DateTime currentDate = DateTime.Now.Date;
            return endDate.Date < currentDate;
        }

        /// <summary>
        /// Also compares by calendar day: a start date of today passes, and a start date of
        /// tomorrow fails.
        /// </summary>
        static bool IsQrNotYetValid(DateTime startDate)
        {
            DateTime currentDate = DateTime.Now.Date;
            return startDate.Date > currentDate;
        }

        /// <summary>
        /// The regex requires a one- or two-character code, two dd.MM.yyyy dates and a non-empty
        /// rest, separated by '*'. TryParseExact then rejects digit patterns that are not real
        /// dates, such as a 31st day in a 30-day month, which the regex still lets through.
        /// </summary>
        static bool IsValidQrFormat(string qr, out DateTime startDate, out DateTime endDate)
        {
            startDate = DateTime.MinValue;
            endDate = DateTime.MinValue;

            // C*10.10.2020*11.10.2020*asdfghjklkjhgfdsdfghj*NSBTravelLine*111
            string pattern = @"^(.{1,2})\*(\d{2}\.\d{2}\.\d{4})\*(\d{2}\.\d{2}\.\d{4})\*(.+)$";
            if (!Regex.IsMatch(qr, pattern))
            {
                return false;
            }

            string[] parts = qr.Split('*');
            string startDateString = parts[1];
            string endDateString = parts[2];

            if (!DateTime.TryParseExact(
                startDateString,
                "dd.MM.yyyy",
                null,
                DateTimeStyles.None,
                out startDate) ||
                !DateTime.TryParseExact(
                endDateString,
                "dd.MM.yyyy",
                null,
                DateTimeStyles.None,
                out endDate))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when both the QR segment and the configured id are non-empty and equal by
        /// exact, case-sensitive comparison.
        /// </summary>
        static bool IsValidRestaurantId(string id)
        {
            if (id != null && 
                !string.IsNullOrEmpty(_restaurantId) && 
                id == _restaurantId)
                return true;

            return false;
        }

        /// <summary>
        /// Takes the code from the first QR segment, finds its discount type, adds it to the order
        /// and then stores the whole QR under TravelLineQrExternalDataKey. That stored value is
        /// what makes the button offer detaching next time. Returns true only when both calls
        /// finish; an empty or unknown code shows a not-found message.
        /// </summary>
        static bool ApplyDiscountIfValid(string qr, IOrder order, IOperationService os)
        {
            try
            {
                if (order.Status == OrderStatus.PRINTED)
                {
                    PluginContext.Log.Error($"To add a discount to order {order.Number}, cancel the check");
                    PluginContext.Operations.AddErrorMessage($"Для добавления скидки в заказ {order.Number} сделайте отмену пречека",
                        TravelLineQrDiscountsPlugin.PluginName);
                    
                    return false;
                }

                string discountStr = qr.Split('*')[0];

                // C*10.10.2020*11.10.2020*asdfghjklkjhgfdsdfghj*NSBTravelLine*111
                if (!string.IsNullOrEmpty(discountStr))
                {
                    var discount = GetDiscount(discountStr);

                    if (discount != null) // apply discount
                    {    
                        order = PluginContext.Operations.GetOrderById(order.Id);
                        // The discount is added before the QR is stored. If adding throws, the
                        // catch runs and no external data is written.
                        os.AddDiscount(discount, order, os.GetDefaultCredentials()); // Add discount

                        order = PluginContext.Operations.GetOrderById(order.Id);
                        os.AddOrderExternalData(
                            TravelLineQrDiscountsPlugin.TravelLineQrExternalDataKey,
                            qr,
                            false,
                            order,
                            os.GetDefaultCredentials());

                        return true;
                    }
                    PluginContext.Operations.AddErrorMessage("Скидка не найдена",
                        TravelLineQrDiscountsPlugin.PluginName);
                    PluginContext.Log.Error($"Discount {discountStr} not found.");
                }
                else
                {
                    PluginContext.Operations.AddErrorMessage("Скидка не найдена",
                        TravelLineQrDiscountsPlugin.PluginName);
                    PluginContext.Log.Error($"Discount {discountStr} not found.");
                }

                return false;
            }
            catch (Exception e)
            {
                // Platform errors are recognised by message text. A discount already on the order
                // and an inactive discount get their own messages; any other error shows its raw
                // message to the operator.
                if (e.Message.Contains("Such discount or increase already in the order"))
                {
                    PluginContext.Operations.AddErrorMessage("Скидка уже применена к заказу",
                        TravelLineQrDiscountsPlugin.PluginName);
                }
                else if (e.Message.Contains("is not active"))
                {
                    PluginContext.Operations.AddErrorMessage("Скидка не активна и не может быть применена к заказу.",
                        TravelLineQrDiscountsPlugin.PluginName);
                }
                else
                {
                    PluginContext.Operations.AddErrorMessage(e.Message,
                        TravelLineQrDiscountsPlugin.PluginName);
                }
                PluginContext.Log.Error($"{e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Returns the type paired with the first exact code match. With no match, FirstOrDefault
        /// yields a default tuple whose Item2 is null, which callers treat as not found.
        /// </summary>
        private static IDiscountType GetDiscount(string discountStr)
        {
            return bonusDiscountTypes
                .FirstOrDefault(i => i.Item1.Equals(discountStr)).Item2;
        }

        /// <summary>
        /// Logs each candidate type as 'id : name' under a header line and always returns true.
        /// </summary>
        private static bool LogDiscountTypes(IEnumerable<IDiscountType> discountTypes)
        {
            string logs = "=========== DISCOUNT TYPES ===========\n" +
                          string.Join("\n", discountTypes.Select(pt => $"{pt.Id} : {pt.Name}"));
            PluginContext.Log.Info(logs);
            
            return true;
        }
        #endregion        
    }
}
