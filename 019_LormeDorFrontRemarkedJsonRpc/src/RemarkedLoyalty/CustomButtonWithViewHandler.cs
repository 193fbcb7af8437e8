/*
 * Adds configured page buttons to the order edit screen and handles their clicks. A click posts
 * order details to the page's URL and shows the returned HTML in a modal browser window. The
 * posted details include items, promocodes, certificate data and the window size in pixels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic;
using LormeDor.Front.Remarked.JsonRpc.PluginSettings;
using LormeDor.Front.Remarked.JsonRpc.Properties;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dtos.WindowContent;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpfs.WebBrowser;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using LormeDor.Front.UI;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty
{
    public class CustomButtonWithViewHandler
    {
        /// <summary>
        /// dialogResult indexes actionsList, and the page is found by matching that button title;
        /// with duplicate titles the first page wins. An index outside the list throws, since
        /// nothing here catches it.
        /// </summary>
        public void HandleCustomButton(IOrder order, List<string> actionsList, int dialogResult)
        {
            var pageSettings = RemarkedPlugin.CurrentPluginSettings.ShowPages.PagesList
                .FirstOrDefault(page => page.ButtonTitle == actionsList[dialogResult]);

            if (pageSettings != null)
            {
                OnCustomButtonClickAsync(order, pageSettings);
            }
            else
            {
                PluginContext.Operations.AddErrorMessage(string.Format(Resource.CustomButtonWithViewHandlerPageSettingsNotFoundError, actionsList[dialogResult]), "RemarkedPlugin");
                PluginContext.Log.Warn($"Unknown button action: {actionsList[dialogResult]}");
            }
        }

        /// <summary>
        /// Mutates the caller's list, appending every configured title only when ShowPages is
        /// active.
        /// </summary>
        public void AddCustomButtonsToOrderEditScreen(List<string> actionsList)
        {
            if (!RemarkedPlugin.CurrentPluginSettings.ShowPages.Active)
            {
                PluginContext.Log.Info("Custom buttons to order edit screen not be added, because is not active by current settings");
                return;
            }

            actionsList.AddRange(RemarkedPlugin.CurrentPluginSettings.ShowPages.PagesList.Select(page => page.ButtonTitle));
        }

        /// <summary>
        /// Runs synchronously: it waits for the HTTP post and then hands the window to the UI
        /// dispatcher. A failure in either step becomes an operator error message plus a log entry.
        /// </summary>
        private void OnCustomButtonClickAsync(IOrder order, PageSettings pageSettings)
        {
            try
            {
                ShowWebBrowserView(GetHtmlContentForOrder(order, pageSettings.Url), pageSettings.WindowTitle);
            }
            catch (Exception ex)
            {
                PluginContext.Operations.AddErrorMessage(Resource.CustomButtonWithViewHandlerUnexpectedFormLoadError, "RemarkedPlugin");
                PluginContext.Log.Error("Got error in OnCustomButtonClickAsync", ex);
            }
        }

        public static string GetHtmlContentForOrder(IOrder order, string url)
        {
            // Promocodes are stored as a JSON string array; with none stored, an empty list is
            // sent.
            var promocodeData = order.TryGetOrderExternalDataByKey("PromocodeData");
            ICollection<string> promocodes = new List<string>();
            if (!string.IsNullOrEmpty(promocodeData))
            {
                promocodes = JsonConvert.DeserializeObject<ObservableCollection<string>>(promocodeData);
            }

            // Default window dimensions are logical units and are converted to pixels for the
            // page.
            var (width, height) = DpiHelper.ConvertLogicalToPixels(CustomWindowSettings.DefaultWindowWidth, CustomWindowSettings.DefaultWindowHeight);
            var orderContent = new WindowContentRequest(
                order.Id,
                order.OpenTime,
                order.ResultSum,
                new ItemConverter(order, true).ResultList,
                promocodes,
                LoyaltyHelper.GetCertificatesDataFromOrder(order),
                new WindowSize(width, height));
            // Blocks on .Result and returns the response body, which is expected to be the page's
            // HTML.
            return ApiClient.Instance.PostRequestAsync<WindowContentRequest, string>(orderContent, url, nameof(GetHtmlContentForOrder), false, true, true).Result;
        }
        public static void ShowWebBrowserView(string htmlContent, string title)
        {
            // Runs on the UI dispatcher, since WPF windows have to be created on the UI thread.
            UiDispatcher.DispatcherCallback((Action)delegate
            {
                var webPageForm = new WebBrowserView(htmlContent, title)
                {
                    AllowsTransparency = true,
                    Topmost = true
                };

                // ShowDialog keeps the window modal until the user closes it.
                webPageForm.ShowDialog();
            });
        }
    }
}
