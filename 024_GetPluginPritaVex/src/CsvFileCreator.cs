/*
 * Keeps scanned marks in a pipe-delimited CSV file in the plugin's data storage directory.
 * AddRecord trims the scanned text and stamps it with the current date and time. It then calls
 * IsMarkExist, which reads the whole file through ReadCsvFile, and refuses duplicates. Otherwise
 * WriteCsv appends the record, writing a header first when the file is new or empty. FilePath is
 * shared with the FTP uploader, and DeleteFile removes the file after a successful upload.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using CsvHelper;
using CsvHelper.Configuration;
using Resto.Front.Api;

namespace Get.Plugin.PritaVex
{
    public class CsvFileCreator
    {
        public static string NameFile = $"marks.csv";
        /// <summary>
        /// Built once, when the type is first used, from the host's storage directory.
        /// </summary>
        public static string FilePath = $"{PluginContext.Integration.GetDataStorageDirectoryPath()}\\{NameFile}";
        /// <summary>
        /// Overwritten on every WriteCsv call, so it holds no count between calls.
        /// </summary>
        private static int number = 1;

        public static void WriteCsv(List<MarkRecord> dataToWrite)
        {
            try
            {
                var nameCash = PluginContext.Operations.GetHostTerminal().Name;
                
                var fileHasContent = File.Exists(FilePath) &&
                               new FileInfo(FilePath).Length != 0;

                // The line count includes the header, so it equals the next record's position.
                // With a header and two records there are 3 lines, and the new record gets 3. A
                // missing or empty file gives 1.
                if (fileHasContent)
                     number = File.ReadLines(FilePath).Count();
                 else
                                 number = 1;
                                 
                                 // Appends when the file has content; otherwise it creates the
                                 // file, or truncates an empty one.
                                 using (var writer = new StreamWriter(FilePath, fileHasContent))
                                 {
                                     // The header is written once, for a new file; later writes
                                     // append records only. The pipe delimiter must match the one
                                     // ReadCsvFile uses.
                                     var config = new CsvConfiguration(CultureInfo.GetCultureInfo("ru-Ru"))
                                     {
                                         HasHeaderRecord = false,
                                         Delimiter = "|"
                                     };
                                     using (var csv = new CsvWriter(writer, config))
                                     {
                                         if (!fileHasContent)
                                         {
                                             csv.WriteHeader<MarkRecord>();
                                             csv.NextRecord();
                                         }
                                         
                                         // Only the first record gets a number and the terminal
                                         // name; AddRecord always passes a one-element list. An
                                         // empty list throws, which the general catch logs and
                                         // rethrows.
                                         dataToWrite.First().Number = number;
                                         dataToWrite.First().Kassa = nameCash;
                                         
                                         csv.WriteRecords(dataToWrite);
                                         PluginContext.Log.Info($"Report file was write to .csv {FilePath}!");
                                     }
                                 }

                PluginContext.Log.Info("The mark has been written to the file.");
            }
            catch (IOException e)
            {
                PluginContext.Log.Error(e.Message);
                
                PluginContext.Operations.AddErrorMessage(e.Message, PritaVexPlugin.PluginName, TimeSpan.FromSeconds(30));
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message);
                throw;
            }
        }

        public static void AddRecord(string mark)
        {
            try
            {
                // Strips the trailing carriage return or line feed a scanner may append, so
                // duplicate checks compare only the mark.
                mark = mark.TrimEnd(new char[] { '\r', '\n' });
                
                var date = DateTime.Now.ToString("dd.MM.yyyy");
                var time = DateTime.Now.ToString("HH:mm:ss");
                
                var data = new List<MarkRecord>
                {
                    new MarkRecord{Date = date, Time = time, Mark = mark}

                };

                // The check is an exact, case-sensitive match against the Mark column. On a
                // duplicate the file is left unchanged and the user sees an error.
                if (IsMarkExist(mark))
                {
                    PluginContext.Log.Error("The brand has already been added");
                    PluginContext.Operations.AddErrorMessage("Марка уже была отсканирована", PritaVexPlugin.PluginName, TimeSpan.FromSeconds(30));
                }
                else
                    WriteCsv(data);
            }
            catch (IOException e)
            {
                PluginContext.Log.Error(e.Message);
            }
        }

        public static bool IsMarkExist(string mark)
        {
            try
            {
                if (!File.Exists(FilePath))
                    return false;
                
                var records = ReadCsvFile();
                // Reads and parses the whole file on every check.
                return records.Any(r => r.Mark == mark);
            }
            catch (IOException e)
            {
                PluginContext.Log.Error(e.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Returns an empty list on an I/O error, so IsMarkExist then treats the mark as new.
        /// </summary>
        private static List<MarkRecord> ReadCsvFile() 
        { 
            var records = new List<MarkRecord>(); 
            try
            { 
                // Because the header is on, columns are matched by the header names from
                // MarkRecord's attributes.
                var config = new CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    HasHeaderRecord = true,
                    Delimiter = "|"
                };
                using (var reader = new StreamReader(FilePath)) 
                using (var csv = new CsvReader(reader, config)) 
                    records = csv.GetRecords<MarkRecord>().ToList(); 
            } 
            catch (IOException e)
            {
                PluginContext.Log.Error(e.Message);
            }
            return records;
        }

        public static void DeleteFile()
        {
            try
            {
                // A missing file is only logged; nothing is thrown.
                if (File.Exists(FilePath))
                {
                    File.Delete(FilePath);
                    PluginContext.Log.Info($"{FilePath} deleted");
                }
                else
                    PluginContext.Log.Info($"The file does not exist");
                  
            }
            catch (IOException e)
            {
                PluginContext.Log.Error(e.Message);
            }
        }
    }
}
