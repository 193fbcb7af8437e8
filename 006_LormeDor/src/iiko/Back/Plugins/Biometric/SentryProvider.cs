/*
 * Reports exceptions to Sentry through one shared client, built once by the static constructor
 * from the configured key.
 */
using SharpRaven;
using SharpRaven.Data;
using System;

namespace LormeDor.iiko.Back.Plugins.Biometric
{
    internal static class SentryProvider
    {
        private static RavenClient raven;

        static SentryProvider()
        {
            raven = new RavenClient(SettingsLoader.SentryKey);
        }

        public static void Capture(Exception e)
        {
            raven.Capture(new SentryEvent(e));
        }
    }
}
