using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using LormeDor.Biometric.External.FaceHelper;
using LormeDor.iiko.Front.Biometric;
using LormeDor.iiko.Front.Biometric.Properties;
using Resto.Front.Api.Host;
using Servers;
using Servers.Biometric;
using Xunit;

namespace Biometric.Tests
{
    /// <summary>The face-scanner modes: the scanner stand-in is the controller of the organisation's unit on the ACS server.</summary>
    public class FaceScannerTests : BiometricHost, IDisposable
    {
        /// <summary>
        /// The scanner reports this controller as its own; the id stored with each face in ACS is
        /// compared against it.
        /// </summary>
        private const string ControllerId = "0b0e6d0a-1a6c-4a55-9f0e-3c1f7c0c0901";
        private static readonly Guid WaiterId = new Guid("0b0e6d0a-1a6c-4a55-9f0e-3c1f7c0c0203");
        private readonly FaceScannerServer Scanner = new FaceScannerServer();

        public FaceScannerTests()
        {
            // The scanner must be listening before the controller record is added, because its
            // Address gives the IP stored there. Uri.Authority is host:port, so the stored "Ip"
            // includes the port.
            Scanner.Start(Program.FreePort());
            var scannerIp = new Uri(Scanner.Address).Authority;
            var unit = Acs.Add("org_structure/org_unit", new { Org = 2, Title = "Main restaurant", ExtKey = OrgGuid });
            // The controller belongs to the unit whose ExtKey is this organisation. The login and
            // password are the ones the plugin must present to the scanner.
            Acs.Add("controllers", new { ControllerId, OrgUnit = (int)unit["Id"], ConnectionProperties = new { Ip = scannerIp, Login = Scanner.Login, Pass = Scanner.Password } });
            Setting("ScannerIp", scannerIp);
            // The waiter exists at the cash desk but not in ACS, so the sync has to create an ACS
            // employee for them.
            Host.Users.Add(new User { Id = WaiterId, Name = "Waiter", Pin = "2222", Card = "1003", Roles = { "Waiter" } });
        }

        /// <summary>Starts the plugin in a scanner mode. BiometricApiClient is the host process's singleton and reads the
        /// scanner settings once, when the host first creates it: the test gives it this test's values.</summary>
        private void StartIn(string mode)
        {
            Setting(mode, true);
            // The field names must match exactly. GetField returns null for a wrong name, and
            // SetValue then throws. Every test overwrites all three fields, so no scanner mode or
            // IP carries over from an earlier test.
            foreach (var (field, value) in new (string, object)[] { ("_scannerMain", mode == "FaceScannerMain"), ("_scannerСontrol", mode == "FaceScannerTimeControl"), ("_scannerIp", new Uri(Scanner.Address).Authority) })
                typeof(BiometricApiClient).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(BiometricApiClient.Instance, value);
            Start(mode);
        }

        /// <summary>
        /// Faces are their text's UTF-8 bytes, so comparisons are byte-for-byte and failures are
        /// readable.
        /// </summary>
        private static byte[] Image(string face) => Encoding.UTF8.GetBytes(face);

        /// <summary>
        /// This builds what the plugin keeps in FaceImg: a JPEG data URL encrypted with the owner's
        /// card as key.
        /// </summary>
        private static string Encrypted(string face, string card) =>
            HelperScaner.EncryptString("data:image/jpeg;base64," + Convert.ToBase64String(Image(face)), card);

        [Fact]
        public void FacesAreSyncedBothWaysBetweenTheScannerAndTheAcsServer()
        {
            Scanner.AddUser("1001", "Cashier", Image("FACE-OF-CASHIER"));
            Scanner.AddUser("1003", "Waiter", Image("FACE-OF-WAITER"));
            // This face exists only on the ACS side. FaceImg holds the encrypted copy and Face is
            // left empty, so the scanner has to be filled from FaceImg.
            Acs.Add("acl/face", new { Owner = 5, Face = "", FaceImg = Encrypted("FACE-OF-MANAGER", "1002"), ControllerId });

            StartIn("FaceScannerTimeControl");

            // scanner -> ACS: faces encrypted with the card; the waiter (a cash-desk user unknown to ACS) becomes an employee
            var waiter = Acs.Items("acl/employee").Single(e => (string)e["Card"] == "1003");
            // The new employee is linked to the cash-desk user through ExtId, which holds the
            // user's Guid as a string.
            Assert.Equal(WaiterId.ToString(), (string)waiter["ExtId"]);
            // The cashier's face must land on owner 4 and the waiter's on the employee just
            // created. Each face decrypts only with its own card.
            foreach (var (owner, card, face) in new[] { (4, "1001", "FACE-OF-CASHIER"), ((int)waiter["Id"], "1003", "FACE-OF-WAITER") })
            {
                var stored = Acs.Items("acl/face").Single(f => (int)f["Owner"] == owner);
                Assert.Equal(ControllerId, (string)stored["ControllerId"]);
                Assert.Equal("data:image/jpeg;base64," + Convert.ToBase64String(Image(face)), HelperScaner.DecryptString((string)stored["FaceImg"], card));
            }
            // ACS -> scanner: the manager as a user with a card and the decrypted face
            Assert.Equal("1002", Scanner.Cards["1002"]);
            Assert.Equal(Image("FACE-OF-MANAGER"), Scanner.Faces["1002"]);
            Assert.Equal("Manager", (string)Scanner.Users["1002"]["Name"]);
        }

        [Fact]
        public void ACheckInAtTheScannerOpensTheAttendanceAndACheckOutClosesIt()
        {
            Scanner.AddUser("1001", "Cashier", Image("FACE-OF-CASHIER"));
            StartIn("FaceScannerTimeControl");
            // Time-control mode switches the scanner to manual attendance with exactly these two
            // buttons. Sorting the keys makes the check independent of the order in which the
            // plugin created them.
            Assert.Equal("manual", Scanner.AttendanceMode);
            Assert.Equal(new[] { "checkIn", "checkOut" }, Scanner.Buttons.Keys.OrderBy(k => k));

            Scanner.Present(Image("FACE-OF-CASHIER"), null, "checkIn");
            WaitFor(() => Events("TimeControlOpen").Count == 1);
            Assert.Equal(CashierId.ToString(), Pos.Attendances.Single().EmployeeId);

            Scanner.Present(Image("FACE-OF-CASHIER"), null, "checkOut");
            WaitFor(() => Events("TimeControlClose").Count == 1);
            Assert.True(Pos.Attendances.Single().DateTo > Pos.Attendances.Single().DateFrom);
            // Both sides are cast to int because the event JSON holds the raw number of the
            // plugin's enum.
            Assert.Equal((int)LormeDor.Biometric.ApiClient.Models.BiometricType.FaceScanner, (int)Events("TimeControlClose").Single()["BiometricType"]);
        }

        [Fact]
        public void ARecognisedFaceInMainModeLogsTheEmployeeIn()
        {
            Scanner.AddUser("1002", "Manager", Image("FACE-OF-MANAGER"));
            StartIn("FaceScannerMain");

            // In main mode a recognised face only starts a card-roll attempt. The test waits for
            // that attempt, then completes the login by card itself.
            Scanner.Present(Image("FACE-OF-MANAGER"), null, null);
            WaitFor(() => Printed("[FrontAuthSevice:OnCardRolled] Attempt number - 1"));
            Host.LoginByCard("1002");

            WaitFor(() => Events("Success").Count == 1);
            Assert.Equal(5, (int)Events("Success").Single()["OwnerId"]);
        }

        [Fact]
        public void AScannerIpOfNoControllerLeavesTheStartWithoutASettingsError()
        {
            // Moving the controller's IP away from the scanner's leaves no controller for the
            // configured scanner IP.
            Acs.Items("controllers").Single()["ConnectionProperties"]["Ip"] = "127.0.0.1:1";

            StartIn("FaceScannerTimeControl");

            // That case must not be reported as wrong settings, and no buttons may be configured.
            Assert.DoesNotContain(Lines(), l => l == "[ERROR Biometric] Settings might be incorrect!");
            Assert.Empty(Scanner.Buttons);
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void ThePingReportsTheScannerOffline(bool online, bool reported)
        {
            StartIn("FaceScannerTimeControl");
            // Disposing the server makes the scanner unreachable for the ping that follows.
            if (!online)
                Scanner.Dispose();

            // what the plugin's one-minute timer runs
            typeof(BiometricApiClient).GetMethod("Sync", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(BiometricApiClient.Instance, null);

            Assert.Equal(reported, Printed("[ERROR Biometric] " + Resources.ScannerOffline));
        }

        [Theory]
        [InlineData("FaceScannerTimeControl", true)]
        [InlineData("FaceScannerMain", false)]
        public void TheScannerClockIsSetToTheCashDeskTimeInTimeControlMode(string mode, bool synced)
        {
            // The scanner clock starts far from now, so only an actual sync brings it within the
            // 5-second tolerance.
            Scanner.Clock = new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero);

            StartIn(mode);

            Assert.Equal(synced, Math.Abs((Scanner.Clock - DateTimeOffset.Now).TotalSeconds) < 5);
        }

        /// <summary>
        /// checkIn opens only when nothing is open, and checkOut closes only what is open. Every
        /// other combination, including breakOut, is invalid.
        /// </summary>
        [Theory]
        [InlineData("checkIn", false, "TimeControlOpen")]
        [InlineData("checkOut", false, "TimeControlInvalid")]
        [InlineData("breakOut", false, "TimeControlInvalid")]
        [InlineData("checkIn", true, "TimeControlInvalid")]
        [InlineData("checkOut", true, "TimeControlClose")]
        public void TheButtonPressedAtTheScannerDecidesEntryOrExit(string button, bool alreadyOpen, string expected)
        {
            Scanner.AddUser("1001", "Cashier", Image("FACE-OF-CASHIER"));
            StartIn("FaceScannerTimeControl");
            if (alreadyOpen)
            {
                Scanner.Present(Image("FACE-OF-CASHIER"), null, "checkIn");
                WaitFor(() => Events("TimeControlOpen").Count == 1);
            }

            Scanner.Present(Image("FACE-OF-CASHIER"), null, button);

            WaitFor(() => Events(expected).Count == 1);
            // Every scan writes one ACS event, invalid ones included: two events when an
            // attendance was opened first, otherwise one.
            Assert.Equal(alreadyOpen ? 2 : 1, Acs.Items("acl/event").Count);
        }

        /// <summary>
        /// The empty string covers an empty plaintext.
        /// </summary>
        [Theory]
        [InlineData("data:image/jpeg;base64,RkFDRS1PRi1NQU5BR0VS", "1002")]
        [InlineData("", "1001")]
        public void AFaceImageIsEncryptedWithTheCardAndOnlyThatCardDecryptsIt(string image, string card)
        {
            var first = HelperScaner.EncryptString(image, card);

            Assert.Equal(image, HelperScaner.DecryptString(first, card));
            // Encrypting the same input twice gives different ciphertexts, so tests must compare
            // decrypted text, never ciphertexts.
            Assert.NotEqual(first, HelperScaner.EncryptString(image, card));
            string other;
            try { other = HelperScaner.DecryptString(first, card + "9"); }
            catch (CryptographicException) { other = null; }
            Assert.NotEqual(image, other);
        }

        public new void Dispose()
        {
            base.Dispose();
            Scanner.Dispose();
            // Both mode flags are cleared on the shared singleton, so a later test starts with no
            // scanner mode.
            foreach (var field in new[] { "_scannerMain", "_scannerСontrol" })
                typeof(BiometricApiClient).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(BiometricApiClient.Instance, false);
        }
    }
}
