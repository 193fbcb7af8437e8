using System;
using LormeDor.RavenLicensing;
using Servers.Sentry;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RavenLicensing.Tests
{
    public class LicenseProviderTests : IDisposable
    {
        /// <summary>
        /// Each test gets a fresh stub server on a free port, disposed after the test.
        /// </summary>
        private readonly SentryServer _sentry = new SentryServer();
        private readonly int _port = Servers.Program.FreePort();

        public LicenseProviderTests() => _sentry.Start(_port);

        public void Dispose() => _sentry.Dispose();

        [Fact]
        public void RefusedDsnRaisesLicenseExpired()
        {
            // The stub refuses this key, so the check must report "Wrong DSN".
            var dsn = $"licencekey@127.0.0.1:{_port}/7";
            var provider = new LicenseProvider(dsn);
            LicenseExpiredEvent expired = null;
            provider.LicenseExpired += (s, e) => expired = e;

            // The event must be raised before this call returns, or expired would still be null.
            provider.CheckLicenseStatus();

            Assert.NotNull(expired);
            Assert.Equal(dsn, expired.DSN);
            Assert.Equal("Wrong DSN", expired.reason);
        }
    }
}
