// Stand-in for the hosts' plugin loading (not the real programs), shared by FrontHost and BackHost.
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace PluginHosting
{
    public static class PluginSettingsFile
    {
        /// <summary>The plugin's types that load here (WPF windows do not load under Mono).</summary>
        public static Type[] LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes().Where(Loads).ToArray(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(Loads).ToArray(); }
        }

        /// <summary>Whether the type loads: under Mono a class with a field of a WPF control type does not.</summary>
        private static bool Loads(Type type)
        {
            try { return type != null && (typeof(ApplicationSettingsBase).IsAssignableFrom(type) || true); }
            catch (TypeLoadException) { return false; }
        }

        /// <summary>
        /// Mono's settings provider reads only the program's own .config, not the domain's: the plugin's
        /// settings are applied from its .dll.config here, as the real host's runtime reads them.
        /// </summary>
        public static void Apply(Assembly assembly)
        {
            foreach (var type in LoadableTypes(assembly).Where(t => typeof(ApplicationSettingsBase).IsAssignableFrom(t)))
            foreach (var group in new[] { "applicationSettings/", "userSettings/" })
            {
                if (!(ConfigurationManager.GetSection(group + type.FullName) is ClientSettingsSection section))
                    continue;
                var settings = (ApplicationSettingsBase)type.GetProperty("Default", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null);
                foreach (SettingElement element in section.Settings)
                {
                    var property = settings?.Properties[element.Name];
                    if (property == null)
                        continue;
                    var xml = element.Value.ValueXml;
                    var value = new SettingsPropertyValue(property)
                    {
                        SerializedValue = element.SerializeAs == SettingsSerializeAs.Xml ? xml.InnerXml : xml.InnerText
                    };
                    settings[element.Name] = value.PropertyValue;
                }
            }
        }
    }
}
