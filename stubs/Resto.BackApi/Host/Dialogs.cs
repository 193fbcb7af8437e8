// Stand-in for the back-office user at the screen (not part of the real host): answers the message boxes the plugin
// shows. A WinForms timer on the UI thread ticks inside a box's modal loop, prints the box and clicks the button
// named on the next input line (the last button, e.g. OK/No/Cancel, when the answer names none).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Resto.BackApi.Host
{
    public static class Dialogs
    {
        private static readonly Type BoxType = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic);
        private static readonly HashSet<Form> Answered = new HashSet<Form>();
        private static Timer _timer;

        /// <summary>Starts answering message boxes shown on the calling (UI) thread.</summary>
        public static void Watch()
        {
            _timer?.Dispose();
            _timer = new Timer { Interval = 50 };
            _timer.Tick += (s, e) => AnswerOpenBoxes();
            _timer.Start();
        }

        private static void AnswerOpenBoxes()
        {
            foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType() == BoxType && f.Visible && !Answered.Contains(f)).ToList())
            {
                Answered.Add(box);
                var text = (string)BoxType.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                var buttons = ((Button[])BoxType.GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box))
                    .Where(b => b != null).ToList();
                var host = BackHostState.Current;
                var answer = host.Ask($"[MESSAGE] {box.Text}: {text} [{string.Join("/", buttons.Select(Caption))}]");
                var button = buttons.FirstOrDefault(b => string.Equals(Caption(b), answer?.Trim(), StringComparison.OrdinalIgnoreCase)) ?? buttons.Last();
                button.PerformClick();
            }
            Answered.RemoveWhere(f => f.IsDisposed);
        }

        private static string Caption(Button button) => button.Text.Replace("&", "");
    }
}
