/*
 * Declares the reads behind the menu directory: active products, product groups, payment types, an
 * assembled SSTMenu, and an image looked up by type string and Guid, returned as object.
 */
using System;
using System.Collections.Generic;
using LormeDor.Front.Plugins.JsonRPC.Services;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Payments;

namespace LormeDor.Front.Plugins.JsonRPC.Transport.Services.Interfaces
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
