// Stand-in for the back-office host's plugin API (not the real assembly): the product members the SmartKiosk back
// plugin (009) reads - type, sizes, unit, modifiers, scale, modifier schema, tree code - and the list Sort extension.
// Members were written from 009's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Resto.Data
{
    public enum ProductType { DISH, GOODS, MODIFIER, SERVICE, PREPARED }

    /// <summary>A size the product is sold in.</summary>
    public partial class ProductSize : Resto.Framework.Data.PersistedEntity
    {
        public LocalizableName Name { get; set; }
        [JsonIgnore] public string NameLocal => Name?.Local;
    }

    public partial class MeasureUnit : Resto.Framework.Data.PersistedEntity
    {
        /// <summary>The unit's fixed system name, e.g. "kg".</summary>
        public string SystemName { get; set; }
    }

    public partial class ProductScale : Resto.Framework.Data.PersistedEntity { }

    public partial class ModifierSchema : Resto.Framework.Data.PersistedEntity { }

    public partial class ProductModifier : Resto.Framework.Data.PersistedEntity { }

    public abstract partial class ProductTreeEntity
    {
        public string Code { get; set; }
    }

    public partial class Product
    {
        public ProductType Type { get; set; } = ProductType.DISH;
        public List<ProductSize> ProductSizes { get; set; }
        public ProductSize DefaultSize { get; set; }
        public MeasureUnit MainUnit { get; set; } = new MeasureUnit { SystemName = "pcs" };
        public List<ProductModifier> Modifiers { get; set; } = new List<ProductModifier>();
        public ProductScale ProductScale { get; set; }
        public ModifierSchema ModifierSchema { get; set; }
    }
}

namespace Resto.Framework.Common
{
    public static partial class Extensions
    {
        /// <summary>Sorts the list in place by the key (stable).</summary>
        public static void Sort<T, TKey>(this List<T> list, Func<T, TKey> key)
        {
            var sorted = list.OrderBy(key).ToList();
            list.Clear();
            list.AddRange(sorted);
        }
    }
}
