using System;
using System.Windows;
using System.Windows.Threading;
using Resto.Front.Api.V4;

namespace LormeDor.Front.Plugins.Welrelio.UI
{
    /// <summary>
    /// Shows the plugin's windows on its own UI dispatcher (started by WelrelioPlugin).
    /// </summary>
    internal static class UiCaller
    {
        private const string Header = "Бонус-клуб";

        /// <summary>
        /// Shows the message in a box without holding the caller; the text also goes to the log.
        /// </summary>
        public static void ShowMessageBox(string message)
        {
            PluginContext.Log.Info("Сообщение кассиру: " + message.Replace("\n", "; "));
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                new LormeDor.Front.UI.MessageBox(message, Header).ShowDialog()));
        }
    }
}
