// Stand-in for the back-office program (not the real one): the commands the biometric back plugin (006) needs - nav-bar
// items that run a handler (its dialogs), the dialog's controls, grids, combo boxes, check boxes and date pickers.
using System;
using System.Linq;
using System.Windows.Forms;
using Resto.BackApi.Core.Plugin;

namespace BackHost
{
    public partial class Commands
    {
        private static readonly Type MessageBoxType = typeof(MessageBox).GetNestedType("MessageBoxForm", System.Reflection.BindingFlags.NonPublic);

        /// <summary>The dialog on top (the last open window that is not the main window or a message box).</summary>
        private Form Dialog => Application.OpenForms.Cast<Form>().LastOrDefault(f => f != _window && f.Visible && f.GetType() != MessageBoxType)
            ?? throw new InvalidOperationException("no dialog is open");

        private static Control FindIn(Control root, string nameOrText) =>
            Controls(root).FirstOrDefault(c => c.Name == nameOrText)
            ?? Controls(root).FirstOrDefault(c => c.Text.Replace("&", "") == nameOrText)
            ?? throw new InvalidOperationException("no control " + nameOrText);

        [Command("run", "<item>: runs a nav-bar item that opens a dialog (the dialog stays open for the f... commands)")]
        private void Run(string caption)
        {
            var item = Nodes(_window.NavBar.Nodes).Select(n => n.Tag).OfType<CommandMenuItem>().FirstOrDefault(i => i.Caption == caption)
                ?? throw new InvalidOperationException("no nav-bar command " + caption);
            _host.Print($"[HOST] '{caption}'");
            _window.BeginInvoke((Action)(() => item.Click(item, EventArgs.Empty)));
        }

        [Command("form", "shows the open dialog's title and controls")]
        private void Form(string _)
        {
            var dialog = Dialog;
            _host.Print($"  [{dialog.Text}]");
            foreach (var control in Controls(dialog).Where(c => c.Visible && !(c is Label) && !(c is Panel)))
                _host.Print($"    {control.Name} {control.GetType().Name} '{(control is TextBox t && t.PasswordChar != '\0' ? new string('*', t.Text.Length) : control.Text)}'"
                            + (control is CheckBox c && c.Checked ? " [x]" : "") + (control.Enabled ? "" : " (disabled)"));
        }

        [Command("ftype", "<name> <text>: types the text into a box of the open dialog")]
        private void FormType(string args)
        {
            var parts = args.Split(new[] { ' ' }, 2);
            FindIn(Dialog, parts[0]).Text = parts.Length > 1 ? parts[1] : "";
        }

        [Command("fclick", "<name or text>: clicks a button (or ticks a check box) of the open dialog")]
        private void FormClick(string nameOrText)
        {
            var control = FindIn(Dialog, nameOrText);
            if (control is CheckBox box)
                box.Checked = !box.Checked;
            else if (control is Button button)
                button.PerformClick();
            else
                throw new InvalidOperationException(nameOrText + " is no button");
        }

        [Command("dclick", "<name or text>: clicks a button of the current tab that opens a dialog, without waiting for it")]
        private void DialogClick(string nameOrText)
        {
            var button = Find(nameOrText) as Button ?? throw new InvalidOperationException(nameOrText + " is no button");
            _window.BeginInvoke((Action)button.PerformClick);
        }

        [Command("fopen", "<name or text>: clicks a button of the open dialog that opens another dialog, without waiting for it")]
        private void FormOpen(string nameOrText)
        {
            var button = FindIn(Dialog, nameOrText) as Button ?? throw new InvalidOperationException(nameOrText + " is no button");
            _window.BeginInvoke((Action)button.PerformClick);
        }

        [Command("savefile", "<path>: the next file dialog (e.g. of an export) saves to this path")]
        private void SaveFile(string path)
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f != _window && f.Visible
                    && Controls(f).OfType<Button>().Any(b => b.Text == "Save") && Controls(f).OfType<ComboBox>().Any(c => c.DropDownStyle == ComboBoxStyle.DropDown));
                if (dialog == null)
                    return;
                timer.Dispose();
                Controls(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                _host.Print($"[HOST] file dialog '{dialog.Text}': {path}");
                Controls(dialog).OfType<Button>().First(b => b.Text == "Save").PerformClick();
            };
            timer.Start();
        }

        [Command("grid", "shows the rows of the current tab's grid")]
        private void Grid(string _)
        {
            var grid = Controls(Screen).OfType<DataGridView>().FirstOrDefault() ?? throw new InvalidOperationException("no grid");
            _host.Print("  " + string.Join(" | ", grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText)));
            foreach (DataGridViewRow row in grid.Rows)
                _host.Print($"  {row.Index}: " + string.Join(" | ", row.Cells.Cast<DataGridViewCell>().Select(c => c.Value?.ToString()?.Trim())));
        }

        [Command("cell", "<row> <column> <value>: sets a cell of the current tab's grid")]
        private void Cell(string args)
        {
            var parts = args.Split(new[] { ' ' }, 3);
            var grid = Controls(Screen).OfType<DataGridView>().First();
            grid.Rows[int.Parse(parts[0])].Cells[parts[1]].Value = parts[2];
        }

        [Command("pick", "<index> <item>: picks an item of the current tab's combo box (0 = the first box)")]
        private void Pick(string args)
        {
            var parts = args.Split(new[] { ' ' }, 2);
            var box = Controls(Screen).OfType<ComboBox>().ElementAt(int.Parse(parts[0]));
            box.SelectedItem = box.Items.Cast<object>().FirstOrDefault(i => i.ToString() == (parts.Length > 1 ? parts[1] : ""))
                ?? throw new InvalidOperationException("no item " + parts[1]);
        }

        [Command("date", "<index> <yyyy-mm-dd>: sets a date picker of the current tab (0 = the first)")]
        private void Date(string args)
        {
            var parts = args.Split(' ');
            Controls(Screen).OfType<DateTimePicker>().ElementAt(int.Parse(parts[0])).Value = DateTime.Parse(parts[1]);
        }

        [Command("tick", "<name or text>: ticks or unticks a check box of the current tab")]
        private void Tick(string nameOrText)
        {
            var box = Find(nameOrText) as CheckBox ?? throw new InvalidOperationException(nameOrText + " is no check box");
            box.Checked = !box.Checked;
        }
    }
}
