/*
 * Builds the menu snapshot sent over JSON-RPC from the front API's assortment data. SSTMenu's
 * constructor drives the process: it records stock-limited product ids in DisabledIds, prunes the
 * given hierarchy to visible products and all groups, converts it to a sorted group tree, and
 * wraps scales and compound templates. Building templates creates group modifiers, which append
 * their child product ids to the static TargetProductsIds. That list is then deduplicated and,
 * unless UseAllProducts is set, decides which products are exported. Both static lists are shared
 * by every SSTMenu instance, so the order of construction steps matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AustinHarris.JsonRpc;
using LormeDor.Front.Plugins.JsonRPC.iiko;
using LormeDor.Front.Plugins.JsonRPC.Services;
using LormeDor.SST.Plugins.Back.Enums;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Helpers;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Organization;

namespace LormeDor.Front.Plugins.JsonRPC.DTO
{
	internal class MenuSimpleModifier
	{
		public Guid ProductId { get; set; }
		public int MinimumAmount { get; set; }
		public int MaximumAmount { get; set; }
		public int DefaultAmount { get; set; }
		public int FreeOfChargeAmount { get; set; }
		public bool AmountIndependentOfParentAmount { get; set; }

		public MenuSimpleModifier(ISimpleModifier simpleModifier)
		{
			ProductId = simpleModifier.Product.Id;
			MinimumAmount = simpleModifier.MinimumAmount;
			MaximumAmount = simpleModifier.MaximumAmount;
			DefaultAmount = simpleModifier.DefaultAmount;
			FreeOfChargeAmount = simpleModifier.FreeOfChargeAmount;
			AmountIndependentOfParentAmount = simpleModifier.AmountIndependentOfParentAmount;
		}
	}

	internal class MenuChildModifier
	{
		public Guid ProductId { get; set; }
		public int DefaultAmount { get; set; }
		public bool HideIfDefaultAmount { get; set; }
		public int MinimumAmount { get; set; }
		public int MaximumAmount { get; set; }
		public int FreeOfChargeAmount { get; set; }
		public bool AmountIndependentOfParentAmount { get; set; }

		public MenuChildModifier(IChildModifier childModifier)
		{
			ProductId = childModifier.Product.Id;
			DefaultAmount = childModifier.DefaultAmount;
			HideIfDefaultAmount = childModifier.HideIfDefaultAmount;
			MinimumAmount = childModifier.MinimumAmount;
			MaximumAmount = childModifier.MaximumAmount;
			FreeOfChargeAmount = childModifier.FreeOfChargeAmount;
			AmountIndependentOfParentAmount = childModifier.AmountIndependentOfParentAmount;
		}
	}

	internal class MenuGroupModifier
	{
		public Guid GroupId { get; set; }
		public string Name { get; set; }
		public IReadOnlyList<MenuChildModifier> Items { get; set; }
		public int MinimumAmount { get; set; }
		public int MaximumAmount { get; set; }
		public int FreeOfChargeAmount { get; set; }

		public MenuGroupModifier(IGroupModifier groupModifier)
		{
			MinimumAmount = groupModifier.MinimumAmount;
			MaximumAmount = groupModifier.MaximumAmount;
			FreeOfChargeAmount = groupModifier.FreeOfChargeAmount;
			GroupId = groupModifier.ProductGroup.Id;
			Name = groupModifier.ProductGroup.Name;
			// Each child modifier copies its limits from the API object and keeps only the product
			// id, not the product itself.
			Items = groupModifier.Items.Select(i => new MenuChildModifier(i)).ToList();

			var productIds = Items.Select(i => i.ProductId).ToList();
			// Side effect: every group modifier built, including those built for templates, adds
			// its item product ids to the shared target list. Duplicates are allowed here because
			// SSTMenu removes them before filtering products.
			SSTMenu.TargetProductsIds.AddRange(productIds);
		}
	}

	internal class MenuTemplatedModifierParams
	{
		public Guid? Product { get; set; }
		public Guid? GroupId { get; set; }
		public int DefaultAmount { get; set; }
		public int FreeOfChargeAmount { get; set; }
		public int? MinimumAmount { get; set; }
		public int? MaximumAmount { get; set; }

		public MenuTemplatedModifierParams(ITemplatedModifierParams templatedModifierParams)
		{
			// Product and GroupId come out null when the params have no product or no product
			// group.
			Product = templatedModifierParams?.Product?.Id;
			GroupId = templatedModifierParams?.ProductGroup?.Id;
			DefaultAmount = templatedModifierParams.DefaultAmount;
			FreeOfChargeAmount = templatedModifierParams.FreeOfChargeAmount;
			MinimumAmount = templatedModifierParams.MinimumAmount;
			MaximumAmount = templatedModifierParams.MaximumAmount;
		}
	}

	internal class MenuProductScale
	{
		public string Name { get; set; }
		public Guid? DefaultSize { get; set; }
		public Guid Id { get; set; }

		public IReadOnlyList<IProductSize> Sizes { get; set; }

		public MenuProductScale(IProductScale scale)
		{
			Id = scale.Id;
			Name = scale.Name;
			DefaultSize = scale.DefaultSize?.Id;
			// Sizes are the API's own size objects, not priced copies; see MenuProductScaleFull
			// for the priced form.
			Sizes = PluginContext.Operations.GetProductScaleSizes(scale);
		}
	}

	internal class MenuProductSizeFull
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public int MenuIndex { get; set; }
		public decimal Price { get; set; }

		public MenuProductSizeFull(IProduct product, IProductSize size)
		{
			Id = size.Id;
			Name = size.Name;
			MenuIndex = size.MenuIndex;
			try
			{
				// Price is looked up for the current moment, so two menus built at different times
				// can show different prices.
				Price = PluginContext.Operations.GetPrice(product, size, null, DateTime.Now);
			}
			catch (Exception ex)
			{
				// On failure the error is logged and Price stays at its default of 0 rather than
				// aborting the whole menu.
				PluginContext.Log.Error("Got error while getting price for product size", ex);
			}
		}
	}

	internal class MenuProductScaleFull
	{
		public string Name { get; set; }
		public Guid? DefaultSize { get; set; }
		public Guid Id { get; set; }

		public List<MenuProductSizeFull> Sizes { get; set; }

		public MenuProductScaleFull(IProduct product, IProductScale scale)
		{
			Id = scale.Id;
			Name = scale.Name;
			var sizes = PluginContext.Operations.GetProductScaleSizes(scale);
			// DefaultSize is set only if the scale's default is among the sizes returned for it;
			// otherwise it stays null.
			if (scale.DefaultSize != null && sizes.Any(s => s.Id == scale.DefaultSize.Id))
			{
				DefaultSize = scale.DefaultSize.Id;
			}
			Sizes = new List<MenuProductSizeFull>();
			foreach(var size in sizes)
			{
				Sizes.Add(new MenuProductSizeFull(product, size));
			}
		}
	}

	internal class MenuCompoundItemTemplate
	{
		public string Name { get; set; }
		public bool AllowProductsCombining { get; set; }
		public Guid? Scale { get; set; }
		public Guid Id { get; set; }

		public List<MenuSimpleModifier> SimpleModifiers { get; set; }
		public List<MenuGroupModifier> GroupModifiers { get; set; }

		public MenuCompoundItemTemplate(ICompoundItemTemplate template)
		{
			Id = template.Id;
			Name = template.Name;
			AllowProductsCombining = template.AllowProductsCombining;
			Scale = template.Scale?.Id;
			// Building the group modifiers here fills SSTMenu.TargetProductsIds, so templates must
			// be built before that list is used.
			SimpleModifiers = PluginContext.Operations.GetCommonSimpleModifiersByCompoundItemTemplate(template).Select(m => new MenuSimpleModifier(m)).ToList();
			GroupModifiers = PluginContext.Operations.GetCommonGroupModifiersByCompoundItemTemplate(template).Select(m => new MenuGroupModifier(m)).ToList();
		}
	}

	internal class MenuProductFull
	{
		public string Name { get; set; }
		public string FullName { get; set; }
		public string Description { get; set; }
		public string ForeignName { get; set; }
		public string DescriptionForeign { get; set; }
		public decimal FoodValueFat { get; set; }
		public decimal FoodValueProtein { get; set; }
		public decimal FoodValueCarbohydrate { get; set; }
		public decimal FoodValueCaloricity { get; set; }
		public decimal Price { get; set; }
		public ProductType Type { get; set; }
		public IProductCategory Category { get; set; }
		public int MenuIndex { get; set; }
		public string Number { get; set; }
		public MenuProductScaleFull Scale { get; set; }
		public decimal? TaxPercent { get; set; }
		public string MeasuringUnitName { get; set; }
		public bool AllowedForSale { get; set; }
		public Guid Id { get; set; }
		public MenuProductFull(IProduct iProduct)
		{
			// The product is fetched again by id, and PropertyCopier then fills this object's
			// properties from that fetched product.
			var product = PluginContext.Operations.GetProductById(iProduct.Id);
			PropertyCopier<IProduct, MenuProductFull>.Copy(product, this);
			// A missing tax percent is sent as -1.
			TaxPercent = TaxPercent ?? -1;
			if (product.Scale != null)
			{
				Scale = new MenuProductScaleFull(product, product.Scale);
			}
			
			// Uses the Id left on this object after the copy. DisabledIds must already be filled,
			// which SSTMenu does before creating any MenuProductFull.
			AllowedForSale = !SSTMenu.DisabledIds.Contains(Id);
		}
	}

	internal class MenuHierarchy
	{
		[JsonProperty("root")]
		public List<MenuGroup> Root;

		public static implicit operator MenuHierarchy(SSTHierarchy hierarchy)
		{
			// A root is a group whose PID matches no item Id in the list. For example, a group
			// whose parent was never in the list, or was removed from it, becomes a root, while a
			// group nested under a listed group does not.
			var rawRoot = hierarchy.Items.Where(i => !i.IsProduct && hierarchy.Items.All(item => item.Id != i.PID)).ToList();

			var hi = new MenuHierarchy
			{
				Root = rawRoot.Select(g => (MenuGroup)g).ToList()
			};
			// The roots are ordered by MenuIndex after conversion, so the JSON root order follows
			// menu position.
			hi.Root = hi.Root.OrderBy(g => g.MenuIndex).ToList();
			return hi;
		}
	}

	internal class SSTMenu
	{
		public List<MenuProductFull> Products { get; set; }
		public IReadOnlyList<MenuProductScale> Scales { get; set; }
		public IReadOnlyList<MenuCompoundItemTemplate> Templates { get; set; }
		public MenuHierarchy Hierarchy { get; set; }

		/// <summary>
		/// Products whose remaining amount is strictly below this setting are disabled. For
		/// example, with a setting of 1, a remaining amount of 0 disables the product and 1 leaves
		/// it allowed.
		/// </summary>
		private readonly int allowedAmount = Properties.Settings.Default.StopListAmount;

		public SSTMenu(SSTHierarchy extHierarchy)
		{
			var allProducts = PluginContext.Operations.GetVisibleProducts();

			var disabledProducts = PluginContext.Operations.GetProductsRemainingAmounts().Where(s => s.Value < allowedAmount);
			foreach (var p in disabledProducts)
			{
				// DisabledIds is static; this loop adds to it without clearing earlier entries.
				DisabledIds.Add(p.Key.Id);
			}

			// Groups are always kept, but a product item stays only if it is among the visible
			// products.
			extHierarchy.Items = extHierarchy.Items.Where(p => allProducts.Any(prod => p.Id == prod.Id) || !p.IsProduct).ToList();
			SrcHierarchy = extHierarchy;

			// The implicit MenuHierarchy conversion runs here on the already pruned items.
			Hierarchy = extHierarchy;

			var scales = PluginContext.Operations.GetProductScales();
			Scales = scales.Select(s => new MenuProductScale(s)).ToList();

			var templates = PluginContext.Operations.GetCompoundItemTemplates();
			// This step must come before the dedup and product filter below, because building the
			// templates fills TargetProductsIds.
			Templates = templates.Select(t => new MenuCompoundItemTemplate(t)).ToList();

			// Logged before Distinct, so this count includes repeated ids from modifiers shared by
			// several groups.
			PluginContext.Log.Info(String.Format("Raw target IDs count: {0}", TargetProductsIds.Count));
			TargetProductsIds = TargetProductsIds.Distinct().ToList();

			var groups = extHierarchy.Items.Where(i => !i.IsProduct).ToList();
			if (Properties.Settings.Default.UseAllProducts)
			{
				Products = allProducts.Select(p => new MenuProductFull(p)).ToList();
			}
			else
			{
				// Only products used as group-modifier items make it into the menu in this mode.
				// Each MenuProductFull re-fetches its product and computes prices.
				Products = allProducts.Where(p => TargetProductsIds.Contains(p.Id)).Select(p => new MenuProductFull(p)).ToList();
			}

			PluginContext.Log.Info(String.Format("Ext products count: {0}", extHierarchy.Items.Count(i => i.IsProduct)));
			PluginContext.Log.Info(String.Format("Groups count: {0}", groups.Count));
			PluginContext.Log.Info(String.Format("Target IDs count: {0}", TargetProductsIds.Count));
			PluginContext.Log.Info(String.Format("All products count: {0}", allProducts.Count));

			PluginContext.Log.Info(String.Format("Target products count: {0}", Products.Count));
		}

		/// <summary>
		/// Shared across all instances and filled as a side effect of constructing
		/// MenuGroupModifier.
		/// </summary>
		public static List<Guid> TargetProductsIds = new List<Guid>();
		public static List<Guid> DisabledIds = new List<Guid>();

		/// <summary>
		/// Holds the last pruned hierarchy given to an SSTMenu constructor, overwritten by each new
		/// menu.
		/// </summary>
		public static SSTHierarchy SrcHierarchy { get; set; }
	}

	public class SSTConfig
	{
		public Guid Id { get; set; }
		public string MAC { get; set; }
		public string Code { get; set; }
		public WorkingState Mode { get; set; }
		public Guid? SalePointId { get; set; }
		public string Name { get; set; }
		/// <summary>
		/// A new config starts with a theme holding the default colours instead of null.
		/// </summary>
		public SSTTheme Theme { get; set; } = new SSTTheme();
		public bool PrintReports { get; set; }
		public WorkingState[] WorkingModes { get; set; }

		public Guid? DefaultTableId { get; set; }
	}

	public class SSTTheme
	{
		/// <summary>
		/// Every colour defaults to the same string value until it is set.
		/// </summary>
		public string background { get; set; } = "#FFFFFFFF";

		public string elementBackground { get; set; } = "#FFFFFFFF";

		public string text { get; set; } = "#FFFFFFFF";
		public string secondaryTextColor { get; set; } = "#FFFFFFFF";

		public string cancelButton { get; set; } = "#FFFFFFFF";

		public string acceptButton { get; set; } = "#FFFFFFFF";

		public string accent { get; set; } = "#FFFFFFFF";

		public string disabledButton { get; set; } = "#FFFFFFFF";

		/// <summary>
		/// Defaults to 0 when not set.
		/// </summary>
		public int rotation { get; set; }
	}
}
