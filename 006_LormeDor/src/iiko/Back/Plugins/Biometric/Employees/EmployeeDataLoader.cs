/*
 * Keeps an in-memory copy of the biometric server's employees, fingerprints and faces, and runs a
 * background loop that copies each iiko user's auth card number onto the matching biometric
 * employee whenever the two differ. Instance creates the single loader on first access. Its
 * constructor builds the shared ApiClient from SettingsLoader, loads the lists once through
 * UpdateAll, then starts the loop. The loop reads the lists through Instance on every pass, so
 * later UpdateAll calls change what it compares against, and it runs until BiometricPlugin's
 * cancellation token is signalled.
 */
using LormeDor.Biometric.ApiClient;
using LormeDor.Biometric.ApiClient.Models;
using Resto.Data;
using Resto.Framework.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LormeDor.iiko.Back.Plugins.Biometric.Employees
{
    internal class EmployeeDataLoader
    {
        private static EmployeeDataLoader _instance;
        private static ApiClient _apiClient;
        public List<LormeDor.Biometric.ApiClient.Models.Employee> Employees { get; private set; }
        public List<FingerprintModel> Fingers { get; private set; }
        public List<FaceModel> Faces { get; private set; }
        private EmployeeDataLoader()
        {
            _apiClient = new ApiClient(SettingsLoader.ServerAddress, SettingsLoader.Timeout, SettingsLoader.Login, SettingsLoader.Pas);
            var ct = BiometricPlugin.CancelTokenSource.Token;
            // The task is bound to the plugin token; if that token is already cancelled, Start
            // throws InvalidOperationException, which the catch below only logs.
            var task = new Task(() => RefreshEmployeesCard(ct), ct);
            // Loading runs before the loop is started so that its first pass can already see
            // employee data.
            UpdateAll();
            try
            {
                task.Start();
            }
            catch (Exception ex)
            {
                NLogger.Log.Error($"RefreshEmployeesCard: {ex}");
            }
        }
        public static EmployeeDataLoader Instance
        {
            get { return _instance ?? (_instance = new EmployeeDataLoader()); }
        }

        /// <summary>
        /// Fetches the three lists in order. If one call throws, the properties assigned before it
        /// keep the new data and the rest keep their previous values (null before any success); the
        /// error is only logged.
        /// </summary>
        public void UpdateAll()
        {
            try
            {
                NLogger.Log.Info("EmployeeDataLoader: Start updating data from biometric server");
                Employees = _apiClient.GetEmployee();
                Fingers = _apiClient.GetFingerprint();
                Faces = _apiClient.GetFace();
                NLogger.Log.Info("EmployeeDataLoader: Data updated from biometric server");
            }
            catch (Exception ex)
            {
                NLogger.Log.Error(ex);
            }
        }

        private void RefreshEmployeesCard(CancellationToken cancellationToken)
        {
            NLogger.Log.Info($"RefreshEmployeesCard: Task with id {Task.CurrentId} started (new)!");

            // Cancellation is checked only at the start of each pass, which then compares, patches
            // and waits one second, so stopping can take up to a full pass plus the delay.
            while (true)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                var employees = Instance.Employees;
                // Only active employee users that are not plugin users qualify; the Code test
                // excludes empty strings but lets a null code through.
                var users = EntityManager.INSTANCE.GetAll<User>().Where(u => !u.Deleted && u.Employee && !u.PluginUser && u.Code != string.Empty).ToList();

                // Employees is null until UpdateAll first succeeds, and in that case the pass does
                // nothing.
                foreach (var employee in employees ?? new List<LormeDor.Biometric.ApiClient.Models.Employee>())
                {
                    var user = users.FirstOrDefault(x => x.Id == employee.ExtId);
                    // A user matches when its Id equals the employee's ExtId. Users without an
                    // auth card are skipped, and a patch is sent only when the card numbers
                    // differ.
                    if (user != null && user.AuthCard != null && employee.Card != user.AuthCard.Slip)
                    {
                        // All other fields are copied from the cached employee, so the patch
                        // changes only Card.
                        var employeeToEdit = new LormeDor.Biometric.ApiClient.Models.Employee
                        {
                            Id = employee.Id,
                            Org = employee.Org,
                            Card = user.AuthCard.Slip,
                            ExtId = employee.ExtId,
                            DefaultUnitId = employee.DefaultUnitId,
                            AllowedUnits = employee.AllowedUnits,
                            AllowedZones = employee.AllowedZones
                        };
                        _apiClient.TryPatchEmployee(employee.Id, employeeToEdit);
                        NLogger.Log.Info("RefreshEmployeesCard: Employee with card " + user.AuthCard.Slip + " was updated.");
                    }
                }
                Task.Delay(1000).Wait();
            }

            NLogger.Log.Info(
                $"RefreshEmployeesCard: Task with id {Task.CurrentId} ended!");
        }



    }
}
