/*
 * Adds a back-office tab that matches remotely stored orders against closed orders from the OLAP
 * sales report. OrdersTabPage supplies the tab and creates OrdersUserControl, which puts a toolbar
 * of date pickers, an employee dropdown, and refresh and export buttons above a read-only grid.
 * Each fill fetches the report and the remote orders for the picked days, adds a row for every
 * remote order whose Id matches a closed report order, and rebuilds the employee list. The
 * filtered fill appends a total row, the sort handler keeps that row last, and export copies the
 * grid into an Excel workbook.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LormeDor.iiko.Back.Plugins.Biometric.FireBaseApiClient;
using Resto.BackApi.Core;
using Resto.Data;
using Resto.Framework.Data;
using Resto.UI.Common;

namespace LormeDor.iiko.Back.Plugins.Biometric
{
    public class OrdersTabPage : PluginTabPageBase
    {
        /// <summary>
        /// This is set only in CreateControl, so the host must call CreateControl before LoadData.
        /// </summary>
        private BiometricController Controller;

        public OrdersTabPage() : base("Заказы")
        {
        }

        public override UserControl CreateControl()
        {
            var control = new OrdersUserControl();
            Controller = new BiometricController(control );
            return control;
        }

        public override bool LoadData(UserControl control)
        {
            Controller.OnLoadData();
            // Reports success whatever OnLoadData does, unless it throws.
            return true;
        }


        public override string GetTabPageId()
        {
            return "LormeDor_Biometric_Orders";
        }

        public override bool Closed(UserControl control)
        {
            return base.Closed(control);
        }
    }

    public class OrdersUserControl : UserControl
    {
        private DataGridView _grid;
        private DateTimePicker _fromDatePicker;
        private DateTimePicker _toDatePicker;
        private Button _refreshButton;
        private FlowLayoutPanel _panel;
        private Label _fromLabel;
        private Label _toLabel;
        private ComboBox _employeeCombobox;
        private Button _saveToExcelButton;


        /// <summary>
        /// Builds every control and then fills the grid once for today. Each Location is chained
        /// from the previous control's right edge, but the FlowLayoutPanel that holds them places
        /// them in Controls.Add order.
        /// </summary>
        public OrdersUserControl()
        {
            _fromLabel = new Label() {Text = "от:"};
            // One third of the default width: a default label width of 100 gives 33.
            _fromLabel.Size = new Size(_fromLabel.Width / 3,
                _fromLabel.Height);
            _fromLabel.Location = new Point(0);
            _fromLabel.TextAlign = ContentAlignment.MiddleRight;
            _fromDatePicker = new DateTimePicker();
            _fromDatePicker.Size = new Size(_fromDatePicker.Width,
                _fromDatePicker.Height);
            _fromDatePicker.Location =
                new Point(_fromLabel.Location.X + _fromLabel.Width);
            
            _toLabel = new Label() {Text = "до:"};
            _toLabel.Size = new Size(_toLabel.Width  / 3,
                _toLabel.Height);
            _toLabel.Location =
                new Point(_fromDatePicker.Location.X + _fromDatePicker.Width);
            _toLabel.TextAlign = ContentAlignment.MiddleRight;
            _toDatePicker = new DateTimePicker();
            _toDatePicker.Size = new Size(_toDatePicker.Width,
                _toDatePicker.Height);
            _toDatePicker.Location =
                new Point(_toLabel.Location.X + _toLabel.Width);

            // The bound handlers are attached before the initial values are set. Setting both
            // pickers to today therefore also sets from's MaxDate and to's MinDate to today.
            _toDatePicker.ValueChanged += toDateTimeChanged;
            _fromDatePicker.ValueChanged += fromDateTimeChanged;
            _fromDatePicker.Value = DateTime.Now.Date;
            _toDatePicker.Value = DateTime.Now.Date;

            _employeeCombobox = new ComboBox() {Text = "Сотрудник"};
            _employeeCombobox.Size = new Size(_employeeCombobox.Width * 2, _employeeCombobox.Height);
            _employeeCombobox.Location = new Point(_toDatePicker.Location.X + _toDatePicker.Width);
            _employeeCombobox.DropDownStyle = ComboBoxStyle.DropDownList;
            // Choosing an employee refills the grid at once, as do the refresh button and either
            // date change.
            _employeeCombobox.SelectedValueChanged += Refresh;
            
            _refreshButton = new Button() {Text = "↻"};
            _refreshButton.Size = new Size(_refreshButton.Width,
                _refreshButton.Height);
            _refreshButton.Location =
                new Point(_employeeCombobox.Location.X + _employeeCombobox.Width);

            _saveToExcelButton = new Button(){Text = "💾"};
            _saveToExcelButton.Location = new Point(_refreshButton.Location.X + _refreshButton.Width);
            _saveToExcelButton.Click += buttonSave_Click;
            
            _refreshButton.Click += Refresh;
            // Refresh is attached only after the initial dates are set, so that setup fetches
            // nothing; the direct FillGrid call below makes the first fetch.
            _toDatePicker.ValueChanged += Refresh;
            _fromDatePicker.ValueChanged += Refresh;

            _panel = new FlowLayoutPanel()
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                WrapContents = true,
                FlowDirection = FlowDirection.LeftToRight,
            };
            // With no user-added placeholder row, every row that export and the sort handler walk
            // holds data.
            _grid = new DataGridView()
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false
                ,
                BackgroundColor = System.Drawing.SystemColors.Control,
                ColumnHeadersHeightSizeMode =
                    DataGridViewColumnHeadersHeightSizeMode.AutoSize,
                RowHeadersWidthSizeMode =
                    DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders,
                Margin = new Padding(3, 100, 3, 3),
                ReadOnly = true
            };
            _grid.Sorted += onSorted;
            
            // Runs both fetches synchronously on the constructing thread for today's range.
            FillGrid();

            // Columns are auto-sized only here; later fills rebuild the columns without resizing
            // them.
            _grid.AutoResizeColumns();
            // The grid is added before the panel because WinForms docks from the back of the
            // z-order. The Top panel claims its strip first, and the filled grid takes what is
            // left.
            Controls.Add(_grid);
            _panel.Controls.Add(_fromLabel);
            _panel.Controls.Add(_fromDatePicker);            
            _panel.Controls.Add(_toLabel);
            _panel.Controls.Add(_toDatePicker);
            _panel.Controls.Add(_employeeCombobox);
            _panel.Controls.Add(_refreshButton);
            _panel.Controls.Add(_saveToExcelButton);
            Controls.Add(_panel);
            Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Maps each closed order's id to its summed product cost. The OLAP sales report is grouped
        /// by order id and close time, and rows for deleted dishes are excluded.
        /// </summary>
        private Dictionary<Guid, decimal> GetTransactions(DateTime from, DateTime to)
        {
            var departments = EntityManager.INSTANCE.GetAll<DepartmentEntity>();
            var uniqueOrders = new Dictionary<Guid, decimal>();
            var service = ServiceClientFactory.OlapReportService;
            // The date filter ends at to plus one day, so orders opened on the last picked day are
            // covered.
            var task = service.BuildReport(OlapReports.SALES, false,
                new List<string>()
                {
                    "UniqOrderId.Id", "CloseTime"
                }, new List<string>(), new List<string>()
                {
                    "ProductCostBase.ProductCost"
                },
                new Dictionary<string, FilterCriteria>
                {
                    {"OpenDate.Typed", new FilterDateRangeCriteria(from, to.AddDays(1))},
                    {"DeletedWithWriteoff", new FilterIncludeValuesCriteria(DishDeletionStatus.NOT_DELETED)}
                });
            var helper = new AsyncCallHelper<Report>();
            helper.Call(task);
            var result = helper.Value;
            // Rows with an empty CloseTime are skipped, so orders that are still open never reach
            // the grid.
            foreach (var olapData in (result.Data as List<Dictionary<string, object>>).Where(p=>p["CloseTime"].ToString() != ""))
            {
                // The values must unbox as Guid and decimal. Add throws if one order id arrives in
                // two rows, for example with two close times. That exception leaves Refresh once
                // its finally has re-enabled the toolbar.
                uniqueOrders.Add((Guid)olapData["UniqOrderId.Id"],(decimal) olapData["ProductCostBase.ProductCost"]);
            }

            return uniqueOrders;
        }

        /// <summary>
        /// Disables the whole toolbar so no second refresh or export starts during a fill;
        /// UnfreezeControl reverses exactly these five controls.
        /// </summary>
        private void FreezeControl()
        {
            _fromDatePicker.Enabled = false;
            _toDatePicker.Enabled = false;
            _employeeCombobox.Enabled = false;
            _refreshButton.Enabled = false;
            _saveToExcelButton.Enabled = false;
        }
        private void UnfreezeControl()
        {
            _fromDatePicker.Enabled = true;
            _toDatePicker.Enabled = true;
            _employeeCombobox.Enabled = true;
            _refreshButton.Enabled = true;
            _saveToExcelButton.Enabled = true;
        }
        
        /// <summary>
        /// Works with fromDateTimeChanged so the pickers cannot cross: from is capped at to's day,
        /// and to cannot go before from's day.
        /// </summary>
        private void toDateTimeChanged(object sender, EventArgs e)
        {
            _fromDatePicker.MaxDate = (_toDatePicker.Value.Date);
        }
        private void fromDateTimeChanged(object sender, EventArgs e)
        {
            _toDatePicker.MinDate = (_fromDatePicker.Value.Date);
        }

        /// <summary>
        /// Runs after the user sorts a column. It finds the row whose first cell reads Итого (the
        /// last one, if several match) and moves that row to the end, so the total from
        /// FillGridWithSearch stays below the data. Grids filled by FillGrid have no such row and
        /// stay as sorted.
        /// </summary>
        private void onSorted(object sender, EventArgs e)
        {
            int isTotal = -1;
            foreach (DataGridViewRow row in _grid.Rows)
            {
                if (row.Cells[0].EditedFormattedValue.ToString() == "Итого")
                    isTotal = row.Index;
            }
            // place total at the bottom of the list
            if (isTotal != -1)
            {
                DataGridViewRow ass = _grid.Rows[isTotal];
                _grid.Rows.RemoveAt(isTotal);
                // Inserting at Count appends the row; RemoveAt has already detached it, so it can
                // be added again.
                _grid.Rows.Insert(_grid.Rows.Count, ass);
            }
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            ExportToExcel();
        }
        
        /// <summary>
        /// An empty list here can mean a failed fetch as well as a day without orders.
        /// </summary>
        private List<FireBaseOrder> GetFireBaseOrders(DateTime from, DateTime to)
        {
            var service = FireBaseClient.GetOrders(from, to);
            return service;
        }

        /// <summary>
        /// Controls are disabled here and re-enabled when the fill ends, even if it throws.
        /// </summary>
        private void Refresh(object sender, EventArgs e)
        {
            FreezeControl();
            try
            {
                // No selection, or the blank first item, means all employees; any name limits the
                // grid to that name.
                if (_employeeCombobox.SelectedItem == null || _employeeCombobox.SelectedItem.ToString() == "")
                {
                    FillGrid();
                }
                else    
                    FillGridWithSearch();
            }
            finally
            {
                UnfreezeControl();
            }
        }

        private void FillGridWithSearch()
        {
            // Read before the items are cleared, because clearing the list drops the selection.
            var selectedEmployee = _employeeCombobox.SelectedItem.ToString();
            // Clearing the columns also removes every row, so each fill starts from an empty grid.
            _grid.Columns.Clear();
            _employeeCombobox.Items.Clear();
            DateTime from = _fromDatePicker.Value.Date;
            DateTime to = _toDatePicker.Value.Date;
            var transactions = GetTransactions(from, to);
            var fireBaseOrders = GetFireBaseOrders(from, to);
            _grid.Columns.Add("Date", "Учётный день");
            _grid.Columns.Add("Name", "Имя в системе");
            _grid.Columns.Add("GroupName", "Рабочая группа");
            _grid.Columns.Add("Number", "№ заказа");
            _grid.Columns.Add("ProductCost", "Себестоимость");
            _grid.Columns.Add("Type", "Тип авторизации");
            int cardOrders = 0;
            int pinOrders = 0;
            int fingerOrders = 0;
            // Matches the exact AuthorizedName text, case included.
            foreach (var order in fireBaseOrders.Where(i=>i.AuthorizedName == selectedEmployee))
            {
                // Scans the report once for each order and stops at the first match; orders
                // missing from the closed report get no row.
                foreach (var transaction in transactions)
                {
                    if (order.Id == transaction.Key) 
                    {
                        // fill grid with info
                        _grid.Rows.Add(new List<Object>()
                            {
                                order.Date, order.AuthorizedName, order.GroupName, order.Number, transaction.Value, order.AuthorizeType.ToString()
                            }.ToArray());
                        // Anything other than Card or Pin counts as finger, including a numeric
                        // value outside the three names.
                        if (order.AuthorizeType == AuthorizeType.Card)
                            cardOrders += 1;
                        else if (order.AuthorizeType == AuthorizeType.Pin)
                            pinOrders += 1;
                        else 
                            fingerOrders += 1;
                        break;
                    }
                }
            }
            // Counts only the rows shown: two pin rows and one card row give Pin: 2 Card: 1
            // Finger: 0. Its first cell is the marker the sort handler looks for.
            _grid.Rows.Add(new List<Object>()
            {
                "Итого", null, null,null,null, $"Pin: {pinOrders} Card: {cardOrders} Finger: {fingerOrders}"
            }.ToArray());
            // Populate dropdown with employees
            _employeeCombobox.Items.Add("");
            // Rebuilt from all fetched orders, matched or not, with the blank entry first and
            // names in first-seen order. Nothing is reselected afterwards, so the next Refresh
            // without a new choice shows everyone.
            foreach (var groupedEmployee in fireBaseOrders.GroupBy(o => o.AuthorizedName))
            {
                _employeeCombobox.Items.Add(groupedEmployee.Key);
            }
            // Re-enables the toolbar here because the constructor's direct call does not go
            // through Refresh.
            UnfreezeControl();
        }

        private void FillGrid()
        {
            _grid.Columns.Clear();
            _employeeCombobox.Items.Clear();
            DateTime from = _fromDatePicker.Value.Date;
            DateTime to = _toDatePicker.Value.Date;
            var transactions = GetTransactions(from, to);
            var fireBaseOrders = GetFireBaseOrders(from, to);
            _grid.Columns.Add("Date", "Учётный день");
            _grid.Columns.Add("Name", "Имя в системе");
            _grid.Columns.Add("GroupName", "Рабочая группа");
            _grid.Columns.Add("Number", "№ заказа");
            _grid.Columns.Add("ProductCost", "Себестоимость");
            _grid.Columns.Add("Type", "Тип авторизации");
            // Same join as the filtered fill, but for every employee and without a total row.
            foreach (var order in fireBaseOrders)
            {
                foreach (var transaction in transactions)
                {
                    if (order.Id == transaction.Key) 
                    {
                        // fill grid with info
                        _grid.Rows.Add(new List<Object>()
                            {
                                order.Date, order.AuthorizedName, order.GroupName, order.Number, transaction.Value, order.AuthorizeType.ToString()
                            }.ToArray());
                        break;
                    }
                }
            }
            // Populate dropdown with employees
            _employeeCombobox.Items.Add("");
            foreach (var groupedEmployee in fireBaseOrders.GroupBy(o => o.AuthorizedName))
            {
                _employeeCombobox.Items.Add(groupedEmployee.Key);
            }
            UnfreezeControl();
        }

        /// <summary>
        /// Starts Excel through COM interop, writes the grid into the active sheet of a new
        /// workbook and asks where to save it.
        /// </summary>
        private void ExportToExcel()
        {
            Microsoft.Office.Interop.Excel.Application excelApp = default;
            Microsoft.Office.Interop.Excel.Workbook excelWorkBook = default;
            Microsoft.Office.Interop.Excel.Worksheet excelWorkSheet = default;
            excelApp = new Microsoft.Office.Interop.Excel.Application();
            excelWorkBook = excelApp.Workbooks.Add();
            try
            {
                excelWorkSheet = excelWorkBook.ActiveSheet;
                excelWorkSheet.Name = "BiometricReport";
                // Excel cells are 1-based: headers go in row 1 and grid row p in row p + 2. Six
                // columns and three rows therefore fill A1:F1 and A2:F4.
                int i = 1;
                int j = 1;

                // storing column headers
                for (int k = 0; k < _grid.Columns.Count; k++)
                {
                    excelWorkSheet.Cells[i, j] = _grid.Columns[k].HeaderText;
                    j++;
                }

                i = 2;
                j = 1;
                for (int p = 0; p < _grid.Rows.Count; p++)
                {
                    for (int p2 = 0; p2 < _grid.Columns.Count; p2++)
                    {
                        // Writes each cell's stored value, not its formatted text, so the empty
                        // cells of the total row are written as null.
                        excelWorkSheet.Cells[i, j] = _grid.Rows[p].Cells[p2].Value;
                        j++;
                    }

                    j = 1;
                    i++;
                }

                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "Excel files (*.xlsx)|*.xlsx";
                sfd.FilterIndex = 2;
                // Cancelling the dialog saves nothing and shows no message.
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    excelWorkBook.SaveAs(sfd.FileName, AccessMode: Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange);
                    MessageBox.Show("Выгрузка завершена");
                }

            }
            catch (Exception ex)
            {
                // A failure while writing or saving is shown in a message box instead of being
                // thrown.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Asks Excel to quit in every outcome, whether or not the workbook was saved.
                excelApp.Quit();
                excelWorkBook = null;
                excelApp = null;
            }
        }
    }
}
