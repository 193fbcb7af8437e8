/*
 * Wraps one shared SharpRaven client, built once from a configured key and tagged with a release,
 * so the plugin can report exceptions and record breadcrumbs.
 */
using System;
using SharpRaven;
using SharpRaven.Data;

namespace LormeDor.Front.Plugins.EvreVik
{
    public static class SentryProvider
    {
        private static readonly RavenClient raven;

        static SentryProvider()
        {
            raven = new RavenClient(Properties.Settings.Default.SentryKey);
            raven.Release = "EvreVik-&-Share@1.2.8.0";
        }

        public static void Capture(Exception ex)
        {
            raven.Capture(new SentryEvent(ex));
        }

        public static void AddTrail(string message, BreadcrumbLevel level, string category)
        {
            // A null category becomes an empty string only for the constructor argument; the
            // initializer then assigns the original value.
            raven.AddTrail(new Breadcrumb(category ?? "")
            {
                Message = message,
                Level = level,
                Category = category,
            });
        }

        public static void RestartTrails()
        {
            raven.RestartTrails();
        }
    }
}
