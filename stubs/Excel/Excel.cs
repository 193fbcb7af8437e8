// Stand-in for Microsoft.Office.Interop.Excel (the Excel COM program, not served): a workbook of cells in memory;
// SaveAs writes what it was given to the named file, one row a line, the cells separated by tabs.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSaveAsAccessMode { xlExclusive = 3, xlNoChange = 1, xlShared = 2 }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();
        public void Quit() { }
    }

    public class Workbooks
    {
        public Workbook Add() => new Workbook();
    }

    public class Workbook
    {
        public Worksheet ActiveSheet { get; } = new Worksheet();

        public void SaveAs(string Filename, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange)
        {
            var cells = ActiveSheet.Cells;
            var rows = cells.Rows == 0 ? new string[0] : Enumerable.Range(1, cells.Rows)
                .Select(i => string.Join("\t", Enumerable.Range(1, cells.Columns).Select(j => cells[i, j]?.ToString() ?? "")));
            File.WriteAllLines(Filename, new[] { ActiveSheet.Name }.Concat(rows));
        }
    }

    public class Worksheet
    {
        public string Name { get; set; } = "Sheet1";
        public Range Cells { get; } = new Range();
    }

    /// <summary>The sheet's cells, 1-based as in Excel.</summary>
    public class Range
    {
        private readonly Dictionary<(int, int), object> _values = new Dictionary<(int, int), object>();
        public int Rows { get; private set; }
        public int Columns { get; private set; }

        public object this[int row, int column]
        {
            get => _values.TryGetValue((row, column), out var value) ? value : null;
            set
            {
                _values[(row, column)] = value;
                Rows = System.Math.Max(Rows, row);
                Columns = System.Math.Max(Columns, column);
            }
        }
    }
}
