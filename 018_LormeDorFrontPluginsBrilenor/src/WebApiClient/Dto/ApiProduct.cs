/*
 * Product line exchanged with the server, with modifiers nested in Products; Code holds a product
 * Guid as text.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.Brilenor.WebApiClient.Dto;

public class ApiProduct
{
    /// <summary>
    /// A null Quantity or a null Products list is left out of the serialized JSON.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public decimal? Quantity { get; set; }

    public string Code { get; set; }

    public string Name { get; set; }

    public decimal Price { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public List<ApiProduct> Products { get; set; } = null;
}
