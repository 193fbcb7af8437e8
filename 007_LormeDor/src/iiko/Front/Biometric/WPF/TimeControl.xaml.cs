/*
 * Opens or closes an employee's attendance record after a biometric scan. The employee is matched
 * by card to a plugin-settings entry and then to a front user, and AttendanceCache, keyed by that
 * user's id, decides the step. With no cached entry a new attendance is opened through
 * IikoApiClient. With an entry whose open succeeded it is closed, and with an entry whose open
 * failed a finished record is created in one call. Failed closes are queued in
 * AttendanceToSendCache, and each outcome is reported to BiometricApiClient as an open, close or
 * invalid event. The constructor runs the whole flow: fingerprint scans show the result in this
 * window with a countdown before it hides, and face scans report only through front messages.
 */
using LormeDor.Biometric.ApiClient.Models;
using LormeDor.Biometric.External.ExternalModels;
using LormeDor.iiko.Front.Biometric.Cache;
using LormeDor.iiko.Front.Biometric.WebApiClient;
using LormeDor.iiko.Front.Biometric.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Security;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace LormeDor.iiko.Front.Biometric.WPF
{
    /// <summary>
    /// Логика взаимодействия для TimeControl.xaml
    /// </summary>
    public partial class TimeControl : Window
    {
        /// <summary>
        /// Host restaurant department, read once when the window is created. It is the fallback
        /// DepartmentId whenever the employee's preferred department can't be resolved.
        /// </summary>
        private Guid _departmentId = PluginContext.Operations.GetHostRestaurant().DepartmentId;
        private string _company = PluginContext.Operations.GetHostRestaurant().CompanyName;
        
        /// <summary>
        /// Both flags start true. Each is cleared while its back-office request runs and set back
        /// to true afterwards. If an exception escapes between the two, the flag stays false, so a
        /// later call on the same window takes the "already" branch instead.
        /// </summary>
        private bool _userControllOpen = true;
        private bool _userControllClose = true;

        /// <summary>
        /// One-shot timer that hides the window after _timeOut seconds. Its Tick handler stops it
        /// on the first tick.
        /// </summary>
        private DispatcherTimer dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Number of seconds taken from settings. It is used both as the hide delay and as the
        /// starting value of the on-screen countdown.
        /// </summary>
        private int _timeOut = LormeDor.iiko.Front.Biometric.Properties.Settings.Default.TimeOutTimeControl;
        private Employee _emplo;
        private CacheData _settings;
        /// <summary>
        /// Ticks once per second to update the NextScan countdown label, and stops itself when
        /// _time reaches zero.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Remaining countdown, counted down by _timer's delegate from _timeOut.
        /// </summary>
        private TimeSpan _time;

        private bool _faceScaner;
        
        /// <summary>
        /// Tags every event sent to BiometricApiClient with the scanner kind, Face or Finger.
        /// </summary>
        private BiometricType _biometricType;


        /// <summary>
        /// open is read only when faceScaner is true, and it must then have a value: open.Value
        /// throws outside any try if it is null. With faceScaner false it is ignored, and the
        /// fingerprint path decides open versus close from the cache alone.
        /// </summary>
        public TimeControl(Employee emplo, CacheData settings, bool faceScaner, bool? open)
        {
            _emplo = emplo;
            _settings = settings;
            _faceScaner = faceScaner;

            _biometricType = faceScaner ? BiometricType.Face : BiometricType.Finger;

            // XAML controls are created only for fingerprint scans. The face path never touches
            // UserName, OpenClose, Time or MainBorder, so it runs without them.
            if (!_faceScaner)
            {
                InitializeComponent();
            }

            if (!faceScaner)
            {
                OpenCloseAttendance();
            }
            else
            {
                
                // The face path takes the caller's open/close intent, while the fingerprint path
                // infers it from whether an attendance is cached.
                OpenCloseAttendanceWithFace(open.Value);
            }
        }

        /// <summary>
        /// Fingerprint flow. Every result, including exceptions caught at the bottom, ends by
        /// arming the hide timer and the countdown. Success paint the border LimeGreen (opened) or
        /// Red (closed). Failure shows CouldnotSendAttendence on white with a lower top margin.
        /// </summary>
        public void OpenCloseAttendance()
        {
            try
            {
                // Matches the scanned employee's card against settings by string comparison of
                // Card. If nothing matches, x is null, the next line throws, and the outer catch
                // reports an invalid event.
                LormeDor.Biometric.ApiClient.Models.Employee x = _settings.Employees.FirstOrDefault(u => u.Card.ToString() == _emplo.Card);
                IUser user = PluginContext.Operations.TryGetUserById(x.ExtId);

                if (user == null)
                {
                    PluginContext.Operations.AddErrorMessage(Properties.Resources.CouldNotFindUser, "Biometric", default(TimeSpan?));
                    PluginContext.Log.Info("[TimeControl] OpenClose: Couldn`t find such user in iiko");
                    return;
                }

                PluginContext.Log.Info($"[TimeControl] OpenClose: Authorized user is {user.Name}");

                UserName.Content = user.Name;
                PluginContext.Operations.AddNotificationMessage(Properties.Resources.AttendanceSend, "Biometric", default(TimeSpan?));

                Tuple<LormeDor.Biometric.External.ExternalModels.IikoAttendance, bool> attendanceTuple;

                // Cache lookup by front user id chooses the branch. A miss means no attendance is
                // running, so a new one is opened. A hit means the next scan closes it.
                if (!AttendanceCache.Instance.Cache.TryGetById(user.Id, out attendanceTuple))
                {
                    PluginContext.Log.Warn("[TimeControl] OpenClose: Attendance not found in cache");

                    LormeDor.Biometric.External.ExternalModels.IikoAttendance attendance = new LormeDor.Biometric.External.ExternalModels.IikoAttendance();

                    // Both lists are fetched from the back office on every open. They are used
                    // only to map the employee's preferred department code to a department id.
                    CorporateItemDtoes corporateItems = IikoApiClient.Instance.GetDepartments();
                    MainXml employeesXml = IikoApiClient.Instance.GetEmployees();

                    var dep = corporateItems.CorporateItemDto;
                    var emp = employeesXml.Employees.Employee;

                    // The back-office employee is matched on the string form of _emplo.ExtId. If
                    // none matches, backOfficeEmployee is null, and reading
                    // PreferredDepartmentCode throws into the outer catch, not the inner
                    // department fallback.
                    var backOfficeEmployee = emp.FirstOrDefault(adsa => adsa.Id == _emplo.ExtId.ToString());

                    // An opened attendance starts with DateFrom equal to DateTo. DateTo is
                    // overwritten with the scan time when it is closed.
                    attendance.DateFrom = DateTime.Now;
                    attendance.DateTo = attendance.DateFrom;
                    attendance.EmployeeId = user.Id.ToString();
                    attendance.Comment = "Opened with Biometric";

                    // A code with no matching department leaves preferredDepartment null. The resulting
                    // exception lands in the catch below, which falls back to the host
                    // restaurant's department.
                    if (backOfficeEmployee.PreferredDepartmentCode != null)
                    {
                        try
                        {
                            var preferredDepartment = dep.FirstOrDefault(adsa => adsa.Code.ToString() == backOfficeEmployee.PreferredDepartmentCode);
                            attendance.DepartmentId = preferredDepartment.Id;
                        }
                        catch (Exception)
                        {
                            attendance.DepartmentId = this._departmentId.ToString();
                            PluginContext.Log.Error("[TimeControl] OpenCloseWithFace: Filed to get default department, using current department...");
                        }
                    }
                    else
                    {
                        attendance.DepartmentId = this._departmentId.ToString();
                        PluginContext.Log.Info("[TimeControl] OpenCloseWithFace: No default department specified");
                    }

                    PluginContext.Log.Info($"[TimeControl] OpenCloseWithFace: Depatment for attendance = {attendance.DepartmentId} ");

                    if (_userControllOpen)
                    {
                        // Cleared for the duration of the OpenAttendance call and restored after
                        // the cache update below.
                        _userControllOpen = false;
                        LormeDor.Biometric.External.ExternalModels.IikoAttendance newAttendance;

                        // The result of the open request is cached whether it succeeded or not:
                        // newAttendance together with the success flag. The next scan therefore
                        // always takes the cached branch, and the flag picks close versus final
                        // create.
                        bool open = IikoApiClient.Instance.OpenAttendance(attendance, out newAttendance);

                        if (open)
                        {
                            PluginContext.Log.Info($"[TimeControl] OpenClose: Attendance opened for user {user.Name}");

                            OpenClose.Text = Properties.Resources.AttendanceOpen;

                            Time.Content = attendance.DateFrom.ToString("yyyy-MM-dd HH:mm");
                            MainBorder.Background = new SolidColorBrush(Colors.LimeGreen);

                            // The hide timer fires once, after _timeOut seconds; for example 5
                            // seconds gives an Interval of 00:00:05. The handler is attached here,
                            // in the branch that was taken, so each path subscribes it once.
                            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                            dispatcherTimer.Interval = new TimeSpan(0, 0, _timeOut);
                            dispatcherTimer.Start();

                            // Countdown trace with _timeOut = 5: the ticks show 05, 04, 03, 02, 01
                            // and then 00, where the timer stops. Because format "ss" shows only
                            // the seconds part, a value of 75 would first display as 15.
                            _time = TimeSpan.FromSeconds(_timeOut);

                            _timer = new DispatcherTimer(TimeSpan.FromSeconds(1),
                                DispatcherPriority.Normal,
                                delegate
                                {
                                    NextScan.Content = $"{Properties.Resources.Scan} {_time.ToString("ss")}";
                                    // Stop is checked before the decrement, so "00" is shown once.
                                    // _time then drops to -1 second, but no further tick formats
                                    // it.
                                    if (_time == TimeSpan.Zero) _timer.Stop();
                                    _time = _time.Add(TimeSpan.FromSeconds(-1));
                                }, Application.Current.Dispatcher);

                            _timer.Start();

                            // Event ids use _emplo.Id, while the attendance itself uses the front
                            // user's id.
                            BiometricApiClient.Instance
                                .SendEvent(_emplo.Id, BiometricEventType.TimeControlOpen, _biometricType);
                        }
                        else
                        {
                            PluginContext.Log.Error($"[TimeControl] OpenClose: Attendance was not opened for user {user.Name}");

                            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                            dispatcherTimer.Interval = new TimeSpan(0, 0, _timeOut);
                            dispatcherTimer.Start();

                            _time = TimeSpan.FromSeconds(_timeOut);

                            _timer = new DispatcherTimer(TimeSpan.FromSeconds(1),
                                DispatcherPriority.Normal,
                                delegate
                                {
                                    NextScan.Content = $"{Properties.Resources.Scan} {_time.ToString("ss")}";
                                    if (_time == TimeSpan.Zero) _timer.Stop();
                                    _time = _time.Add(TimeSpan.FromSeconds(-1));
                                }, Application.Current.Dispatcher);

                            _timer.Start();

                            OpenClose.Text = Properties.Resources.CouldnotSendAttendence;
                            MainBorder.Background = new SolidColorBrush(Colors.White);
                            OpenClose.Margin = new Thickness(10, 84, 10, 45);
                            // The window is hidden at once on failure. The hide timer started
                            // above still fires later, calling Hide again and stopping itself.
                            this.Hide();

                            BiometricApiClient.Instance
                                .SendEvent(_emplo.Id, BiometricEventType.TimeControlInvalid, _biometricType);
                        }

                        // The cache entry is written only after both outcome branches, so it
                        // exists whether or not the open succeeded. Its bool drives the next scan.
                        AttendanceCache.Instance.Cache.AddOrUpdate(user.Id, new Tuple<LormeDor.Biometric.External.ExternalModels.IikoAttendance, bool>(newAttendance, open));
                        PluginContext.Log.Info($"[TimeControl] OpenClose: Attendance pushed to cache");

                        this._userControllOpen = true;
                    }
                    else
                    {
                        // Reached only while _userControllOpen is false; nothing is sent to the
                        // back office or cached.
                        BiometricApiClient.Instance
                            .SendEvent(_emplo.Id, BiometricEventType.TimeControlInvalid, _biometricType);

                        PluginContext.Log.Info($"[TimeControl] OpenClose: Attendance alredy closed");
                    }
                }
                else
                {
                    PluginContext.Log.Error($"[TimeControl] OpenClose: Attendance was found in cache");

                    // Closing reuses the cached attendance, stamps DateTo with the scan time, and
                    // changes Comment before sending it.
                    LormeDor.Biometric.External.ExternalModels.IikoAttendance attendance = attendanceTuple.Item1;
                    attendance.DateTo = DateTime.Now;
                    attendance.Comment = "Closed with Biometric";

                    // Item2 records whether the earlier open request succeeded. When true, the
                    // back office already has an open record to close. When false, the else branch
                    // creates a finished record in one call.
                    if (attendanceTuple.Item2)
                    {
                        if (_userControllClose)
                        {
                            this._userControllClose = false;
                            bool close = IikoApiClient.Instance.CloseAttendance(attendance, true);

                            // The cache entry is removed before the result is checked, so a failed
                            // close does not block the next scan. That scan starts a new open, and
                            // the failed tuple is queued in AttendanceToSendCache below.
                            AttendanceCache.Instance.Cache.Delete(user.Id);

                            if (close)
                            {
                                PluginContext.Log.Info($"[TimeControl] OpenClose: Attendance was closed for user {user.Name}");

                                OpenClose.Text = Properties.Resources.AttendanceClose;
                                Time.Content = attendance.DateTo.ToString("yyyy-MM-dd HH:mm");
                                MainBorder.Background = new SolidColorBrush(Colors.Red);

                                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                                dispatcherTimer.Interval = new TimeSpan(0, 0, _timeOut);
                                dispatcherTimer.Start();

                                _time = TimeSpan.FromSeconds(_timeOut);

                                _timer = new DispatcherTimer(TimeSpan.FromSeconds(1),
                                    DispatcherPriority.Normal,
                                    delegate
                                    {
                                        NextScan.Content = $"{Properties.Resources.Scan} {_time.ToString("ss")}";
                                        if (_time == TimeSpan.Zero) _timer.Stop();
                                        _time = _time.Add(TimeSpan.FromSeconds(-1));
                                    }, Application.Current.Dispatcher);

                                _timer.Start();

                                BiometricApiClient.Instance
                                    .SendEvent(_emplo.Id, BiometricEventType.TimeControlClose, _biometricType);
                            }
                            else
                            {
                                PluginContext.Log.Error($"[TimeControl] OpenClose: Attendance was not closed for user {user.Name}");

                                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                                dispatcherTimer.Interval = new TimeSpan(0, 0, _timeOut);
                                dispatcherTimer.Start();

                                _time = TimeSpan.FromSeconds(_timeOut);

                                _timer = new DispatcherTimer(TimeSpan.FromSeconds(1),
                                    DispatcherPriority.Normal,
                                    delegate
                                    {
                                        NextScan.Content = $"{Properties.Resources.Scan} {_time.ToString("ss")}";
                                        if (_time == TimeSpan.Zero) _timer.Stop();
                                        _time = _time.Add(TimeSpan.FromSeconds(-1));
                                    }, Application.Current.Dispatcher);

                                _timer.Start();

                                // Queues the tuple whose attendance now has the closing DateTo and
                                // comment.
                                AttendanceToSendCache.Instance.Cache.Add(attendanceTuple);
                                PluginContext.Log.Info($"[TimeControl] OpenClose: Attendance pushed to cache");

                                OpenClose.Text = Properties.Resources.CouldnotSendAttendence;
                                MainBorder.Background = new SolidColorBrush(Colors.White);
                                OpenClose.Margin = new Thickness(10, 84, 10, 45);
                                this.Hide();

                                BiometricApiClient.Instance
                                    .SendEvent(_emplo.Id, BiometricEventType.TimeControlInvalid, _biometricType);
                            }
                            // Restored after either outcome, so the next close request can run.
                            this._userControllClose = true;
                        }
                        else
                        {
                            PluginContext.Log.Info($"[TimeControl] OpenClose: Attendance alredy closed");
                            BiometricApiClient.Instance
                                .SendEvent(_emplo.Id, BiometricEventType.TimeControlInvalid, _biometricType);
                        }
                    }
                    else
                    {
                        // Reached when the earlier open request failed. The cached attendance, now
                        // with DateTo set, is sent as a finished record. openAttendance plays no
                        // part here.
                        bool finalCreated = IikoApiClient.Instance.CreateAttendanceFinal(attendance, true);

                        if (finalCreated)
                        {
                            PluginContext.Log.Info($"[TimeControl] OpenClose: Attendance was finaly created (closed) for user {user.Name}");
                            // Removed from the cache only on success. On failure the entry stays
                            // with Item2 false, so the next scan takes this branch again, while
                            // the tuple is also queued in AttendanceToSendCache.
                            AttendanceCache.Instance.Cache.Delete(user.Id);

                            BiometricApiClient.Instance
                                .SendEvent(_emplo.Id, BiometricEventType.TimeControlClose, _biometricType);
                        }
                        else
                        {
                            PluginContext.Log.Info($"[TimeControl] OpenClose: Attendance was not finaly created (closed) for user {user.Name}");
                            AttendanceToSendCache.Instance.Cache.Add(attendanceTuple);

                            BiometricApiClient.Instance
                                .SendEvent(_emplo.Id, BiometricEventType.TimeControlInvalid, _biometricType);
                        }

                        // Unlike the other branches, both outcomes share one timer setup here, and
                        // the display is chosen afterwards from finalCreated.
                        dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                        dispatcherTimer.Interval = new TimeSpan(0, 0, _timeOut);
                        dispatcherTimer.Start();

                        _time = TimeSpan.FromSeconds(_timeOut);

                        _timer = new DispatcherTimer(TimeSpan.FromSeconds(1),
                            DispatcherPriority.Normal,
                            delegate
                            {
                                NextScan.Content = $"{Properties.Resources.Scan} {_time.ToString("ss")}";
                                if (_time == TimeSpan.Zero) _timer.Stop();
                                _time = _time.Add(TimeSpan.FromSeconds(-1));
                            }, Application.Current.Dispatcher);

                        _timer.Start();

                        if (finalCreated)
                        {
                            OpenClose.Text = Properties.Resources.AttendanceClose;
                            Time.Content = attendance.DateTo.ToString("yyyy-MM-dd HH:mm");
                            MainBorder.Background = new SolidColorBrush(Colors.Red);
                        }
                        else
                        {
                            OpenClose.Text = Properties.Resources.CouldnotSendAttendence;
                            MainBorder.Background = new SolidColorBrush(Colors.White);
                            OpenClose.Margin = new Thickness(10, 84, 10, 45);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception thrown in the method ends here, including a missing settings
                // entry, a missing back-office employee and API failures. An invalid event is
                // sent, and the window shows the failure screen before being hidden.
                PluginContext.Log.Error($"[TimeControl] OpenClose error: {ex}");

                BiometricApiClient.Instance
                    .SendEvent(_emplo.Id, BiometricEventType.TimeControlInvalid, _biometricType);

                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                dispatcherTimer.Interval = new TimeSpan(0, 0, _timeOut);
                dispatcherTimer.Start();

                _time = TimeSpan.FromSeconds(_timeOut);

                _timer = new DispatcherTimer(TimeSpan.FromSeconds(1),
                    DispatcherPriority.Normal,
                    delegate
                    {
                        NextScan.Content = $"{Properties.Resources.Scan} {_time.ToString("ss")}";
                        if (_time == TimeSpan.Zero) _timer.Stop();
                        _time = _time.Add(TimeSpan.FromSeconds(-1));
                    }, Application.Current.Dispatcher);

                _timer.Start();

                OpenClose.Text = Properties.Resources.CouldnotSendAttendence;
                OpenClose.Margin = new Thickness(10, 84, 10, 45);
                MainBorder.Background = new SolidColorBrush(Colors.White);
                // The text and colours are set before Hide, so they are what the window shows if
                // it is displayed again.
                this.Hide();
            }
        }

        /// <summary>
        /// Face flow with the same cache decisions as OpenCloseAttendance, but without window or
        /// timers. Results go out as front notification, warning or error messages that carry the
        /// user's name, plus the BiometricApiClient event. openAttendance must match the cached
        /// state, or the request is refused with a warning.
        /// </summary>
        public void OpenCloseAttendanceWithFace(bool openAttendance)
        {
            try
            {
                // Same card lookup as the fingerprint path. A missing match throws into the catch
                // at the bottom.
                LormeDor.Biometric.ApiClient.Models.Employee x = _settings.Employees.FirstOrDefault(u => u.Card.ToString() == _emplo.Card);
                IUser user = PluginContext.Operations.TryGetUserById(x.ExtId);

                if (user == null)
                {
                    PluginContext.Operations.AddErrorMessage(Properties.Resources.CouldNotFindUser, "Biometric", default(TimeSpan?));
                    PluginContext.Log.Error("[TimeControl] OpenCloseWithFace: Couldn`t find such user in iiko");
                    return;
                }

                PluginContext.Log.Info($"[TimeControl] OpenCloseWithFace: Authorized user is {user.Name}");
                PluginContext.Operations.AddNotificationMessage(Properties.Resources.AttendanceSend, "Biometric", default(TimeSpan?));

                Tuple<LormeDor.Biometric.External.ExternalModels.IikoAttendance, bool> attendanceTuple;

                // Decision table: with no entry, open=true opens and open=false warns. With an
                // entry whose open succeeded, open=false closes and open=true warns. With an entry
                // whose open failed, a finished record is created whatever open says.
                if (!AttendanceCache.Instance.Cache.TryGetById(user.Id, out attendanceTuple))
                {
                    PluginContext.Log.Warn($"[TimeControl] OpenCloseWithFace: Attendance not found in cache");

                    LormeDor.Biometric.External.ExternalModels.IikoAttendance attendance = new LormeDor.Biometric.External.ExternalModels.IikoAttendance();

                    CorporateItemDtoes corporateItems = IikoApiClient.Instance.GetDepartments();
                    MainXml employeesXml = IikoApiClient.Instance.GetEmployees();


                    var dep = corporateItems.CorporateItemDto;
                    var emp = employeesXml.Employees.Employee;

                    // If no back-office employee matches ExtId, the next condition throws into the
                    // outer catch.
                    var backOfficeEmployee = emp.FirstOrDefault(adsa => adsa.Id == _emplo.ExtId.ToString());

                  

                    attendance.DateFrom = DateTime.Now;
                    attendance.DateTo = attendance.DateFrom;
                    attendance.EmployeeId = user.Id.ToString();
                    attendance.Comment = "Opened with Biometric";

                    // A code that matches no department leaves preferredDepartment null. The null
                    // access is caught by the inner catch, which falls back to the host
                    // restaurant's department.
                    if (backOfficeEmployee.PreferredDepartmentCode != null)
                    {
                        try
                        {
                            var preferredDepartment = dep.FirstOrDefault(adsa => adsa.Code.ToString() == backOfficeEmployee.PreferredDepartmentCode);
                            attendance.DepartmentId = preferredDepartment.Id;
                        }
                        catch (Exception)
                        {
                            attendance.DepartmentId = this._departmentId.ToString();
                            PluginContext.Log.Warn("[TimeControl] OpenCloseWithFace: Filed to get employee default depatment, using current department...");
                        }
                    }
                    else
                    {
                        attendance.DepartmentId = this._departmentId.ToString();
                        PluginContext.Log.Info("[TimeControl] OpenCloseWithFace: No default department specified");
                    }

                    PluginContext.Log.Info($"[TimeControl] OpenCloseWithFace: Department for attendance = {attendance.DepartmentId} ");

                    // The caller asked to close, but no cached attendance exists. The user is
                    // warned with AttendanceAlreadyClose and a TimeControlInvalid event is sent, and nothing
                    // is sent to the back office.
                    if (_userControllOpen && openAttendance)
                    {
                        this._userControllOpen = false;
                        LormeDor.Biometric.External.ExternalModels.IikoAttendance newAttendance;

                        // As in the fingerprint path, both success and failure are cached with
                        // their flag. A failed open therefore leads the next close request to
                        // CreateAttendanceFinal.
                        bool open = IikoApiClient.Instance.OpenAttendance(attendance, out newAttendance);

                        if (open)
                        {
                            PluginContext.Operations.AddNotificationMessage($"{Properties.Resources.AttendanceOpen} {user.Name}", "Biometric", default(TimeSpan?));
                            PluginContext.Log.Info($"[TimeControl] OpenCloseWithFace: Attendance opened for user {user.Name}");

                            BiometricApiClient.Instance
                                .SendEvent(_emplo.Id, BiometricEventType.TimeControlOpen, _biometricType);
                        }
                        else
                        {
                            PluginContext.Operations.AddErrorMessage($"{Properties.Resources.CouldnotSendAttendence} {user.Name}", "Biometric", default(TimeSpan?));
                            PluginContext.Log.Error($"[TimeControl] OpenCloseWithFace: Attendance was not opened for user {user.Name}");

                            BiometricApiClient.Instance
                                .SendEvent(_emplo.Id, BiometricEventType.TimeControlInvalid, _biometricType);
                        }

                        AttendanceCache.Instance.Cache.AddOrUpdate(user.Id, new Tuple<LormeDor.Biometric.External.ExternalModels.IikoAttendance, bool>(newAttendance, open));

                        PluginContext.Log.Info($"[TimeControl] OpenCloseWithFace: Attendance pushed to cache");

                        this._userControllOpen = true;
                    }
                    else
                    {
                        PluginContext.Operations.AddWarningMessage($"{Properties.Resources.AttendanceAlreadyClose} {user.Name}", "Biometric", default(TimeSpan?));
                        PluginContext.Log.Info($"[TimeControl] OpenCloseWithFace: Attendance alredy closed");

                        BiometricApiClient.Instance
                            .SendEvent(_emplo.Id, BiometricEventType.TimeControlInvalid, _biometricType);
                    }
                }
                else
                {
                    PluginContext.Log.Info($"[TimeControl] OpenCloseWithFace: Attendance was found in cache");

                    // The cached attendance is stamped with the current time and the closing
                    // comment before either close route sends it.
                    LormeDor.Biometric.External.ExternalModels.IikoAttendance attendance = attendanceTuple.Item1;
                    attendance.DateTo = DateTime.Now;
                    attendance.Comment = "Closed with Biometric";

                    if (attendanceTuple.Item2)
                    {
                        // An open attendance exists but the caller asked to open again. The user
                        // gets AttendanceAlreadyOpen and a TimeControlInvalid event.
                        if (_userControllClose && !openAttendance)
                        {
                            this._userControllClose = false;
                            // Unlike the fingerprint path, the cache entry is deleted after the
                            // result is known rather than before. In both outcomes it is gone once
                            // this block ends.
                            bool close = IikoApiClient.Instance.CloseAttendance(attendance, true);

                            if (close)
                            {
                                PluginContext.Operations.AddNotificationMessage($"{Properties.Resources.AttendanceClose} {user.Name}", "Biometric", default(TimeSpan?));
                                PluginContext.Log.Info($"[TimeControl] OpenCloseWithFace: Attendance was closed for user {user.Name}");

                                BiometricApiClient.Instance
                                    .SendEvent(_emplo.Id, BiometricEventType.TimeControlClose, _biometricType);
                            }
                            else
                            {
                                PluginContext.Operations.AddErrorMessage($"{Properties.Resources.CouldnotSendAttendence} {user.Name}", "Biometric", default(TimeSpan?));
                                PluginContext.Log.Error($"[TimeControl] OpenCloseWithFace: Attendance was not closed for user {user.Name}");
                                // A failed close is queued for later sending, and the cache entry
                                // is still deleted below.
                                AttendanceToSendCache.Instance.Cache.Add(attendanceTuple);

                                BiometricApiClient.Instance
                                    .SendEvent(_emplo.Id, BiometricEventType.TimeControlInvalid, _biometricType);
                            }

                            AttendanceCache.Instance.Cache.Delete(user.Id);
                            PluginContext.Log.Info($"[TimeControl] OpenCloseWithFace: Attendance deleted from cache");
                            this._userControllClose = true;
                        }
                        else
                        {
                            PluginContext.Operations.AddWarningMessage($"{Properties.Resources.AttendanceAlreadyOpen} {user.Name}", "Biometric", default(TimeSpan?));
                            PluginContext.Log.Info($"[TimeControl] OpenCloseWithFace: Attendance alredy closed for user {user.Name}");

                            BiometricApiClient.Instance
                                .SendEvent(_emplo.Id, BiometricEventType.TimeControlInvalid, _biometricType);
                        }
                    }
                    else
                    {
                        // Called for an entry whose open failed, whether the caller asked to open
                        // or close.
                        bool finalCreated = IikoApiClient.Instance.CreateAttendanceFinal(attendance, true);

                        if (finalCreated)
                        {
                            PluginContext.Log.Info($"[TimeControl] OpenCloseWithFace: Attendance was finaly created (closed) for user {user.Name}");
                            AttendanceCache.Instance.Cache.Delete(user.Id);

                            BiometricApiClient.Instance
                                .SendEvent(_emplo.Id, BiometricEventType.TimeControlClose, _biometricType);
                        }
                        else
                        {
                            PluginContext.Log.Info($"[TimeControl] OpenCloseWithFace: Attendance was not finaly created (closed) for user {user.Name}");
                            // On failure the cache entry is kept, so a later scan of this user
                            // retries CreateAttendanceFinal, and the tuple is also queued.
                            AttendanceToSendCache.Instance.Cache.Add(attendanceTuple);

                            PluginContext.Operations.AddErrorMessage($"{Properties.Resources.CouldnotSendAttendence} {user.Name}", "Biometric", default(TimeSpan?));

                            BiometricApiClient.Instance
                                .SendEvent(_emplo.Id, BiometricEventType.TimeControlInvalid, _biometricType);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"[TimeControl] OpenCloseWithFace error: {ex}");
                // The null-coalescing guard passes an empty string if the resource lookup returns
                // null.
                PluginContext.Operations.AddErrorMessage($"{Properties.Resources.CouldnotSendAttendence ?? ""}", "Biometric", default(TimeSpan?));

                BiometricApiClient.Instance
                  .SendEvent(_emplo.Id, BiometricEventType.TimeControlInvalid, _biometricType);
            }
        }

        /// <summary>
        /// Both the success and failure screens close here after _timeOut seconds. Stopping the
        /// timer makes the hide happen once.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            this.Hide();
            dispatcherTimer.Stop();
        }
    }
}
