/*
 * Pushes the front's reference data (categories, discounts, products and payment types) to the
 * loyalty data API, and sends stop-list remaining amounts on demand. Each upload builds its item
 * list through the DTO's static getter, posts it through the shared ApiClient instance to its own
 * endpoint, and logs a success message only when ResponseValidationHelper accepts the response.
 * Every upload catches and logs its own exceptions, so one failing upload does not stop the others
 * or reach the caller.
 */
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Categories;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Discounts;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.ProductRemains;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dtos.Payments;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty
{
    public static class UploadDataService
    {
        public static async Task SendDictionariesAsync()
        {
            // Calling each method starts its upload immediately, so the four requests run
            // concurrently rather than one after another.
            var trackInSync = new List<Task>()
            {
                SendCategoriesAsync(),
                SendDiscountsAsync(),
                SendProductsAsync(),
                SendPaymentTypesAsync()
            };

            Task.WhenAll(trackInSync);
        }

        /// <summary>
        /// Returns void, so a caller gets no task to await or observe; the try/catch inside keeps
        /// any failure in the log.
        /// </summary>
        public static async void SendRemainingProductsAsync(List<RemainingProduct> remainingProductsList)
        {
            try
            {
                // The list is sent as given to the remaining-amounts endpoint, together with the
                // method name string and the same three flags the dictionary uploads use.
                var responseModel = await ApiClient.Instance.PostRequestAsync<List<RemainingProduct>, BaseApiResponse>(remainingProductsList, "loyaltydata/remaining-amounts/change",
                    "SendRemainingProductsAsync", true, false, true);
                // When IsValid rejects the response, this method writes no success line and raises
                // nothing.
                if (ResponseValidationHelper.IsValid(responseModel))
                {
                    PluginContext.Log.Info("Stop list update successfully send!");
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got exception in SendRemainingProductsAsync", ex);
            }
        }

        private static async Task SendCategoriesAsync()
        {
            try
            {
                // Category items are gathered at call time, so the upload reflects the data as it
                // is when SendDictionariesAsync runs.
                var categoryItems = CategoryItem.GetCategoryItems();
                var response = await ApiClient.Instance.PostRequestAsync<List<CategoryItem>, BaseApiResponse>(categoryItems, 
                    "loyaltydata/category/update", "SendCategoriesAsync", true, false, true);
                if (ResponseValidationHelper.IsValid(response))
                {
                    PluginContext.Log.Info("Categories updated successfully send!");
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got exception in SendCategoriesAsync", ex);
            }
        }

        private static async Task SendProductsAsync()
        {
            try
            {
                // Nomenclature items become the product payload for the nomenclature update
                // endpoint.
                var productItems = NomenclatureItem.GetNomenclatureItems();
                var response = await ApiClient.Instance.PostRequestAsync<List<NomenclatureItem>, BaseApiResponse>(productItems,
                    "loyaltydata/nomenclature/update", "SendProductsAsync", true, false, true);
                if (ResponseValidationHelper.IsValid(response))
                {
                    PluginContext.Log.Info("Products updated successfully send!");
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got exception in SendProductsAsync", ex);
            }
        }

        private static async Task SendDiscountsAsync()
        {
            try
            {
                var discountItems = DiscountItem.GetDiscountItems();
                var response = await ApiClient.Instance.PostRequestAsync<List<DiscountItem>, BaseApiResponse>(discountItems,
                    "loyaltydata/discounts/update", "SendDiscountsAsync", true, false, true);
                if (ResponseValidationHelper.IsValid(response))
                {
                    PluginContext.Log.Info("Discounts updated successfully send!");
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got exception in SendDiscountsAsync", ex);
            }
        }

        private static async Task SendPaymentTypesAsync()
        {
            try
            {
                // Payment types follow the same static-getter pattern and are posted as a list of
                // request DTOs.
                var paymentTypeItems = PaymentTypeRequest.GetPaymentTypeItems();
                var response = await ApiClient.Instance.PostRequestAsync<List<PaymentTypeRequest>, BaseApiResponse>(paymentTypeItems,
                    "loyaltydata/paymenttypes/update", "SendPaymentTypesAsync", true, false, true);
                if (ResponseValidationHelper.IsValid(response))
                {
                    PluginContext.Log.Info("Payment types updated successfully send!");
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got exception in SendPaymentTypesAsync", ex);
            }
        }
    }
}
