// Stand-in for the back-office host's plugin API (not the real assembly): plugin settings and the server call that
// stores them. Members were written from the plugins' calls; the store is BackHostState's settings file.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.BackApi.Host;
using Resto.Data;
using Resto.Framework.Data;

namespace Resto.Common.Plugins
{
    /// <summary>One named value of a plugin settings record.</summary>
    public abstract partial class Setting
    {
        public string Key { get; set; }
        public string LabelText { get; set; }
        public bool IsReadonly { get; set; }
    }

    public partial class TextBox : Setting
    {
        public string Value { get; set; }
    }

    /// <summary>Turns a setting list into a record's RawValue and back: a JSON array of objects, each with
    /// "Type" (the setting class name, e.g. "TextBox") and its properties (Key, LabelText, IsReadonly, Value).</summary>
    public static partial class PluginSettingsService
    {
        public static string Serialize(List<Setting> settings) =>
            new JArray(settings.Select(s =>
            {
                var item = JObject.FromObject(s);
                item.AddFirst(new JProperty("Type", s.GetType().Name));
                return item;
            })).ToString(Formatting.None);

        public static List<Setting> Deserialize(string rawValue) =>
            JArray.Parse(rawValue).Select(item =>
            {
                var type = typeof(Setting).Assembly.GetType("Resto.Common.Plugins." + (string)item["Type"])
                    ?? throw new FormatException("unknown setting type " + item["Type"]);
                return (Setting)item.ToObject(type);
            }).ToList();
    }
}

namespace Resto.Common
{
    /// <summary>The server service that stores plugin settings and hands them to the front (cash desks).</summary>
    public partial class FrontUpdateService
    {
        public IServiceMethodCall<object> UpdatePluginSettings(List<ByValue<PluginSettings>> settings) =>
            new ServiceMethodCall<object>(() =>
            {
                foreach (var setting in settings)
                    BackHostState.Current.StorePluginSettings(setting.Value);
                return null;
            });
    }

    internal class ServiceMethodCall<T> : IServiceMethodCall<T>
    {
        private readonly Func<T> _call;
        public ServiceMethodCall(Func<T> call) { _call = call; }
        public T Execute() => _call();
    }
}

namespace Resto.UI.Common
{
    public static partial class ServiceClientFactory
    {
        public static Resto.Common.FrontUpdateService FrontUpdateService { get; } = new Resto.Common.FrontUpdateService();
    }

    /// <summary>Runs a server call for the UI. Here the call is made at once, so what it stored is there on return.</summary>
    public partial class AsyncCallHelper<T>
    {
        public T Call(IServiceMethodCall<T> call) => Value = call.Execute();
    }
}
