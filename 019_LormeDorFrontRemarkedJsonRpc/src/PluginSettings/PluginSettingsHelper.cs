/*
 * Fetches the plugin settings from the cashbox/config/load endpoint, saves them as JSON in the
 * configs directory, and falls back to that saved file when the HTTP request fails. An API error
 * response, or any exception not handled inside, shuts the plugin down and the method returns
 * null. It also returns null, without shutting down, when the request fails and no saved file
 * exists.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using LormeDor.Front.Remarked.JsonRpc.Properties;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace LormeDor.Front.Remarked.JsonRpc.PluginSettings
{
    public static class PluginSettingsHelper
    {
        private static string SettingsPath
        {
            // The path is rebuilt on each access, so it follows whatever configs directory the
            // integration reports at that moment.
            get => Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), "PluginSettins.json");
        }

        public static async Task<PluginSettingsResponse> GetPluginSettingsAsync()
        {
            PluginSettingsResponse result = null;

            try
            {
                try
                {
                    var response = await ApiClient.Instance.GetRequestAsync<PluginSettingsResponse>("cashbox/config/load", "GetPluginSettingsAsync");
                    var serializedSettings = JsonConvert.SerializeObject(response);

                    File.WriteAllText(SettingsPath, serializedSettings);
                    PluginContext.Log.Info("Settings was successfully updated from server!");

                    // The method returns a fresh object parsed from exactly the text just written,
                    // so the caller sees the same settings that a later offline start would read
                    // back.
                    return JsonConvert.DeserializeObject<PluginSettingsResponse>(serializedSettings);
                }
                catch (ApiResponseException e)
                {
                    PluginContext.Operations.AddErrorMessage(string.Format(Resource.PluginSettingsHelperGetSettingsError, e.Message), "RemarkedPlugin");
                    // Shutdown does not leave the method: control falls through and null is
                    // returned.
                    PluginContext.Shutdown();
                }
                catch (HttpRequestException)
                {
                    PluginContext.Log.Warn("Can't get settings from server, try to read from local path...");

                    if (File.Exists(SettingsPath))
                    {
                        // Only FileNotFoundException is handled here; a malformed file throws out
                        // of this handler into the outer catch, which also shuts the plugin down.
                        try
                        {
                            var serializedSettings = File.ReadAllText(SettingsPath);
                            result = JsonConvert.DeserializeObject<PluginSettingsResponse>(serializedSettings);

                            PluginContext.Operations.AddWarningMessage("There is currently no internet connection on the terminal, the plugin will use the local config!", "RemarkedPlugin");
                        }
                        catch (FileNotFoundException e)
                        {
                            PluginContext.Log.Error("Can't find local config file, plugin was disposed!", e);
                            PluginContext.Shutdown();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got exception in GetPluginSettingsAsync", e);
                PluginContext.Shutdown();
            }

            return result;
        }
    }
}
