using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Get.Plugin.PritaVex;
using Get.Plugin.PritaVex.WPF;
using Resto.Front.Api.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PritaVex.Tests
{
    /// <summary>The real FTP server (Debian's python3-pyftpdlib) on 127.0.0.1, with one user.</summary>
    public sealed class FtpServer : IDisposable
    {
        private readonly Process _process;
        /// <summary>
        /// Each server gets its own temp directory, so the second server in the refused-login test
        /// shares no files with the class server.
        /// </summary>
        public string Directory { get; } = Path.Combine(Path.GetTempPath(), "pritavex-ftp-" + Guid.NewGuid().ToString("N"));
        public int Port { get; } = Servers.Program.FreePort();

        public FtpServer(string user, string password)
        {
            System.IO.Directory.CreateDirectory(Directory);
            var python = File.Exists("/usr/bin/python3") ? "/usr/bin/python3" : "python3";
            _process = Process.Start(new ProcessStartInfo(python, $"-m pyftpdlib -i 127.0.0.1 -p {Port} -w -u {user} -P {password} -d {Directory}")
            { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            // Standard error is drained and discarded so a full pipe buffer cannot stall the
            // server.
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginErrorReadLine();
            // Polls for up to 100 × 100 ms = 10 s and returns as soon as the port accepts a TCP
            // connection.
            for (var i = 0; i < 100; i++, Thread.Sleep(100))
                try { using (new TcpClient("127.0.0.1", Port)) return; }
                catch (SocketException) { }
            throw new InvalidOperationException("pyftpdlib did not start (apt-get install python3-pyftpdlib)");
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }

    /// <summary>The FTP server the plugin's settings point at, for the whole class.</summary>
    public sealed class MarksFtp : IDisposable
    {
        /// <summary>
        /// One server for the whole class, accepting the same credentials the static constructor
        /// writes into the settings.
        /// </summary>
        public FtpServer Server { get; } = new FtpServer(PritaVexTests.User, PritaVexTests.Password);
        public void Dispose() => Server.Dispose();
    }

    public class PritaVexTests : IClassFixture<MarksFtp>, IDisposable
    {
        internal const string User = "pritavex", Password = "marks-upload";
        /// <summary>
        /// 150 characters: 75 'A' then 75 '7'.
        /// </summary>
        private static readonly string Mark = new string('A', 75) + new string('7', 75);
        private readonly FtpServer Ftp;
        /// <summary>
        /// Static because the plugin is created only once, in the static constructor.
        /// </summary>
        private static readonly FrontHostState Host = new FrontHostState
        {
            DataDirectory = Path.Combine(Path.GetTempPath(), "pritavex-tests-" + Guid.NewGuid().ToString("N"))
        };

        /// <summary>
        /// The generated Settings singleton is reached by reflection; writes to it change the
        /// plugin's settings in this process.
        /// </summary>
        private static ApplicationSettingsBase Settings => (ApplicationSettingsBase)typeof(PritaVexPlugin).Assembly
            .GetType("Get.Plugin.PritaVex.Properties.Settings").GetProperty("Default").GetValue(null);

        static PritaVexTests()
        {
            Settings["FtpUsername"] = User;
            Settings["FtpPassword"] = Password;
            Host.Terminals.Add(new Terminal { Id = Guid.NewGuid(), Name = "Касса 2" });
            FrontHostState.Current = Host;
            new PritaVexPlugin();
        }

        public PritaVexTests(MarksFtp ftp)
        {
            Ftp = ftp.Server;
            FrontHostState.Current = Host;
            // Reset for every test: closing tests close the session, and the refused-login test
            // points FtpUrl at another server.
            Host.CafeSession.IsClosed = false;
            Settings["FtpUrl"] = $"ftp://127.0.0.1:{Ftp.Port}";
            CsvFileCreator.DeleteFile();
        }

        public void Dispose() => CsvFileCreator.DeleteFile();

        private static string[] Rows() => File.Exists(CsvFileCreator.FilePath) ? File.ReadAllLines(CsvFileCreator.FilePath) : new string[0];

        private static bool WaitFor(Func<bool> done)
        {
            // Checks once more after the last sleep, so a result arriving at the end still counts.
            for (var i = 0; i < 100 && !done(); i++)
                Thread.Sleep(100);
            return done();
        }

        [Theory]
        [InlineData(150, true)]
        [InlineData(149, false)]
        [InlineData(151, false)]
        public void OnlyA150CharacterScanIsKept(int length, bool kept)
        {
            var model = new ScanMarkViewModel();
            // Pads with '9' or truncates to exactly length characters; e.g. 149 drops the last
            // '7'. The "\r" ends the scan.
            foreach (var c in Mark.PadRight(length, '9').Substring(0, length) + "\r")
                model.HandleKeyPress(c.ToString());

            Assert.StartsWith(kept ? "Марка успешно просканирована" : "Не удалось считать марку", model.MarkInfo);
        }

        [Fact]
        public void MarksAreNumberedWithTheTerminalAndDuplicatesRefused()
        {
            // The trailing CRLF must not make this differ from the third record, which is refused
            // as a duplicate; the header and two rows give 3 lines.
            CsvFileCreator.AddRecord(Mark + "\r\n");
            // A distinct mark, so it is numbered 2.
            CsvFileCreator.AddRecord(Mark.Replace('A', 'B'));
            CsvFileCreator.AddRecord(Mark);

            var rows = Rows();
            Assert.Equal(new[] { "Номер|Дата|Время|Марка|Касса" }, rows.Take(1));
            Assert.Equal(3, rows.Length);
            Assert.StartsWith("1|", rows[1]);
            Assert.EndsWith("|" + Mark + "|Касса 2", rows[1]);
            Assert.StartsWith("2|", rows[2]);
            Assert.Contains(Host.Printed, l => l.Contains("Марка уже была отсканирована"));
        }

        [Fact]
        public void ClosingTheCashSessionUploadsTheMarksAndDeletesTheFile()
        {
            CsvFileCreator.AddRecord(Mark);

            Host.CloseCafeSession();

            Assert.True(WaitFor(() => !File.Exists(CsvFileCreator.FilePath)));
            var uploaded = Directory.GetFiles(Ftp.Directory, "marks-*.csv").Select(File.ReadAllText).ToList();
            Assert.Contains(uploaded, text => text.Contains(Mark + "|Касса 2"));
        }

        [Fact]
        public void ARefusedFtpLoginKeepsTheFile()
        {
            // This server's password differs from the one in the settings, so its login is
            // refused.
            using (var other = new FtpServer(User, "another-password"))
            {
                Settings["FtpUrl"] = $"ftp://127.0.0.1:{other.Port}";
                CsvFileCreator.AddRecord(Mark);

                Host.CloseCafeSession();

                Assert.True(WaitFor(() => Host.Printed.Any(l => l.Contains("FTP upload failed"))));
                Assert.True(File.Exists(CsvFileCreator.FilePath));
                Assert.Empty(Directory.GetFiles(other.Directory));
            }
        }
    }
}
