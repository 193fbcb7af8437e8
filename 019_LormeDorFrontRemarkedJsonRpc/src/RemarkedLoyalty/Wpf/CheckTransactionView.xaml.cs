/*
 * A confirmation-code dialog. Tapping the code box minimizes the window and opens the host's
 * numeric input, and the result fills both the box and ConfirmationCode. OK and Cancel set
 * ConfirmationCodeEntered and then close, so a caller reads both properties after the window has
 * closed.
 */
using System.Windows;
using System.Windows.Input;
using Resto.Front.Api.UI;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpf;

using Resto.Front.Api.Data.View;
using System.Windows.Controls;

/// <summary>
/// Логика взаимодействия для CheckTransactionView.xaml
/// </summary>
public partial class CheckTransactionView : Window
{
    private readonly IViewManager _viewManager;

    public CheckTransactionView(IViewManager viewManager)
    {
        this._viewManager = viewManager;

        InitializeComponent();
        // If the code box is empty once the XAML is loaded, the OK button's enabled state is
        // inverted; with text present it stays as declared.
        this.BtnOk.IsEnabled = !string.IsNullOrEmpty(this.TextBoxInputCode.Text) ? this.BtnOk.IsEnabled : !this.BtnOk.IsEnabled;
    }

    /// <summary>
    /// Введенный код подтверждения
    /// </summary>
    public bool ConfirmationCodeEntered { get; set; }

    /// <summary>
    /// Код подтверждения для отправки запроса об отмене транзакции
    /// </summary>
    public int ConfirmationCode { get; set; }

    #region События формы

    private void BtnOk_OnClick(object sender, RoutedEventArgs e)
    {
        // Only this handler sets the flag to true; closing the window any other way leaves it
        // false.
        this.ConfirmationCodeEntered = true;
        this.Close();
    }

    private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
    {
        this.ConfirmationCodeEntered = false;
        this.Close();
    }

    private void TextBoxInputCode_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        LoyaltyProvider.CheckTransactionView.WindowStateHandler(() =>
        {
            if (this._viewManager.ShowInputDialog("Введите код подтверждения", InputDialogTypes.Number) is NumberInputDialogResult numberResult)
            {
                this.TextBoxInputCode.Text = numberResult.Number.ToString();
                // The cast to int drops any fractional part of the entered number.
                this.ConfirmationCode = (int)numberResult.Number;
            }
        });
    }

    private void TextBoxInputCode_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        this.BtnOk.IsEnabled = !string.IsNullOrEmpty(this.TextBoxInputCode.Text);
    }

    #endregion
}
