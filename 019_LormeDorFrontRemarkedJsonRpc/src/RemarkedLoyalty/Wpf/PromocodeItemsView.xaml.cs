/*
 * Lists the promo codes applied to an order and lets staff add or remove them. The active list
 * lives in the order's external data under the PromocodeData key as a JSON array; it is loaded in
 * the constructor and written back after each change. Each add or remove sends the whole resulting
 * list to the loyalty server and applies the response to the order through LoyaltyProvider. The
 * order is then re-read, and only after that is the list saved.
 */
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.Data.View;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpf;

/// <summary>
/// Логика взаимодействия для PromocodeItemsView.xaml
/// </summary>
public partial class PromocodeItemsView
{
    /// <summary>
    /// Bound as the list's item source; its change events keep the delete button's state in step
    /// with the count.
    /// </summary>
    private readonly ObservableCollection<string> _activePromocodes = new ObservableCollection<string>();
    private readonly IViewManager _viewManager;
    private readonly IOperationService _operationService;
    /// <summary>
    /// Replaced by a fresh read after every loyalty update, so later calls work on the order as
    /// changed.
    /// </summary>
    private IOrder _order;


    public PromocodeItemsView(IViewManager viewManager, IOrder order, IOperationService operationService)
    {
        var promocodesJson = order.TryGetOrderExternalDataByKey("PromocodeData");
        if (!string.IsNullOrEmpty(promocodesJson))
        {
            // When saved data exists, it replaces the initializer's empty collection, which is why
            // the item source and change handler are set only after this point.
            this._activePromocodes = JsonConvert.DeserializeObject<ObservableCollection<string>>(promocodesJson);
        }

        this._viewManager = viewManager;
        this._order = order;
        this._operationService = operationService;
        this.InitializeComponent();
        this.PromocodeItems.ItemsSource = this._activePromocodes;
        // Called once here because the change handler is attached only afterwards, and the loaded
        // list may already be empty.
        this.DisableDeleteButton();
        this._activePromocodes.CollectionChanged += ActivePromocodesOnCollectionChanged;
    }

    private void ActivePromocodesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        this.DisableDeleteButton();
    }

    private void DisableDeleteButton()
    {
        if (this._activePromocodes.Count < 1)
        {
            this.ButtonDelete.IsEnabled = false;
            this.ButtonDelete.Foreground = Brushes.DimGray;
        }
        else
        {
            this.ButtonDelete.IsEnabled = true;
            this.ButtonDelete.Foreground = Brushes.White;
        }
    }


    private void OnItemDeleted(object sender, RoutedEventArgs e)
    {
        try
        {
            var guestId = LoyaltyHelper.GetGuestIdFromOrder(this._order);
            // With nothing selected nothing is removed, but the list is still resent and saved.
            if (this.PromocodeItems.SelectedIndex != -1)
            {
                this._activePromocodes.RemoveAt(this.PromocodeItems.SelectedIndex);
            }

            // If this call throws, the removal from the collection is not undone; the exception is
            // only logged.
            LoyaltyProvider.CheckLoyaltyResponse(
                LoyaltyHelper.GetDiscountsAndGiftsInfo(this._order, guestId, this._activePromocodes.ToList()),
                this._operationService,
                this._order);

            this._order = this._operationService.GetOrderById(this._order.Id);
            this._operationService.AddOrderExternalData("PromocodeData", JsonConvert.SerializeObject(this._activePromocodes), false, this._order, LoyaltyProvider.Credentials);
        }
        catch (Exception ex)
        {
            PluginContext.Log.Error("Got exception in OnItemDeleted", ex);
        }
    }


    private void OnItemAdded(object sender, RoutedEventArgs e)
    {
        int guestId = LoyaltyHelper.GetGuestIdFromOrder(this._order);
        var promocode = string.Empty;

        LoyaltyProvider.PromocodeItemsWindow.WindowStateHandler(() =>
        {
            //ожидание того что с кода или со штрих кода введут промокод
            var promocodeResult = this._viewManager.ShowExtendedKeyboardDialog("Введите номер промокода или просканируйте QR код", "", true,
                    int.MaxValue, false, false, true, false);
            switch (promocodeResult)
            {
                case StringInputDialogResult stringResult:
                    promocode = stringResult.Result;
                    break;
                case CardInputDialogResult cardResult:
                    promocode = cardResult.Track2;
                    break;
                // A cancelled dialog closes this window and opens the promo code view again. The
                // code stays empty, so the return below ends the action.
                case null:
                {
                    this.Close();
                    LoyaltyProvider.ShowPromocode(this._viewManager, this._order, this._operationService);
                    break;
                }
            }

            if (string.IsNullOrEmpty(promocode))
            {
                //если промокод пуст то остальное не обрабатываем
                return;
            }

            // The new code goes first, followed by the active ones. A code already in the list is
            // not filtered out, so it would be sent and stored twice.
            var allPromocodes = new List<string>();
            allPromocodes.Add(promocode);
            allPromocodes.AddRange(this._activePromocodes);
            this._viewManager.ChangeProgressBarMessage("Пожалуйста подождите, идет отправка запроса на сервер Remarked!");

            var response = LoyaltyHelper.GetDiscountsAndGiftsInfo(this._order, guestId, allPromocodes);
            // An Error status stops here, so a rejected code is neither applied nor saved.
            if (response?.Order.PromocodeStatus.Status
                == Dto.DiscountsAndGifts.PromocodeStatusResponse.Error)
            {
                this._viewManager.ShowErrorPopup("Промокод " + promocode + " не может быть применен!\n" +
                                                response.Order.PromocodeStatus.Message);
                return;
            }

            //если промокод не пуст, то отправляем запрос на сервер, 
            LoyaltyProvider.CheckLoyaltyResponse(response, this._operationService, this._order);
            this._operationService.AddNotificationMessage($"{promocode} был успешно применен к заказу {this._order.Number}", "Remarked Loyalty");
            this._activePromocodes.Add(promocode);
            this._order = this._operationService.GetOrderById(this._order.Id);
            this._operationService.AddOrderExternalData("PromocodeData", JsonConvert.SerializeObject(this._activePromocodes), false, this._order, LoyaltyProvider.Credentials);

        });
        
        // Runs after the action in every case, so the window closes after each add attempt,
        // including rejected ones.
        this.Close();
    }


    private void OnClose(object sender, RoutedEventArgs e)
    {
        this.Close();
    }
}
