/*
 * Shows loyalty-service info for an order to the cashier, but only when it differs from what was
 * last shown for that order. Handle reads the previous ShowInfo, stored as JSON in plugin custom
 * data under a per-order key, and compares it with the new one through ShowInfo.Equals. If they
 * differ or nothing is stored, ProcessShowInfo shows a modal window, a popup message or both, and
 * only then is the new info saved. A failure while showing therefore leaves the old record in
 * place, so the same info is shown again on the next call.
 */
using System;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dtos.ShowCustomInfo;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpf;
using LormeDor.Front.UI;
using Resto.Front.Api;
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty
{
    public static class CustomInfoViewHandler
    {
        public static void Handle(ShowInfo showInfo, Guid orderId)
        {
            // The key is the class name followed by the Guid in its default hyphenated form, so
            // each order has its own stored record.
            var key = $"{nameof(CustomInfoViewHandler)}{orderId.ToString()}";
            var showInfoFromCustomData = PluginContext.Operations.TryGetCustomData(key);

            if (!string.IsNullOrEmpty(showInfoFromCustomData))
            {
                var showInfoObject = JsonConvert.DeserializeObject<ShowInfo>(showInfoFromCustomData);
                // The result depends on how ShowInfo defines Equals; with only the default
                // reference equality, a freshly deserialized object would never match.
                var requestIsUnchanged = showInfoObject.Equals(showInfo);

                if (requestIsUnchanged)
                {
                    return;
                }
            }

            ProcessShowInfo(showInfo);

            // This runs after processing, so an exception from ProcessShowInfo skips the save.
            PluginContext.Operations.AddOrUpdateCustomData(key, JsonConvert.SerializeObject(showInfo));
        }

        private static void ProcessShowInfo(ShowInfo showInfo)
        {
            // The window and the popup are independent: one ShowInfo can trigger both, or neither
            // when both are null.
            if (showInfo.Windows != null)
            {
                ShowNotificationView(showInfo.Windows.Message, showInfo.Windows.Title);
            }
            
            if (showInfo.Popup != null)
            {
                switch (showInfo.Popup.Type)
                {
                    case PopupType.Info:
                        PluginContext.Operations.AddNotificationMessage(showInfo.Popup.Message, nameof(RemarkedPlugin));
                        break;
                    case PopupType.Warning:
                        PluginContext.Operations.AddWarningMessage(showInfo.Popup.Message, nameof(RemarkedPlugin));
                        break;
                    case PopupType.Error:
                        PluginContext.Operations.AddErrorMessage(showInfo.Popup.Message, nameof(RemarkedPlugin));
                        break;
                    default:
                        // Throwing here stops Handle before the info is saved.
                        throw new ArgumentOutOfRangeException($"{nameof(showInfo.Popup.Type)}", showInfo.Popup.Type, "Unknown popup type");
                }
            }
        }

        private static void ShowNotificationView(string message, string title)
        {
            // The window is built inside the dispatcher callback, presumably because WPF windows
            // must be created on the UI thread.
            UiDispatcher.DispatcherCallback(() =>
            {
                var view = new NotificationWindowView(message, title)
                {
                    AllowsTransparency = true,
                    Topmost = true
                };

                view.ShowDialog();
            });
        }
    }
}
