/*
 * Builds a topmost window listing every entry in AttendanceCache, one row each with the employee's
 * name, start time and a delete button. All sizes and margins are derived from the primary screen
 * size. The constructor records each row's employee id in _employeeIds under the row index and
 * stores the same index in the delete button's TabIndex, so BtnDelete_Click can find the employee
 * again. Clicking delete stamps DateTo with the current time, then either closes the attendance or
 * creates a final one through IikoApiClient, and updates the caches. Exceptions in both places are
 * logged and swallowed.
 */
using System;
using System.Collections.Generic;
using LormeDor.Biometric.External.ExternalModels;
using LormeDor.iiko.Front.Biometric.Cache;
using LormeDor.iiko.Front.Biometric.Properties;
using LormeDor.iiko.Front.Biometric.WebApiClient;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Media;
using CheckBox = System.Windows.Controls.CheckBox;
using Label = System.Windows.Controls.Label;
using TextBox = System.Windows.Controls.TextBox;

namespace LormeDor.iiko.Front.Biometric.WPF
{
    /// <summary>
    /// Interaction logic for OpenedAttendanceWPF.xaml
    /// </summary>
    public partial class OpenedAttendanceWPF : Window
    {
        /// <summary>
        /// Row index to employee id string; keys match the TabIndex of each row's delete button.
        /// </summary>
        Dictionary<int, string> _employeeIds;

        /// <summary>
        /// Read at field initialisation, before the constructor runs; every size below is a
        /// fraction of these.
        /// </summary>
        int nWidth = (int)SystemParameters.PrimaryScreenWidth;
        int nHieght = (int)SystemParameters.PrimaryScreenHeight;

        public OpenedAttendanceWPF()
        {
            InitializeComponent();
            try
            {
                // On a 1920x1080 screen this gives about 1197.8 x 575.1, so dividing by 1198 and
                // 575 below turns fixed pixel offsets into fractions of the actual window size.
                Width = nWidth / 1.603;
                Height = nHieght / 1.878;

                LabelTitle.Width = nWidth / 1.603;
                LabelTitle.Height = nHieght / 18;
                // Bottom margin is Height*515/575, e.g. 515 when Height is 575, which pins the
                // label to the top strip.
                LabelTitle.Margin = new Thickness(0, 0, 0, Math.Round(Height / 575 * 515));

                btnCancel.Width = nWidth / 10.322;
                btnCancel.Height = nHieght / 15.428;
                // Left offset is 1012/1198 of the width; the top offset puts the button at the
                // bottom edge, shifted by about 3 scaled pixels.
                btnCancel.Margin = new Thickness(Math.Round(Width / 1198 * 1012), Math.Round(Height - btnCancel.Height + Height / 519.9 * 3), 0, Math.Round(Height / 575 * -3));

                stackPanel.Width = nWidth / 1.888;
                stackPanel.Height = nHieght / 15.428;
                stackPanel.Margin = new Thickness(Math.Round((-Width / 1198) * 5), Math.Round(Height - stackPanel.Height + Height / 575 * 3), Math.Round(Width - stackPanel.Width - (-Width / 1198) * 3), Math.Round(Height / 575 * -3));
                
                Topmost = true;
                btnCancel.Content = Properties.Resources.Cancel;
                LabelTitle.Content = Properties.Resources.OpenedAttendanceTitle;

                var attendance = new IikoAttendance();
                // Each item is a tuple: Item1 holds EmployeeId and DateFrom, and Item2 is the flag
                // that BtnDelete_Click uses to choose between closing and creating.
                var attendances = AttendanceCache.Instance.Cache.Items;

                _employeeIds = new Dictionary<int, string>();

                var nameEmployee = new TextBox()
                {
                    Text = Properties.Resources.NameTitle,
                    Background = Brushes.LightGray,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    IsReadOnly = true,
                    FontSize = 18
                };
                stackTitle.Children.Add(nameEmployee);
                stackTitle.Width = nWidth / 1.67;
                stackTitle.Margin = new Thickness(-10, 65, 0, Math.Round(Height / 575 * 435));
                stackTitle.Height = nHieght / 18;

                var datefrom = new TextBox()
                {
                    Text = Properties.Resources.DateTitle,
                    Background = Brushes.LightGray,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    IsReadOnly = true,
                    FontSize = 18
                };
                stackTitle.Children.Add(datefrom);
                
                var closeBtn = new TextBox()
                {
                    Text = Properties.Resources.CloseBtnTitle,
                    Background = Brushes.LightGray,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    IsReadOnly = true,
                    FontSize = 18
                };
                stackTitle.Children.Add(closeBtn);

                // Row counter; it must stay in step with the _employeeIds keys and the buttons'
                // TabIndex values.
                int i = 0;
                foreach (var item in attendances)
                {
                    var userId = item.Item1.EmployeeId;
                    // new Guid throws on a malformed id, which stops the loop, so later rows are
                    // not shown and the error goes to the catch below.
                    var user = PluginContext.Operations.GetUserById(new Guid(userId));

                    _employeeIds.Add(i, userId);

                    var userName = new TextBox()
                    {
                        Text = user.Name,
                        Background = Brushes.White,
                        Height = nHieght / 15,
                        Width = nWidth / 5,
                        HorizontalContentAlignment = HorizontalAlignment.Center,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        IsReadOnly = true,
                        FontSize = 18
                    };
                    stack.Children.Add(userName);
                    stack.Width = nWidth / 1.67;

                    var date = new TextBox()
                    {
                        Text = item.Item1.DateFrom.ToString("G"),
                        Background = Brushes.White,
                        Height = nHieght / 15,
                        Width = nWidth / 5,
                        HorizontalContentAlignment = HorizontalAlignment.Center,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        IsReadOnly = true,
                        FontSize = 18
                    };
                    stack.Children.Add(date);

                    var btnDelete = new Button()
                    {
                        Content = "❌",
                        Background = Brushes.White,
                        Height = nHieght / 15,
                        Width = nWidth / 5,
                        Foreground = Brushes.Red,
                        HorizontalContentAlignment = HorizontalAlignment.Center,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        FontSize = 20,
                        TabIndex = i
                    };
                    i++;
                    btnDelete.Click += BtnDelete_Click;
                    stack.Children.Add(btnDelete);

                }

            }
            catch (Exception e)
            {
                // The window still opens even if building fails, possibly with only some rows.
                PluginContext.Log.Error($"{e}");
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The row's employee id is recovered from the clicked button's TabIndex.
                var button = sender as Button;
                var userId = _employeeIds[button.TabIndex];
                var user = PluginContext.Operations.GetUserById(new Guid(userId));
                var attendance = new IikoAttendance();
                AttendanceCache.Instance.Cache.TryGetById(user.Id, out var attck);
                attendance = attck.Item1;
                // DateTo is set to local time before either branch sends the attendance.
                attendance.DateTo = DateTime.Now;
                PluginContext.Log.Info($"Trying to close attendance for emloyee with id {userId} and index on page {button.TabIndex}...");

                // When Item2 is true, the attendance is closed through the API. The cache entry is
                // removed and the button shows a green check only on success, so a failed close
                // leaves the row clickable again.
                if (attck.Item2)
                {
                    var change = IikoApiClient.Instance.CloseAttendance(attendance, true);
                    PluginContext.Log.Info($"Attendance was changed (closed: {change})");
                    if (change)
                    {
                        AttendanceCache.Instance.Cache.Delete(user.Id);

                        button.Content = "✔";
                        button.Foreground = Brushes.Green;
                    }
                }
                else
                {
                    // When Item2 is false, the entry is removed from the cache whatever the
                    // result, and a failed creation is queued in AttendanceToSendCache with the
                    // DateTo already set. The button is not changed in this branch.
                    var create = IikoApiClient.Instance.CreateAttendanceFinal(attendance, true);
                    PluginContext.Log.Info($"Attendance was created (closed: {create})");
                    AttendanceCache.Instance.Cache.Delete(user.Id);
                    if (!create)
                    {
                        AttendanceToSendCache.Instance.Cache.Add(attck);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures here are logged at Info level and not rethrown, so the window stays
                // open.
                PluginContext.Log.Info($"{ex}");
            }
        }
    }
}
