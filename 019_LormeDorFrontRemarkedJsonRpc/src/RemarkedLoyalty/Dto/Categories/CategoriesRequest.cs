/*
 * Builds the category list sent to the loyalty side from the POS product groups. The
 * CategoriesRequest constructor turns each group from PluginContext.Operations.GetProductGroups()
 * into a CategoryItem holding the group's id, name and parent id. CategoryItem.GetCategoryItems
 * does the same projection and returns it as a standalone list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.Data.Session;
using Resto.Front.Api.UI;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Categories
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// Запрос списка категорий
    /// </summary>
    public class CategoriesRequest
    {
        /// <summary>
        /// The product groups are read while the object is being constructed, so the list shows the
        /// groups as they were at that moment. Later changes appear only in a newly built request.
        /// </summary>
        public CategoriesRequest()
        {
            var productGroups = PluginContext.Operations.GetProductGroups();
            var categories = new List<CategoryItem>();

            // Each group becomes one item, in the order GetProductGroups yields them, with no
            // filtering or de-duplication.
            foreach (IProductGroup productGroup in productGroups)
            {
                // When TryGetParentByProductGroup returns null, the ?. operator leaves
                // ParentCategoryId null instead of throwing, which marks the category as
                // top-level.
                CategoryItem categoryItem = new CategoryItem
                {
                    CategoryId = productGroup.Id,
                    CategoryName = productGroup.Name,
                    ParentCategoryId = PluginContext.Operations.TryGetParentByProductGroup(productGroup)?.Id
                };
                categories.Add(categoryItem);
            }

            Categories = categories;
        }

        /// <summary>
        /// Перечень категорий.
        /// </summary>
        [JsonProperty("categories")]
        public List<CategoryItem> Categories { get; set; }
    }

    /// <summary>
    /// Категория
    /// </summary>
    public class CategoryItem
    {
        /// <summary>
        /// Идентификатор категории.
        /// </summary>
        [JsonProperty("guid")]
        public Guid CategoryId { get; set; }

        /// <summary>
        /// Наименование категории.
        /// </summary>
        [JsonProperty("name")]
        public string CategoryName { get; set; }

        /// <summary>
        /// Родительская категория..
        /// </summary>
        [JsonProperty("parent")]
        public Guid? ParentCategoryId { get; set; }

        /// <summary>
        /// This mapping is the same as in the CategoriesRequest constructor, so a change to one
        /// should be copied to the other to keep both lists consistent.
        /// </summary>
        public static List<CategoryItem> GetCategoryItems()
        {
            return PluginContext.Operations.GetProductGroups().Select(productGroup => new CategoryItem
            {
                CategoryId = productGroup.Id,
                CategoryName = productGroup.Name,
                ParentCategoryId = PluginContext.Operations.TryGetParentByProductGroup(productGroup)?.Id
            }).ToList();
        }
    }
}
