// Stand-in for the cash-desk host (not the real program): popups are printed and answered by the next input line.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    public partial class HostViewManager : IViewManager
    {
        private readonly FrontHostState _host;

        public HostViewManager(FrontHostState host) { _host = host; }

        public int ShowChooserPopup(string title, IReadOnlyList<string> items)
        {
            var answer = _host.Ask(title.Replace('\r', ' ') + " | " +
                string.Join(" | ", items.Select((item, i) => $"{i}: {item.Replace('\r', ' ')}")) + " (number, empty to cancel)");
            return int.TryParse(answer, out var index) && index >= 0 && index < items.Count ? index : -1;
        }

        public IInputDialogResult ShowInputDialog(string title, InputDialogTypes types, ExtendedInputDialogSettings settings = null)
        {
            var answer = _host.Ask($"{title} [{types}] (empty to cancel)");
            if (string.IsNullOrEmpty(answer))
                return null;
            if (types.HasFlag(InputDialogTypes.Card))
                return new CardInputDialogResult(answer, answer);
            if ((types.HasFlag(InputDialogTypes.Number) || types.HasFlag(InputDialogTypes.NaturalNumber))
                && decimal.TryParse(answer, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var number))
                return new NumberInputDialogResult(number);
            return new StringInputDialogResult(answer);
        }
    }
}
