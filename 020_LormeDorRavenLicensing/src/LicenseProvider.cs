/*
 * Uses a Sentry DSN as a license key: the constructor builds a RavenClient from it, and
 * CheckLicenseStatus sends an info-level event and raises LicenseExpired when the send fails with
 * HTTP 401. The capture-error handler is set just for that send and then replaced with one that
 * prints the message.
 */
using System;
using SharpRaven;
using SharpRaven.Data;
using System.Net;

namespace LormeDor.RavenLicensing
{
    public class LicenseExpiredEvent
    {
        public string DSN { get; set; }
        public string reason { get; set; }
    }

    public class LicenseProvider
    {
        public RavenClient ravenClient;

        readonly string dsn;

        public event EventHandler<LicenseExpiredEvent> LicenseExpired;

        public LicenseProvider(string dsn)
        {
            try
            {
                this.dsn = dsn;
                ravenClient =new SharpRaven.RavenClient("https://" + this.dsn);
            } catch (Exception ex)
            {
                throw (ex);
            }
            
            


        }

        public void CheckLicenseStatus()
        {
            bool dsnCheck = true;

            try
            {

                // Only a WebException whose response status is 401 marks the DSN as bad; other
                // failures leave the license counted as valid.
                ravenClient.ErrorOnCapture = (exception) =>
                {
                    if (exception is WebException)
                    {
                        WebException webException = exception as WebException;
                        var code = (webException.Response as HttpWebResponse)?.StatusCode;
                        if (code == HttpStatusCode.Unauthorized)
                        {
                            dsnCheck = false;
                        }
                    }
                };

                var sentryEvent = new SentryEvent("License Check");
                sentryEvent.Level = ErrorLevel.Info;
                ravenClient.Capture(sentryEvent);

                ravenClient.ErrorOnCapture = (exception) =>
                {
                    // Resets exception handler
                    Console.WriteLine(exception.Message);
                };
            }
            catch (Exception)
            {

               
            }
             
            // Tested after the try, so an exception from Capture is swallowed and does not raise
            // the event by itself.
            if (!dsnCheck)
                LicenseExpired?.Invoke(this, new LicenseExpiredEvent() { DSN = dsn, reason = "Wrong DSN" });


        }
    }
}
