// Stand-in for the cash-desk host program (not the real one): the commands of the biometric plugin (007): a finger on
// the fingerprint reader (stubs/ZKFPEngXControl) and a card typed at the cash desk, which logs its user in.
using System;
using System.Linq;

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
    }
}
