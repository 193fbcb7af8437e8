/*
 * Transaction item line; barcode and name default to empty, so unset values serialize as "" rather
 * than null.
 */
namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.Dto
{
    public class ApiItem
    {
        public string item_brcode { get; set; } = "";
        public int trx_line_num { get; set; }
        public string item_name_eng { get; set; } = "";
        public int sal_amt_wtax { get; set; }
        public string sal_unit_qty { get; set; }
    }
}
