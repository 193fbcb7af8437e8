/*
 * Plugin entry point. The constructor registers the scan button handler and subscribes to the cafe
 * session closing notification. When a session closes, the marks file is uploaded over FTP, and
 * the local file is deleted only if the upload reports success, so failed uploads keep every
 * record. Dispose releases the button and the subscription together.
 */
using System;
using System.Reactive.Disposables;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.UI;

namespace Get.Plugin.PritaVex
{
    [PluginLicenseModuleId(21016318)]
    public class PritaVexPlugin : IFrontPlugin
    {
        public const string PluginName = "PritaVexPlugin";
        
        /// <summary>
        /// Static, so every plugin instance adds to and disposes the same composite.
        /// </summary>
        private static readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public PritaVexPlugin()
        {
            try
            {
                _subscriptions.Add(new ButtonsHandler());
                _subscriptions.Add(PluginContext.Notifications.CafeSessionClosing.Subscribe(x => OnCloseSession(x.Item1, x.Item2)));
                
                PluginContext.Operations.AddNotificationMessage("Плагин PritaVexPlugin запущен!",  PluginName, TimeSpan.FromSeconds(30.0));
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message);
                // Rethrown after logging so the host sees that the plugin failed to start.
                throw;
            }
        }
        
        /// <summary>
        /// Being async void, it returns to the notification at the first await, so closing does not
        /// wait for the upload. Exceptions after that point are caught only here.
        /// </summary>
        private async void OnCloseSession(IReceiptPrinter printer, IViewManager vm)
        {
            try
            {
                if (await UploadFileToFtp.IsFileUploadAsync())
                    CsvFileCreator.DeleteFile();
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Error during file upload: {ex.Message}");
            }
        }

        public void Dispose()
        {
            _subscriptions?.Dispose();
        }
    }
}
