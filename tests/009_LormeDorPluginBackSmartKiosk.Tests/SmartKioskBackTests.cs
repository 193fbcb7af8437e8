/*
 * Drives the back-office SmartKiosk plugin end to end. A static constructor starts one in-process
 * plugin-storage HTTP server on a free port and points the plugin's PluginStorageUrl setting at
 * it. Each test instance then builds a fresh BackHostState with three products and its own
 * settings-file path. Tests reach the plugin's internal types through reflection (Type, Call),
 * build its WPF controls without their views (WpfControl), and fill and click the WinForms dialogs
 * by control name. Dialog answers are queued beforehand with Answer, and messages are checked in
 * the printed log with Shown. Saved data is read back from the host's plugin settings (Stored) or
 * straight from the server over HTTP (StoredSettings), and because the server, the settings
 * default and the control's static fields are shared, parallel runs are switched off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using LormeDor.Plugin.Back.SmartKiosk;
using LormeDor.Plugin.Back.SmartKiosk.GeneralSettings;
using LormeDor.Plugin.Front.SmartKiosk.Menu;
using Newtonsoft.Json;
using Resto.BackApi.Host;
using Resto.Common.Plugins;
using Resto.Data;
using SST.Data.Menu;
using Xunit;
using TextBox = Resto.Common.Plugins.TextBox;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartKiosk.Back.Tests
{
    /// <summary>The plugin as BackHost starts it, with the plugin-storage stand-in in-process. Its tabs are WPF controls,
    /// which cannot load under Mono: their load and buttons are driven through the plugin's own methods (the control is
    /// made without its XAML view), and the WinForms dialogs they open are driven as the user does.</summary>
    public class SmartKioskBackTests : IDisposable
    {
        /// <summary>
        /// Flags wide enough to reach public and private, static and instance members of the
        /// plugin's internal types.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// Plugin key under which the version record written at start is stored; read back in
        /// StartWritesTheVersionRecordAndShowsTheTabs.
        /// </summary>
        private static readonly Guid VersionKey = new Guid("be6d79c4-5ee7-4473-a5ac-1fbea3117339");
        private static readonly Assembly Plugin = typeof(ConfigurationPlugin).Assembly;
        /// <summary>
        /// Resolved once; its static Registration and GeneralSettings fields hold the state that
        /// the settings tests load, change and save.
        /// </summary>
        private static readonly Type Control = Type("GeneralSettings.GeneralSettingsControl");
        /// <summary>
        /// One server for the whole class, started once in the static constructor on Port before
        /// any test runs.
        /// </summary>
        private static readonly Servers.SmartKiosk.PluginStorageServer Store = new Servers.SmartKiosk.PluginStorageServer();
        private static readonly int Port = Servers.Program.FreePort();
        private static readonly Form Window = new Form();
        /// <summary>
        /// Each test gets its own temporary settings path, and Dispose deletes the file again.
        /// </summary>
        private readonly BackHostState _host = new BackHostState { SettingsFile = Path.GetTempFileName() };
        private readonly Product _margherita, _cola, _ketchup;

        /// <summary>
        /// Runs once before any test: it starts the server and rewrites the plugin's storage URL
        /// through the ApplicationSettingsBase indexer, without calling Save, so every load and
        /// save goes to the local server.
        /// </summary>
        static SmartKioskBackTests()
        {
            Store.Start(Port);
            var settings = (System.Configuration.ApplicationSettingsBase)Type("Properties.Settings").GetProperty("Default").GetValue(null);
            settings["PluginStorageUrl"] = $"http://127.0.0.1:{Port}/api/data/";
        }

        public SmartKioskBackTests()
        {
            // GetTempFileName has already created the file; deleting it leaves the host with a
            // path but no file.
            File.Delete(_host.SettingsFile);
            // Margherita is the only product with sizes (two, with the first as default), which
            // the size tests need; Cola and Ketchup are GOODS with none.
            var sizes = new List<ProductSize> { Size("30 cm"), Size("40 cm") };
            _margherita = new Product { Id = Guid.NewGuid(), Name = new LocalizableName("Margherita"), Num = "101", ProductSizes = sizes, DefaultSize = sizes[0] };
            _cola = new Product { Id = Guid.NewGuid(), Name = new LocalizableName("Cola"), Num = "201", Type = ProductType.GOODS };
            _ketchup = new Product { Id = Guid.NewGuid(), Name = new LocalizableName("Ketchup"), Num = "401", Type = ProductType.GOODS };
            _host.Products.AddRange(new[] { _margherita, _cola, _ketchup });
            // Makes this test's host the one the plugin sees, replacing the previous test's host.
            BackHostState.Current = _host;
            Window.Show();
            Dialogs.Watch();
            // Queues an OK for any dialog shown while the plugin starts, then creates the plugin
            // so its start-up work runs and its menu group exists.
            Answer("OK");
            Assert.NotNull(new ConfigurationPlugin().MenuGroup);
            // Clears the helper's cached static registration so no test sees a company registered
            // by an earlier one.
            Type("Helpers.GeneralSettingsHelper").GetField("Registration", Any).SetValue(null, null);
        }

        public void Dispose() => File.Delete(_host.SettingsFile);

        /// <summary>
        /// Resolves a plugin type by its name under the plugin's root namespace; throwOnError true
        /// makes a wrong name fail at once.
        /// </summary>
        private static Type Type(string name) => Plugin.GetType("LormeDor.Plugin.Back.SmartKiosk." + name, true);
        private static ProductSize Size(string name) => new ProductSize { Id = Guid.NewGuid(), Name = new LocalizableName(name) };
        /// <summary>
        /// Replaces the host's input with one answer per line, each ending in a newline; e.g.
        /// Answer("OK") gives the reader "OK\n". Answers still unread are dropped.
        /// </summary>
        private void Answer(params string[] answers) => _host.Input = new StringReader(string.Join("\n", answers) + "\n");
        /// <summary>
        /// Matches by substring, so Shown("404") is true for any [MESSAGE] line that contains 404
        /// anywhere.
        /// </summary>
        private bool Shown(string text) => _host.Printed.Any(l => l.StartsWith("[MESSAGE]") && l.Contains(text));

        /// <summary>
        /// Rethrows the inner exception so tests can assert the plugin's own exception type and
        /// message rather than TargetInvocationException.
        /// </summary>
        private static object Call(Type type, object target, string method, params object[] args)
        {
            try { return type.GetMethod(method, Any).Invoke(target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>A WPF control of the plugin without its view: its named labels/boxes are the stand-in's.</summary>
        private static object WpfControl(Type type)
        {
            // GetUninitializedObject runs no constructor, so the XAML view is never loaded. Only
            // fields whose type comes from PresentationFramework are then filled, through their
            // parameterless constructors, so code that touches named labels and boxes finds
            // objects rather than null.
            var control = FormatterServices.GetUninitializedObject(type);
            foreach (var field in type.GetFields(Any).Where(f => f.FieldType.Assembly.GetName().Name == "PresentationFramework"))
                field.SetValue(control, Activator.CreateInstance(field.FieldType));
            return control;
        }

        /// <summary>
        /// Searches the form's whole control tree by name; Single fails the test if the name is
        /// absent or appears twice.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : System.Windows.Forms.Control => (T)form.Controls.Find(name, true).Single();

        private static void Pick(Form form, string box, string text)
        {
            var combo = Find<ComboBox>(form, box);
            // Selects by the text GetItemText shows. A text that matches no item gives IndexOf -1,
            // and SelectedIndex -1 clears the selection.
            combo.SelectedIndex = combo.Items.Cast<object>().Select(combo.GetItemText).ToList().IndexOf(text);
        }

        /// <summary>
        /// Skips deleted records under the key, deserializes each remaining record's raw value, and
        /// returns the Value of the first TextBox entry with that name, or null when there is none.
        /// </summary>
        private string Stored(Guid key, string name) =>
            _host.PluginSettings.Where(s => s.PluginKey == key && !s.Deleted)
                .SelectMany(s => PluginSettingsService.Deserialize(s.RawValue)).OfType<TextBox>().FirstOrDefault(s => s.Key == name)?.Value;

        private SKRegistration Register(string name, Guid? id = default)
        {
            // A null name keeps the given id (null by default), giving a registration with no
            // company; any other name gets a fresh Guid.
            var registration = new SKRegistration { CompanyId = name == null ? id : Guid.NewGuid(), CompanyName = name };
            // The form takes a view-less registration control as its constructor argument.
            var form = (Form)Activator.CreateInstance(Type("Registration.RegistrationForm"), WpfControl(Type("Registration.SKRegistrationControl")));
            // Queues the OK for the confirmation the save shows.
            Answer("OK");
            Call(form.GetType(), form, "SaveSettings", registration);
            return registration;
        }

        /// <summary>What GeneralSettingsControl's constructor does before its view: registration, then the settings.</summary>
        private SKGeneralSettings OpenGeneralSettings()
        {
            var control = WpfControl(Control);
            // Registration is loaded into its static field before the settings, in the order the
            // summary above gives for the control's constructor.
            Control.GetField("Registration").SetValue(null, Call(Control, control, "LoadRegistrationSettings"));
            Control.GetField("GeneralSettings").SetValue(null, Call(Control, control, "LoadSettings"));
            return (SKGeneralSettings)Control.GetField("GeneralSettings").GetValue(null);
        }

        private static Form DishForm(SKAutoAddingDish rule = null)
        {
            // Null opens the dialog for a new rule; a rule opens it filled for editing.
            var form = new AutoAddingDishForm(rule);
            form.Show();
            return form;
        }

        /// <summary>
        /// Reads what the server holds for this company without going through the plugin. The
        /// response carries the settings JSON as a string in RawData, so it is deserialized twice.
        /// </summary>
        private SKGeneralSettings StoredSettings(SKRegistration registration) =>
            JsonConvert.DeserializeObject<SKGeneralSettings>(JsonConvert.DeserializeObject<SettingsResponse>(
                new System.Net.WebClient().DownloadString($"http://127.0.0.1:{Port}/api/data/?org={registration.CompanyId}&data_type=SKGeneralSettings")).RawData);

        [Fact]
        public void StartWritesTheVersionRecordAndShowsTheTabs()
        {
            // Clears the lines printed by the constructor's own plugin start.
            _host.Printed.Clear();
            var group = new ConfigurationPlugin().MenuGroup;

            Assert.Equal(new[] { "Общие настройки", "Регистрация" }, group.Items.Select(i => i.Caption));
            // The version record is a JSON string in a TextBox entry named SSTAssembly, and
            // dynamic reads its Version field.
            Assert.Equal("1.0.0.0", JsonConvert.DeserializeObject<dynamic>(Stored(VersionKey, "SSTAssembly")).Version.ToString());
            // The key the front half (008) reads its settings under: the shared [assembly: Guid].
            Assert.Equal(new Guid("3c1f8a52-7d4e-4b0a-9e61-5f2d8c7b4a90"), ConfigurationPlugin.AssemblyId);
        }

        [Fact]
        public void RegistrationSavesTheCompanyAndReadsItBack()
        {
            var control = WpfControl(Type("Registration.SKRegistrationControl"));
            var form = (Form)Activator.CreateInstance(Type("Registration.RegistrationForm"), control);
            form.Show();
            // The form comes with the company id already filled in, and that id must be the one
            // saved.
            var id = Find<System.Windows.Forms.TextBox>(form, "GuidTextBox").Text;
            Find<System.Windows.Forms.TextBox>(form, "NameTextBox").Text = "Cafe Central";
            Answer("OK");

            Find<Button>(form, "SaveButton").PerformClick();

            // The registration is stored as JSON in a TextBox entry named SKRegistration under the
            // plugin's assembly id.
            var stored = JsonConvert.DeserializeObject<SKRegistration>(Stored(ConfigurationPlugin.AssemblyId, "SKRegistration"));
            Assert.Equal(("Cafe Central", Guid.Parse(id)), (stored.CompanyName, stored.CompanyId.Value));
            Assert.True(Shown("Settings saved") && form.IsDisposed);
            // A second, fresh control reads the registration back, so the value comes from storage
            // and not from the first control.
            var shown = (SKRegistration)Call(control.GetType(), WpfControl(control.GetType()), "LoadSettings");
            Assert.Equal(Guid.Parse(id), shown.CompanyId);
            // Saving a second company must update the one record under the assembly id rather than
            // add another.
            Register("Cafe Central 2");
            Assert.Single(_host.PluginSettings, s => s.PluginKey == ConfigurationPlugin.AssemblyId);
        }

        [Fact]
        public void GeneralSettingsAddAndChangeAnAutoAddedDishThroughTheStore()
        {
            var registration = Register("Cafe");
            Answer("OK");
            // Nothing is stored for the new company yet, so the load reports a 404 failure and
            // yields an empty rule list.
            Assert.Empty(OpenGeneralSettings().AutoAddingDishes);
            Assert.True(Shown("Failed to get SKGeneralSettings") && Shown("404"));

            var form = DishForm();
            // Items show name, type and number, as in "Margherita (DISH). N 101".
            Pick(form, "dishToAddComboBox", "Margherita (DISH). N 101");
            Pick(form, "sizeComboBox", "40 cm");
            Find<System.Windows.Forms.TextBox>(form, "amountTextBox").Text = "2";
            Pick(form, "typeComboBox", "Для всего заказа");
            Find<Button>(form, "saveButton").PerformClick();

            // The first rule gets id 1, and a whole-order rule carries no DishId.
            var rule = StoredSettings(registration).AutoAddingDishes.Single();
            Assert.Equal((1, _margherita.Id, _margherita.ProductSizes[1].Id, AutoAddingDishType.ForTheWholeOrder, 2m, (Guid?)null),
                (rule.Id, rule.AddingDishId, rule.AddingDishSizeId, rule.Type, rule.Amount, rule.DishId));

            // Reloads from the store and opens the dialog on the stored rule; its size combo must
            // show the stored size.
            form = DishForm(OpenGeneralSettings().AutoAddingDishes.Single());
            Assert.Equal("40 cm", Find<ComboBox>(form, "sizeComboBox").Text);
            Pick(form, "dishToAddComboBox", "Ketchup (GOODS). N 401");
            Pick(form, "typeComboBox", "Для блюда");
            Pick(form, "dishComboBox", "Cola (GOODS). N 201");
            Find<CheckBox>(form, "ForEveryDishcheckBox").Checked = true;
            Find<Button>(form, "saveButton").PerformClick();

            // Ketchup has no sizes, so the size id is cleared. The rule keeps id 1 and is still
            // the only one, so editing replaces the rule rather than adding one.
            rule = OpenGeneralSettings().AutoAddingDishes.Single();
            Assert.Equal((1, _ketchup.Id, (Guid?)null, AutoAddingDishType.ForDish, _cola.Id, true),
                (rule.Id, rule.AddingDishId, rule.AddingDishSizeId, rule.Type, rule.DishId.Value, rule.ForEveryDish.Value));
            // Converted rows carry the product names for both ids and the type's caption.
            var row = ((IEnumerable<ViewAutoAddingDish>)ViewAutoAddingDish.Convert(OpenGeneralSettings().AutoAddingDishes)).Single();
            Assert.Equal(("Ketchup", "Cola", "Для блюда"), (row.AddingDishName, row.DishName, row.Type));
        }

        [Fact]
        public void ChangingTheDishOfASizedRuleSavesTheNewDishsSize()
        {
            // Pepperoni has its own two sizes with new ids, so a saved size id shows which dish it
            // belongs to.
            var sizes = new List<ProductSize> { Size("30 cm"), Size("40 cm") };
            var pepperoni = new Product { Id = Guid.NewGuid(), Name = new LocalizableName("Pepperoni"), Num = "102", ProductSizes = sizes, DefaultSize = sizes[0] };
            _host.Products.Add(pepperoni);
            var registration = Register("Cafe");
            Answer("OK");
            OpenGeneralSettings();
            var form = DishForm();
            Pick(form, "dishToAddComboBox", "Margherita (DISH). N 101");
            Pick(form, "sizeComboBox", "40 cm");
            Find<System.Windows.Forms.TextBox>(form, "amountTextBox").Text = "1";
            Pick(form, "typeComboBox", "Для всего заказа");
            Find<Button>(form, "saveButton").PerformClick();

            form = DishForm(OpenGeneralSettings().AutoAddingDishes.Single());
            Pick(form, "dishToAddComboBox", "Pepperoni (DISH). N 102");
            // Both dishes list "40 cm", and the saved id must be Pepperoni's second size, not
            // Margherita's.
            Pick(form, "sizeComboBox", "40 cm");
            Find<Button>(form, "saveButton").PerformClick();

            var rule = StoredSettings(registration).AutoAddingDishes.Single();
            Assert.Equal((pepperoni.Id, (Guid?)pepperoni.ProductSizes[1].Id), (rule.AddingDishId, rule.AddingDishSizeId));
        }

        [Fact]
        public void AmountWithADecimalCommaIsSavedAsTyped()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under en-US a comma is a group separator, so reading "1,5" by the current culture
            // alone would give 15; the test expects 1.5.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            try
            {
                var registration = Register("Cafe");
                Answer("OK");
                OpenGeneralSettings();
                var form = DishForm();
                Pick(form, "dishToAddComboBox", "Cola (GOODS). N 201");
                Find<System.Windows.Forms.TextBox>(form, "amountTextBox").Text = "1,5";
                Pick(form, "typeComboBox", "Для всего заказа");
                Find<Button>(form, "saveButton").PerformClick();

                Assert.Equal(1.5m, StoredSettings(registration).AutoAddingDishes.Single().Amount);
            }
            finally
            {
                // Restores the thread's culture even when an assertion fails, so later tests run
                // under their usual culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Each case leaves out one required field; the named message must appear and the dialog
        /// must stay open.
        /// </summary>
        [Theory]
        [InlineData("", "2", "Для всего заказа", "", "Блюдо не указано")]
        [InlineData("Cola (GOODS). N 201", "0", "Для всего заказа", "", "Количество не указано")]
        [InlineData("Cola (GOODS). N 201", "1", "", "", "Тип не указан")]
        [InlineData("Cola (GOODS). N 201", "1", "Для блюда", "", "Блюдо не указано")]
        public void AnIncompleteDishRuleIsNotSaved(string dish, string amount, string type, string forDish, string message)
        {
            Register("Cafe");
            Answer("OK");
            OpenGeneralSettings();
            var form = DishForm();
            Pick(form, "dishToAddComboBox", dish);
            Find<System.Windows.Forms.TextBox>(form, "amountTextBox").Text = amount;
            Pick(form, "typeComboBox", type);
            Pick(form, "dishComboBox", forDish);
            // Queues the OK that dismisses the validation message.
            Answer("OK");

            Find<Button>(form, "saveButton").PerformClick();

            Assert.True(Shown(message));
            Assert.False(form.IsDisposed);
            // The rules in the control's static field stay empty, so nothing was added.
            Assert.Empty(((SKGeneralSettings)Control.GetField("GeneralSettings").GetValue(null)).AutoAddingDishes);
        }

        [Fact]
        public void RefreshTimesAreKeptSortedAndSavedToTheStore()
        {
            var registration = Register("Cafe");
            Answer("OK");
            var settings = OpenGeneralSettings();
            // The list is kept sorted: 23:30, 7:05, 12:00 become 7:05, 12:00, 23:30. RemoveData(5)
            // is past the end and changes nothing, and RemoveData(2) drops 23:30.
            var times = new GeneralSettingsViewModel();
            foreach (var time in new[] { "23:30", "7:05", "12:00" })
                times.AddData(time);
            times.RemoveData(5);
            times.RemoveData(2);
            settings.AutoRefreshTime = times.Data.ToList();

            Assert.True(GeneralSettingsControl_SaveSettings());

            Assert.Equal(new[] { "7:05", "12:00" }, StoredSettings(registration).AutoRefreshTime);
            // 24:00 is not a valid time of day and is refused with FormatException.
            Assert.Throws<FormatException>(() => times.AddData("24:00"));
        }

        [Fact]
        public void SettingsThatFailedToLoadAreNotSavedOverTheStoredOnes()
        {
            var registration = Register("Cafe");
            Answer("OK");
            // Stores one refresh time that the failed load later must not overwrite.
            OpenGeneralSettings().AutoRefreshTime.Add("7:05");
            Assert.True(GeneralSettingsControl_SaveSettings());

            var settings = (System.Configuration.ApplicationSettingsBase)Type("Properties.Settings").GetProperty("Default").GetValue(null);
            // A free port with no server behind it, so the next load fails.
            settings["PluginStorageUrl"] = $"http://127.0.0.1:{Servers.Program.FreePort()}/api/data/";
            Answer("OK");
            // The failed load yields empty settings; the URL is put back in finally so later tests
            // reach the server.
            try { Assert.Empty(OpenGeneralSettings().AutoRefreshTime); }
            finally { settings["PluginStorageUrl"] = $"http://127.0.0.1:{Port}/api/data/"; }

            // SaveSettings refuses to save settings that failed to load, so the stored 7:05
            // survives.
            Assert.False(GeneralSettingsControl_SaveSettings());
            Assert.Equal(new[] { "7:05" }, StoredSettings(registration).AutoRefreshTime);
        }

        /// <summary>
        /// SaveSettings is static on the control, so it is invoked with a null target.
        /// </summary>
        private static bool GeneralSettingsControl_SaveSettings() => (bool)Call(Control, null, "SaveSettings");

        [Fact]
        public void StoreAnswersDecideTheOutcome()
        {
            var helper = Type("Helpers.GeneralSettingsHelper");
            // A registration with neither company name nor id.
            Register(null, null);
            Answer("OK");
            Assert.False((bool)Call(helper, null, "TryLoadSettings"));     // nothing stored: 404, empty settings
            Assert.True(Shown("404"));
            // Even a failed load leaves a non-null GeneralSettings, with an empty product list.
            Assert.Empty(((SKGeneralSettings)helper.GetField("GeneralSettings").GetValue(null)).ProductSettings);
            // No company id: the store refuses the save (400) and its answer comes back as the error.
            Assert.Contains("org is missing", Assert.Throws<Exception>(() => Call(helper, null, "TrySaveSettings")).Message);

            // Drops the cached no-company registration so the helper picks up the new one.
            helper.GetField("Registration", Any).SetValue(null, null);
            var registration = Register("Cafe");
            Answer("OK");
            Call(helper, null, "TryLoadSettings");
            // One product entry with one size setting for the 40 cm size; IsVisible is never set.
            var sizes = new SKProductSettings { ProductId = _margherita.Id, SizeSettings = { new SKSizeSettings { SizeId = _margherita.ProductSizes[1].Id, SizeName = "40 cm" } } };
            ((SKGeneralSettings)helper.GetField("GeneralSettings").GetValue(null)).ProductSettings.Add(sizes);
            Assert.True((bool)Call(helper, null, "TrySaveSettings"));      // 201
            // Clearing the static field makes the next load come from the store.
            helper.GetField("GeneralSettings").SetValue(null, null);
            Assert.True((bool)Call(helper, null, "TryLoadSettings"));      // 200
            Assert.Equal(_margherita.ProductSizes[1].Id, StoredSettings(registration).ProductSettings.Single().SizeSettings.Single().SizeId);
            // IsVisible was never set before saving, so it comes back false.
            Assert.False(((SKGeneralSettings)helper.GetField("GeneralSettings").GetValue(null)).ProductSettings.Single().SizeSettings.Single().IsVisible);
        }
    }
}
