/*
 * Fetches the kiosk's general settings from a remote plugin storage endpoint and stores them in
 * SmartKioskPlugin.GeneralSettings. LoadSettings first reads the registration from the plugin's
 * saved settings to get the company id for the query string. It then sends a GET request built by
 * ApiRequest and decodes the reply twice: an outer SettingsResponse whose RawData string holds the
 * SKGeneralSettings JSON. On a non-OK status or a WebException it logs a warning and falls back to
 * a default SKGeneralSettings.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Settings;
using LormeDor.Front.Plugin.SmartKiosk;
using LormeDor.Plugin.Front.SmartKiosk.Menu;
using SST.Data.Menu;

namespace LormeDor.Plugin.Front.SmartKiosk.Services
{
    class GeneralSettingsLoader
    {
        public static void LoadSettings()
        {
            var sk_registration = LoadRegistrationSettings();
            // The registration's CompanyId fills the org parameter, and data_type picks the
            // general-settings record.
            var URLpath = $"{Properties.Settings.Default.PluginStorageUrl}?org={sk_registration.CompanyId}&data_type=SKGeneralSettings";
            var httpMethod = "GET";
            try
            {
                // GetResponse throws WebException for error status codes, so those go to the catch
                // block and not to the else branch.
                var response = (System.Net.HttpWebResponse)ApiRequest(new Uri(URLpath), httpMethod).GetResponse();
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var strResponse = new StreamReader(response.GetResponseStream()).ReadToEnd();

                    var content = JsonConvert.DeserializeObject<SettingsResponse>(strResponse);

                    // RawData carries the settings as an embedded JSON string, so it needs its own
                    // deserialization pass.
                    var generalSettings =
                        JsonConvert.DeserializeObject<SKGeneralSettings>(content.RawData);

                    SmartKioskPlugin.GeneralSettings = generalSettings;
                    PluginContext.Log.Info(
                        $"General settings obtained: {JsonConvert.SerializeObject(generalSettings)}");
                    // Returning here skips the default assignment at the end of the method.
                    return;
                }
                else
                {
                    PluginContext.Log.Warn(
                        $"Error to get GeneralSettings:\n{JsonConvert.SerializeObject(response)}");
                }
            }
            catch (System.Net.WebException e)
            {
                PluginContext.Log.Warn($"Error to get GeneralSettings:\n{e}");
            }

            // Only the non-OK and WebException paths reach this line; an exception from JSON
            // parsing propagates without assigning anything.
            SmartKioskPlugin.GeneralSettings = new SKGeneralSettings();
        }

        /// <summary>
        /// Looks up the "SKRegistration" entry in the plugin's stored settings and parses its text
        /// as JSON; it returns an empty registration when either the settings or the entry is
        /// absent.
        /// </summary>
        private static SKRegistration LoadRegistrationSettings()
        {
            var settingsPlugin = PluginContext.Integration.GetPluginSettings(SmartKioskPlugin.AssemblyId);
            if (settingsPlugin == null)
            {
                PluginContext.Log.Warn("No Registration found in Plugin Settings, make new Registration");
                return new SKRegistration();
            }

            var sk_registration = settingsPlugin.GetSettings().FirstOrDefault(s => s.Key == "SKRegistration");
            if (sk_registration != null)
            {
                return JsonConvert.DeserializeObject<SKRegistration>((sk_registration as TextBox).Value);
            }

            PluginContext.Log.Warn("No Registration found in Plugin Settings, make new Registration");
            return new SKRegistration();
        }

        private static System.Net.HttpWebRequest ApiRequest(Uri uriWithQuerry, string method, object parameters = null)
        {
            var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(uriWithQuerry);
            request.Method = method;
            request.ContentType = "application/json";

            var json = JsonConvert.SerializeObject(parameters);
            // SerializeObject(null) yields the text "null", so a body is written only when
            // parameters were given; the GET call above sends none.
            if (json != "null")
            {
                var data = System.Text.Encoding.UTF8.GetBytes(json);
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            return request;
        }

    }
}
