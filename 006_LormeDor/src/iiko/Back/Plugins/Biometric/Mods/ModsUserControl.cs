/*
 * Shows one grid row per non-deleted role, each with a drop-down of Mods enum names, filled from
 * ModsLoader.ModsForPositions. When the save button is clicked, the edited grid is written back
 * through ModsLoader. Initialize builds the layout and fills the grid once at construction.
 * SaveButton_Click reads every row, replaces the settings' position-to-mode map, then saves and
 * reloads the configuration. Any exception while building or saving is shown in a message box
 * instead of being thrown.
 */
using Resto.Framework.Data;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LormeDor.iiko.Back.Plugins.Biometric.Classes;
using LormeDor.iiko.Back.Plugins.Biometric.Properties;
using System.Runtime.CompilerServices;
using LormeDor.Biometric.External.Models;
using System.ComponentModel;
using System.Collections.Generic;
using LormeDor.Biometric.ApiClient.Models;

namespace LormeDor.iiko.Back.Plugins.Biometric.Mods
{
    public class ModsUserControl : UserControl
    {
        /// <summary>
        /// Static, so every instance reads and writes the controls of the most recently constructed
        /// ModsUserControl.
        /// </summary>
        protected static DataGridView _grid;
        protected static FlowLayoutPanel _panel;
        protected static TextBox _searchBox;
        protected static ComboBox _departmentCombo;
        public ModsUserControl()
        {
            Initialize();
        }

        private void Initialize()
        {
            try
            {
                _panel = new FlowLayoutPanel
                {
                    Dock = DockStyle.Top,
                    AutoSize = true,
                    AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink,
                    WrapContents = true,
                    FlowDirection = FlowDirection.LeftToRight
                };

                var save_button = new Button()
                {
                    Text = "🖫"
                };
                save_button.Click += SaveButton_Click;

                _grid = new DataGridView()
                {
                    Dock = DockStyle.Fill,
                    BackgroundColor = SystemColors.Control,
                    ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
                    AllowUserToAddRows = false,
                    AllowUserToDeleteRows = false
                };
                _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Position", HeaderText = Resources.Position, ReadOnly = true, });
                // Cells in this column offer the names of the Mods enum, so stored mode strings
                // are expected to match one of those names.
                var modsColumn = new DataGridViewComboBoxColumn { Name = "Mode", HeaderText = Resources.Mode, DataSource = Enum.GetNames(typeof(Mods)).ToArray() };
                _grid.Columns.Add(modsColumn);

                _panel.Controls.Add(save_button);
                // The panel is added after the grid, so it is docked first and takes the top strip
                // before the grid fills the remaining space.
                Controls.Add(_grid);
                Controls.Add(_panel);
                Dock = DockStyle.Fill;

                FillModsForPositions();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        private void FillModsForPositions()
        {

            _grid.Rows.Clear();
            var number = 0;
            // Role names come from the host's entity manager, skipping roles marked deleted;
            // duplicate names are kept at this point.
            var roleNames = Resto.Framework.Data.EntityManager.INSTANCE.GetAll<Resto.Data.Role>()
                .Where(u => !u.Deleted)
                .Select(role => role.ChildName)
                .ToList();


            var positions = new List<string>();
            // Rows are pre-added, one per role name, so every write below must stay within
            // roleNames.Count rows.
            _grid.Rows.Add(roleNames.Count);

            // Configured roles come first, in the order of ModsLoader.ModsForPositions, and every
            // role without a setting then gets the first enum name. For example, roles Cook,
            // Waiter and Manager with settings Waiter→X and Admin→Y give the rows Waiter/X,
            // Cook/first name, Manager/first name. Admin is dropped because no role has that name.
            if (ModsLoader.ModsForPositions != null)
            {
                foreach (var mod in ModsLoader.ModsForPositions)
                {
                    var position = roleNames.FirstOrDefault(x => x == mod.Key);
                    if (position != null)
                    {
                        positions.Add(mod.Key);
                        _grid.Rows[number].Cells["Position"].Value = mod.Key;
                        // A null setting leaves the Mode cell blank instead of filling in a
                        // default.
                        if (mod.Value != null)
                            _grid.Rows[number].Cells["Mode"].Value = mod.Value;

                        number++;
                    }
                }


                // Except also removes duplicate names, so each unconfigured role is written once.
                var nonSettings = roleNames.Except(positions).ToList();
                if (nonSettings != null)
                {
                    foreach (var nonSetting in nonSettings)
                    {
                        _grid.Rows[number].Cells["Position"].Value = nonSetting;
                        _grid.Rows[number].Cells["Mode"].Value = Enum.GetNames(typeof(Mods)).First();
                        number++;
                    }
                }
            }
            else
            {
                // With no stored settings at all, every role defaults to the first Mods name.
                foreach (var position in roleNames)
                {
                    _grid.Rows[number].Cells["Position"].Value = position;
                    _grid.Rows[number].Cells["Mode"].Value = Enum.GetNames(typeof(Mods)).First();
                    number++;
                }
            }

        }
        /// <summary>
        /// Builds a fresh position-to-mode map from the grid, skipping rows whose Position is
        /// empty, so it replaces the stored map rather than merging into it. Dictionary.Add throws
        /// on a repeated position; that lands in the catch and stops before SaveSettings runs.
        /// </summary>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            try
            {
                var settings = ModsLoader.Settings;
                var modsForPositions = new Dictionary<string, string>();
                for (var i = 0; i < _grid.Rows.Count; i++)
                {
                    if (_grid.Rows[i].Cells["Position"].Value != null)
                        modsForPositions.Add((string)_grid.Rows[i].Cells["Position"].Value, (string)_grid.Rows[i].Cells["Mode"].Value);
                }
                settings.ModsForPositions = modsForPositions;

                ModsLoader.SaveSettings(settings);
                // Reloads the configuration right after saving it.
                ModsLoader.LoadConfig(false);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
    }
}
