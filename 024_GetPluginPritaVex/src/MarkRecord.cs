/*
 * One row of the marks file. The Name attributes supply the header captions that CsvFileCreator
 * writes and then matches by name when it reads the file back.
 */
using CsvHelper.Configuration.Attributes;

namespace Get.Plugin.PritaVex
{
    public class MarkRecord
    {
        [Name("Номер")]
        public int Number { get; set; }
        
        [Name("Дата")]
        public string Date { get; set; }
        
        [Name("Время")]
        public string Time { get; set; }
        
        [Name("Марка")]
        public string Mark { get; set; }
        
        [Name("Касса")]
        public string Kassa { get; set; }
    }
}
