/*
 * Lets staff choose how many bonus points to write off a guest's order, within a limit passed in
 * by the caller. The entered amount is clamped to that limit and to the order's ResultSum. The
 * caller reads BonusesToWriteOff and WindowWasClosed after the window closes.
 */
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.GetGuest;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.View;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpf;

/// <summary>
/// Логика взаимодействия для ShowBalance.xaml
/// </summary>
public partial class ShowBalance 
{
    public int BonusesToWriteOff { get; set; }
    /// <summary>
    /// True only after Cancel, which also resets the amount to zero.
    /// </summary>
    public bool WindowWasClosed { get; private set; }


    private readonly IViewManager _viewManager;
    private readonly Resto.Front.Api.Data.Orders.IOrder _order;
    private readonly GuestRegistrationResponse _guestData;
    private readonly int _withdrawBonusLimit;


    public ShowBalance(IViewManager viewManager, GuestRegistrationResponse guestResponse, Resto.Front.Api.Data.Orders.IOrder order, int withdrawBonusLimit)
    {
        this._viewManager = viewManager;
        this._guestData = guestResponse;
        this._order = order;
        this._withdrawBonusLimit = withdrawBonusLimit;
        this.InitializeComponent();
        this.TextBox_Client.Text = (this._guestData?.Name ?? string.Empty) + " " + (this._guestData?.Surname ?? string.Empty);
        // The box starts at the full limit, so pressing write-off straight away returns the limit
        // without the order-sum clamp.
        this.TextBox_Balance.Text = this._withdrawBonusLimit.ToString();
    }

    private void Btn_Cancel_OnClick(object sender, RoutedEventArgs e)
    {
        this.BonusesToWriteOff = 0;
        this.WindowWasClosed = true;
        this.Close();
    }

    private void TextBox_Balance_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        LoyaltyProvider.ShowBalanceWindow.WindowStateHandler(() =>
        {
            if (this._viewManager.ShowInputDialog("Введите сумму бонусов для списания", InputDialogTypes.Number) is
                NumberInputDialogResult numberResult)
            {
                // Example with a limit of 500 and a ResultSum of 300: entering 600 yields min(500,
                // 300) = 300, entering 400 yields 300, and entering 200 stays 200.
                if (numberResult.Number > this._withdrawBonusLimit)
                {
                    // вывести макс сумму которую можно списать
                    this.TextBox_Balance.Text = Convert.ToInt32(Math.Min(this._withdrawBonusLimit, this._order.ResultSum)).ToString();
                }
                else if (numberResult.Number > this._order.ResultSum)
                {
                    // если списать бонусов больше чем есть в чеке, то установить максимально допустимую (сумму чека)
                    this.TextBox_Balance.Text = Convert.ToInt32(this._order.ResultSum).ToString();
                }
                else
                {
                    this.TextBox_Balance.Text = numberResult.Number.ToString();
                }
            }
        });
    }

    private void Btn_WriteOff_OnClick(object sender, RoutedEventArgs e)
    {
        // Reads back whatever the box holds; the amount is not clamped again here.
        this.BonusesToWriteOff = Convert.ToInt32(this.TextBox_Balance.Text);
        this.Close();
    }
}
