using System.IO;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace LormeDor.Plugin.Front.SmartKiosk.iiko
{
    /// <summary>
    /// Dumps objects as JSON to named files in the plugin's data folder and reads them back (joined from 015
    /// JsonRPC/iiko/DebugHelper.cs, with ExistsFile).
    /// </summary>
    public static class DebugHelper
    {
        private static string PathOf(string name) =>
            Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), name + ".json");

        public static void DumpToFile(string name, object data)
        {
            try
            {
                File.WriteAllText(PathOf(name), JsonConvert.SerializeObject(data, Formatting.Indented));
            }
            catch (System.Exception e)
            {
                PluginContext.Log.Error($"Could not dump {name}", e);
            }
        }

        public static bool ExistsFile(string name) => File.Exists(PathOf(name));

        /// <summary>The object read from the file, or the type's default when there is no such file.</summary>
        public static T LoadFromFile<T>(string name)
        {
            var path = PathOf(name);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default;
        }
    }
}
