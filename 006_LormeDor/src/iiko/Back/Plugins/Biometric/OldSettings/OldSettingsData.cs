/*
 * Stores the old-server settings (an address and an organization number) as a plugin setting and
 * uses them to copy employees and fingerprints to the biometric API. GetEmployeesData reads the
 * stored settings and pulls employees from the old server through api. It posts each employee with
 * the first local department as its default unit. It then reads employees back from the new server
 * to map every old fingerprint to a new employee id before posting the fingerprints. The settings
 * are stored as JSON inside a "CoreSettings" text setting and reloaded with a repair step when
 * parsing fails. Update shows the input dialog, and ChangeExternally lets an event call it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LormeDor.Biometric.ApiClient;
using Newtonsoft.Json;
using Resto.Common.Plugins;
using Resto.Data;
using Resto.Framework.Data;
using Resto.UI.Common;
using LormeDor.Biometric.ApiClient.Models;
using TextBox = Resto.Common.Plugins.TextBox;

namespace LormeDor.iiko.Back.Plugins.Biometric.OldSettings
{
    /// <summary>
    /// Public fields are what Newtonsoft writes and reads, so renaming them changes the stored JSON
    /// keys.
    /// </summary>
    public class OldSettingsData
    {
        public string NameServerBD;
        public int NumberBD;
        public OldSettingsData()
        {
        }
    }

    public static class OldSettingsLoader
    {
        public static Guid AssemblyId = new Guid("47bb7fbc-a521-48e0-8bab-c0fde49d1e30");
        public static Guid SettingId = new Guid("47bb7fbc-a521-48e0-8bab-c0fde49d1e33");

        /// <summary>
        /// Reads from instance, which starts as an empty OldSettingsData, and returns null only if
        /// instance is null.
        /// </summary>
        public static string ServerToken
        {
            get { return instance?.NameServerBD; }
        }

        public static int NumberBD
        {
            get { return instance?.NumberBD ?? 0; }
        }

        /// <summary>
        /// Copied once, when the static fields are initialized; a later reassignment of
        /// SettingsLoader.ServerAddress is not seen here.
        /// </summary>
        public static Uri ServerAddress = SettingsLoader.ServerAddress;

        public static bool Exit;

        private static OldSettingsData instance { get; set; } = new OldSettingsData();

        static OldSettingsLoader()
        {
            var asm = typeof(Assembly).Assembly;
            var guidAttr = (GuidAttribute)asm.GetCustomAttributes(typeof(GuidAttribute), true)[0];
            Exit = false;
        }

        /// <summary>
        /// Stores config under the key "CoreSettings" with SettingId; GetCurrentConfig matches the
        /// same id and key, so all three must stay in step.
        /// </summary>
        public static void SaveSettings(OldSettingsData config)
        {
            try
            {
                var settings = new List<Setting>
                {
                    new TextBox()
                    {
                        LabelText = "CoreSettings",
                        Key = "CoreSettings",
                        IsReadonly = false,
                        Value = JsonConvert.SerializeObject(config)
                    }
                };
                var s = PluginSettingsService.Serialize(settings);
                var pluginSettings = new PluginSettings(AssemblyId, SettingId, "BiometricConfig", s);
                var runSaveAsync = ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(new[] {new ByValue<PluginSettings>(pluginSettings)});
                var call = new AsyncCallHelper<object>();
                call.Call(runSaveAsync);
            }
            catch (Exception e)
            {
                MessageBox.Show($"{e}");
                throw;
            }
        }


        /// <summary>
        /// Needs a stored configuration and at least one Department: a null config throws when its
        /// address is read, and an empty department list throws at depId[0]. Only the
        /// fingerprint-matching loop catches its own exceptions.
        /// </summary>
        public static void GetEmployeesData()
        {
            var _settings = GetCurrentConfig();

            // Calls to the old server time out after 10,000 ms.
            var zkApi = new api(_settings.NameServerBD, "123", 10_000);
            var employees = zkApi.GetEmployees();

            var token = zkApi.Token();

            var deps = EntityManager.INSTANCE.GetAll<Department>();


            List<Guid> depId = deps.Select(s => s.Id).ToList();
            // Every migrated employee gets the first department in the order GetAll returns them
            // as its default unit.
            var dep = depId[0];

            foreach (var oldEmployee in employees)
            {
                var card = oldEmployee.Card;
                var guid = oldEmployee.EmployeeId;

                // The same fixed zone and unit lists are given to every employee.
                var allowedZones = new List<int> { 1 };
                var allowedUnits = new List<int> { 20 };

                var employee = new LormeDor.Biometric.ApiClient.Models.Employee
                {
                    Card = card,
                    ExtId = guid,
                    DefaultUnitId = dep,
                    Org = _settings.NumberBD,
                    AllowedUnits = allowedUnits,
                    AllowedZones = allowedZones
                };

                var _api = new ApiClient(ServerAddress, 10000, SettingsLoader.Login, SettingsLoader.Pas);

                // The result is not checked; an employee whose post fails is not found on the
                // server later, so its fingerprints get a null owner and are skipped.
                _api.TryPostEmployee(employee);
            }

            var api = new ApiClient(ServerAddress, 10_000, SettingsLoader.Login, SettingsLoader.Pas);

            // Fetched after the posts so that the employees just posted can be matched by ExtId.
            var serverEmployees = api.GetEmployee();

            var fingerprints = zkApi.GetFingerprints();
            // These lists follow the order of fingerprints, so index i refers to the same
            // fingerprint in fingerprints, fingerCodes, fingerNumbers and owner.
            var fingerCodes = fingerprints.Select(info => info.Fingerprint).ToList();
            var fingerNumbers = fingerprints.Select(info => info.Number).ToList();
            var serverCards = serverEmployees.Select(info => info.Card).ToList();

            var owner = new List<int?>();

            try
            {
                // For each fingerprint, takes the new id of the first server employee whose ExtId
                // matches and whose default unit is a known department. A fingerprint with no
                // match gets null in owner and is not posted.
                foreach (var oldFingerprint in fingerprints)
                {
                    owner.Add(null);
                    var extIds = serverEmployees.Select(gui => gui.ExtId).ToList();

                    for (int i = 0; i < extIds.Count; i++)
                    {
                        var defaultUnitIds = serverEmployees.Select(dkd => dkd.DefaultUnitId).ToList();

                        var idInt = serverEmployees.Select(info => info.Id).ToList();
                        // The match also requires the server employee's default unit to be a local
                        // department. For example, with server employees A (matching ExtId,
                        // unknown unit) and B (matching ExtId, local unit), the owner becomes B's
                        // Id.
                        var Dep = deps.FirstOrDefault(le => le.Id == defaultUnitIds[i]);
                        if (Dep != null)
                        {
                            if (oldFingerprint.EmployeeId == extIds[i])
                            {
                                owner[owner.Count - 1] = idInt[i];

                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception here leaves owner shorter than fingerprints; the bounds check below
                // then skips the unmatched tail.
                NLogger.Log.Info($"{e}");
            }


            //Достать ID сотрудников и FingerID
            for (int i = 0; i < fingerprints.Count; i++)
            {
                if (i >= owner.Count || owner[i] == null)
                    continue;
                var fingerprint = new FingerprintModel
                {
                    Number = fingerNumbers[i],
                    Fingerprint = fingerCodes[i],
                    Owner = owner[i].Value
                };
                // Each post's result is ignored, so a failed fingerprint does not stop the rest.
                api.TryPostFingerprint(fingerprint);
            }

        }


        /// <summary>
        /// Returns null when no entity has SettingId or when the JSON cannot be parsed even after
        /// repair; a repaired value is saved back before it is returned.
        /// </summary>
        public static OldSettingsData GetCurrentConfig()
        {
            var all = EntityManager.INSTANCE.GetAll<PluginSettings>();
            var pluginSettings = all.FirstOrDefault(s => s.PluginKey == SettingId);
            if (pluginSettings == null)
                return null;
            var jSetting = PluginSettingsService.Deserialize(pluginSettings.RawValue);
            var customerJson = jSetting.FirstOrDefault(s => s.Key == "CoreSettings") as TextBox;
            string settingsJson = customerJson.Value;
            OldSettingsData  targetObject = null;
            try
            {
                try
                {
                    targetObject = JsonConvert.DeserializeObject<OldSettingsData>(settingsJson);
                    return targetObject;
                }
                catch (JsonException)
                {
                    // Turns quoted JSON into plain JSON: the text "{\"NumberBD\":5}" with its
                    // outer quotes becomes {"NumberBD":5}, and every backslash is dropped.
                    settingsJson = settingsJson.Substring(1, settingsJson.Length - 2).Replace("\\", "");

                    targetObject = JsonConvert.DeserializeObject<OldSettingsData>(settingsJson);
                    SaveSettings(targetObject);
                    System.Windows.Forms.MessageBox.Show("Settings rewritten");
                    return targetObject;
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Could not convert settings data\nTry to enter settings again");
                NLogger.Log.Info($"Could not Deserialize SettingsData: {e}");
            }

            return null;
        }


        /// <summary>
        /// ShowDialog blocks until the dialog closes, so the submit path, including the transfer,
        /// finishes before Update returns.
        /// </summary>
        public static void Update()
        {
            Exit = false;

            var a = new OldConfigInputBox();
            a.ShowDialog();
        }

        /// <summary>
        /// Has the EventHandler signature, so it can be attached directly to a menu or button
        /// event.
        /// </summary>
        public static void ChangeExternally(object s, EventArgs a)
        {
            Update();
        }
    }
}
