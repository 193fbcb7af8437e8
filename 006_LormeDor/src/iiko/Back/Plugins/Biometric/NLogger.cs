using NLog;
using NLog.Config;
using NLog.Targets;

namespace LormeDor.iiko.Back.Plugins.Biometric
{
    /// <summary>
    /// The plugin's log. Without an NLog configuration of the host it writes to the console.
    /// </summary>
    public static class NLogger
    {
        public static Logger Log { get; }

        static NLogger()
        {
            if (LogManager.Configuration == null)
            {
                var config = new LoggingConfiguration();
                config.AddRule(LogLevel.Info, LogLevel.Fatal,
                    new ConsoleTarget("console") { Layout = "[LOG] ${level:uppercase=true} ${message}${onexception: ${exception:format=Message}}" });
                LogManager.Configuration = config;
            }
            Log = LogManager.GetLogger("LormeDor.iiko.Back.Plugins.Biometric");
        }
    }
}
