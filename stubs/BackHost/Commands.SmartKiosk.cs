// Stand-in for the back-office program (not the real one): the commands the SmartKiosk back plugin (009) needs. Its tabs
// are WPF controls, which cannot load here; these commands do what those controls do before their view (the load in
// the constructor, the buttons that open the plugin's WinForms dialogs) through the plugin's own methods, with the
// control made without its XAML view (stand-in WPF labels/text boxes in its named fields).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace BackHost
{
    public partial class Commands
    {
        private const BindingFlags AnyMember = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        private static Type PluginType(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name == "LormeDor.Plugin.Back.SmartKiosk")
                .Select(a => a.GetType("LormeDor.Plugin.Back.SmartKiosk." + name)).FirstOrDefault(t => t != null)
            ?? throw new InvalidOperationException("no plugin type " + name);

        /// <summary>A WPF control of the plugin without its view: no constructor run, its named labels/boxes are stand-ins.</summary>
        private static object WpfControl(Type type)
        {
            var control = FormatterServices.GetUninitializedObject(type);
            foreach (var field in type.GetFields(AnyMember).Where(f => f.FieldType.Assembly.GetName().Name == "PresentationFramework"))
                field.SetValue(control, Activator.CreateInstance(field.FieldType));
            return control;
        }

        /// <summary>A property or field of the object, by name.</summary>
        private static object Get(object target, string name)
        {
            var type = target.GetType();
            return type.GetProperty(name, AnyMember)?.GetValue(target) ?? type.GetField(name, AnyMember)?.GetValue(target);
        }

        private static object Call(Type type, object target, string method, params object[] args) =>
            type.GetMethod(method, AnyMember).Invoke(target, args);

        /// <summary>Shows the dialog modally (as the plugin does) without blocking the commands; then runs the follow-up.</summary>
        private void ShowDialog(Form form, Action after) =>
            _window.BeginInvoke((Action)(() =>
            {
                form.ShowDialog();
                after();
            }));

        [Command("registration", "registration tab: shows the stored registration and opens RegistrationForm (its Registration button)")]
        private void Registration(string _)
        {
            var type = PluginType("Registration.SKRegistrationControl");
            var control = WpfControl(type);
            var stored = Call(type, control, "LoadSettings");
            _host.Print($"[HOST] registration: '{Get(stored, "CompanyName")}' {Get(stored, "CompanyId")}");
            var form = (Form)Activator.CreateInstance(PluginType("Registration.RegistrationForm"), control);
            ShowDialog(form, () =>
            {
                _host.Print($"[HOST] registration control shows: '{Get(Get(control, "CompanyNameLabel"), "Content")}' {Get(Get(control, "CompanyGuidLabel"), "Text")}");
            });
        }

        [Command("generalsettings", "general settings tab: loads the registration and the settings from the store, shows them")]
        private void GeneralSettings(string _)
        {
            var type = PluginType("GeneralSettings.GeneralSettingsControl");
            var control = WpfControl(type);
            type.GetField("Registration").SetValue(null, Call(type, control, "LoadRegistrationSettings"));
            type.GetField("GeneralSettings").SetValue(null, Call(type, control, "LoadSettings"));
            Dishes("");
        }

        [Command("dishes", "shows the auto-added dish rules (the general settings grid), the promo dish and the refresh times")]
        private void Dishes(string _)
        {
            var settings = LoadedSettings();
            foreach (var row in (IEnumerable)Call(PluginType("GeneralSettings.ViewAutoAddingDish"), null, "Convert", Get(settings, "AutoAddingDishes")))
                _host.Print($"  {Get(row, "Id")}: {Get(row, "AddingDishName")} {Get(row, "AddingSizeName")} x{Get(row, "Amount")} | {Get(row, "Type")} | "
                            + $"{Get(row, "DishName")} | every dish: {Get(row, "ForEveryDish")}");
            _host.Print($"  promo dish: {Get(settings, "PromoDishId")}; refresh times: {string.Join(", ", (IEnumerable<string>)Get(settings, "AutoRefreshTime"))}");
        }

        private static object LoadedSettings() =>
            PluginType("GeneralSettings.GeneralSettingsControl").GetField("GeneralSettings").GetValue(null)
            ?? throw new InvalidOperationException("general settings are not loaded (generalsettings)");

        [Command("dishform", "[rule id]: opens AutoAddingDishForm to add a rule (Add button) or change the rule (Change button)")]
        private void DishForm(string id)
        {
            var rule = id == "" ? null : ((IEnumerable)Get(LoadedSettings(), "AutoAddingDishes")).Cast<object>()
                .FirstOrDefault(r => (int)Get(r, "Id") == int.Parse(id)) ?? throw new InvalidOperationException("no rule " + id);
            var form = (Form)Activator.CreateInstance(PluginType("GeneralSettings.AutoAddingDishForm"), new[] { rule });
            ShowDialog(form, () => Dishes(""));
        }

        [Command("fpick", "<name> <item>: picks an item (by its shown text) of a combo box of the open dialog")]
        private void FormPick(string args)
        {
            var parts = args.Split(new[] { ' ' }, 2);
            var box = FindIn(Dialog, parts[0]) as ComboBox ?? throw new InvalidOperationException(parts[0] + " is no combo box");
            var text = parts.Length > 1 ? parts[1] : "";
            box.SelectedIndex = box.Items.Cast<object>().Select(box.GetItemText).ToList().IndexOf(text) is int i && i >= 0
                ? i : throw new InvalidOperationException("no item " + text);
        }
    }
}
