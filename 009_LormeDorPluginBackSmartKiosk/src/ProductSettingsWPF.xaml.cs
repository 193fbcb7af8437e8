/*
 * A window in which a user picks which sizes of one product are visible on the kiosk, using the
 * shared settings in GeneralSettingsHelper. The constructor builds one grid row per product size,
 * with visibility taken from saved settings. Saving keeps a per-product entry only while at least
 * one size is hidden. It then sends the whole settings object to storage through TrySaveSettings.
 */
using LormeDor.Plugin.Back.SmartKiosk.Helpers;
using LormeDor.Plugin.Front.SmartKiosk.Menu;
using Resto.Data;
using Resto.Framework.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LormeDor.Plugin.Back.SmartKiosk
{
    public partial class ProductSettingsWPF : Window
    {
        /// <summary>
        /// This product's entry from the shared settings when the window opened, or null; saving
        /// replaces or clears it.
        /// </summary>
        SKProductSettings _savedProductSettings;
        ObservableCollection<SKSizeSettings> myData = new ObservableCollection<SKSizeSettings>();
        Guid _productGuid;

        public ProductSettingsWPF(Product product)
        {
            _productGuid = product.Id;
            InitializeComponent();
            Owner = null;
            Topmost = true;
            Label_Lable.Content = product.Name;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.SingleBorderWindow;

            _savedProductSettings = GeneralSettingsHelper.GeneralSettings.ProductSettings.FirstOrDefault(x => x.ProductId == _productGuid);

            //fill in size lines
            if (product.ProductSizes != null && product.DefaultSize != null)
            {
                foreach (ProductSize size in product.ProductSizes)
                {
                    SKSizeSettings element = null;
                    if (_savedProductSettings != null)
                    {
                        element = _savedProductSettings.SizeSettings.FirstOrDefault(x => x.SizeId == size.Id);
                    }

                    // A size missing from saved settings shows as visible, so a product that was
                    // never configured starts with every size shown.
                    myData.Add(new SKSizeSettings
                    {
                        SizeId = size.Id,
                        SizeName = size.Name.Local,
                        IsVisible = element == null || element.IsVisible
                    });
                }
                SizeGrid.ItemsSource = myData;

                // With a single size there is nothing to choose, so editing and saving are
                // disabled. The same happens below when the product has no sizes or no default
                // size.
                if (product.ProductSizes.Count() == 1)
                {
                    SizeGrid.IsEnabled = false;
                    SaveSettingsButton.IsEnabled = false;
                }
            }
            else
            {
                SizeGrid.IsEnabled = false;
                SaveSettingsButton.IsEnabled = false;
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var saved = true;
            // Example: with sizes S, M and L and only M unticked, the stored entry lists all three
            // rows with M's IsVisible false. With every size ticked, the entry is dropped instead.
            if (myData.Any(x => !x.IsVisible))
            {
                List<SKSizeSettings> settings = myData.ToList();
                // Rows with no name or an empty id are not stored.
                settings.RemoveAll(x => String.IsNullOrWhiteSpace(x.SizeName) || x.SizeId == Guid.Empty);

                if (_savedProductSettings != null)
                {
                    // The old entry is removed before the new one is added, so the list keeps one
                    // entry per product.
                    GeneralSettingsHelper.GeneralSettings.ProductSettings.Remove(GeneralSettingsHelper.GeneralSettings.ProductSettings.First(x => x.ProductId == _savedProductSettings.ProductId));
                }

                _savedProductSettings = new SKProductSettings
                {
                    ProductId = _productGuid,
                    SizeSettings = settings
                };
                GeneralSettingsHelper.GeneralSettings.ProductSettings.Add(_savedProductSettings);
                saved = GeneralSettingsHelper.TrySaveSettings();

            }
            else if (_savedProductSettings != null)
            {
                GeneralSettingsHelper.GeneralSettings.ProductSettings.Remove(GeneralSettingsHelper.GeneralSettings.ProductSettings.First(x => x.ProductId == _savedProductSettings.ProductId));
                saved = GeneralSettingsHelper.TrySaveSettings();
                _savedProductSettings = null;
            }

            // If nothing is hidden and nothing was saved before, saved stays true and success is
            // reported without any request.
            MessageBox.Show(saved ? Properties.Resources.SettingsSaved : Properties.Resources.ErrorSavingSettings);
        }

        private void DataGrid_AutoGeneratingColumn(object sender, System.Windows.Controls.DataGridAutoGeneratingColumnEventArgs e)
        {
            // Columns are generated from SKSizeSettings properties. Only the name and visibility
            // columns are shown, with the name read-only and filling the remaining width; every
            // other column, such as SizeId, is hidden.
            if (e.PropertyName == "Name" || e.PropertyName == "SizeName")
            {
                e.Column.Header = Properties.Resources.Name;
                e.Column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                e.Column.IsReadOnly = true;
            }
            else if (e.PropertyName == "Visible" || e.PropertyName == "IsVisible")
            {
                e.Column.Header = Properties.Resources.Visible;
            }
            else
            {
                e.Column.Visibility = Visibility.Hidden;
            }
        }
    }
}
