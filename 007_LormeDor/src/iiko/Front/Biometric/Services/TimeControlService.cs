/*
 * Opens and closes employee work attendances from biometric scans. OnCardRolled resolves the iiko
 * user, applies per-role mode rules and decides whether the scan is an arrival or a departure.
 * OpenOrCloseAttendance then builds the request with PrepareAttendance and sends it through
 * IikoApiClient. ProcessAttendanceRequestResult keeps the shared AttendanceCache, keyed by iiko
 * user id, as the record of who currently has an open attendance, and notifies staff. Each handled
 * scan also reports a biometric event.
 */
using System;
using LormeDor.Biometric.ApiClient.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using System.Linq;
using LormeDor.Biometric.External.ExternalModels;
using LormeDor.iiko.Front.Biometric.Cache;
using LormeDor.iiko.Front.Biometric.Properties;
using LormeDor.iiko.Front.Biometric.Settings;
using LormeDor.iiko.Front.Biometric.WebApiClient;
using LormeDor.iiko.Front.Biometric.FaceScanner;

namespace LormeDor.iiko.Front.Biometric.Services
{
	public class TimeControlService : IDisposable
	{
		/// <summary>
		/// Fixed at construction and used only as the device label in SendEvent; the open/close
		/// decision uses each scan's own biometricType argument instead.
		/// </summary>
		private BiometricType _biometricType;

		// Защита от множественного открытия смен
		private bool _alredyInUse;

		public TimeControlService()
		{
			_alredyInUse = false;

			_biometricType = (Properties.Settings.Default.FaceScannerTimeControl || Properties.Settings.Default.FaceScannerMain) ? BiometricType.FaceScanner : BiometricType.Finger;

			PluginContext.Log.Info($"[TimeControlService] Started with biometric type {_biometricType}");
		}

		public void OnCardRolled(Employee employee, BiometricType biometricType)
		{
			if ((Properties.Settings.Default.TimeControl || Properties.Settings.Default.FaceScannerTimeControl) || Properties.Settings.Default.MultiСontrol)
			{
				try
				{
					// Drops a scan that arrives while an earlier one is still between the flag
					// being set below and its reset after the catch.
					if (_alredyInUse)
					{
						PluginContext.Log.Warn("[TimeControlService:OnCardRolled] Alredy in use!");
						return;
					}

					// employee.ExtId is passed as the iiko user id, and from here on user.Id is
					// the cache key.
					var user = PluginContext.Operations.TryGetUserById(employee.ExtId);

					if (user == null)
					{
						PluginContext.Operations.AddErrorMessage(Resources.CouldNotFindUser, "Biometric", null);
						PluginContext.Log.Info("[TimeControlService:OnCardRolled] Couldn`t find such employeFromRms in iiko");
						return;
					}
					
					if (Properties.Settings.Default.MultiСontrol)
					{
						var userRoles = PluginContext.Operations.GetUserRoles(user);
						// Roles are checked in order and the first role with a mode decides: Main
						// aborts and TimeControl proceeds. ACS is skipped. A role with no entry
						// leaves userMod null and is passed over, so an employee whose roles have
						// no mode still proceeds.
						foreach (var item in userRoles)
						{
							if (item.Name == "ACS")
							{
								continue;
							}
							SettingsLoaderMods.ModsForPositions.TryGetValue(item.Name, out string userMod);
							if (userMod == "Main")
							{
								PluginContext.Log.Info("[TimeControlService:OnCardRolled] It is not possible to use TimeControl, the Main mode is set for the employee " + user.Name);
								return;
							}
							else if (userMod == "TimeControl")
							{
								PluginContext.Log.Info("[TimeControlService:OnCardRolled] TimeControl mode is set for the employee " + user.Name);
								break;
							}
                        }
                    }

					// Set only after the early returns above, so those exits never leave the flag
					// stuck; it is cleared after the try/catch whether processing succeeded or
					// threw.
					_alredyInUse = true;

					var needToOpenAttendance = false;
					var isAttendanceInCache = AttendanceCache.Instance.Cache.Contains(user.Id);

					if(biometricType == BiometricType.FaceScanner)
					{
						// The face scanner itself reports arrival or departure, so its answer can
						// disagree with the cache and reach the two invalid branches.
						needToOpenAttendance = ScannerWorker.Instance.GetAcsEventFromScanner(employee);
					}

					// Проверка по кэшу

					if (biometricType == BiometricType.Finger)
					{
						// Fingerprint scans toggle on cache presence. Any other type leaves
						// needToOpenAttendance false, which is handled as a close.
						needToOpenAttendance = !isAttendanceInCache;
					}
					
					OpenOrCloseAttendance(needToOpenAttendance, isAttendanceInCache, employee);
				}
				catch (Exception ex)
				{
					PluginContext.Log.Error($"[TimeControlService:OnCardRolled] Error: {ex}");

					SentryProvider.Capture(ex);
				}

				_alredyInUse = false;
			}
		}

		/// <summary>
		/// Maps the two flags to one action: (true,false) opens, (false,true) closes, (true,true)
		/// reports already opened, (false,false) reports already closed. Example: the first
		/// fingerprint scan for an uncached employee gives (true,false) and opens; the next scan
		/// gives (false,true) and closes.
		/// </summary>
		private void OpenOrCloseAttendance(bool isNeedToOpenAttendance, bool isAttendanceInCache, Employee employee)
		{
			PluginContext.Operations.AddNotificationMessage(Resources.AttendanceSend, "Biometric", TimeSpan.FromSeconds(5));

			var employeFromRms = PluginContext.Operations.TryGetUserById(employee.ExtId);

			IikoAttendance preparedAttendance;

			Tuple<IikoAttendance, bool> attendanceFromCache;
			// On a miss the tuple stays null; it is used only in the close branch, which requires
			// isAttendanceInCache.
			AttendanceCache.Instance.Cache.TryGetById(employeFromRms.Id, out attendanceFromCache);

			bool operationResult = false;

			// The two reporting branches change neither this nor operationResult, so they send
			// TimeControlInvalid.
			var biometricEventType = BiometricEventType.TimeControlInvalid;

			try
			{
				// На вход пришел тот, кого нет в кеше дополнительных запросов не нужно
				if (isNeedToOpenAttendance && !isAttendanceInCache)
				{
					biometricEventType = BiometricEventType.TimeControlOpen;

					preparedAttendance = PrepareAttendance(isNeedToOpenAttendance, employee);

					// Отправка запроса на сервер для открытия смены
					operationResult = IikoApiClient.Instance.OpenAttendance(preparedAttendance, out IikoAttendance newAttendance);

					ProcessAttendanceRequestResult(operationResult, isOpenAction: true, employeFromRms, newAttendance);
				}
				// Тот кого есть в кеше пришел снова отправляем запрос для закрытия смены
				else if (!isNeedToOpenAttendance & isAttendanceInCache)
				{
					biometricEventType = BiometricEventType.TimeControlClose;

					preparedAttendance = PrepareAttendance(isNeedToOpenAttendance, employee, attendanceToClose: attendanceFromCache.Item1);

					// Item2 is the success flag cached with the attendance. When it is false, the
					// close goes through CreateAttendanceFinal instead of CloseAttendance.
					if (attendanceFromCache.Item2)
					{
						operationResult = IikoApiClient.Instance.CloseAttendance(preparedAttendance, checkCache: true);

						ProcessAttendanceRequestResult(operationResult, isOpenAction: false, employeFromRms, preparedAttendance);
					}
					else
					{
						operationResult = IikoApiClient.Instance.CreateAttendanceFinal(preparedAttendance, checkCache: true);

						ProcessAttendanceRequestResult(operationResult, isOpenAction: false, employeFromRms, preparedAttendance);
					}
				}
				// Invalid event
				else if (isNeedToOpenAttendance & isAttendanceInCache)
				{
					PluginContext.Log.Error("[TimeControlService:OpenOrCloseAttendance] Attendance for employee " + employeFromRms.Name + " alredy opened!");

					NotificationService.Instance.TimeControlNotification(AttendanceRequestStatus.AlredyOpened, employeFromRms.Name, string.Empty);
				}
				// Invalid event
				else if (!isNeedToOpenAttendance && !isAttendanceInCache)
				{
					PluginContext.Log.Error("[TimeControlService:OpenOrCloseAttendance] Attendance for employee " + employeFromRms.Name + " alredy closed!");

					NotificationService.Instance.TimeControlNotification(AttendanceRequestStatus.AlredyClosed, employeFromRms.Name, string.Empty);
				}

				// A failed request turns the open or close event into TimeControlInvalid.
				biometricEventType = operationResult ? biometricEventType : BiometricEventType.TimeControlInvalid;

				BiometricApiClient.Instance.SendEvent(employee.Id, biometricEventType, _biometricType);
			}
			catch (Exception ex)
			{
				BiometricApiClient.Instance.SendEvent(employee.Id, BiometricEventType.TimeControlInvalid, _biometricType);

				PluginContext.Log.Error($"[TimeControlService:OpenOrCloseAttendance] Error: {ex}");

				SentryProvider.Capture(ex);

				NotificationService.Instance.TimeControlNotification(AttendanceRequestStatus.UnknownError, employeFromRms.Name, string.Empty);
			}
		}

		/// <summary>
		/// Opening sets DateFrom and DateTo both to now, so a 09:00 scan sends 09:00–09:00. Closing
		/// takes the id and DateFrom from the cached attendance and sets DateTo to now, so a 17:30
		/// scan sends 09:00–17:30. With no cached attendance, no id is set and DateFrom equals
		/// DateTo.
		/// </summary>
		private IikoAttendance PrepareAttendance(bool isOpening, Employee employee, IikoAttendance attendanceToClose = null)
		{
			var preparedAttendance = new IikoAttendance();

			preparedAttendance.EmployeeId = employee.ExtId.ToString();

			preparedAttendance.Comment = isOpening ? "Opened with Biometric" : "Closed with Biometric";

			preparedAttendance.DepartmentId = GetDepartmentIdForAttendance(employee);

			if (isOpening)
			{
				preparedAttendance.DateFrom = DateTime.Now;

				preparedAttendance.DateTo = preparedAttendance.DateFrom;
			}
			else
			{
				if (attendanceToClose != null)
					preparedAttendance.Id = attendanceToClose.Id;

				preparedAttendance.DateTo = DateTime.Now;

				preparedAttendance.DateFrom = attendanceToClose == null ? preparedAttendance.DateTo : attendanceToClose.DateFrom;
			}

			return preparedAttendance;
		}

		/// <summary>
		/// Fetches the department and employee lists on every call and returns the id of the
		/// department whose code equals the employee's preferred department code. Any exception,
		/// including the null result at .Id when no department has that code, falls back to the
		/// host restaurant's department id.
		/// </summary>
		private string GetDepartmentIdForAttendance(Employee employee)
		{
			var currentHostRestaurantDepId = PluginContext.Operations.GetHostRestaurant().DepartmentId.ToString();

			var defaultDepId = currentHostRestaurantDepId;

			try
			{
				var departmentsFromRms = IikoApiClient.Instance.GetDepartments();

				var employeeInfo = IikoApiClient.Instance.GetEmployees();

				var employeFromRms = employeeInfo.Employees.Employee.FirstOrDefault(emp => emp.Id == employee.ExtId.ToString());

				if (employeFromRms != null && employeFromRms.PreferredDepartmentCode != null)
				{
					var employeeDepartmentName = departmentsFromRms.CorporateItemDto.FirstOrDefault(dep => dep.Code.ToString() == employeFromRms.PreferredDepartmentCode);

					defaultDepId = employeeDepartmentName.Id;

					PluginContext.Log.Info("[TimeControlService:GetDepartmentIdForAttendance] Default department id collected: " + defaultDepId);
				}
				else
				{
					defaultDepId = currentHostRestaurantDepId;

					PluginContext.Log.Info("[TimeControlService:GetDepartmentIdForAttendance] No default department specified, using current department...");
				}
			}
			catch (Exception)
			{
				defaultDepId = currentHostRestaurantDepId;

				PluginContext.Log.Warn("[TimeControlService:GetDepartmentIdForAttendance] Filed to get employee default depatment, using current department...");
			}

			return defaultDepId;
		}

		/// <summary>
		/// Only a successful open adds to the cache and only a successful close removes from it, so
		/// a failed request leaves the cache unchanged and the next fingerprint scan retries the
		/// same action.
		/// </summary>
		private void ProcessAttendanceRequestResult(bool result, bool isOpenAction, IUser user, IikoAttendance attendance)
		{
			try
			{
				if (isOpenAction & result)
				{
					PluginContext.Log.Info("[TimeControlService:ProcessAttendanceRequestResult] Attendance was opened for employee " + user.Name);

					// Caches the server-returned attendance, whose id and DateFrom a later close
					// reuses through PrepareAttendance.
					AttendanceCache.Instance.Cache.AddOrUpdate(user.Id, new Tuple<IikoAttendance, bool>(attendance, result));

					PluginContext.Log.Info("[TimeControlService:ProcessAttendanceRequestResult] Attendance added in cache");

					NotificationService.Instance.TimeControlNotification(AttendanceRequestStatus.Opened, user.Name, attendance.DateFrom.ToString());
				}
				else if (isOpenAction && !result)
				{
					PluginContext.Log.Error("[TimeControlService:ProcessAttendanceRequestResult] Attendance was not opened for user " + user.Name);

					NotificationService.Instance.TimeControlNotification(AttendanceRequestStatus.NotOpened, user.Name, attendance.DateFrom.ToString());
				}
				else if (!isOpenAction & result)
				{
					PluginContext.Log.Info("[TimeControlService:ProcessAttendanceRequestResult] Attendance was closed for employee " + user.Name);

					AttendanceCache.Instance.Cache.Delete(user.Id);

					PluginContext.Log.Info("[TimeControlService:ProcessAttendanceRequestResult] Attendance removed from cache");

					NotificationService.Instance.TimeControlNotification(AttendanceRequestStatus.Closed, user.Name, attendance.DateFrom.ToString());
				}
				else if (!isOpenAction && !result)
				{
					PluginContext.Log.Error("[TimeControlService:ProcessAttendanceRequestResult] Attendance was not closed for user " + user.Name);

					NotificationService.Instance.TimeControlNotification(AttendanceRequestStatus.NotClosed, user.Name, attendance.DateFrom.ToString());
				}
			}
			catch (Exception ex)
			{
				// Errors here are only logged and do not reach OpenOrCloseAttendance, so its
				// biometric event is still sent.
				PluginContext.Log.Error($"[TimeControlService:ProcessAttendanceRequestResult] Error: {ex}");
			}
		}

		public void Dispose()
		{
			PluginContext.Log.Info("[TimeControlService] Disposed");
		}
	}
}
