using System;
using System.Linq;
using LormeDor.Biometric.ApiClient;
using LormeDor.iiko.Front.Biometric;
using LormeDor.iiko.Front.Biometric.Cache;
using LormeDor.iiko.Front.Biometric.Properties;
using LormeDor.iiko.Front.Biometric.Settings;
using LormeDor.iiko.Front.Biometric.WebApiClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Biometric.Tests
{
    public class BiometricPluginTests : BiometricHost
    {
        [Fact]
        public void StartLoadsTheSettingsCachesTheAcsDataAndLinksTheOrganisation()
        {
            Start("FingerMain");

            // The plugin's resources are set to ru-RU, which is why some assertions match Russian
            // text.
            Assert.Equal("ru-RU", Resources.Culture.Name);
            Assert.True(SettingsLoader.Loaded);
            Assert.Contains(Lines(), l => l.Contains("[NOTIFICATION Biometric] Версия плагина:  1.0.0.0 Started"));
            WaitFor(() => Printed("[FingerprintListener] 2 fingerprints of 2 employees loaded"));
            // Start also updates the licences of organisation 2.
            Assert.Contains("POST org_auth/organization/2/update_licenses", Acs.Requests);
        }

        [Fact]
        public void AnOrganisationNotYetLinkedIsLinkedAndItsDataCachedAtTheNextSync()
        {
            // Cleared before Start, so the first sync finds the organisation unlinked.
            Acs.Items("org_auth/organization").Single()["ExtId"] = "";

            Start("FingerMain");
            WaitFor(() => (string)Acs.Items("org_auth/organization").Single()["ExtId"] == OrgGuid);
            Assert.Contains(Lines(), l => l == "[ERROR Biometric] Settings might be incorrect!");

            // The sync button runs the sync again, and this time the organisation is linked.
            Host.PluginsMenuButtons.Single(b => b.Caption == Resources.SyncDevices).Callback(Host.Operations.ViewManager);
            WaitFor(() => Printed("[FingerprintListener] 2 fingerprints of 2 employees loaded"));
        }

        [Fact]
        public void ARecognisedFingerTypesTheCardUntilTheUserIsLoggedInAndReportsSuccess()
        {
            Start("FingerMain");
            WaitFor(() => Printed("fingerprints of 2 employees loaded"));

            Finger(ManagerFinger);
            WaitFor(() => Printed("[FrontAuthSevice:OnCardRolled] Attempt number - 1"));
            // Logging in with the manager's card ends the attempts before any fraud is reported.
            Host.LoginByCard("1002");

            WaitFor(() => Events("Success").Count == 1);
            // 5 is the manager's ACS employee and 2 the organisation (see the seed).
            Assert.Equal(5, (int)Events("Success").Single()["OwnerId"]);
            Assert.Equal(2, (int)Events("Success").Single()["OrganizationId"]);
            Assert.Empty(Events("Fraud"));
        }

        [Fact]
        public void WhenTheCashDeskDoesNotReactEveryAttemptIsMadeAndFraudIsReported()
        {
            Start("FingerMain");
            WaitFor(() => Printed("fingerprints of 2 employees loaded"));

            Finger(CashierFinger);

            // 30 s, because all three attempts must run out before fraud is reported.
            WaitFor(() => Events("Fraud").Count == 1, 30);
            Assert.Contains(Lines(), l => l.Contains("Attempt number - 3"));
            // CountOfAuthAttempt is 3, so no fourth attempt is made.
            Assert.DoesNotContain(Lines(), l => l.Contains("Attempt number - 4"));
            Assert.Equal(4, (int)Events("Fraud").Single()["OwnerId"]);
        }

        [Fact]
        public void AnUnknownFingerIsNotRecognised()
        {
            Start("FingerMain");
            WaitFor(() => Printed("fingerprints of 2 employees loaded"));

            Finger("XXXXXXXXXXXXXXXXXXXXXXXXXXXX");

            WaitFor(() => Printed("[ERROR Boimetric] Отпечаток пальца не распознан"));
            // An unrecognised finger posts no event of any kind.
            Assert.Empty(Acs.Items("acl/event"));
        }

        [Fact]
        public void TimeControlOpensAndThenClosesTheAttendanceOnThePosServer()
        {
            Start("TimeControl");
            WaitFor(() => Printed("fingerprints of 2 employees loaded"));

            Finger(CashierFinger);
            WaitFor(() => Events("TimeControlOpen").Count == 1);
            var opened = Pos.Attendances.Single();
            Assert.Equal(CashierId.ToString(), opened.EmployeeId);
            Assert.Equal("0b0e6d0a-1a6c-4a55-9f0e-3c1f7c0c0601", opened.DepartmentId);
            Assert.True(AttendanceCache.Instance.Cache.Contains(CashierId));
            Assert.Contains("[NOTIFICATION Biometric] Смена открыта! Cashier", Lines());

            Finger(CashierFinger);
            WaitFor(() => Events("TimeControlClose").Count == 1);
            // The second finger closes the same attendance instead of opening another.
            Assert.True(Pos.Attendances.Single().DateTo > opened.DateFrom);
            Assert.False(AttendanceCache.Instance.Cache.Contains(CashierId));
            Assert.Contains("POST resto/api/employees/attendance/update", Pos.Requests);
        }

        [Fact]
        public void TheCloseButtonOfTheOpenAttendanceListClosesItOnThePosServer()
        {
            Start("TimeControl");
            WaitFor(() => Printed("fingerprints of 2 employees loaded"));
            Finger(CashierFinger);
            WaitFor(() => Events("TimeControlOpen").Count == 1);

            // what the list's close button does (OpenedAttendanceWPF.BtnDelete_Click; WPF does not run here)
            AttendanceCache.Instance.Cache.TryGetById(CashierId, out var cached);
            cached.Item1.DateTo = DateTime.Now;
            Assert.True(IikoApiClient.Instance.CloseAttendance(cached.Item1, true));

            Assert.True(Pos.Attendances.Single().DateTo > Pos.Attendances.Single().DateFrom);
        }

        [Fact]
        public void OnlyTheAcsRoleMayOpenTheListOfOpenAttendances()
        {
            Start("TimeControl");
            // The cashier lacks the ACS role.
            Host.LoginByCard("1001");

            Host.PluginsMenuButtons.Single(b => b.Caption == Resources.CloseOpenAttendance).Callback(Host.Operations.ViewManager);

            Assert.Contains(Lines(), l => l == "[NOTIFICATION Biometric] " + Resources.ErrorRole);
        }

        [Fact]
        public void SyncDevicesReloadsTheSettingsAndTheAcsDataAndTheReaderKeepsMatching()
        {
            Start("FingerMain");
            WaitFor(() => Printed("fingerprints of 2 employees loaded"));
            // Added after start. It is matched only after the sync reloads: 3 fingerprints of 2
            // employees.
            Acs.Add("acl/fingerprint", new { Number = 2, Fingerprint = "TPL-CASHIER-LEFT", Owner = 4 });

            Host.PluginsMenuButtons.Single(b => b.Caption == Resources.SyncDevices).Callback(Host.Operations.ViewManager);

            WaitFor(() => Printed("[FingerprintListener] 3 fingerprints of 2 employees loaded"));
            Finger("TPL-CASHIER-LEFT");
            WaitFor(() => Printed("Attempt number - 1"));
            // the login ends here, so that no Fraud of its attempts reaches the next test's server
            Host.LoginByCard("1001");
            WaitFor(() => Events("Success").Count == 1);
        }

        [Fact]
        public void RegisteringAnEmployeeStopsAtTheLicenceCheck()
        {
            Start("FingerMain");
            WaitFor(() => Printed("fingerprints of 2 employees loaded"));
            Host.LoginByCard("1002");

            Host.PluginsMenuButtons.Single(b => b.Caption == Resources.RegEmp).Callback(Host.Operations.ViewManager);

            Assert.Contains(Lines(), l => l == "[ERROR Biometric] Server has no license for biometric type: Fingerprint");
            Assert.Contains("GET device_license/license", Acs.Requests);
        }

        [Theory]
        [InlineData("1.0", true)]
        [InlineData("1.0.7", true)]
        [InlineData("2.3", false)]
        public void SettingsOfAnotherVersionAreDropped(string version, bool loaded)
        {
            // The plugin is version 1.0.0.0. Stored versions 1.0 and 1.0.7 load, and 2.3 is
            // dropped.
            Data["Version"] = version;

            Start("FingerMain");

            Assert.Equal(loaded, SettingsLoader.Loaded);
            Assert.Equal(!loaded, Printed("Версии биометрии не совпадают"));
        }

        [Theory]
        [InlineData(CashierFinger, "TimeControlOpen")]
        [InlineData(ManagerFinger, "Success")]
        public void InMultiControlTheRoleChoosesLoginOrTimeControl(string finger, string expected)
        {
            // The modes record decides: Cashier gets TimeControl, Manager gets Main (login).
            Start("MultiСontrol");
            WaitFor(() => Printed("fingerprints of 2 employees loaded"));

            Finger(finger);
            if (expected == "Success")
            {
                WaitFor(() => Printed("Attempt number - 1"));
                Host.LoginByCard("1002");
            }

            WaitFor(() => Events(expected).Count == 1);
            // Exactly one event: the mode chosen for the role, never both.
            Assert.Single(Acs.Items("acl/event"));
            Assert.Equal(expected == "TimeControlOpen", Pos.Attendances.Any());
        }

        [Theory]
        [InlineData(true, 1, "TimeControlOpen")]
        [InlineData(false, 0, "TimeControlInvalid")]
        public void AnAttendanceThatOverlapsOneOnThePosServerIsReplacedOnlyWithTimeControlCheck(bool timeControlCheck, int deleted, string expected)
        {
            Data["TimeControlCheck"] = timeControlCheck;
            // Runs from an hour ago to seven hours ahead, so it overlaps the attendance the finger
            // opens.
            Pos.Attendances.Add(new Servers.Biometric.PosAttendanceServer.Attendance
                { Id = "6c1a4a2e-0000-4000-8000-000000000001", EmployeeId = CashierId.ToString(), DateFrom = DateTime.Now.AddHours(-1), DateTo = DateTime.Now.AddHours(7) });
            Start("TimeControl");
            WaitFor(() => Printed("fingerprints of 2 employees loaded"));

            Finger(CashierFinger);

            WaitFor(() => Events(expected).Count == 1);
            // With TimeControlCheck the old attendance is deleted and a new one opened. Without
            // it, the old one stays and nothing is cached.
            Assert.Equal(1 - deleted, Pos.Attendances.Count(a => a.Id == "6c1a4a2e-0000-4000-8000-000000000001"));
            Assert.Equal(timeControlCheck, AttendanceCache.Instance.Cache.Contains(CashierId));
        }

        /// <summary>
        /// With 300 s of access the token serves both calls. With 20 s it is refreshed once. With
        /// both lifetimes at 20 s, a new token is requested for each call.
        /// </summary>
        [Theory]
        [InlineData(300, 86400, "token/refresh", 0)]
        [InlineData(20, 86400, "token/refresh", 1)]
        [InlineData(20, 20, "token", 2)]
        public void TheTokenIsKeptRefreshedOrObtainedAnew(int accessSeconds, int refreshSeconds, string path, int expectedCount)
        {
            Acs.AccessLifetime = TimeSpan.FromSeconds(accessSeconds);
            Acs.RefreshLifetime = TimeSpan.FromSeconds(refreshSeconds);
            var client = new ApiClient(new Uri(Acs.Address), 10000, "front", "front-pass");

            client.GetOrganization();
            client.GetEmployee();

            Assert.Equal(expectedCount, Acs.Requests.Count(r => r == "POST " + path));
            // Either way, both data requests are made exactly once.
            Assert.Equal(2, Acs.Requests.Count(r => r.StartsWith("GET ")));
        }

        [Fact]
        public void AWrongPasswordIsRefusedForALoginThatHasAToken()
        {
            new ApiClient(new Uri(Acs.Address), 10000, "front", "front-pass").GetOrganization();

            // A token already issued for "front" does not let a client with the wrong password
            // through.
            Assert.Throws<System.Net.WebException>(() => new ApiClient(new Uri(Acs.Address), 10000, "front", "wrong").GetOrganization());
        }
    }
}
