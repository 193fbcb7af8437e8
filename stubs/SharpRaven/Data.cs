// Stand-in for SharpRaven.Data (the SharpRaven library is not served): the event, level and breadcrumb types the
// plugins create. Written from the calls in this repository only.
using System;

namespace SharpRaven.Data
{
    public enum ErrorLevel { Fatal, Error, Warning, Info, Debug }

    public enum BreadcrumbLevel { Debug, Info, Warning, Error, Critical }

    public class SentryEvent
    {
        public SentryEvent(Exception exception)
        {
            Exception = exception;
            Message = exception?.Message;
        }

        public SentryEvent(string message)
        {
            Message = message;
        }

        public Exception Exception { get; }

        public string Message { get; set; }

        public ErrorLevel Level { get; set; } = ErrorLevel.Error;
    }

    public class Breadcrumb
    {
        public Breadcrumb(string category)
        {
            Category = category;
        }

        public DateTime Timestamp { get; } = DateTime.UtcNow;

        public string Category { get; set; }

        public string Message { get; set; }

        public BreadcrumbLevel Level { get; set; } = BreadcrumbLevel.Info;
    }
}
