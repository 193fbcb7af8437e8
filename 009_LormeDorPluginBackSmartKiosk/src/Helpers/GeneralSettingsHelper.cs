/*
 * Keeps the kiosk's general settings in a static field and exchanges them with a remote plugin
 * storage service as JSON over HTTP. TryLoadSettings reads the registration once from the stored
 * plugin settings and fetches the settings for that company. On failure it shows a message box and
 * leaves an empty settings object. TrySaveSettings posts the current field back, and it needs
 * TryLoadSettings to have set Registration first.
 */
using LormeDor.Plugin.Front.SmartKiosk.Menu;
using Newtonsoft.Json;
using Resto.Common.Plugins;
using Resto.Data;
using Resto.Framework.Data;
using SST.Data.Menu;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;

namespace LormeDor.Plugin.Back.SmartKiosk.Helpers
{
    public class GeneralSettingsHelper
    {
        //storage
        public static SKGeneralSettings GeneralSettings;
        private static SKRegistration Registration;

        public static bool TryLoadSettings()
        {
            // The registration is read only once; later loads reuse the cached value.
            if (Registration == null)
            {
                Registration = LoadRegistrationSettings();
            }

            string requestString = String.Format("{0}?org={1}&data_type=SKGeneralSettings", Properties.Settings.Default.PluginStorageUrl, Registration.CompanyId);
            string requestMethod = "GET";
            try
            {
                // A non-OK status without an exception falls through to the reset below, and the
                // method returns false.
                using (HttpWebResponse response = (HttpWebResponse)ApiRequest(new Uri(requestString), requestMethod).GetResponse())

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The response is a wrapper whose RawData holds the settings as a JSON string,
                    // so the JSON is deserialized twice.
                    SettingsResponse settings = JsonConvert.DeserializeObject<SettingsResponse>(new StreamReader(response.GetResponseStream()).ReadToEnd());
                    GeneralSettings = JsonConvert.DeserializeObject<SKGeneralSettings>(settings.RawData);

                    return true;
                }

            }
            catch (WebException e)
            {
                e.Response?.Close();
                MessageBox.Show("Failed to get SKGeneralSettings:\n" + e.Message);
            }
            catch (Exception e)
            {
                MessageBox.Show("Failed to get SKGeneralSettings:\n" + e.Message);
            }

            // Every failed or non-OK load ends here with a fresh default settings object.
            GeneralSettings = new SKGeneralSettings();

            return false;
        }

        public static bool TrySaveSettings()
        {

            string rawData = JsonConvert.SerializeObject(GeneralSettings);

            // The URL has no query here; org, data type and the serialized settings are sent in
            // the JSON body instead.
            string requestString = String.Format(Properties.Settings.Default.PluginStorageUrl);
            string requestMethod = "POST";
            var dic = new Dictionary<string, object>
            {
                { "org", Registration.CompanyId },
                { "data_type", "SKGeneralSettings" },
                { "raw_data", rawData }
            };
            try
            {
                using (var response = (HttpWebResponse)ApiRequest(new Uri(requestString), requestMethod, dic).GetResponse())
                if (response.StatusCode == HttpStatusCode.Created)
                {
                    return true;
                }
            }
            catch (WebException e)
            {
                // An error response body is rethrown as the exception message. A WebException
                // without a response returns false. Other exceptions reach the caller.
                if (e.Response != null)
                {
                    throw new Exception(new StreamReader(e.Response.GetResponseStream()).ReadToEnd());
                }
            }

            return false;
        }

        private static SKRegistration LoadRegistrationSettings()
        {
            try
            {
                var pluginSettingsAll = EntityManager.INSTANCE.GetAll<PluginSettings>();
                var pluginSettings = pluginSettingsAll.Where(s => s.PluginKey == ConfigurationPlugin.AssemblyId).ToList();

                // Takes the first non-deleted record for this plugin's assembly id; if there is
                // none, FirstOrDefault gives null, the property access throws, and the catch
                // handles it.
                var settings = PluginSettingsService.Deserialize(pluginSettings.FirstOrDefault(s => s.PluginKey == ConfigurationPlugin.AssemblyId && !s.Deleted).RawValue);
                // The registration is stored as a TextBox entry whose key contains SKRegistration,
                // and its Value is itself JSON.
                var settingsRegistrationDeserializer = (TextBox)settings.Where(c => c.Key.Contains("SKRegistration")).FirstOrDefault();
                var settingsRegistrationJson = settingsRegistrationDeserializer.Value;

                return JsonConvert.DeserializeObject<SKRegistration>(settingsRegistrationJson);
            }
            catch (Exception e)
            {
                MessageBox.Show(Properties.Resources.ErrorLoadingSettings + " " + e.Message);
                // This exception escapes TryLoadSettings, because that call sits outside its try.
                throw new Exception(e.StackTrace);
            }
        }

        private static HttpWebRequest ApiRequest(Uri uriWithQuerry, string method, object parameters = null)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(uriWithQuerry);
            httpWebRequest.Method = method;
            httpWebRequest.ContentType = "application/json";

            // With no parameters the serializer produces the text null, so GET requests get no
            // body; otherwise the JSON is written as UTF-8.
            string parameteresString = JsonConvert.SerializeObject(parameters);
            if (parameteresString != "null")
            {
                byte[] querryBytes = Encoding.UTF8.GetBytes(parameteresString);

                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(querryBytes, 0, querryBytes.Length);
                }
            }

            return httpWebRequest;
        }
    }
}
