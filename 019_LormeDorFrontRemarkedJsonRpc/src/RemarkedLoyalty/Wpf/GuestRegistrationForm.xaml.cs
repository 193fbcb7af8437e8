/*
 * Collects a new loyalty guest's details and registers them on the server. Each text box opens a
 * host input dialog on tap through WindowStateHandler, which minimizes the registration window
 * while the dialog is up and restores it afterwards. The chosen value is checked or mapped before
 * it reaches the box. The registration button then reads all boxes as strings, posts them to the
 * guest-add endpoint, closes the form and reports the outcome in a popup.
 */
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.GetGuest;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.GuestRegistration;
using System;
using System.Collections.Generic;
using System.Windows;
using Resto.Front.Api;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpf;

/// <summary>
/// Логика взаимодействия для GuestRegistrationForm.xaml
/// </summary>
public partial class GuestRegistrationForm
{
    private readonly IViewManager _viewManager;

    public GuestRegistrationForm(IViewManager viewManager)
    {
        this._viewManager = viewManager;
        this.InitializeComponent();
    }

    #region События формы

    private void Btn_Cancel_OnClick(object sender, RoutedEventArgs e)
    {
        this.Close();
    }

    /// <summary>
    /// Being async void, this handler must not let exceptions escape. Both catch blocks close the
    /// form and show an error popup, and only unexpected errors are also logged.
    /// </summary>
    private async void Btn_Registration_OnClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Values go into the request exactly as the boxes hold them, with no further checks,
            // so the birthday and gender keep the formats set by their pickers.
            var request = new GuestRegistrationRequest(
               this.TxtbxPhone.Text,
               this.TxtbxName.Text,
               this.TxtbxSurname.Text,
               this.TxtbxMidlename.Text,
               this.TxtbxEMail.Text,
               this.TxtbxBirthday.Text,
               this.TxtbxGender.Text);

            var response = await ApiClient.Instance
                .PostRequestAsync<GuestRegistrationRequest, GuestRegistrationResponse>(request, "loyalty/guest/add", "GuestRegistrationForm");

            // Only a New status counts as success; any other status, or a null response, is
            // reported as a phone number that was already registered.
            if (response?.GuestRegistrationStatus == GuestRegistrationStatus.New)
            {
                this.Close();
                this._viewManager.ShowOkPopup("Remarked Loyalty", "Гость был успешно добавлен!");
            }
            else
            {
                this.Close();
                this._viewManager.ShowOkPopup("Remarked Loyalty", "Гость с данным номером телефона уже был зарегистирован ранее!");
            }
        }
        catch (ApiResponseException resEx)
        {
            this.Close();
            this._viewManager.ShowErrorPopup("Ошибка при попытке зарегитстрировать гостя!" + Environment.NewLine +
                                             resEx.Message);
        }
        catch (Exception ex)
        {
            this.Close();
            this._viewManager.ShowErrorPopup("Непридвиденная ошибка при попытке зарегитстрировать гостя!" + Environment.NewLine +
                                             ex.Message);
            PluginContext.Log.Error("GuestRegistrationForm[Btn_Registration_OnClick]", ex);
        }
    }

    private void TxtbxBirthday_OnPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        LoyaltyProvider.GuestRegistrationWindow.WindowStateHandler(() =>
        {
            // The date pad opens preset to the same day eighteen years ago. A cancelled pad
            // returns null and leaves the box unchanged.
            var date = this._viewManager.ShowDateNumpadPopup(DateTime.Now.AddYears(-18), "Введите дату рождения гостя");
            if (date is not null)
            {
                // The zero-padded year-month-day pattern is the birthday format the registration
                // request receives.
                this.TxtbxBirthday.Text = date.Value.ToString("yyyy-MM-dd");
            }
        });
    }

    private void TxtbxGender_OnPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        LoyaltyProvider.GuestRegistrationWindow.WindowStateHandler(() =>
        {
            var values = new List<string> { "Мужской", "Женский" };
            // No preselection is passed (-1), and a chosen index is used to read the list; a
            // cancelled chooser leaves the field as it was.
            var index = this._viewManager.ShowChooserPopup("Выберите пол", values, -1, ButtonWidth.Buttons2_1);
            if (index < 0)
            {
                return;
            }

            // The Russian labels only drive the chooser; the box receives the English value, and
            // any index other than the first maps to female.
            if (values[index].Equals("Мужской"))
            {
                this.TxtbxGender.Text = "male";
            }
            else
            {
                this.TxtbxGender.Text = "female";
            }
        });
    }

    private void TxtbxEMail_OnPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        LoyaltyProvider.GuestRegistrationWindow.WindowStateHandler(() =>
        {
            var text = this._viewManager.ShowKeyboard("Введите email", "");
            // The pattern accepts word characters, hyphens and dots before the at sign, then
            // dotted domain labels ending in a part of two to four characters, so a longer ending
            // fails. A cancelled keyboard (null) also lands in the error branch.
            if (text is not null && System.Text.RegularExpressions.Regex.IsMatch(text, @"^[\w-\.]+@([\w-]+\.)+[\w-]{2,4}$"))
            {
                this.TxtbxEMail.Text = text;
            }
            else
            {
                this._viewManager.ShowErrorPopup(
                    "Введенный текст не является адресом электронной почты, проверьте правильность ввода!");
            }
        });
    }

    private void TxtbxPhone_OnPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        LoyaltyProvider.GuestRegistrationWindow.WindowStateHandler(() =>
        {
            // Any result other than a phone entry, including a cancellation, leaves the box
            // unchanged and shows the error popup.
            if (this._viewManager.ShowExtendedInputDialog("Введите номер телефона", "",
                    new ExtendedInputDialogSettings
                    {
                        EnablePhone = true,
                        TabTitlePhone = "Введите номер телефона гостя"
                    }) is PhoneInputDialogResult phoneResult)
            {
                this.TxtbxPhone.Text = phoneResult.PhoneNumber;
                // A beige background marks a field that has been filled through its dialog; the
                // name box uses the same cue.
                this.TxtbxPhone.Background = System.Windows.Media.Brushes.Beige;
            }
            else
            {
                this._viewManager.ShowErrorPopup(
                    "Введенный текст не является номером телефона, проверьте правильность ввода!");
            }
        });
    }

    private void TxtbxName_OnPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        LoyaltyProvider.GuestRegistrationWindow.WindowStateHandler(() =>
        {
            var text = this._viewManager.ShowKeyboard("Введите имя гостя", "");
            // The name is required: an empty or null result keeps the previous text and shows an
            // error instead.
            if (!string.IsNullOrEmpty(text))
            {
                this.TxtbxName.Text = text;
                this.TxtbxName.Background = System.Windows.Media.Brushes.Beige;
            }
            else
            {
                this._viewManager.ShowErrorPopup("Имя гостя является обязательным полем и не может быть не заполнено!");
            }
        });
    }

    private void TxtbxSurname_OnPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        LoyaltyProvider.GuestRegistrationWindow.WindowStateHandler(() =>
        {
            var text = this._viewManager.ShowKeyboard("Введите фамилию гостя", "");
            // Surname and middle name are optional, so the keyboard result is written without any
            // check.
            this.TxtbxSurname.Text = text;
        });
    }

    private void TxtbxMidlename_OnPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        LoyaltyProvider.GuestRegistrationWindow.WindowStateHandler(() =>
        {
            var text = this._viewManager.ShowKeyboard("Введите отчетсво гостя", "");
            this.TxtbxMidlename.Text = text;
        });
    }

    #endregion
}
