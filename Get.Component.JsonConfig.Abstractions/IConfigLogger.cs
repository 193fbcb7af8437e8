using System;

namespace Get.Component.JsonConfig.Abstractions
{
    /// <summary>
    /// Where the settings store writes what it did; the plugin adapts its own log to it.
    /// </summary>
    public interface IConfigLogger
    {
        void Info(string message);
        void Error(string message, Exception exception);
    }
}
