/*
 * Uploads the local marks file to an FTP server under a name stamped with the date and time. It
 * returns true only after the server has sent a response. The credentials are read once when the
 * type is initialised, while the base URL is read on each call. Every failure is logged, shown to
 * the user for 30 seconds and turned into false, so the caller keeps the local file.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Resto.Front.Api;

namespace Get.Plugin.PritaVex
{
    public static class UploadFileToFtp
    {
        private static string _nameFile;
        private static string _ftpUrl;
        
        /// <summary>
        /// Read once at type initialisation, so later changes to the settings are not seen until
        /// restart.
        /// </summary>
        private static string _ftpUsername = Properties.Settings.Default.FtpUsername;
        private static string _ftpPassword = Properties.Settings.Default.FtpPassword;
        
        public static async Task<bool> IsFileUploadAsync()
        {
            try
            {
                // The pattern is /marks-ddMMyyyy-HHmmss.csv, so uploads made in different seconds
                // never overwrite each other on the server.
                _nameFile = $"/marks-{DateTime.Now.ToString("ddMMyyyy")}-{DateTime.Now.ToString("HHmmss")}.csv";
                _ftpUrl = Properties.Settings.Default.FtpUrl + _nameFile;
                
                if (string.IsNullOrEmpty(_ftpUrl) ||
                    string.IsNullOrEmpty(_ftpUsername) ||
                    string.IsNullOrEmpty(_ftpPassword))
                {
                    PluginContext.Log.Error("FTP settings are not properly configured.");
                    return false;
                }

                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(_ftpUrl);
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.Credentials = new NetworkCredential(_ftpUsername, _ftpPassword);
                request.UseBinary = true;
                // The control connection is closed after this single transfer.
                request.KeepAlive = false;

                // Reads the whole file into memory. If the file is missing, the
                // FileNotFoundException is an IOException and leads to false.
                byte[] fileContents = File.ReadAllBytes(CsvFileCreator.FilePath);

                using (var requestStream = await request.GetRequestStreamAsync())
                {
                    await requestStream.WriteAsync(fileContents, 0, fileContents.Length);
                }

                // Awaiting the response completes the transfer. The trailing carriage return is
                // removed from the server's status text before it is logged.
                using (var response = (FtpWebResponse)await request.GetResponseAsync())
                {
                    PluginContext.Log.Info($"Upload file complete, status: {response.StatusDescription.TrimEnd(new char[] { '\r' })}");
                }
                
                PluginContext.Operations.AddNotificationMessage("Файл успешно отправлен", PritaVexPlugin.PluginName, TimeSpan.FromSeconds(30));

                return true;
            }
            catch (WebException e)
            {
                PluginContext.Log.Error($"FTP upload failed: {e.Message}");
                PluginContext.Operations.AddErrorMessage(e.Message, PritaVexPlugin.PluginName,
                    TimeSpan.FromSeconds(30));
                return false;
            }
            catch (IOException e)
            {
                PluginContext.Log.Error($"File operation failed: {e.Message}");
                PluginContext.Operations.AddErrorMessage(e.Message, PritaVexPlugin.PluginName,
                    TimeSpan.FromSeconds(30));
                return false;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Unexpected error: {e.Message}");
                PluginContext.Operations.AddErrorMessage(e.Message, PritaVexPlugin.PluginName,
                    TimeSpan.FromSeconds(30));
                return false;
            }
        }
    }
}
