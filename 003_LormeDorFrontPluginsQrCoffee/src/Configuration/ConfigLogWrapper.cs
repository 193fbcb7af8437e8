using System;
using Get.Component.JsonConfig.Abstractions;
using Resto.Front.Api;

namespace LormeDor.Front.Plugins.QrCoffee.Configuration
{
    /// <summary>
    /// Writes the settings store's messages to the front's log.
    /// </summary>
    public class ConfigLogWrapper : IConfigLogger
    {
        private readonly ILog _log;

        public ConfigLogWrapper(ILog log)
        {
            _log = log;
        }

        public void Info(string message) => _log.Info(message);

        public void Error(string message, Exception exception) => _log.Error(message, exception);
    }
}
