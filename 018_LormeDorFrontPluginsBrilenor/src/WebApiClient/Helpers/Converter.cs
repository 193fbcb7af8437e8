/*
 * Maps front API catalog products and order items to ApiProduct. The item conversions derive a
 * unit price from the sum and the amount: ResultSum 300 with Amount 2 gives 150, and an Amount of
 * 0 gives the sum itself instead of dividing by zero.
 */
using System.Collections.Generic;
using LormeDor.Front.Plugins.Brilenor.WebApiClient.Dto;
using Resto.Front.Api.V5.Data.Assortment;
using Resto.Front.Api.V5.Data.Orders;

namespace LormeDor.Front.Plugins.Brilenor.WebApiClient.Helpers;

internal class Converter
{
    /// <summary>
    /// Catalog product at its list price, with Quantity and Products left null so both are omitted
    /// when serialized.
    /// </summary>
    public static ApiProduct IikoProductToApiProduct(IProduct product)
    {
        var apiProduct = new ApiProduct
        {
            Code = product.Id.ToString(),
            Name = product.Name,
            Price = product.Price
        };
        return apiProduct;
    }

    public static ApiProduct ProcessedProductToApiProduct(IOrderProductItem product)
    {
        var apiProduct = new ApiProduct
        {
            Code = product.Product.Id.ToString(),
            Name = product.Product.Name,
            Price = product.Amount != 0 ? product.ResultSum / product.Amount : product.ResultSum,
            Quantity = product.Amount
        };

        // Products is always set, so an item without modifiers carries an empty list rather than
        // omitting the field.
        var modifiers = new List<ApiProduct>();
        foreach (var modifier in product.AssignedModifiers)
        {
            modifiers.Add(ModifierToApiProduct(modifier));
        }

        apiProduct.Products = modifiers;
        return apiProduct;
    }

    public static ApiProduct ModifierToApiProduct(IOrderModifierItem product)
    {
        var apiProduct = new ApiProduct
        {
            Code = product.Product.Id.ToString(),
            Name = product.Product.Name,
            Price = product.Amount != 0 ? product.ResultSum / product.Amount : product.ResultSum,
            Quantity = product.Amount
        };
        return apiProduct;
    }
}
