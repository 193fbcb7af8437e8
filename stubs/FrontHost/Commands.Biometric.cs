// Stand-in for the cash-desk host program (not the real one): the commands of the biometric plugin (007): a finger on
// the fingerprint reader (stubs/ZKFPEngXControl), a card typed at the cash desk, which logs its user in, and a person at
// the face scanner (stubs/Servers/Biometric/FaceScannerServer.cs, at the plugin's ScannerIp setting).
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;

namespace FrontHost
{
    public partial class Commands
    {
        [Command("finger", "<template>: a finger is put on the fingerprint reader (the reader reads this template)")]
        private void Finger(string template)
        {
            if (string.IsNullOrWhiteSpace(template))
                throw new ArgumentException("usage: finger <template>");
            var reader = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("ZKFPEngXControl.ZKFPEngX")).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException("the plugin uses no fingerprint reader");
            _host.Print("[HOST] finger on the reader");
            reader.GetMethod("Place").Invoke(null, new object[] { template });
        }

        [Command("login", "<card>: the card is typed (swiped) at the cash desk: its user logs in and the screen changes")]
        private void Login(string card)
        {
            if (_host.LoginByCard(card) == null)
                _host.Print("[HOST] no user has the card " + card);
        }

        [Command("face", "<face> [checkIn|checkOut]: a person shows this face (image text) at the face scanner and presses the button")]
        private void Face(string args)
        {
            var parts = args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts.Length > 2)
                throw new ArgumentException("usage: face <face> [checkIn|checkOut]");
            var settings = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("LormeDor.iiko.Front.Biometric.Properties.Settings")).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException("the plugin uses no face scanner");
            var scanner = (string)((ApplicationSettingsBase)settings.GetProperty("Default").GetValue(null))["ScannerIp"];
            using (var web = new WebClient())
            {
                var reply = web.UploadData($"http://{scanner}/panel?button={(parts.Length > 1 ? parts[1] : "")}", Encoding.UTF8.GetBytes(parts[0]));
                _host.Print("[HOST] face scanner event: " + Encoding.UTF8.GetString(reply));
            }
        }
    }
}
