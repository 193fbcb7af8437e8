/*
 * Holds the plugin configuration that SettingsLoader deserializes from a plugin setting's JSON
 * text, plus SettingsDataMods, the role-to-mode map that SettingsLoaderMods reads.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Settings;

namespace LormeDor.iiko.Front.Biometric.Settings
{
    /// <summary>
    /// Json.NET fills these public fields by name. Fields missing from the JSON keep their
    /// defaults: null for strings, 0 for numbers and false for the flag.
    /// </summary>
    public class SettingsData
    {
        public string ServerAddress;
        public string ServerToken;
        public int Timeout;
        public string Version;
        public string Login;
        public string Pas;
        public string GuidOrg;
        public string PipeName;
        public int Threshold;
        public string IikoServerAddress;
        public int RetryCount;
        public int SyncMinutesCount;
        public string SentryKey;
        public string UserName;
        public string Password;
        public string Chain;
        public bool TimeControlCheck;
    }

    class SettingsDataMods
        {
            /// <summary>
            /// Keys are front role names and values are mode names; the login code acts on the
            /// values TimeControl and Main.
            /// </summary>
            public Dictionary<string,string> ModsForPositions { get; set; }
        }
}
