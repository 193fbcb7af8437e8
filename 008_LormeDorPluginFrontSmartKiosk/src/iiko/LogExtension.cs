/*
 * Extension methods on the iiko front ILog that write to the local log and also keep Sentry
 * breadcrumbs or send Sentry events. The Add methods only append a breadcrumb to the list stored
 * under a key in the plugin's shared breadcrumb cache. The Send methods attach that list, plus the
 * message as a last breadcrumb, to an event. They tag the event with restaurant, group, terminal
 * and version and capture it through one static client. They return the event id as a string so
 * callers can put it in the local log line.
 */
using Newtonsoft.Json;
using Resto.Front.Api;
using LormeDor.Plugin.Front.SmartKiosk.Properties;
using Sentry;
using System;
using System.Collections.Generic;
using AustinHarris.JsonRpc;
using Microsoft.Win32;
using System.Runtime.ConstrainedExecution;
using LormeDor.Front.Plugin.SmartKiosk;
using System.Reflection;
using System.Net.Http;

namespace LormeDor.Plugin.Front.SmartKiosk.iiko
{
    internal static class LogExtension
    {
        /// <summary>
        /// Created once, on first use of the class, from the DSN in the plugin settings; every
        /// event in this file goes through this client.
        /// </summary>
        private static SentryClient _sentryClient = new SentryClient(new SentryOptions
        {
            Dsn = Settings.Default.SentryDSN,
        });
        /// <summary>
        /// Built once when the type initializes by calling PluginContext.Operations, so that
        /// context must be ready before any method here is first called. The version keeps only
        /// major and minor, e.g. 2.5.
        /// </summary>
        private static readonly Dictionary<string, string> _tags = new Dictionary<string, string> 
        {
            { "Restourant", PluginContext.Operations.GetHostRestaurant().CompanyName },
            { "Group", PluginContext.Operations.GetHostTerminalsGroup().Name },
            { "Terminal", PluginContext.Operations.GetHostTerminal().Name },
            { "Version", Assembly.GetExecutingAssembly().GetName().Version.Major + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor },
        };

        public static void InfoAndAddBreadcrumbsSentry(this ILog log, string message, string breadcrumbsKey)
        {
            log.Info(message);
            OnlyAddInfoBreadcrumbsSentry(log, message, breadcrumbsKey);
        }

        public static void InfoAndRemoveBreadcrumbSentry(this ILog log, string message, string breadcrumbsKey)
        {
            log.Info(message);
            OnlyRemoveBreadcrumbFromCache(log, breadcrumbsKey);
        }       

        public static void OnlyAddInfoBreadcrumbsSentry(this ILog log, string message, string breadcrumbsKey)
        {
            AddBreadcrumbs(message, "info", BreadcrumbLevel.Info, breadcrumbsKey);
        }

        public static void InfoAndSentryInfoEventSend(this ILog log, string message, string breadcrumbsKey)
        {
            var idEvent = OnlySentryInfoEventSend(log, message, breadcrumbsKey);
            // Putting the Sentry id in the local line lets a log entry be matched to its event.
            log.Error("SentryEvent(" + idEvent + ")\n" + message);
        }

        public static string OnlySentryInfoEventSend(this ILog log, string message, string breadcrumbsKey = "")
        {
            return SentrySendEvent(
                new SentryEvent { Level = SentryLevel.Info, Message = (SentryMessage)"Information" },
                message, "info", BreadcrumbLevel.Info, breadcrumbsKey
                );
        }

        public static void WarningAndAddBreadcrumbsSentry(this ILog log, string message, string breadcrumbsKey)
        {
            log.Warn(message);
            OnlyAddWarningBreadcrumbsSentry(log, message, breadcrumbsKey);
        }

        public static void OnlyAddWarningBreadcrumbsSentry(this ILog log, string message, string breadcrumbsKey)
        {
            AddBreadcrumbs(message, "warning", BreadcrumbLevel.Warning, breadcrumbsKey);
        }

        public static void WarningAndSentryWarningEventSend(this ILog log, string message, string breadcrumbsKey = "")
        {
            var idEvent = OnlySentryWarningEventSend(log, message, breadcrumbsKey);
            log.Warn("SentryEvent(" + idEvent + ")\n" + message);
        }

        public static string OnlySentryWarningEventSend(this ILog log, string message, string breadcrumbsKey = "")
        {
            return SentrySendEvent(
                new SentryEvent { Level = SentryLevel.Warning, Message = (SentryMessage)"Warning" },
                message, "warning", BreadcrumbLevel.Warning, breadcrumbsKey
                );
        }

        public static void ErrorAndAddBreadcrumbsSentry(this ILog log, string message, string breadcrumbsKey)
        {
            log.Warn(message);
            OnlyAddErrorBreadcrumbsSentry(log, message, breadcrumbsKey);
        }

        public static void OnlyAddErrorBreadcrumbsSentry(this ILog log, string message, string breadcrumbsKey)
        {
            AddBreadcrumbs(message, "error", BreadcrumbLevel.Error, breadcrumbsKey);
        }

        public static void ErrorAndSentryEventSend(this ILog log, Exception ex, string message = "", string breadcrumbsKey = "")
        {
            var idEvent = OnlySentryErrorEventSend(log, ex, message, breadcrumbsKey);
            // An empty message writes just the event id and the exception text.
            if (string.IsNullOrEmpty(message))
                log.Error($"SentryEvent({idEvent})\n{ex}");
            else
                log.Error($"SentryEvent({idEvent})\n{message}\n{ex}");
        }

        public static string OnlySentryErrorEventSend(this ILog log, Exception ex, string message = "", string breadcrumbsKey = "")
        {
            SentryEvent sentryEvent = new SentryEvent(ex);
            // Exception.StackTrace is null for an exception that was never thrown. With an empty
            // message the result is then null, and the next line turns it into "".
            string messageTemp = string.IsNullOrEmpty(message) ? ex.StackTrace : message + "\n" + ex.StackTrace;
            if (messageTemp == null)
                messageTemp = "";
            // An empty messageTemp means SentrySendEvent adds no breadcrumb for this call.
            return SentrySendEvent(sentryEvent, messageTemp, "error", BreadcrumbLevel.Error, breadcrumbsKey);
        }

        public static void OnlyRemoveBreadcrumbFromCache(this ILog log, string breadcrumbsKey)
        {
            // Any exception from the delete is swallowed, so dropping a breadcrumb list never
            // fails the logging call.
            try
            {
                SmartKioskPlugin.SenryBreadcrumbsCahce.Delete(breadcrumbsKey);
            }
            catch(Exception) 
            {
            }
        }

        private static void AddBreadcrumbs(string message, string typeAndCategory, BreadcrumbLevel breadcrumbLevel, string breadcrumbsKey)
        {
            // An existing list is appended to and then stored back under the same key; a missing
            // key starts a new list.
            if(!SmartKioskPlugin.SenryBreadcrumbsCahce.TryGetByKey(breadcrumbsKey, out var cache))
                cache = new List<Breadcrumb>();

            cache.Add(new Breadcrumb(message, typeAndCategory, null, typeAndCategory, breadcrumbLevel));
            SmartKioskPlugin.SenryBreadcrumbsCahce.AddOrUpdate(breadcrumbsKey, cache);
        }

        private static string SentrySendEvent(SentryEvent sentryEvent, string message, string typeAndCategory, BreadcrumbLevel breadcrumbLevel, string breadcrumbsKey = "")
        {
            // The branches below treat a null list as "no breadcrumbs yet for this key".
            SmartKioskPlugin.SenryBreadcrumbsCahce.TryGetByKey(breadcrumbsKey, out var cache);

            // No list with message "x" gives a new one-item list; an existing list gets "x"
            // appended; an empty message adds nothing.
            if(cache == null && !string.IsNullOrEmpty(message))
            {
                cache = new List<Breadcrumb>
                {
                    new Breadcrumb(message, typeAndCategory, null, typeAndCategory, breadcrumbLevel)
                };
            }
            else if(!string.IsNullOrEmpty(message))
                cache.Add(new Breadcrumb(message, typeAndCategory, null, typeAndCategory, breadcrumbLevel));

            // Guarantees a non-null list so the loop below and the later AddOrUpdate can run.
            if (cache == null)
                cache = new List<Breadcrumb>();

            sentryEvent.SetTags(_tags);
            foreach (var breadcrumb in cache)
                sentryEvent.AddBreadcrumb(breadcrumb);

            // CaptureEvent returns the event's SentryId; its string form is what callers write
            // into the local log.
            var requestID = _sentryClient.CaptureEvent(sentryEvent).ToString();

            // A Guid-formatted key keeps its list, now including this message, so later events
            // under the same key carry the whole trail.
            if (Guid.TryParse(breadcrumbsKey, out _))
            {
                SmartKioskPlugin.SenryBreadcrumbsCahce.AddOrUpdate(breadcrumbsKey, cache);
                return requestID;
            }

            // Any other key, including "", has its list removed; null is passed as the log because
            // the remove method does not use it.
            OnlyRemoveBreadcrumbFromCache(null, breadcrumbsKey);
            return requestID;
        }
    }
}
