/*
 * Read-only lookups: active products, product groups and payment types as front API types, a menu
 * as SSTMenu, and an image fetched by type string and Guid, returned untyped.
 */
using LormeDor.Plugin.Front.SmartKiosk.Services;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using System;
using System.Collections.Generic;

namespace LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Interfaces
{
    internal interface IDirectoryService
    {
        IReadOnlyList<IProduct> GetActiveProducts();
        IReadOnlyList<IProductGroup> GetProductGroups();
        IEnumerable<IPaymentType> GetPaymentTypes();

        SSTMenu GetDirectory();
        object GetImageById(string imageType, Guid imageId);
    }
}
