using System;
using System.Collections.Generic;

namespace LormeDor.Front.Plugins.EvreVik.Cache
{
    /// <summary>The order as it was when the points were collected: its id, full sum and products.</summary>
    public class OrderCache
    {
        public Guid Id { get; set; }
        public decimal FullSum { get; set; }
        public List<ProductsCache> Products { get; set; }
    }
}
