/*
 * Keeps one user's fingerprint record on the biometric server in step with that user's card and
 * PIN in iiko, and enrolls new fingerprints for it. A static list caches the server's employees;
 * after each change to the server, UpdateEmployees reloads it. Each change replaces the whole
 * record: the code deletes it by employee id, then posts it again. New fingerprints come from the
 * standard output of the external ZK.exe process, read as one text line per finger. If the user
 * has no card, enrollment first creates a random one and saves it back to iiko.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Forms;
using LormeDor.Biometric.ApiClient;
using LormeDor.Biometric.ApiClient.Models;
using Resto.Data;
using Resto.Framework.Data;
using Resto.UI.Common;

namespace LormeDor.iiko.Back.Plugins.Biometric
{
	public class Employee
	{
		/// <summary>
		/// Cached copy of the server's employees, shared by every instance. UpdateEmployees sets it
		/// to an empty list when the connection fails.
		/// </summary>
		private static List<EmployeeModel> _globalEmployees;
		private static ApiClient _apiClient;
		// Server Employee
		private EmployeeModel _employee;
		// iiko Employee
		private User _user;
		private String _name;
		/// <summary>
		/// Looks the user up by employee id in the cache, so it only reflects the last refresh.
		/// </summary>
		public bool isOnServer => _globalEmployees.Exists(e => e.employeeId == _employee.employeeId);
		/// <summary>
		/// An empty or missing card counts as correct, because RegisterFingerprints generates a
		/// card in that case before it runs this check.
		/// </summary>
		public bool isCardCorrect
		{
			get
			{
				int card;
				return string.IsNullOrEmpty(_employee.card) || EmployeeCard.TryParseCard(_employee.card, out card);
			}
		}
		public int Count => _employee.fingers.Count;
		public string Card => _employee.card;
		/// <summary>
		/// Guid.Empty when the user has no preferred department.
		/// </summary>
		public Guid Department => _user.PreferredDepartment?.Id ?? Guid.Empty;
		/// <summary>
		/// If creating the client throws NullReferenceException, the constructor shows a message
		/// and skips the first load.
		/// </summary>
		static Employee()
		{
			try
			{
				_apiClient = new ApiClient(SettingsLoader.ServerAddress, SettingsLoader.ServerToken, SettingsLoader.Timeout);
			}
			catch (NullReferenceException)
			{
				MessageBox.Show("Настройки плагина введены некорректно или соединение невозможно");
				return;
			}
			UpdateEmployees();
		}
		/// <summary>
		/// Creates the client here if the static constructor could not, then replaces the whole
		/// cache with the server's list.
		/// </summary>
		public static void UpdateEmployees()
		{
			try
			{
				if (_apiClient == null)
				{
					_apiClient = new ApiClient(SettingsLoader.ServerAddress, SettingsLoader.ServerToken, SettingsLoader.Timeout);
				}
				_globalEmployees = _apiClient.GetEmployeesWithFingerprints();
			}
			catch (System.Net.WebException ex)
			{
				MessageBox.Show(Plugins.Biometric.Properties.Resources.UnableConnect + "\n\n" + ex);
				_globalEmployees = new List<EmployeeModel>();
			}
		}
		
		public Employee(User user)
		{
			// A card belongs to one server record only, so records of other employees holding this
			// user's card are deleted first and the cache is reloaded.
			_user = user;
			// Check if there's another user with same card
			if (!string.IsNullOrEmpty(user.AuthCard?.Slip) && _globalEmployees.Any(e => e.card == user.AuthCard?.Slip && e.employeeId != user.Id))
			{
				foreach (EmployeeModel emp in _globalEmployees.Where(
					e => e.card == user.AuthCard?.Slip && e.employeeId != user.Id
				))
				{
					if (!_apiClient.DeleteEmployee(emp.employeeId))
					{
						Logger.Log.Info("Delte Employee LormeDor.iiko.Back.Plugins.Biometric.Employee line 73");
						MessageBox.Show(Plugins.Biometric.Properties.Resources.UnableUpdate + " " + emp + ". " + Plugins.Biometric.Properties.Resources.ReturnError);
					}
				}
				UpdateEmployees();
			}
			// now check if the user is on local copy of server
			_employee = _globalEmployees.FirstOrDefault(e => e.employeeId == user.Id);
			// A user not yet on the server gets a local model only; nothing is posted until
			// fingerprints are registered.
			if (_employee == null)
			{
				// create new 
				int propPin;
				// A PIN that does not parse as an integer is stored as -1, both here and
				// everywhere else it is parsed.
				if (!Int32.TryParse(_user.Pin, out propPin)) propPin = -1;
				_employee = new EmployeeModel { employeeId = user.Id, card = user.AuthCard?.Slip, pin = propPin};
			}
			else
			{
				int sqlPin;
				if (!Int32.TryParse(_user.Pin, out sqlPin)) sqlPin = -1;
				if (user.AuthCard?.Slip != _employee.card || sqlPin != _employee.pin)
				{
					_employee.card = user.AuthCard?.Slip;
					_employee.pin = sqlPin;
					try
					{
						Logger.Log.Info("Delte Employee LormeDor.iiko.Back.Plugins.Biometric.Employee line 106");
						// The post runs only if the delete succeeds, because && stops at the first
						// false.
						if (!(_apiClient.DeleteEmployee(_employee.employeeId) && _apiClient.PostEmployee(_employee)))
						{
							MessageBox.Show(Plugins.Biometric.Properties.Resources.UnableRegister + " " + _employee + ". " + Plugins.Biometric.Properties.Resources.ReturnError);
						}
					}
					catch (System.Net.WebException ex)
					{
						MessageBox.Show(Plugins.Biometric.Properties.Resources.UnableConnect + "\n\n" + ex);
					}
					UpdateEmployees();
				}
			}
			_name = user.Name.Local;
		}

		/// <summary>
		/// Declared async void, so callers cannot await it, and exceptions other than WebException
		/// are not caught here.
		/// </summary>
		public async void RegisterFingerprints()
		{

			// The card is four random bytes made non-negative and converted with IntToHex. It is
			// stored on both the server model and the iiko user, and the user is saved through
			// UsersService.
			if (string.IsNullOrEmpty(_employee.card))
			{
				var bytes = new byte[4];
				using (var rng = RandomNumberGenerator.Create())
				{
					rng.GetBytes(bytes);
				}
				int randomInt = Math.Abs(BitConverter.ToInt32(bytes, 0));
				_employee.card = EmployeeCard.IntToHex(randomInt);
				int employeePin;
				if (!Int32.TryParse(_user.Pin, out employeePin)) employeePin = -1;

				_employee.pin = employeePin;
				_user.AuthCard = new Card(EmployeeCard.IntToHex(randomInt));
				var call = ServiceClientFactory.UsersService.UpdateUser(new ByValue<User>(_user));
				var callHelper = new AsyncCallHelper<UserWithValidationInfo>();
				callHelper.Call(call);
				EntityManager.INSTANCE.SaveEntities();
			}

			if (!isCardCorrect)
			{
				MessageBox.Show(Plugins.Biometric.Properties.Resources.UnableRegister + " " + ToString() + ".\n" + Plugins.Biometric.Properties.Resources.Card + " " + Card + " " + Plugins.Biometric.Properties.Resources.HasInvalidFormat);
				return;
			}

			Process proc = new Process
			{
				StartInfo = new ProcessStartInfo
				{
					FileName = @"ZK.exe",
					UseShellExecute = false,
					RedirectStandardOutput = true,
					CreateNoWindow = true
				}
			};
			proc.Start();

			string[] output = null;
			// The output is read in full on a worker thread so the UI thread is not blocked while
			// the scanner program runs.
			await Task.Run(() => output = proc.StandardOutput.ReadToEnd().Split(new string[] { "\r\n" }, StringSplitOptions.None));
			proc.WaitForExit();

			string[] fingersList = new string[10];
			// Takes the ten lines just before the last one, because the final split element is the
			// text after the trailing line break. Output shorter than 11 lines holds no scan
			// result and ends registration here.
			if (output.Length < 11) return;
			for (int i = output.Length - 11; i < output.Length - 1; i++)
			{
				fingersList[i - (output.Length - 11)] = output[i];
			}

			List<FingerprintModel> newFingers = new List<FingerprintModel>();
			if (_employee.fingers == null)
			{
				_employee.fingers = new List<FingerprintModel>();
			}

			// The slot index becomes the finger number: the third line of the block, index 2,
			// becomes (Fingers)2. Empty lines are skipped.
			for (int i = 0; i < 10; i++)
			{
				string fp = fingersList[i];
				if (!string.IsNullOrEmpty(fp))
				{
					newFingers.Add(new FingerprintModel { number = (Fingers)i, fingerprint = fp });
				}
			}
			// обьеденение старых и новых отпечатков 
			foreach (var newFinger in newFingers)
			{
				// Merge by finger number: a new scan replaces the stored print for that finger,
				// and fingers not rescanned keep their old prints.
				var oldFinger = _employee.fingers.FirstOrDefault(x => x.number == newFinger.number);
				if (oldFinger == null)
				{
					_employee.fingers.Add(newFinger);
				}
				else
				{
					oldFinger.fingerprint = newFinger.fingerprint;
				}
				
			}
			if (!proc.WaitForExit(1000)) proc.Kill(); // в прошлый раз не сработало WaitForExit(), так что теперь будет закрываться наверняка
			// Проверка на наличие пальцев пользователя
			if (_employee.fingers.Count == 0) return;
			// Each print carries the employee id before the record is posted.
			foreach (FingerprintModel fmodel in _employee.fingers)
			{
				fmodel.employeeId = _employee.employeeId;
			}

			try
			{

				// Stays true when the employee is not on the server, so a first enrollment goes
				// straight to the post.
				bool deletedFromServer = true; // if not present in the server base then we don't need to delete them
				if (isOnServer)
				{
					deletedFromServer = _apiClient.DeleteEmployee(_employee.employeeId);
					Logger.Log.Info("Delte Employee LormeDor.iiko.Back.Plugins.Biometric.Employee line 210");
				}

				if (!deletedFromServer || !_apiClient.PostEmployee(_employee))
					MessageBox.Show(Plugins.Biometric.Properties.Resources.UnableUpdateOrRegister);
				UpdateEmployees();
			}
			catch (System.Net.WebException Ex)
			{
				MessageBox.Show(Plugins.Biometric.Properties.Resources.UnableConnect + "\n\n" + Ex);
			}
		}

		/// <summary>
		/// Removes only the server record; the iiko user and its card are left unchanged.
		/// </summary>
		public void Delete()
		{
			try {
				Logger.Log.Info("Delte Employee LormeDor.iiko.Back.Plugins.Biometric.Employee line 226");
				if (!_apiClient.DeleteEmployee(_employee.employeeId)) MessageBox.Show(Plugins.Biometric.Properties.Resources.UnableDelete + Plugins.Biometric.Properties.Resources.ReturnError);
				UpdateEmployees();
			}
			catch (System.Net.WebException ex)
			{
				MessageBox.Show(Plugins.Biometric.Properties.Resources.UnableConnect + "\n\n" + ex);
			}
		}

		/// <summary>
		/// Returns the user's local name, which the constructor captures.
		/// </summary>
		public override string ToString()
		{
			return  _name;
		}
	}
}
