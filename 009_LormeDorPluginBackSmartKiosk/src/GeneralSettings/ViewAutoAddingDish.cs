/*
 * Turns stored SKAutoAddingDish rules into display rows, replacing product and size ids with local
 * names and the type with its resource text. Convert loads the product list once and builds each
 * row inside its own try block. A rule whose product cannot be found is reported in a message box
 * with the rule as JSON and left out, while the other rows are still returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LormeDor.Plugin.Back.SmartKiosk.Properties;
using Newtonsoft.Json;
using Resto.Data;
using Resto.Framework.Data;
using SST.Data.Menu;

namespace LormeDor.Plugin.Back.SmartKiosk.GeneralSettings
{
    public class ViewAutoAddingDish
    {
        public int Id { get; set; }

        public string AddingDishName { get; set; }

        public string AddingSizeName { get; set; }

        public decimal Amount { get; set; }

        public string Type { get; set; }

        public string DishName { get; set; }

        public bool ForEveryDish { get; set; }

        /// <summary>
        /// Null or empty input returns an empty list before any products are read; rules with Id 0
        /// are skipped.
        /// </summary>
        public static List<ViewAutoAddingDish> Convert(List<SKAutoAddingDish> skAutoAddingDishes)
        {
            if ((skAutoAddingDishes == null) || (skAutoAddingDishes.Count == 0))
            {
                return new List<ViewAutoAddingDish>();
            }
            var Products = EntityManager.INSTANCE.GetAll<Product>();
            var result = new List<ViewAutoAddingDish>();
            foreach (var skAutoAddingDish in skAutoAddingDishes.Where(x => x.Id != 0))
            {
                try
                {
                    var view = new ViewAutoAddingDish();
                    view.Id = skAutoAddingDish.Id;
                    var product = Products.First(x => (x.Id == skAutoAddingDish.AddingDishId));
                    
                    view.AddingDishName = product.NameLocal;
                    // AddingSizeName stays null unless the product has more than one size and one
                    // of them has the stored size id, the same condition under which the form
                    // offers a size picker.
                    if (skAutoAddingDish.AddingDishSizeId != null)
                    {
                        try
                        {
                            if ((product != null) && (product.ProductSizes != null) && (product.ProductSizes.Count() > 1))
                            {
                                var size = product.ProductSizes.FirstOrDefault(x => x.Id == skAutoAddingDish.AddingDishSizeId);
                                if (size != null)
                                {
                                    view.AddingSizeName = size.NameLocal;
                                }
                            }
                            else
                            {
                                view.AddingSizeName = null;
                            }
                        }
                        catch (Exception)
                        {
                            view.AddingSizeName = null;
                        }
                    }
                    
                    // An empty string marks a rule with no target dish; First throws when the
                    // stored dish id matches no product, which drops the row through the outer
                    // catch.
                    view.DishName = skAutoAddingDish.DishId != null
                                        ? Products.First(x => x.Id == skAutoAddingDish.DishId).NameLocal
                                        : "";
                    // Any type other than ForDish is shown with the whole-order text.
                    view.Type = skAutoAddingDish.Type == AutoAddingDishType.ForDish
                                    ? Resources.ForDish
                                    : Resources.ForTheWholeOrder;
                    view.Amount = skAutoAddingDish.Amount;
                    // A missing check box value is shown as unchecked.
                    view.ForEveryDish = skAutoAddingDish.ForEveryDish ?? false;
                    result.Add(view);
                }
                catch (Exception ex)
                {
                    // This is the WPF MessageBox from System.Windows.
                    MessageBox.Show($"{JsonConvert.SerializeObject(skAutoAddingDish)}\n{ex}");
                }
            }
            return result;
        }
    }    
}
