/*
 * Checks at startup that the plugin's .dll.config file on disk declares all seven expected
 * settings. If they are all there, it logs the values of the loaded settings; if not, it logs a
 * failure and shows an error message in the front UI. The check searches the raw file text, so it
 * proves only that the setting elements exist, not that their values are usable.
 */
using System;
using System.IO;
using Resto.Front.Api;
using LormeDor.iiko.Front.Biometric.Properties;

namespace LormeDor.iiko.Front.Biometric
{
    public class Validation
    {
        /// <summary>
        /// The values logged on success come from this settings instance, not from the file text
        /// that was searched.
        /// </summary>
        private static readonly Properties.Settings _config = Properties.Settings.Default;


        public static void ConfigValidation()
        {
            try
            {
                // The config path is relative to the process working directory, so the check
                // depends on the directory the process was started from.
                var dir = Environment.CurrentDirectory;
                PluginContext.Log.Info(dir ?? "");
                // If the file is missing, this throws and the catch below only logs it, so the
                // user sees no error message.
                using (var streamReader = new StreamReader($"{dir}\\Plugins\\LormeDor.iiko.Front.Biometric\\LormeDor.iiko.Front.Biometric.dll.config"))
                {
                    string config = streamReader.ReadToEnd();
                    // Each Contains needs the exact element text, including the quote style and
                    // attribute order, so an equivalent but reformatted file fails.
                    if (config.Contains("<setting name=\"TimeControl\" serializeAs=\"String\">") &&
                        config.Contains("<setting name=\"MultiСontrol\" serializeAs=\"String\">") &&
                        config.Contains("<setting name=\"FaceScannerMain\" serializeAs=\"String\">") &&
                        config.Contains("<setting name=\"FaceScannerTimeControl\" serializeAs=\"String\">") &&
                        config.Contains("<setting name=\"ScannerIp\" serializeAs=\"String\">") &&
                        config.Contains("<setting name=\"IfCardProblems\" serializeAs=\"String\">") &&
                        config.Contains("<setting name=\"TimeOutTimeControl\" serializeAs=\"String\">"))
                    {
                        PluginContext.Log.Info("Config passed validation");
                        PluginContext.Log.Info($"Config: \n " +
                                            $"TimeControl: {_config.TimeControl}\n " +
                                            $"MultiСontrol: {_config.MultiСontrol}\n " +
                                            $"FaceScannerMain: {_config.FaceScannerMain}\n " +
                                            $"FaceScannerTimeControl: {_config.FaceScannerTimeControl}\n " +
                                            $"ScannerIp: {_config.ScannerIp}\n " +
                                            $"IfCardProblems: {_config.IfCardProblems}\n" +
                                            $"TimeOutTimeControl: {_config.TimeOutTimeControl}\n");

                    }
                    else
                    {
                        PluginContext.Log.Info("Config didn't pass validation");
                        PluginContext.Operations.AddErrorMessage("Config didn't pass validation", "Biometric", null);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including a read failure, is logged here at info level only.
                PluginContext.Log.Info($"{e}");
            }
        }
    }
}
