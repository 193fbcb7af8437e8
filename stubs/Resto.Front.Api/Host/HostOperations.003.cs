// Stand-in for the cash-desk host (not the real program): the operations 003 calls, on the in-memory state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Resto.Front.Api.Data.Assortment;

namespace Resto.Front.Api.Host
{
    public partial class HostOperations
    {
        public IReadOnlyList<IProductSize> GetProductSizes() =>
            _host.Products.Where(p => p.ScaleEntity != null).SelectMany(p => p.ScaleEntity.Sizes)
                .GroupBy(s => s.Id).Select(g => g.First()).ToList();

        public IReceiptPrinter TryGetReceiptChequePrinter(bool flag) =>
            _host.ReceiptPrinterName == null ? null : new ReceiptPrinter { Name = _host.ReceiptPrinterName };

        public void Print(IReceiptPrinter printer, XElement document, bool flag)
        {
            if (printer == null)
                throw new ArgumentNullException(nameof(printer), "Значение не может быть неопределенным.");
            _host.PrintDocument(printer.Name, document);
        }
    }
}
