// Stand-in for the cash-desk host program (not the real one): the commands the kiosk plugin's (015) jobs need: the stop
// list changes and catalogue edits the host reports to plugins.
using System;
using System.Globalization;
using System.Linq;
using Resto.Front.Api.Host;

namespace FrontHost
{
    public partial class Commands
    {
        [Command("stock", "<product name or number> <amount|off>: sets the product's remaining amount (stop list)")]
        private void Stock(string args)
        {
            var space = args.LastIndexOf(' ');
            if (space < 0)
                throw new ArgumentException("usage: stock <product> <amount|off>");
            var product = ProductByKey(args.Substring(0, space));
            var amount = args.Substring(space + 1);
            _host.SetRemainingAmount(product, amount == "off" ? (decimal?)null : decimal.Parse(amount, CultureInfo.InvariantCulture));
            _host.Print($"[HOST] remaining amount of {product.Name}: {amount}");
        }

        [Command("editproduct", "<product name or number> <price>: the back office changed the product's price")]
        private void EditProduct(string args)
        {
            var space = args.LastIndexOf(' ');
            if (space < 0)
                throw new ArgumentException("usage: editproduct <product> <price>");
            var product = ProductByKey(args.Substring(0, space));
            product.Price = decimal.Parse(args.Substring(space + 1), CultureInfo.InvariantCulture);
            _host.ProductEdited(product);
            _host.Print($"[HOST] product {product.Name} changed: price {product.Price}");
        }

        private Product ProductByKey(string key) =>
            _host.Products.FirstOrDefault(p => p.Number == key || string.Equals(p.Name, key, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException("no product " + key);
    }
}
