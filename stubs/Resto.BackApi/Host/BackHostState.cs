// Stand-in for the back-office host (not the real program): the in-memory catalogue the plugin API works on and the
// plugin settings store. BackHost loads the catalogue from a JSON file; tests build it in code. The settings records
// live in one JSON file (SettingsFile) that FrontHost reads too, as the server holds them for both sides.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Resto.Data;

namespace Resto.BackApi.Host
{
    public partial class BackHostState
    {
        public static BackHostState Current { get; set; } = new BackHostState();

        [JsonIgnore] public TextReader Input { get; set; } = TextReader.Null;
        [JsonIgnore] public TextWriter Output { get; set; } = TextWriter.Null;
        /// <summary>Everything shown: host lines, message boxes and their answers, as printed.</summary>
        [JsonIgnore] public HostStandIn.PrintedLines Printed { get; } = new HostStandIn.PrintedLines();

        public List<ProductGroup> ProductGroups { get; set; } = new List<ProductGroup>();
        public List<Product> Products { get; set; } = new List<Product>();
        public List<Group> Groups { get; set; } = new List<Group>();
        public List<OrderType> OrderTypes { get; set; } = new List<OrderType>();
        public List<PointOfSale> PointsOfSale { get; set; } = new List<PointOfSale>();
        [JsonIgnore] public List<PluginSettings> PluginSettings { get; set; } = new List<PluginSettings>();

        /// <summary>The shared settings file: a JSON array of PluginSettings records (Id, PluginKey, Name, RawValue,
        /// Deleted, DeletedDate, Created). Default: $RESTO_PLUGIN_SETTINGS, else resto-plugin-settings.json in the temp folder.</summary>
        public string SettingsFile { get; set; } = Environment.GetEnvironmentVariable("RESTO_PLUGIN_SETTINGS")
            ?? Path.Combine(Path.GetTempPath(), "resto-plugin-settings.json");

        public static BackHostState Load(string path)
        {
            var state = JsonConvert.DeserializeObject<BackHostState>(File.ReadAllText(path));
            state.LoadPluginSettings();
            return state;
        }

        public void LoadPluginSettings() =>
            PluginSettings = File.Exists(SettingsFile)
                ? JsonConvert.DeserializeObject<List<PluginSettings>>(File.ReadAllText(SettingsFile))
                : new List<PluginSettings>();

        /// <summary>Stores the record (replacing the one with its Id) and writes the settings file.</summary>
        public void StorePluginSettings(PluginSettings record)
        {
            var copy = record.Copy();
            var index = PluginSettings.FindIndex(s => s.Id == copy.Id);
            if (index < 0)
                PluginSettings.Add(copy);
            else
                PluginSettings[index] = copy;
            File.WriteAllText(SettingsFile, JsonConvert.SerializeObject(PluginSettings, Formatting.Indented));
            Print($"[HOST] plugin settings saved: '{copy.Name}' key {copy.PluginKey}" + (copy.Deleted ? " (deleted)" : ""));
        }

        /// <summary>The entities of every catalogue list whose element type is T or derives from it.</summary>
        public IEnumerable<T> Entities<T>() =>
            GetType().GetProperties()
                .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(List<>)
                            && typeof(T).IsAssignableFrom(p.PropertyType.GetGenericArguments()[0]))
                .SelectMany(p => ((IEnumerable)p.GetValue(this)).Cast<T>());

        /// <summary>Writes a line to the output and keeps it in Printed.</summary>
        public void Print(string line)
        {
            Printed.Add(line);
            Output.WriteLine(line);
            Output.Flush();
        }

        /// <summary>Prints the question and reads the user's answer from the next input line (null at the end of input).</summary>
        public string Ask(string question)
        {
            Print(question);
            var answer = Input.ReadLine();
            Print("> " + answer);
            return answer;
        }
    }
}
