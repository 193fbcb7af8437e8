// Stand-in for the back-office host's plugin API (not the real assembly): the catalogue entities and the entity
// manager over BackHostState's in-memory catalogue. Members were written from the plugins' calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Resto.BackApi.Host;
using Resto.Framework.Data;

namespace Resto.Framework.Data
{
    public abstract partial class PersistedEntity
    {
        public Guid Id { get; set; }
        public bool Deleted { get; set; }
    }

    public partial class EntityManager
    {
        public static EntityManager INSTANCE { get; } = new EntityManager();

        /// <summary>All entities of the type (and its subtypes). Settings records come as copies, as from the server:
        /// a change reaches the store only through FrontUpdateService.UpdatePluginSettings.</summary>
        public ReadOnlyCollection<T> GetAll<T>() =>
            BackHostState.Current.Entities<T>().Select(e => e is Resto.Data.PluginSettings s ? (T)(object)s.Copy() : e).ToList().AsReadOnly();

        public ReadOnlyCollection<T> GetAllNotDeleted<T>() =>
            GetAll<T>().Where(e => !(e is PersistedEntity p && p.Deleted)).ToList().AsReadOnly();

        public T Get<T>(Guid id) where T : PersistedEntity => GetAll<T>().FirstOrDefault(e => e.Id == id);

        /// <summary>Nothing is held back here: every change is stored when it is sent.</summary>
        public void SaveEntities() { }
    }

    /// <summary>An entity sent to the server by value.</summary>
    public partial class ByValue<T>
    {
        public ByValue(T value) { Value = value; }
        public T Value { get; }
    }

    /// <summary>A prepared server call; AsyncCallHelper runs it.</summary>
    public partial interface IServiceMethodCall<T>
    {
        T Execute();
    }
}

namespace Resto.Data
{
    /// <summary>A name with its text in the local language.</summary>
    [JsonConverter(typeof(LocalizableNameConverter))]
    public partial class LocalizableName
    {
        public LocalizableName(string local) { Local = local; }
        public string Local { get; set; }
        public override string ToString() => Local;
    }

    /// <summary>Reads and writes a LocalizableName as its plain text.</summary>
    public class LocalizableNameConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(LocalizableName);
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
            reader.Value == null ? null : new LocalizableName((string)reader.Value);
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
            writer.WriteValue(((LocalizableName)value).Local);
    }

    /// <summary>A node of the nomenclature tree: a product or a product group.</summary>
    public abstract partial class ProductTreeEntity : PersistedEntity
    {
        public Guid ParentId { get; set; }
        public LocalizableName Name { get; set; }
        [JsonIgnore] public string NameLocal => Name?.Local;
        public string Num { get; set; }
    }

    public partial class ProductGroup : ProductTreeEntity { }

    public partial class Product : ProductTreeEntity
    {
        public string FullName { get; set; }
    }

    /// <summary>A restaurant group (point-of-sale group) with its sections.</summary>
    public partial class Group : PersistedEntity
    {
        public string NameLocal { get; set; }
        public List<RestaurantSection> RestaurantSections { get; set; } = new List<RestaurantSection>();
        public override string ToString() => NameLocal;
    }

    public partial class RestaurantSection : PersistedEntity
    {
        public string Name { get; set; }
        public List<Table> Tables { get; set; } = new List<Table>();
    }

    public partial class Table : PersistedEntity
    {
        public int Num { get; set; }
        public override string ToString() => Num.ToString();
    }

    public enum OrderServiceType { COMMON, DELIVERY_PICKUP }

    public partial class OrderType : PersistedEntity
    {
        public string Name { get; set; }
        public OrderServiceType OrderServiceType { get; set; }
        public override string ToString() => Name;
    }

    public partial class PointOfSale : PersistedEntity
    {
        public string Name { get; set; }
    }

    /// <summary>One plugin settings record as the server keeps it; RawValue is a serialized setting list
    /// (PluginSettingsService). Kept in the JSON file that BackHost and FrontHost share.</summary>
    public partial class PluginSettings : PersistedEntity
    {
        [JsonConstructor] private PluginSettings() { }

        public PluginSettings(Guid id, Guid pluginKey, string name, string rawValue)
        {
            Id = id;
            PluginKey = pluginKey;
            Name = name;
            RawValue = rawValue;
            Created = DateTime.Now;
        }

        public Guid PluginKey { get; set; }
        public string Name { get; set; }
        public string RawValue { get; set; }
        public DateTime? DeletedDate { get; set; }
        public DateTime Created { get; set; }

        internal PluginSettings Copy() => (PluginSettings)MemberwiseClone();
    }
}
