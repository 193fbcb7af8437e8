/*
 * Provides a WPF settings page that keeps one general-settings object for a plugin in a remote
 * plugin store, keyed by company. The constructor reads the registration (with the company id)
 * from the host's plugin settings, then fetches that company's stored settings over HTTP and binds
 * the auto-added dishes grid and the refresh-time list to them. The handlers edit the static
 * GeneralSettings in memory, and SaveSettings posts the whole object back as JSON. LoadSettings
 * sets the _settingsLoaded flag, which decides whether a save may go out. GeneralSettingsViewModel
 * holds the refresh times shown on the page and keeps them in time order.
 */
using LormeDor.Plugin.Front.SmartKiosk.Menu;
using Newtonsoft.Json;
using SST.Data.Menu;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Resto.Common.Plugins;
using Resto.Data;
using Resto.Framework.Common;
using Resto.Framework.Data;
using Product = Resto.Data.Product;

namespace LormeDor.Plugin.Back.SmartKiosk.GeneralSettings
{
    public partial class GeneralSettingsControl : UserControl
    {
        #region fields

        /// <summary>
        /// Static, so it is shared by every instance and by the static SaveSettings; each newly
        /// built control replaces it with a fresh load.
        /// </summary>
        public static SKGeneralSettings GeneralSettings;
        /// <summary>
        /// Whether GeneralSettings holds what the store has (or the store has nothing yet), so
        /// that SaveSettings may send it.
        /// </summary>
        private static bool _settingsLoaded;
        /// <summary>
        /// View rows built from GeneralSettings.AutoAddingDishes; the grid is given a new list each
        /// time the stored list changes, never edited in place.
        /// </summary>
        private List<ViewAutoAddingDish> _autoAddingDishes;
        /// <summary>
        /// Static like GeneralSettings; its CompanyId is the "org" key for both loading and saving.
        /// </summary>
        public static SKRegistration Registration;
        /// <summary>
        /// Maps each combo box display name to a product id; rebuilt each time the promo tab is
        /// selected, with an empty name mapped to Guid.Empty meaning no promo dish.
        /// </summary>
        private Dictionary<string, Guid> _promoProductsForComboBox = new Dictionary<string, Guid>();

        // When we click on Auto refreshTime and add something int it, AutoRefreshTime go for this file and update that structure:
        private GeneralSettingsViewModel _autoRefreshTime = new GeneralSettingsViewModel();

        #endregion fields


        #region construction

        public GeneralSettingsControl()
        {
            // Makes resource lookups such as column headers and messages use the current thread's
            // culture.
            Properties.Resources.Culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Must run before LoadSettings, which puts Registration.CompanyId into the request
            // URI; a failure here rethrows, so the control is not built at all.
            Registration = LoadRegistrationSettings();
            // за ходим в те з бд и ностора те настройки (на серваке)
            GeneralSettings = LoadSettings();
            // Settings are loaded before InitializeComponent so the grid and time list can be
            // bound right after the XAML elements exist.
            _autoAddingDishes = ViewAutoAddingDish.Convert(GeneralSettings.AutoAddingDishes);

            InitializeComponent();

            addingDishesLDataGrid.ItemsSource = _autoAddingDishes;

            // so we better initialize our page at the beginning:
            this.DataContext = _autoRefreshTime;

            // update the data in the _autoRefreshTime so we can show it in the GUI
            _autoRefreshTime.Data = new ObservableCollection<string>(GeneralSettings.AutoRefreshTime);
        }


        #endregion construction

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            AutoAddingDishForm form = new AutoAddingDishForm(null);
            form.ShowDialog();

            // After the dialog closes the grid is rebuilt from GeneralSettings.AutoAddingDishes,
            // so any change the form made to that list shows up.
            _autoAddingDishes = ViewAutoAddingDish.Convert(GeneralSettings.AutoAddingDishes);
            // Clearing ItemsSource first makes the grid drop its old rows before the new list is
            // bound.
            addingDishesLDataGrid.ItemsSource = null;
            addingDishesLDataGrid.ItemsSource = _autoAddingDishes;
        }

        private void ChangeButton_Click(object sender, RoutedEventArgs e)
        {
            if (addingDishesLDataGrid.SelectedItem != null)
            {
                // Passes the stored dish, not the view row, matched by Id; First throws if no
                // stored dish has that Id.
                AutoAddingDishForm form = new AutoAddingDishForm(
                    GeneralSettings.AutoAddingDishes.First(x => x.Id == ((ViewAutoAddingDish)addingDishesLDataGrid.SelectedItem).Id));
                form.ShowDialog();

                _autoAddingDishes = ViewAutoAddingDish.Convert(GeneralSettings.AutoAddingDishes);
                addingDishesLDataGrid.ItemsSource = null;
                addingDishesLDataGrid.ItemsSource = _autoAddingDishes;
            }
        }

        private void AddingDishesLDataGrid_Selected(object sender, RoutedEventArgs e)
        {
            // Delete and Change act on the selected row, so they are enabled only while a row is
            // selected.
            if (addingDishesLDataGrid.SelectedItem == null)
            {
                deleteButton.IsEnabled = false;
                changeButton.IsEnabled = false;
            }
            else
            {
                deleteButton.IsEnabled = true;
                changeButton.IsEnabled = true;
            }
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds the grid from the in-memory settings only; nothing is fetched from the
            // store again.
            _autoAddingDishes = ViewAutoAddingDish.Convert(GeneralSettings.AutoAddingDishes);
            addingDishesLDataGrid.ItemsSource = null;
            addingDishesLDataGrid.ItemsSource = _autoAddingDishes;
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The grid's placeholder row for new items is not a ViewAutoAddingDish, so it is
            // skipped before the cast below.
            if (addingDishesLDataGrid.SelectedItem == null ||
                addingDishesLDataGrid.SelectedItem.ToString().Contains("NewItemPlaceholder"))
                return;

            try
            {
                if (MessageBox.Show(Properties.Resources.ExternalHierarchyDeleteItem,
                                    Properties.Resources.Delete,
                                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    ViewAutoAddingDish selectedItem = (ViewAutoAddingDish)addingDishesLDataGrid.SelectedItem;
                    GeneralSettings.AutoAddingDishes.Remove(GeneralSettings.AutoAddingDishes.First(x => x.Id == selectedItem.Id));

                    // Renumbers the remaining dishes from 1 so the "№" column stays contiguous:
                    // ids 1, 2, 3 with 2 deleted become 1, 2.
                    for (int i = 0; i < GeneralSettings.AutoAddingDishes.Count; i++)
                    {
                        GeneralSettings.AutoAddingDishes[i].Id = i + 1;
                    }

                    // The result is not shown to the user; an exception thrown by SaveSettings
                    // lands in the catch below.
                    SaveSettings();

                    _autoAddingDishes = ViewAutoAddingDish.Convert(GeneralSettings.AutoAddingDishes);
                    addingDishesLDataGrid.ItemsSource = null;
                    addingDishesLDataGrid.ItemsSource = _autoAddingDishes;
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show($"{exception}");
            }
        }

        //Загружаем через http файл с настройками для перезаливки
        public SKGeneralSettings LoadSettings()
        {
            // Settings are stored per company and per data_type, here "SKGeneralSettings".
            Uri uri = new Uri(string.Format("{0}?org={1}&data_type=SKGeneralSettings", Properties.Settings.Default.PluginStorageUrl, Registration.CompanyId));
            const string method = "GET";

            // Cleared first so that only a successful read or a 404 below can allow a later save.
            _settingsLoaded = false;
            try
            {
                HttpWebResponse httpResponse = (HttpWebResponse)ApiRequest(uri, method).GetResponse();
                using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        string apiResponse = streamReader.ReadToEnd();
                        // The reply is a wrapper whose RawData field is itself a JSON string, so
                        // it is deserialized twice.
                        SettingsResponse response = JsonConvert.DeserializeObject<SettingsResponse>(apiResponse);
                        SKGeneralSettings settings =
                            JsonConvert.DeserializeObject<SKGeneralSettings>(response.RawData);
                        _settingsLoaded = true;
                        return settings;
                    }
                }
            }
            catch (WebException ex)
            {
                // 404: nothing is stored yet, so the defaults below are the settings to save.
                _settingsLoaded = (ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound;
                // Closes the error response so its connection is released.
                ex.Response?.Close();
                MessageBox.Show("Failed to get SKGeneralSettings:\n" + ex.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to get SKGeneralSettings:\n" + ex.Message);
            }
            // Any failure or non-OK reply yields default settings after the message. The page
            // still opens, but SaveSettings sends these defaults only when nothing was stored.
            return new SKGeneralSettings();
        }

        //Метод для сохранения файла с доборами
        public static bool SaveSettings()
        {
            // Defaults from a failed load are never sent over the stored settings.
            if (!_settingsLoaded)
                return false;

            // Sends the whole settings object each time, so every part of the page is saved
            // together, not only the part just edited.
            string parameters = JsonConvert.SerializeObject(GeneralSettings);
            string uri = Properties.Settings.Default.PluginStorageUrl;
            const string method = "POST";
            Dictionary<string, object> requestFields = new Dictionary<string, object>()
            {
                ["org"] = Registration.CompanyId,
                ["data_type"] = "SKGeneralSettings",
                ["raw_data"] = parameters
            };
            try
            {
                HttpWebRequest request = ApiRequest(new Uri(uri), method, requestFields);
                using (var response = (HttpWebResponse)request.GetResponse())
                if (response.StatusCode == HttpStatusCode.Created)
                {
                    return true;
                }
            }
            catch (WebException ex)
            {
                // An error reply's body becomes the message of a new exception, which
                // SaveSettingsAndTell shows; a failure with no response, such as a timeout, just
                // returns false.
                if (ex.Response != null)
                {
                    StreamReader sr = new StreamReader(ex.Response.GetResponseStream());
                    string text = sr.ReadToEnd();
                    throw new Exception(text);
                }
            }
            return false;
        }


        /// <summary>Saves and tells the user whether the store took the settings.</summary>
        private static void SaveSettingsAndTell()
        {
            try
            {
                // A null SettingsSaved resource is shown as an empty message box instead of
                // passing null.
                MessageBox.Show(SaveSettings() ? (Properties.Resources.SettingsSaved ?? "") : Properties.Resources.ErrorSavingSettings);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.ErrorSavingSettings + ": " + ex.Message);
            }
        }

        private SKRegistration LoadRegistrationSettings()
        {
            try
            {
                SKRegistration registration = new SKRegistration();

                var pluginsCollection = EntityManager.INSTANCE.GetAll<PluginSettings>();
                // Collects every entry with this plugin's key, deleted ones included, while the
                // next line takes the first one not deleted.
                var pluginsCollectionList = pluginsCollection.Where(s => s.PluginKey == ConfigurationPlugin.AssemblyId).ToList();
                PluginSettings settings = pluginsCollection.FirstOrDefault(s => s.PluginKey == ConfigurationPlugin.AssemblyId && !s.Deleted);
                // Keeps only settings whose key contains "SKRegistration"; the first of them is
                // cast to a text box whose Value holds the registration as JSON.
                List<Setting> optionsSettings = PluginSettingsService.Deserialize(settings.RawValue).Where(c => c.Key.Contains("SKRegistration")).ToList();
                Resto.Common.Plugins.TextBox options = (Resto.Common.Plugins.TextBox)optionsSettings.FirstOrDefault();
                registration =
                    JsonConvert.DeserializeObject<SKRegistration>(options.Value);
                
                return registration;
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.ErrorLoadingSettings + " " + ex.Message);
                // Rethrows after the message, so the constructor that called this fails too.
                throw new Exception(ex.StackTrace);
            }
        }

        private static HttpWebRequest ApiRequest(Uri uriWithQuery, string method, object parameters = null)
        {
            const string contentType = "application/json";

            // Method and ContentType are set before the request stream is opened, because headers
            // cannot change once the body has started.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uriWithQuery);
            request.Method = method;
            request.ContentType = contentType;
            string json = JsonConvert.SerializeObject(parameters);
            // Json.NET turns a null parameter into the text "null", so GET requests get no body
            // and only POSTs write one.
            if (json != "null")
            {
                byte[] data = Encoding.UTF8.GetBytes(json);
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }

            return request;
        }

        private void AddingDishesLDataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Names the columns the grid generates from ViewAutoAddingDish properties; any other
            // property keeps its default header.
            switch (e.PropertyName)
            {
                case "Id":
                    e.Column.Header = "№";
                    break;
                case "AddingDishName":
                    e.Column.Header = Properties.Resources.DishToAdd;
                    break;
                case "AddingSizeName":
                    e.Column.Header = Properties.Resources.Size;
                    break;
                case "Amount":
                    e.Column.Header = Properties.Resources.Amount;
                    break;
                case "Type":
                    e.Column.Header = Properties.Resources.Type;
                    break;
                case "DishName":
                    e.Column.Header = Properties.Resources.Dish;
                    break;
                case "ForEveryDish":
                    e.Column.Header = Properties.Resources.ForEveryDish;
                    break;
                default:
                    break;
            }
        }

        private void AddPromoDishCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Checked and Unchecked share this logic: while ticked the combo box can be used,
            // otherwise it is disabled and reset to index 0, the empty "no promo dish" entry.
            if (addPromoDishCheckBox.IsChecked != null && addPromoDishCheckBox.IsChecked.Value)
                promoDishComboBox.IsEnabled = true;
            else
            {
                promoDishComboBox.IsEnabled = false;
                promoDishComboBox.SelectedIndex = 0;
            }
        }

        private void AddPromoDishCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (addPromoDishCheckBox.IsChecked != null && addPromoDishCheckBox.IsChecked.Value)
                promoDishComboBox.IsEnabled = true;
            else
            {
                promoDishComboBox.IsEnabled = false;
                promoDishComboBox.SelectedIndex = 0;
            }
        }

        private void SavePromoButton_Click(object sender, RoutedEventArgs e)
        {
            if (addPromoDishCheckBox.IsChecked != null)
            {
                // A tick with nothing selected, a cleared tick, or a null three-state tick all
                // leave PromoDishId null before the save.
                if (addPromoDishCheckBox.IsChecked.Value && (promoDishComboBox.SelectedValue != null))
                {
                    try
                    {
                        // The empty entry at index 0 carries Guid.Empty; choosing it clears the
                        // promo dish and unticks the box.
                        if (promoDishComboBox.SelectedValue.ToString() == Guid.Empty.ToString())
                        {
                            GeneralSettings.PromoDishId = null;
                            promoDishComboBox.IsEnabled = false;
                            addPromoDishCheckBox.IsChecked = false;
                        }
                        else
                        {
                            GeneralSettings.PromoDishId = Guid.Parse(promoDishComboBox.SelectedValue.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"{promoDishComboBox.SelectedValue}\n{ex}");
                        // If the value does not parse as a Guid, the promo dish is cleared and the
                        // save below still runs.
                        GeneralSettings.PromoDishId = null;
                    }
                }
                else
                {
                    GeneralSettings.PromoDishId = null;
                }
            }
            else
                GeneralSettings.PromoDishId = null;

            SaveSettingsAndTell();
        }

        private void GeneralSettingsTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectionChanged also bubbles up from inner controls such as the combo box and
                // the grid, so only the tab control's own changes rebuild the list.
                if (e.Source is TabControl)
                {
                    TabItem item = e.AddedItems[0] as TabItem;
                    if (item?.Name == "promo")
                    {
                        // Candidates are products that are not deleted, not measured in "kg",
                        // goods or dishes, with no modifiers, no scale and no active modifier
                        // schema.
                        List<Product> products = EntityManager.INSTANCE.GetAll<Product>().ToList().Where(
                                                                   x => !x.Deleted &&
                                                                        x.MainUnit.SystemName != "kg" &&
                                                                        (x.Type == ProductType.GOODS || x.Type == ProductType.DISH) &&
                                                                        (x.Modifiers == null || x.Modifiers.Count == 0) &&
                                                                        x.ProductScale == null &&
                                                                        (x.ModifierSchema == null || x.ModifierSchema.Deleted)).ToList();
                        products.Sort(x => x.NameLocal.Trim());

                        // 0 means the stored promo dish was not found; a match at loop position 0
                        // is stored as -1 so it can be told apart from that.
                        int selectedIndex = 0;
                        _promoProductsForComboBox = new Dictionary<string, Guid>
                        {
                            {string.Empty, Guid.Empty}
                        };
                        // The box is ticked up front and unticked below only if no stored product
                        // matches.
                        promoDishComboBox.IsEnabled = true;
                        addPromoDishCheckBox.IsChecked = true;

                        int count = 0;
                        foreach (var product in products)
                        {
                            try
                            {
                                string name = $"{product.NameLocal.Trim()} ({product.Type}). {Properties.Resources.Num} {product.Num}";
                                // Adding a name that is already present throws, which the catch
                                // below reports before the loop goes on with the next product.
                                _promoProductsForComboBox.Add(name, product.Id);
                                if (GeneralSettings.PromoDishId != null)
                                {
                                    if (GeneralSettings.PromoDishId.Value == product.Id)
                                    {
                                        selectedIndex = (count == 0 ? -1 : count);
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                MessageBox.Show($"{exception}");
                            }

                            count++;
                        }

                        promoDishComboBox.ItemsSource = _promoProductsForComboBox;
                        promoDishComboBox.DisplayMemberPath = "Key";
                        promoDishComboBox.SelectedValuePath = "Value";

                        // Combo index 0 is the empty entry, so loop position n sits at index n +
                        // 1: a match at position 2 selects index 3, and -1 selects index 1.
                        if (selectedIndex > 0)
                            promoDishComboBox.SelectedIndex = selectedIndex + 1;
                        else if (selectedIndex == -1)
                            promoDishComboBox.SelectedIndex = 1;

                        if (selectedIndex == 0)
                        {
                            // Clears the promo dish in memory only; it is not saved until a save
                            // button is pressed.
                            GeneralSettings.PromoDishId = null;
                            promoDishComboBox.IsEnabled = false;
                            addPromoDishCheckBox.IsChecked = false;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show($"{exception}");
            }
        }

        private void AddButton_Time_Click(object sender, RoutedEventArgs e)
        {
            // Accepts H:mm or HH:mm with hours 0–23: "7:05" and "23:59" pass, "24:00" and "7:5" do
            // not.
            Regex regex = new Regex("^([0-1]?[0-9]|2[0-3]):[0-5][0-9]$");

            // Text that does not match is ignored with no message; a match is added and the box is
            // reset to "00:00".
            if (regex.IsMatch(TimeTextBox.Text))
            {
                _autoRefreshTime.AddData(TimeTextBox.Text);
                TimeTextBox.Text = "00:00";
            }
        }

        private void DeleteButton_Time_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when no row is selected.
            if (TimeGrid.SelectedIndex >= 0)
            {
                _autoRefreshTime.RemoveData(TimeGrid.SelectedIndex);
            }
        }

        private void SaveTimeButton_Click(object sender, RoutedEventArgs e)
        {
            // Copies the list so later edits on the page do not reach GeneralSettings until the
            // next save.
            GeneralSettings.AutoRefreshTime = new List<string>(_autoRefreshTime.Data.ToList());

            SaveSettingsAndTell();
        }
    }

    /// <summary>
    /// Binding source for the refresh-time list; the page uses it as its DataContext.
    /// </summary>
    public class GeneralSettingsViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        // We have _data variable that store data about our time 
        private ObservableCollection<string> _data = new ObservableCollection<string>();

        // Event, if we have changed something, then update it in GUI:
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        // property for our _data variable:
        public ObservableCollection<string> Data
        {
            get => _data;
            set
            {
                _data = value;
                OnPropertyChanged("Data");
            }
        }

        // Time for new cell:
        private DateTime _time;

        /// <summary>
        /// Raises a change only when the value actually changes.
        /// </summary>
        public DateTime Time
        {
            get => _time;
            set
            {
                if (_time != value)
                {
                    _time = value;
                    OnPropertyChanged(nameof(Time));
                }
            }
        }

        // method for adding our time 
        public void AddData(string newData)
        {
            // Duplicate times are not rejected.
            _data.Add(newData);

            // we have to sort the list by time every time, when it is get new time
            List<string> sortedList = _data
                                      .OrderBy(x => DateTime.ParseExact(x, new[] { "HH:mm", "H:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None))
                                      .ToList();

            // Sorting makes a new collection, so PropertyChanged for "Data" is raised to make the
            // bindings pick up the new instance; every item, including those loaded from settings,
            // must parse as H:mm or HH:mm or the sort throws FormatException.
            _data = new ObservableCollection<string>(sortedList);

            OnPropertyChanged("Data");
        }

        public void RemoveData(int index)
        {
            // An index out of range is ignored.
            if (index >= 0 && index < _data.Count)
            {
                _data.RemoveAt(index);
                OnPropertyChanged("Data");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers nothing is raised.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
