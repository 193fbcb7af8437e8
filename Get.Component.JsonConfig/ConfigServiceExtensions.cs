using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Get.Component.JsonConfig.Abstractions;

namespace Get.Component.JsonConfig
{
    public static class ConfigServiceExtensions
    {
        /// <summary>
        /// Copies the values of the assembly's old &lt;assembly&gt;.dll.config (its applicationSettings
        /// and userSettings sections) into the properties of the same name, once: only into a
        /// settings file that was just created. Returns whether anything was copied.
        /// </summary>
        public static bool TryMigrateSettingsFromDotNetConfig<T>(this IConfigService<T> service, Assembly assembly)
            where T : class, new()
        {
            // Only a JsonConfigService whose file was just created is filled, so later starts
            // never overwrite saved settings.
            if (!(service is JsonConfigService<T> jsonService) || !jsonService.Created)
                return false;

            var configPath = assembly.Location + ".config";
            if (!File.Exists(configPath))
                return false;

            try
            {
                var settings = jsonService.Settings;
                var migrated = 0;
                var values = XDocument.Load(configPath).Descendants()
                    .Where(e => e.Name.LocalName == "applicationSettings" || e.Name.LocalName == "userSettings")
                    .Descendants("setting");
                foreach (var setting in values)
                {
                    // Property names match case-sensitively; a setting without a name or without a
                    // writable property is skipped.
                    var property = typeof(T).GetProperty((string)setting.Attribute("name") ?? "");
                    if (property == null || !property.CanWrite)
                        continue;
                    var value = (string)setting.Element("value") ?? "";
                    // ChangeType works only for IConvertible types; an enum, Guid or nullable
                    // property, or an empty value for a number, throws and aborts the whole
                    // migration without saving.
                    property.SetValue(settings, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
                    migrated++;
                }

                // The file is saved even when nothing matched.
                jsonService.Save(settings);
                jsonService.Logger.Info($"Migrated {migrated} settings from {configPath}");
                return migrated > 0;
            }
            catch (Exception e)
            {
                jsonService.Logger.Error($"Failed to migrate settings from {configPath}", e);
                return false;
            }
        }
    }
}
