/*
 * Adds a button to the order edit screen that lets staff attach or detach a guest QR discount. The
 * callback first refuses printed orders. It then offers one chooser option, picked by whether the
 * order already holds QR external data. Scanning goes through GuestCheckin into
 * Helpers.GetScanResult, and detaching goes to Helpers.DeleteDiscountFromOrder.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;

namespace Get.Front.TravelLineQrDiscounts
{
    public class ButtonsHandler : IDisposable
    {
        /// <summary>
        /// Holds the disposable returned by the button registration and releases it in Dispose.
        /// </summary>
        private readonly CompositeDisposable _subscribers = new CompositeDisposable();

        public ButtonsHandler()
        {
            _subscribers.Add(PluginContext.Operations.AddButtonToOrderEditScreen(TravelLineQrDiscountsPlugin.PluginName, OrderEditScreenButtonCallback));
        }

        /// <summary>
        /// Receives the order, the operation service and the view manager for each press. Every
        /// exception is logged and swallowed here, so none leaves the callback.
        /// </summary>
        private void OrderEditScreenButtonCallback((IOrder, IOperationService, IViewManager) tuple)
        {
            try
            {
                if (tuple.Item1.Status == OrderStatus.PRINTED)
                {
                    PluginContext.Log.Error($"To add a discount to order {tuple.Item1.Number}, cancel the check");
                    PluginContext.Operations.AddErrorMessage(
                        $"Для добавления или удаления скидки в заказе {tuple.Item1.Number} сделайте отмену пречека",
                        TravelLineQrDiscountsPlugin.PluginName);
                    return;
                }

                // The stored QR decides the option. With none or an empty value, the guest can be
                // scanned; otherwise only detaching is offered, so a second QR cannot be attached
                // through this dialog.
                string externalData = tuple.Item1.TryGetOrderExternalDataByKey(TravelLineQrDiscountsPlugin.TravelLineQrExternalDataKey);
                List<string> dialogOptions = new List<string>();
                
                if (string.IsNullOrEmpty(externalData))
                {
                    dialogOptions.Add("NSBTravelLine\rСканировать QR гостя");
                }
                else
                {
                    dialogOptions.Add("NSBTravelLine\rОтвязать QR гостя");
                }

                int selectedIndex = tuple.Item3.ShowChooserPopup("Выберите действие", dialogOptions);
                // A result of -1 is treated as the chooser being closed without a choice.
                if (selectedIndex == -1)
                {
                    return;
                }

                // The cases match the option text itself, so a label changed above must be changed
                // here too or the press does nothing.
                switch (dialogOptions[selectedIndex])
                {
                    case "NSBTravelLine\rСканировать QR гостя":
                        GuestCheckin(tuple);
                        break;
                    
                    case "NSBTravelLine\rОтвязать QR гостя":
                       Helpers.DeleteDiscountFromOrder(tuple.Item1, tuple.Item2);
                        break;
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("ButtonsHandler, Got exception in OrderEditScreenButtonCallback", ex);
            }
        }

        /// <summary>
        /// Reads the QR through the card input dialog and passes the Track2 text of the card result
        /// on as the QR string. Any other result type ends without changes.
        /// </summary>
        private void GuestCheckin((IOrder, IOperationService, IViewManager) tuple)
        {
            var settings = new ExtendedInputDialogSettings
            {
                EnableBarcode = true,
                EnableCardSlider = true
            };

            if (!(tuple.Item3.ShowInputDialog(
                TravelLineQrDiscountsPlugin.PluginName, 
                InputDialogTypes.Card) 
                is CardInputDialogResult inputResult))
            {
                return;
            }
            Helpers.GetScanResult(tuple.Item1, tuple.Item2, inputResult.Track2);
        }


        #region IDisposable

        public void Dispose()
        {
            _subscribers?.Dispose();
        }

        #endregion
    }
}
