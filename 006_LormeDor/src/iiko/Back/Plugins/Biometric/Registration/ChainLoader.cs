/*
 * Stores, loads and applies the chain registration settings of the biometric plugin. SaveSettings
 * turns a ChainData into JSON inside one "CoreSettings" text box and sends it as plugin settings
 * keyed by SettingId; GetCurrentConfig finds that entry again and deserializes it. RegisteerServer
 * uses the loaded config and the admin account from application settings to create, on the remote
 * server, an organization and then a server, zone, org unit and user linked to it, deleting the
 * organization on failure. AddInChain chooses between that registration and granting an existing
 * user access to the organization found through SettingsLoader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LormeDor.Biometric.ApiClient;
using LormeDor.Biometric.ApiClient.Models;
using LormeDor.iiko.Back.Plugins.Biometric.Helpers;
using LormeDor.iiko.Back.Plugins.Biometric.OldSettings;
using Newtonsoft.Json;
using NLog;
using Resto.Common.Plugins;
using Resto.Data;
using Resto.Framework.Attributes;
using Resto.Framework.Attributes.JetBrains;
using Resto.Framework.Common;
using Resto.Framework.Data;
using Resto.UI.Common;
using TextBox = Resto.Common.Plugins.TextBox;
namespace LormeDor.iiko.Back.Plugins.Biometric.Registration
{
    /// <summary>
    /// Data loader class for BioPlugin
    /// </summary>
    public static class ChainLoader
    {
        
        /// <summary>
        /// Plugin unique id.
        /// </summary>
        public static Guid AssemblyId = new Guid("47bb7fbc-a521-48e0-8bab-c0fde49d1e30");

        /// <summary>
        /// Config unique id.
        /// </summary>
        public static Guid SettingId = new Guid("47bb7fbc-a521-48e0-8bab-c0fde49d1e33"); 
        
        /// <summary>
        /// Remote settings server URI.
        /// </summary>
     
        public static Uri ServerAddress =new System.Uri(Properties.Settings.Default.ChainServerAddress); 

        /// <summary>
        /// Set by RegisteerServer to the Id of the last company whose Name equals the configured
        /// Company; if none matches it keeps its previous value, 0 at first.
        /// </summary>
        public static int IdCompany;
        
        /// <summary>
        /// These forward to the private instance; the null-conditional reads give null strings, and
        /// PortReg gives 0, when instance is null.
        /// </summary>
        public static string ServerAddressReg => instance?.ServerAddressReg;
        public static int PortReg => instance != null ? instance.PortReg : 0;
        public static string OrgNameReg => instance?.OrgNameReg;
        public static string LoginIikoReg => instance?.LoginIikoReg;
        public static string PasIikoReg => instance?.PasIikoReg;
        public static string LoginReg => instance?.LoginReg;
        public static string PasReg => instance?.PasReg;
        public static string Company => instance?.Company;

        private static ChainData instance { get; set; }

        static ChainLoader()
        {
            // Starts as an empty ChainData, so until it is replaced the forwarding properties
            // return null strings and a port of 0.
            instance = new ChainData();
            var asm = typeof(System.Reflection.Assembly).Assembly;

            var attributes = asm.GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), true);
            
            var assemblyId = (System.Runtime.InteropServices.GuidAttribute)attributes[0];
             Exit = false;
        }
        public static bool Exit;
        /// <summary>
        /// Uploads new settings data.
        /// </summary>
        /// <param name="config">ChainData</param>
        /// <exception cref="System.Exception">Data transfer fails</exception>
        public static void SaveSettings(ChainData config)
        {
            // Any failure is shown in a message box and then rethrown, so the caller still gets
            // the exception.
            try
            {
                var setList = new List<Setting>();
                // The whole config is one JSON string under key "CoreSettings"; GetCurrentConfig
                // looks up the same key, so the two must stay equal.
                var textBox = new TextBox { LabelText = "CoreSettings", Key = "CoreSettings", IsReadonly = false, Value = JsonConvert.SerializeObject(config) };
                 
                setList.Add(textBox);
               
                                               
                string value = PluginSettingsService.Serialize(setList);
                // GetCurrentConfig later picks the stored entry whose PluginKey equals SettingId.
                var settings = new PluginSettings(AssemblyId, SettingId, "BiometricConfig", value);

                var call = ServiceClientFactory.FrontUpdateService
                  .UpdatePluginSettings(new List<ByValue<PluginSettings>> { new ByValue<PluginSettings>(settings)});

                var helper = new AsyncCallHelper<object>();
                
                helper.Call(call);
            }
            catch (Exception e)
            {
                MessageBox.Show($"{e}");
                throw;
            }
         
        }

        /// <summary>
        /// Ckeck the organization in server biometric
        /// </summary>
        
        public static void AddInChain(string login, string pass)
        {
            // When Helper.CheckServerReg returns true, access is granted to an existing user;
            // otherwise full registration runs instead.
            if (Helper.CheckServerReg())
            {
                // api works under the account from SettingsLoader, while apiUser at the next step
                // logs in with the login and pass passed in.
                var api = new ApiClient(SettingsLoader.ServerAddress, SettingsLoader.Timeout, SettingsLoader.Login, SettingsLoader.Pas);

                var user = api.GetUserId(login);
                // An unknown login shows an error and returns before anything on the server is
                // changed.
                if (user == null)
                {
                    System.Windows.Forms.MessageBox.Show(LormeDor.iiko.Back.Plugins.Biometric.Properties.Resources.ErrorAddChainServer);
                    return;
                }
                var apiUser = new ApiClient(SettingsLoader.ServerAddress, SettingsLoader.Timeout, login, pass);
                var userEmployee = apiUser.GetEmployee();

               var  organizations = api.GetOrganization();
                // The organization is matched by ExtId equal to SettingsLoader.GuidOrg; with no
                // match the method ends without further calls.
                var organization = organizations.FirstOrDefault(o => o.ExtId == SettingsLoader.GuidOrg);

                var bioServerUserEmployee = api.GetEmployee();

                if (organization != null)
                {
                    var access = new OrgAccess
                    {
                        AccessLevel = 2,
                        Org = organization.Id,
                        User = user.Id
                    };
                    var resultAccess = api.TryPostOrgAccess(access);

                    // Only after access is granted are the SettingsLoader account's user deleted
                    // and, for each employee of the given user, the employee with the same Card in
                    // the SettingsLoader account's list deleted.
                    if (resultAccess)
                    {
                        var userown = api.GetUserId(SettingsLoader.Login);
                       api.TryDeleteUser(userown.Id);

                        foreach (var employee in userEmployee)
                        {
                            var card = bioServerUserEmployee.FirstOrDefault(x => x.Card == employee.Card);
                            // Employees whose card has no match in that list are skipped.
                            if (card!=null)
                            api.TryDeleteEmployee(card.Id);
                        }
                    }
                }
            }
            else
                RegisteerServer();
        }
        /// <summary>
        /// Add server organization in Chain/Sapi
        /// </summary>
        public static void RegisteerServer()
        {
            // Stays 0 until the organization is created, so a failure before that makes the catch
            // block ask to delete organization 0.
            int idOrg = 0;
            try
            {
                // GetCurrentConfig can return null, and reading settings.Company then throws,
                // ending in the catch block.
                var settings = GetCurrentConfig();
                var oldApi = new api(ServerAddress.ToString(), "123", 10000);
                   var oldToken = oldApi.TokenHardCode();
                var apiHardAdmin = new ApiClient(ServerAddress, 10000, Properties.Settings.Default.ChainAdminLogin, Properties.Settings.Default.ChainAdminPassword);
                var company = apiHardAdmin.GetCompany();
                // The loop does not stop at a match, so with duplicate names the last one wins.
                foreach (var i in company)
                {
                    if (i.Name==settings.Company)
                    {
                        IdCompany = i.Id;
                    }
                }
                // ExtId comes from Helper.GetServerGuid; the org unit below parses the same value
                // as a Guid for its ExtKey.
                var organization = new Organization
                {
                    Title = settings.OrgNameReg,
                    Parent = null,
                    ExtId = Helper.GetServerGuid(),
                };
                // The returned org.Id links the server, zone, org unit and access record created
                // below.
                var org = apiHardAdmin.PostOrganizationBody(organization);
                var server = new Server()
                {
                    Addr = settings.ServerAddressReg,
                    Port = settings.PortReg,
                    Title = settings.OrgNameReg,
                    Login = settings.LoginIikoReg,
                    Passwd = settings.PasIikoReg,
                    Org = org.Id,
                };
                idOrg = org.Id;
                apiHardAdmin.TryPostServer(server);
                var zone = new Zone()
                {
                    Title = settings.OrgNameReg,
                    Org = org.Id,

                };

                apiHardAdmin.TryPostZone(zone);
                // These codes, with the configured address and port, are sent to get the token
                // used to create the user.
                var code = new[] { "21016318", "36029602" };
                var tokenr = new TokenLicense()
                {
                    Address = settings.ServerAddressReg,
                    Port = settings.PortReg,
                    Codes = code,
                    
                };
                var tok = apiHardAdmin.TokenByLicense(tokenr);
                NLogger.Log.Info("Token for License received");
                var createUser = new CreateUser
                {
                    UserName = settings.LoginReg,
                    Password = settings.PasReg,
                };
                var orgUnit = new OrgUnit
                {
                    ExtKey= new Guid(Helper.GetServerGuid()),
                    Org = org.Id,
                    Title = settings.OrgNameReg
                };
                apiHardAdmin.TryPostOrgUnit(orgUnit);
                // A null result is the branch that continues: it logs in as the new user and
                // grants it access to the organization. A non-null result shows an error and
                // deletes the new organization.
                var userServ = apiHardAdmin.PostСreateUser(createUser, tok.Token);
                if (userServ == null)
                {
                    var apiChain = new ApiClient(SettingsLoader.ServerAddress, SettingsLoader.Timeout, settings.LoginReg, settings.PasReg);
                    // If this returns null, reading waiter.Id throws and the catch block deletes
                    // the organization.
                    var waiter = apiChain.GetUserId(settings.LoginReg);
                    var access = new OrgAccess
                    {
                        AccessLevel = 2,
                        Org = org.Id,
                        User = waiter.Id
                    };
                    apiChain.TryPostOrgAccess(access);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(LormeDor.iiko.Back.Plugins.Biometric.Properties.Resources.ErrorAddChainServer??"");
                    apiHardAdmin.TryDeleteOrganization(org.Id);
                }
            }
            catch (Exception e)
            {
                // Failures are logged, reported, and cleaned up by deleting idOrg with the admin
                // account on SettingsLoader.ServerAddress.
                NLogger.Log.Info("Произошла ошибка при регистрации"+e);
                System.Windows.Forms.MessageBox.Show(LormeDor.iiko.Back.Plugins.Biometric.Properties.Resources.FailReg??"");
                var apiChain = new ApiClient(SettingsLoader.ServerAddress, SettingsLoader.Timeout, Properties.Settings.Default.ChainAdminLogin, Properties.Settings.Default.ChainAdminPassword);
                apiChain.TryDeleteOrganization(idOrg);
            }
           
        }
        /// <summary>
        /// load current Plugin configuration
        /// </summary>
        public static ChainData GetCurrentConfig()
        {
            System.Collections.ObjectModel.ReadOnlyCollection<PluginSettings> pluginsSettingsList = EntityManager.INSTANCE.GetAll<PluginSettings>();
            var currentPluginConfig = pluginsSettingsList.FirstOrDefault(s => s.PluginKey == SettingId);
            // Returns null when no settings entry with this SettingId exists.
            if (currentPluginConfig == null) return null;
            var settings = PluginSettingsService.Deserialize(currentPluginConfig.RawValue);
            var coreSetting = settings.FirstOrDefault(s => s.Key == "CoreSettings");
            // If no "CoreSettings" entry exists or it is not a TextBox, this throws outside the
            // try blocks and reaches the caller.
            var settingString = (coreSetting as TextBox).Value;

            ChainData retval = null;
            try
            {
                try
                {
                    retval = JsonConvert.DeserializeObject<ChainData>(settingString);
                }
                catch (JsonException)
                {
                    // Fallback for JSON stored as a quoted, escaped string: the outer quote
                    // characters are cut off and every backslash is removed, so "{\"PortReg\":80}"
                    // becomes {"PortReg":80}.
                    settingString = settingString.Substring(1, settingString.Length - 2).Replace("\\", "");
                    retval = JsonConvert.DeserializeObject<ChainData>(settingString);
                    MessageBox.Show("Settings rewritten");
                }
            }
            catch (Exception e)
            {
                // If the second attempt also fails, the user is told, the error is logged and null
                // is returned.
                MessageBox.Show("Could not convert settings data\nTry to enter settings again");
                NLogger.Log.Info(String.Format("Could not Deserialize SettingsData: {0}", e));
            }

            return retval;
        }

    }
}
