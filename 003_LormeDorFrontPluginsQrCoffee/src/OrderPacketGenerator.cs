/*
 * Builds the text payloads for QR codes printed on receipts, one per group of order lines with the
 * same product and size. GeneratePacketsForOrder filters and groups product and compound items,
 * then calls GeneratePacket for each group. GeneratePacket joins, in order: company id, department
 * id, today's ddMMyy date, the expiry date, a six-digit order number, the PLU, a two-digit amount
 * and a 16-character hash of everything before it. When no valid PLU can be found, GeneratePacket
 * returns an empty string instead, and callers drop those entries.
 */
using LormeDor.Front.Plugins.QrCoffee.Configuration;
using LormeDor.Front.Plugins.QrCoffee.DTOs;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace LormeDor.Front.Plugins.QrCoffee
{
    public class OrderPacketGenerator
    {
        /// <summary>
        /// Matches a description that is exactly "PLU=" followed by four digits, such as
        /// "PLU=0123". It is used only when neither URL mapping nor the web menu is on.
        /// </summary>
        private readonly Regex _productRegex = new Regex("^PLU=[0-9]{4}$");

        /// <summary>
        /// Fields are appended with no separators, so each part's width must stay fixed for a
        /// reader to split the packet. Any PLU failure returns string.Empty before the hash is
        /// added.
        /// </summary>
        private string GeneratePacket(int orderNumber, string article, string description, decimal amount,
            IProductSize productSize = null, IProductScale scale = null)
        {
            var packet = new StringBuilder();

            var companyId = QrCoffeePlugin.PluginConfigService.Get<string>(s => s.CompanyID);

            PluginContext.Log.Info($"CompanyID {companyId}");
            // Null config ids add nothing, which shortens the packet rather than padding it.
            packet.Append(companyId ?? string.Empty);

            var departmentId = QrCoffeePlugin.PluginConfigService.Get<string>(s => s.DepartmentID);

            PluginContext.Log.Info($"DepartmentID {departmentId}");
            packet.Append(departmentId ?? string.Empty);

            var openTime = DateTime.Now.ToString("ddMMyy");

            PluginContext.Log.Info($"Open Time {openTime}");
            packet.Append(openTime);

            var validDays = QrCoffeePlugin.PluginConfigService.Get<int>(s => s.ValidDays);

            // Expiry is ValidDays after today in the same ddMMyy form; for example, on 28.02.25
            // with ValidDays 3 it gives "030325".
            var printingTime = DateTime.Now.AddDays(validDays).ToString("ddMMyy");

            PluginContext.Log.Info($"Print Time {printingTime}");
            packet.Append(printingTime);

            var orderNum = GenerateOrderChequeNumberForPacket(orderNumber);

            PluginContext.Log.Info($"Order Number {orderNum}");
            packet.Append(orderNum);

            string pluNum = string.Empty;
            var useUrlPluMapping = QrCoffeePlugin.PluginConfigService.Get<bool>(s => s.UseUrlForPluMapping);

            // When either mapping option is on, the PLU comes from PluService by the product's
            // number, and an unknown article yields no packet.
            if (useUrlPluMapping || QrCoffeePlugin.PluginConfigService.Get<bool>(s => s.UseWebMenu))
            {
                pluNum = PluService.GetPLU(article);
                if (String.IsNullOrEmpty(pluNum))
                {
                    PluginContext.Log.Info($"Plu Number {pluNum}");
                    return string.Empty;
                }
            }
            else
            {
                // In description mode the PLU is every digit in the description, in order. For
                // example, "PLU=0123" gives "0123".
                var chars = description.ToCharArray().Where(x => int.TryParse(x.ToString(), out _));
                pluNum = string.Join("", chars);
            }


            PluginContext.Log.Info($"Plu Number {pluNum}");

            // A sized product adds ten times the size's position in its scale, sorted by
            // MenuIndex, to the base PLU.
            if (productSize != null)
            {
                PluginContext.Log.Info($"Product size {productSize.Name} [{productSize.MenuIndex}]");

                if (int.TryParse(pluNum, out var basePlu))
                {
                    // Sizes with a MenuIndex above 9 are rejected, although the added offset uses
                    // the sorted position, not MenuIndex itself.
                    if (productSize.MenuIndex > 9)
                    {
                        PluginContext.Log.Error(
                            $"Menu index {productSize.MenuIndex} is too big for PLU modification");
                        return string.Empty;
                    }

                    var sizeIndex = PluginContext.Operations
                        .GetProductScaleSizes(scale).OrderBy(x => x.MenuIndex).ToList()
                        .FindIndex(x => x.Id == productSize.Id);

                    if (sizeIndex < 0)
                    {
                        PluginContext.Log.Error(
                            $"Size not found in scale. MenuIndex: {productSize.MenuIndex}");
                        return string.Empty;
                    }

                    // The result is padded back to the base PLU's width. For example, base "0123"
                    // with position 2 gives 123 + 20 = 143, so "0143". A result with more digits
                    // than the base is not cut.
                    pluNum = (basePlu + (sizeIndex * 10)).ToString($"D{pluNum.Length}");
                    PluginContext.Log.Info($"Plu with size {pluNum}");
                }
                else
                {
                    PluginContext.Log.Error(
                        $"PLU '{pluNum}' is not numeric. Cannot apply size.");
                    return string.Empty;
                }
            }

            packet.Append(pluNum);

            // The amount is formatted with at least two integer digits and no decimals, so 1
            // becomes "01" and 12 stays "12".
            var reserved = $"{amount:00}";
            PluginContext.Log.Info($"Reserved Number {reserved}");
            packet.Append(reserved);

            // The hash covers the packet built so far, so any change to an earlier field changes
            // the last 16 characters.
            var hash = GeneratePacketHash(packet.ToString());

            PluginContext.Log.Info($"Hash {hash}");
            packet.Append(hash ?? string.Empty);

            return packet.ToString();
        }

        /// <summary>
        /// Fits the order number to six characters: shorter numbers are left-padded with zeros (42
        /// becomes "000042"), and longer ones keep their last six digits (1234567 becomes
        /// "234567").
        /// </summary>
        private string GenerateOrderChequeNumberForPacket(int number)
        {
            var numberToString = number.ToString();
            if (numberToString.Length <= 6)
            {
                var count = 6 - numberToString.Length;
                var packetOrderNumber = string.Empty;
                while (count > 0)
                {
                    packetOrderNumber += "0";
                    count--;
                }

                packetOrderNumber += numberToString;
                return packetOrderNumber;
            }

            return numberToString.Substring(numberToString.Length - 6, 6);
        }

        /// <summary>
        /// Uses GetOrderById, unlike the caller's TryGetOrderById check, so the order must already
        /// exist. Each returned QrInfo may have an empty Code when no PLU could be resolved.
        /// </summary>
        public List<QrInfo> GeneratePacketsForOrder(Guid orderId)
        {
            var order = PluginContext.Operations.GetOrderById(orderId);
            var result = new List<QrInfo>();

            // Deleted lines are skipped. Lines with the same product and size name are merged, so
            // two single cappuccinos of one size become one code with amount 2.
            var groupedProducts = order.Items.OfType<IOrderProductItem>()
                .Where(p => !p.Deleted &&
                            (QrCoffeePlugin.PluginConfigService.Get<bool>(s => s.UseUrlForPluMapping) ||
                             QrCoffeePlugin.PluginConfigService.Get<bool>(s => s.UseWebMenu) ||
                             !string.IsNullOrEmpty(p.Product.DescriptionForeign) &&
                             _productRegex.IsMatch(p.Product.DescriptionForeign)))
                .GroupBy(p => new
                {
                    ProductId = p.Product.Id,
                    SizeName = p.Size?.Name
                });

            // The shop name is read once and reused for every product entry.
            var shopName = PluginContext.Operations.GetHostRestaurant().Name;

            foreach (var grp in groupedProducts)
            {
                PluginContext.Log.Info($"Gathering info for product " +
                                       grp.First().Product.Name);

                var item = grp.First();
                // The group's amounts are summed, while the PLU, description and scale come from
                // its first line.
                var amount = grp.Sum(p => p.Amount);

                var packet = this.GeneratePacket(order.Number, item.Product.Number, item.Product.DescriptionForeign,
                    amount, item.Size, item.Product.Scale);

                var qrInfo = new QrInfo
                {
                    Name = item.Product.Name,
                    Size = grp.Key.SizeName,
                    Code = packet,
                    Amount = amount.ToString(),
                    PrintDateTime = DateTime.Now.ToString("dd.MM.yyyy HH:mm"),
                    ShopName = shopName,
                };

                result.Add(qrInfo);
            }

            // Compound items are grouped by primary product and size name, so each size gets its
            // own code with the summed amount.
            var groupedCompoundProducts = order.Items.OfType<IOrderCompoundItem>()
                .Where(p => !p.Deleted &&
                            (QrCoffeePlugin.PluginConfigService.Get<bool>(s => s.UseUrlForPluMapping) ||
                             QrCoffeePlugin.PluginConfigService.Get<bool>(s => s.UseWebMenu) ||
                             !string.IsNullOrEmpty(p.PrimaryComponent.Product.DescriptionForeign) &&
                             _productRegex.IsMatch(p.PrimaryComponent.Product.DescriptionForeign.Trim())))
                .GroupBy(p => new
                {
                    ProductId = p.PrimaryComponent.Product.Id,
                    SizeName = p.Size?.Name
                });

            foreach (var grp in groupedCompoundProducts)
            {
                PluginContext.Log.Info($"Gathering info for product " +
                                       grp.First().PrimaryComponent.Product.Name);

                var item = grp.First();
                var amount = grp.Sum(p => p.Amount);

                var packet = this.GeneratePacket(order.Number, item.PrimaryComponent.Product.Number,
                    item.PrimaryComponent.Product.DescriptionForeign, amount, item.Size,
                    item.PrimaryComponent.Product.Scale);

                // Compound entries carry only a name and code, so their printed size, amount, date
                // and shop fields stay unset.
                var qrInfo = new QrInfo
                {
                    Name = item.PrimaryComponent.Product.Name,
                    Code = packet,
                };

                result.Add(qrInfo);
            }

            return result;
        }

        private string GeneratePacketHash(string packet)
        {
            string key = QrCoffeePlugin.PluginConfigService.Get<string>(s => s.Key);
            // The hash input is a fixed prefix, the packet, a '+' and the configured key, with
            // leading or trailing CR/LF removed.
            string hashKey = $"FrankeVending~{packet}{'+'}{key}".Trim('\n', '\r');
            // Keeps the first 16 hex characters, which is 64 of the 256 hash bits.
            return ComputeSha256Hash(hashKey).Substring(0, 16);
        }

        private string ComputeSha256Hash(string rawData)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(rawData));
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Each byte becomes two lowercase hex digits, giving 64 characters in total.
                    builder.Append(bytes[i].ToString("x2"));
                }

                return builder.ToString();
            }
        }
    }
}
