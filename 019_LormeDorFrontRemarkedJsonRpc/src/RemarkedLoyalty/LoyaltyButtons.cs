/*
 * Adds a "ReMarked" button to the order edit screen. Pressing it opens a chooser menu of loyalty
 * actions, filtered by the current plugin settings. The constructor registers the button and
 * creates the certificate-selling service, and both go into one CompositeDisposable that Dispose
 * releases. When the cashier picks an entry, the handler maps it back to an action by comparing
 * the chosen text with the resource strings, so each menu label must be unique. Entries that match
 * no built-in label go to CustomButtonWithViewHandler. Any exception is logged rather than passed
 * to the host.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using LormeDor.Front.Remarked.JsonRpc.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty
{
    public class LoyaltyButtons : IDisposable
    {
        /// <summary>
        /// Holds the button registration and the certificate service, so a single Dispose call
        /// removes the button and releases the service.
        /// </summary>
        private readonly CompositeDisposable _subscribers;
        private readonly CertificateSellService _certificateSellService;
        private readonly CustomButtonWithViewHandler _customButtonWithViewHandler;

        public LoyaltyButtons()
        {
            _subscribers = new CompositeDisposable();
            // The returned registration is what removes the button when disposed.
            _subscribers.Add(PluginContext.Operations.AddButtonToOrderEditScreen("ReMarked",
                OrderEditScreenButtonHandler,
                "M57 328.5C57 344.24 44.2401 357 28.5 357C12.7599 357 0 344.24 0 328.5C0 312.76 12.7599 300 28.5 300C32.1886 300 35.7135 300.701 38.949 301.976L95.1116 242.462C93.1222 238.574 92 234.168 92 229.5C92 213.76 104.76 201 120.5 201C136.24 201 149 213.76 149 229.5C149 230.365 148.961 231.222 148.886 232.067L223.644 278.207C228.872 271.968 236.723 268 245.5 268C248.553 268 251.494 268.48 254.252 269.369L305.108 189.385C299.505 184.181 296 176.75 296 168.5C296 152.76 308.76 140 324.5 140C340.24 140 353 152.76 353 168.5C353 184.24 340.24 197 324.5 197C324.323 197 324.146 196.998 323.969 196.995L269.983 281.902C272.534 286.172 274 291.165 274 296.5C274 312.24 261.24 325 245.5 325C230.136 325 217.611 312.842 217.022 297.622L140.127 250.164C135.017 255.02 128.106 258 120.5 258C116.746 258 113.161 257.274 109.878 255.955L53.8044 315.375C55.8462 319.303 57 323.767 57 328.5Z M321.5 57C337.24 57 350 44.2401 350 28.5C350 12.7599 337.24 0 321.5 0C305.76 0 293 12.7599 293 28.5C293 35.5388 295.552 41.9816 299.78 46.9539L227.16 172.782C225.023 172.271 222.793 172 220.5 172C215.783 172 211.333 173.146 207.414 175.175L159.926 129.277C160.626 126.805 161 124.196 161 121.5C161 105.76 148.24 93 132.5 93C116.76 93 104 105.76 104 121.5C104 123.525 104.211 125.501 104.613 127.406L47.9477 160.666C42.8552 155.911 36.0175 153 28.5 153C12.7599 153 0 165.76 0 181.5C0 197.24 12.7599 210 28.5 210C44.2401 210 57 197.24 57 181.5C57 180.53 56.9516 179.572 56.857 178.628L115.373 144.281C120.141 147.872 126.072 150 132.5 150C138.178 150 143.467 148.34 147.911 145.478L193.99 190.016C192.706 193.261 192 196.798 192 200.5C192 216.24 204.76 229 220.5 229C236.24 229 249 216.24 249 200.5C249 194.363 247.061 188.68 243.761 184.029L317.256 56.6861C318.64 56.8929 320.058 57 321.5 57Z"));
            _customButtonWithViewHandler = new CustomButtonWithViewHandler();
            _certificateSellService = new CertificateSellService();
            _subscribers.Add(_certificateSellService);
        }

        private void OrderEditScreenButtonHandler((IOrder order, IOperationService operationService, IViewManager viewManager) obj)
        {
            try
            {
                // The order of the Add calls fixes the menu order, and the chooser's index is read
                // back against this same list.
                var listActions = new List<string>();
                if (RemarkedPlugin.CurrentPluginSettings.Loyalty.AddGuest)
                {
                    listActions.Add(Resource.LoyaltyButtonRegisterNewGuest);
                }

                if (RemarkedPlugin.CurrentPluginSettings.Loyalty.BalanceCheck)
                {
                    listActions.Add(Resource.LoyaltyButtonBalanceCheck);
                }

                // When Checkin is enabled, exactly one of check-in or check-out appears. Check-in
                // appears when the order has no "GuestInfo" external data; check-out appears when
                // that data is present.
                if (RemarkedPlugin.CurrentPluginSettings.Loyalty.Checkin && string.IsNullOrEmpty(obj.order.TryGetOrderExternalDataByKey("GuestInfo")))
                {
                    listActions.Add(Resource.LoyaltyButtonGuestCheckin);
                }
                else if (RemarkedPlugin.CurrentPluginSettings.Loyalty.Checkin && !string.IsNullOrEmpty(obj.order.TryGetOrderExternalDataByKey("GuestInfo")))
                {
                    listActions.Add(Resource.LoyaltyButtonCheckoutGuest);
                }

                if (RemarkedPlugin.CurrentPluginSettings.Loyalty.EnablePromo)
                {
                    listActions.Add(Resource.LoyaltyButtonPromocodes);
                }
                
                if (RemarkedPlugin.CurrentPluginSettings.Loyalty.EnableCertificate)
                {
                    listActions.Add(Resource.LoyaltyButtonApliedCertificates);
                }
                
                if (RemarkedPlugin.CurrentPluginSettings.SaleOfCertificates.Active)
                {
                    listActions.Add(Resource.LoyaltyButtonCertificatesForSell);
                }

                // The list is handed over before the popup is built, so any entries added to it
                // here appear in the menu and can later reach the fallback branch.
                _customButtonWithViewHandler.AddCustomButtonsToOrderEditScreen(listActions);

                var index = obj.viewManager.ShowChooserPopup("ReMarked",
                    (IList<string>)listActions,
                    -1, ButtonWidth.WidthExtraLarge);

                // A negative index means no entry was chosen, so nothing else runs.
                if (index < 0)
                    return;

                // The barcode and phone input tabs follow the SearchByCard and SearchByPhone
                // settings; a disabled tab gets an empty title. Example: with only SearchByPhone
                // on, the dialog offers just the phone tab.
                var dialogSettings = new ExtendedInputDialogSettings()
                {
                    EnableBarcode = RemarkedPlugin.CurrentPluginSettings.Loyalty.SearchByCard,
                    TabTitleBarcode = RemarkedPlugin.CurrentPluginSettings.Loyalty.SearchByCard
                        ? Resource.LoyaltyButtonsCardOrQrCodeMessage
                        : string.Empty,

                    EnablePhone = RemarkedPlugin.CurrentPluginSettings.Loyalty.SearchByPhone,
                    TabTitlePhone = RemarkedPlugin.CurrentPluginSettings.Loyalty.SearchByPhone
                        ? Resource.LoyaltyButtonsInputPhoneMessage
                        : string.Empty
                };

                // The match ignores case. If two resource strings were equal, the earlier branch
                // would always win, so labels must differ.
                if (string.Equals(listActions[index], Resource.LoyaltyButtonGuestCheckin,
                        StringComparison.OrdinalIgnoreCase))
                {
                    // Whatever the dialog returns is passed on unchanged; LoyaltyProvider decides
                    // what to do with it.
                    var phoneOrBarcode = obj.viewManager.ShowExtendedInputDialog("Remarked loyalty",
                        Resource.LoyaltyButtonsCardOrQrCodeMessage, dialogSettings);

                    LoyaltyProvider.GuestCheckin(phoneOrBarcode, obj.viewManager, obj.operationService, obj.order);
                }
                else if (string.Equals(listActions[index], Resource.LoyaltyButtonCheckoutGuest, StringComparison.OrdinalIgnoreCase))
                {
                    LoyaltyProvider.UncheckinGuest(obj.order, obj.operationService);
                }
                else if (string.Equals(listActions[index], Resource.LoyaltyButtonBalanceCheck,
                             StringComparison.OrdinalIgnoreCase))
                {
                    // Balance check reuses the same dialog settings as check-in, so it offers the
                    // same input tabs.
                    var phoneOrBarcode = obj.viewManager.ShowExtendedInputDialog("Remarked loyalty",
                        Resource.LoyaltyButtonsCardOrQrCodeMessage, dialogSettings);

                    LoyaltyProvider.BalanceCheck(phoneOrBarcode, obj.viewManager);
                }
                else if (string.Equals(listActions[index], Resource.LoyaltyButtonRegisterNewGuest,
                             StringComparison.OrdinalIgnoreCase))
                {
                    if (RemarkedPlugin.CurrentPluginSettings.Loyalty.AddGuest)
                    {
                        LoyaltyProvider.GuestRegistration(obj.viewManager);
                    }
                }
                else if (string.Equals(listActions[index], Resource.LoyaltyButtonPromocodes,
                             StringComparison.OrdinalIgnoreCase))
                {
                    LoyaltyProvider.PromocodeHandler(obj.viewManager, obj.order, obj.operationService);
                }
                else if (string.Equals(listActions[index], Resource.LoyaltyButtonApliedCertificates,
                             StringComparison.OrdinalIgnoreCase))
                {
                    LoyaltyProvider.ShowCertificateView(obj.viewManager, obj.order, obj.operationService);
                }
                else if (string.Equals(listActions[index], Resource.LoyaltyButtonCertificatesForSell,
                             StringComparison.OrdinalIgnoreCase))
                {
                    // Certificate sale goes through the instance service rather than the static
                    // LoyaltyProvider, because that service lives as long as this object.
                    _certificateSellService.SellCertificate(obj.viewManager, obj.operationService, obj.order);
                }
                else
                {
                    // Any label not matched above, typically a custom button entry, is resolved by
                    // its position in the same list.
                    _customButtonWithViewHandler.HandleCustomButton(obj.order, listActions, index);
                }
            }
            catch (Exception e)
            {
                // Errors from building the menu or running an action end here and are only logged,
                // so the press simply does nothing visible.
                PluginContext.Log.Error("Got exception in OrderEditScreenButtonHandler", e);
            }
        }

        public void Dispose()
        {
            // Disposing the composite removes the button and disposes the certificate service
            // together.
            _subscribers?.Dispose();
        }
    }
}
