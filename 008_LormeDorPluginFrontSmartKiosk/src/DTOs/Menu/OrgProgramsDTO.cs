/*
 * Turns cabinet loyalty programs into the flat list of campaigns the kiosk plugin evaluates.
 * TRNOrgPrograms keeps the programs and campaigns that are active and inside their date windows at
 * construction time. It builds an OrgProgram per campaign and drops those left without conditions
 * or actions. OrgProgram gathers order-binding rules into Action and Condition objects, which
 * deserialize each rule's Settings JSON, and OrgProgramsHelper resolves product masks to product
 * ids. The helper reads the static TRNOrgPrograms.AllProducts, so that list must be assigned
 * before any campaign is converted.
 */
using LormeDor.Plugin.Front.SmartKiosk.Services;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Plugin.Front.SmartKiosk.DTOs.Menu
{
    /// <summary>
    /// Рекламная кампания на стороне плагина
    /// </summary>
    public class TRNOrgPrograms
    {
        /// <summary>
        /// Shared by every instance and read by OrgProgramsHelper; each constructor overwrites it,
        /// so the latest construction decides which products masks resolve against.
        /// </summary>
        public static List<IProduct> AllProducts;
        /// <summary>
        /// Список рекламных кампаний
        /// </summary>
        public readonly List<OrgProgram> OrgPrograms = new List<OrgProgram>();
        public TRNOrgPrograms()
        {
            // The parameterless form yields no campaigns and resets the shared product list to
            // empty.
            OrgPrograms = new List<OrgProgram>();
            AllProducts = new List<IProduct>();
        }
        public TRNOrgPrograms(
            List<TRNOrgProgramsInfoBiz> discountsInfo,
            List<IProduct> products)
        {
            // Assigned before any OrgProgram is built, because mask conversion inside those
            // constructors reads it.
            AllProducts = products;
            // A program needs IsActive and a service window containing the current time. A missing
            // bound is open, and both comparisons are strict, so a bound equal to now excludes the
            // program.
            var programs =
                discountsInfo
                    .Where(w => w.IsActive &&
                                (!w.ServiceFrom.HasValue || w.ServiceFrom < DateTime.Now) &&
                                (!w.ServiceTo.HasValue || w.ServiceTo > DateTime.Now)).ToList();
            foreach (var program in programs)
            {
                // order restarts at 1 for each program and is consumed by every campaign passing
                // the date filter before empty ones are removed, so campaigns A, B, C with B empty
                // keep orders 1 and 3.
                int order = 1;
                List<OrgProgram> orderPrograms = program.MarketingCampaigns
                    .Where(w => w.IsActive && (!w.PeriodFrom.HasValue || w.PeriodFrom < DateTime.Now) &&
                                (!w.PeriodTo.HasValue || w.PeriodTo > DateTime.Now))
                    .Select(inner => new OrgProgram(inner, order++)).Where(w => w.Conditions.Count != 0 || w.Actions.Count != 0).ToList();
                // Campaigns from all programs go into one list, so Order values repeat across
                // programs.
                OrgPrograms.AddRange(orderPrograms);
            }
        }
    }

    public class OrgProgram
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("order")]
        public int Order { get; set; }
        [JsonProperty("conditions")]
        public List<Condition> Conditions { get; set; }
        [JsonProperty("actions")]
        public List<Action> Actions { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }

        public OrgProgram(MarketingCampaign marketingCampaign, int order)
        {
            Id = marketingCampaign.Id;
            Order = order;
            Name = marketingCampaign.Name;
            Description = marketingCampaign.Description ?? string.Empty;
            // Rules from every binding are collected into Actions and Conditions.
            Actions = new List<Action>();
            Conditions = new List<Condition>();
            // Only OrderActionConditionBindings is read; the periodic and overdraft bindings are
            // not used here.
            foreach (OrderActionConditionBinding binding in marketingCampaign.OrderActionConditionBindings)
            {
                // Action numbers continue across bindings: if the first binding contributes two
                // actions (1, 2), the next starts at 3. Only percent, fixed-sum and special-price
                // actions are kept, matched as substrings of TypeName.
                var orderActionID = Actions.Count + 1;
                Actions.AddRange(binding.Actions.Where(w =>
                        w.TypeName.Contains(nameof(OrderPercentDiscountAction)) ||
                        w.TypeName.Contains(nameof(OrderFixedSumDiscountAction)) ||
                        w.TypeName.Contains(nameof(SpecialPriceAction)))
                    .Select(i => new Action(i, orderActionID++)));
                // The counter is reused and reset so that conditions are numbered
                // independently of actions.
                orderActionID = Conditions.Count + 1;
                // Only ProductInOrderCondition rules become conditions; other condition types are
                // dropped.
                Conditions.AddRange(binding.Conditions.Where(w => w.TypeName.Contains(nameof(ProductInOrderCondition))).Select(i => new Condition(i, orderActionID++)));
            }
        }
    }

    public class Condition
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("order")]
        public int Order { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("condition")]
        public dynamic Conditions { get; set; }

        public Condition(ConditionBiz conditionsBiz, int order)
        {
            Id = conditionsBiz.Id;
            Order = order;
            Type = conditionsBiz.TypeName;
            ProductInOrderCondition conditions = null;
            // A non-matching type leaves the payload null. For ProductInOrderCondition the
            // Settings JSON is read and mapped: ItemsCount becomes Amount, CheckedType becomes
            // CompareType, and MaskItems are resolved to product ids.
            if (conditionsBiz.TypeName.Contains(nameof(ProductInOrderCondition)))
            {
                ProductInOrderConditionBiz temporaryCondition = JsonConvert.DeserializeObject<ProductInOrderConditionBiz>(conditionsBiz.Settings);
                conditions = new ProductInOrderCondition
                {
                    Amount = temporaryCondition.ItemsCount,
                    CompareType = temporaryCondition.CheckedType,
                    Items = OrgProgramsHelper.MaskConverter(temporaryCondition.MaskItems),
                    MultiplicityEnabled = temporaryCondition.MultiplicityEnabled,
                    IgnoreFreeItems = temporaryCondition.IgnoreFreeItems
                };
            }
            Conditions = conditions;
        }
    }

    public class Action
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("order")]
        public int Order { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("action")]
        public dynamic Actions { get; set; }

        public Action(ActionBiz actionBiz, int order)
        {
            Id = actionBiz.Id;
            Order = order;
            Type = actionBiz.TypeName;
            // Type names are tested in this order with Contains, so a name matching several types
            // takes the first branch, and an unmatched name leaves Actions null.
            if (actionBiz.TypeName.Contains(nameof(OrderPercentDiscountAction)))
            {
                OrderPercentOrgProgramsActionBiz percentActionBiz = JsonConvert.DeserializeObject<OrderPercentOrgProgramsActionBiz>(actionBiz.Settings);
                OrderPercentDiscountAction percentAction = new OrderPercentDiscountAction
                {
                    Amount = percentActionBiz.DiscountPercent,
                    AppliedToDiscountedItems = percentActionBiz.AppliedToDiscountedItems
                };
                Actions = percentAction;
            }
            else if (actionBiz.TypeName.Contains(nameof(OrderFixedSumDiscountAction)))
            {
                OrderFixedSumOrgProgramsActionBiz sumActionBiz = JsonConvert.DeserializeObject<OrderFixedSumOrgProgramsActionBiz>(actionBiz.Settings);
                OrderFixedSumDiscountAction sumAction = new OrderFixedSumDiscountAction
                {
                    Amount = sumActionBiz.DiscountSum
                };
                Actions = sumAction;
            }
            else if (actionBiz.TypeName.Contains(nameof(SpecialPriceAction)))
            {
                SpecialPriceActionBiz specialActionBiz = JsonConvert.DeserializeObject<SpecialPriceActionBiz>(actionBiz.Settings);
                SpecialPriceAction specialAction = new SpecialPriceAction
                {
                    IncludeModifiers = specialActionBiz.IncludeModifiers,
                    Items = OrgProgramsHelper.ItemBizConverter(specialActionBiz.Items)
                };
                // A special price whose masks resolved to no products leaves Actions null, but
                // OrgProgram still keeps the Action object.
                if (specialAction.Items.Count != 0)
                {
                    Actions = specialAction;
                }
            }
        }
    }

    /// <summary>
    /// Хэлпер, обрабатывающих условия и действия акции
    /// </summary>
    public static class OrgProgramsHelper
    {
        /// <summary>
        /// Конвертация словаря масок в кабинете в список масок для плагина
        /// </summary>
        /// <param name="maskItems">маска с кабинета</param>
        /// <returns>Список масок</returns>
        public static List<Guid> MaskConverter(List<MaskItem> maskItems)
        {
            var products = TRNOrgPrograms.AllProducts;
            var items = new List<Guid>();
            foreach (MaskItem item in maskItems)
            {
                try
                {
                    // MaskType 3 matches a product by FullName and any other type by Number,
                    // taking the first match's Id. When none matches, FirstOrDefault gives null
                    // and reading Id throws. The catch then logs and skips that mask, so the
                    // result can be shorter than the input.
                    var mask = item.MaskType != 3 ? products.Where(w => w.Number == item.MaskValue).FirstOrDefault().Id : products.Where(w => w.FullName == item.MaskValue).FirstOrDefault().Id;
                    items.Add(mask);
                }
                catch (Exception e)
                {
                    PluginContext.Log.Warn("Condition MaskConverter failed. Item with mask: " + item.MaskValue + " doesnt found");
                }
            }
            return items;
        }

        /// <summary>
        /// Преобразование в формат плагина товаров, участвующих в Actions
        /// </summary>
        /// <param name="itemsBiz">Маски товаров из кабинета</param>
        /// <returns>Маски товаров</returns>
        public static List<ItemAction> ItemBizConverter(List<ItemBiz> itemsBiz)
        {
            var items = new List<ItemAction>();
            var products = TRNOrgPrograms.AllProducts;
            // MaskValue may hold several masks separated by ';', e.g. "101;102" looks up two
            // products. MaskType 3 compares FullName and other types compare Number. Unresolved
            // masks are logged and skipped as in MaskConverter.
            foreach (ItemBiz itemBiz in itemsBiz)
            {
                var masks = new List<Guid>();
                if (itemBiz.MaskType != 3)
                {
                    foreach (string mask in itemBiz.MaskValue.Split(';').ToList())
                    {
                        try
                        {
                            masks.Add(products.Where(w => w.Number == mask).FirstOrDefault().Id);
                        }
                        catch (Exception e)
                        {
                            PluginContext.Log.Warn("Action MaskConverter failed. Item with mask: " + mask + " doesnt found");
                        }
                    }
                }
                else
                {
                    foreach (string mask in itemBiz.MaskValue.Split(';').ToList())
                    {
                        try
                        {
                            masks.Add(products.Where(w => w.FullName == mask).FirstOrDefault().Id);
                        }
                        catch (Exception e)
                        {
                            PluginContext.Log.Warn("Action MaskConverter failed. Item with mask: " + mask + " doesnt found");
                        }
                    }
                }

                // An item whose masks all failed to resolve is dropped rather than kept with an
                // empty product list.
                if (masks.Count != 0)
                {
                    items.Add(new ItemAction
                    {
                        Products = masks,
                        Amount = itemBiz.Quantity,
                        Size = itemBiz.Size,
                        ApplyType = itemBiz.ApplyMaskFilter,
                        SpecialPriceType = itemBiz.SpecialPriceType
                    });
                }
            }
            return items;
        }
    }
}
