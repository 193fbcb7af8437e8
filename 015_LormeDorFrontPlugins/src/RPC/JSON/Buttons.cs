/*
 * Registers four buttons in the host front UI and keeps the handles that come back so they can all
 * be released together. Three buttons refresh plugin data in place: they plan a menu reload,
 * refill configuration storage, or reload saved product images. Each of these logs any failure and
 * shows a warning, so the exception does not reach the host. The fourth button picks one connected
 * RPC client and sends it a ReopenShift notification, but only while every cafe session is open.
 * When more than one client is connected, the user chooses it by its Hostname header.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LormeDor.Front.Plugins.JsonRPC.Properties;
using LormeDor.Front.Plugins.JsonRPC.Services;
using LormeDor.Front.Plugins.RPC.JSON.Socket;
using Resto.Front.Api;
using Resto.Front.Api.UI;

#endregion

namespace LormeDor.Front.Plugins.RPC.JSON
{
	internal class Buttons : IDisposable
    {
        /// <summary>
        /// Handles returned by AddButton, kept so Dispose can release each registration.
        /// </summary>
        private readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();

        public Buttons()
        {
            _subscriptions.Push(PluginContext.Integration.AddButton(new Button(Resources.RenewSSTMenuButton, ReloadMenu)));
            _subscriptions.Push(PluginContext.Integration.AddButton(new Button(Resources.RenewSSTSettingsButton, ReloadSettings)));
            _subscriptions.Push(PluginContext.Integration.AddButton(new Button("SST: Reload Images", ReloadProductImages)));
            _subscriptions.Push(PluginContext.Integration.AddButton(new Button(Resources.RepoenSSTShiftButton, ReopenShift)));
        }

        private  void ReopenShift(IViewManager viewManager, IReceiptPrinter printer)
        {
            // The list of clients is copied once, so the chooser index and the later lookups use
            // the same order even if clients connect or disconnect while the popup is open.
            var connectionTerminals = RPCServer.Clients.ToList();
            if (PluginContext.Operations.IsAllCafeSessionsOpen())
            {
                // With two or more clients the user must choose. With zero clients neither branch
                // runs and the button does nothing.
                if (connectionTerminals is { Count: > 1 })
                {
                    var tableHeaders = new List<string>();
                    foreach (var item in connectionTerminals)
                    {
                        tableHeaders.Add(item.Value.Item1.Headers.Get("Hostname"));
                    }

                    // Popup entries are in the same order as the snapshot, so the returned index
                    // points straight into connectionTerminals.
                    var chooseResult = viewManager.ShowChooserPopup(Resources.ChooseTerminals, tableHeaders);
                    // A negative result, or any index outside the snapshot, ends the handler
                    // without notifying anyone.
                    if (chooseResult < 0 || chooseResult >= connectionTerminals.Count)
                        return;
                    // reopenShift to the terminal with head menu
                    var connectionId = connectionTerminals.First(f => f.Value.Item2.Value == connectionTerminals[chooseResult].Value.Item2.Value).Key;
                    // The key is taken from the first snapshot entry whose Item2.Value equals the
                    // chosen entry's. For example, with entries [A, B, C] and choice 1, it is B's
                    // key unless A has the same Item2.Value as B. Wait blocks the button handler
                    // until the notification finishes and rethrows any failure wrapped in an
                    // AggregateException.
                    Task.Run(async () => await RPCServer.NotifyClient(connectionId, "ReopenShift", null)).Wait();
                }
                else if (connectionTerminals is { Count: 1 })
                {
                    // With a single client there is no popup, and that client is notified
                    // directly.
                    var connectionId = connectionTerminals.First(f => f.Value.Item2.Value == connectionTerminals[0].Value.Item2.Value).Key;
                    Task.Run(async () => await RPCServer.NotifyClient(connectionId, "ReopenShift", null)).Wait();
                }
            }
            else
            {
                // If not every cafe session is open, no client is contacted and the operator sees
                // an error instead.
                PluginContext.Operations.AddErrorMessage(Resources.ClosedCafeSession, "JsonRPC");
            }
        }

        private void ReloadProductImages(IViewManager viewManager, IReceiptPrinter printer)
        {
            try
            {
                SavedImageService.ReloadImagesDictionary();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Caught Exception reloading images", e);
                PluginContext.Operations.AddWarningMessage(Resources.MessageErrorOnRenewMenu, "NORSAVAN SST");
            }
        }

        private void ReloadMenu(IViewManager viewManager, IReceiptPrinter printer)
        {
            try
            {
                MenuLoader.PlanReload();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Caught Exception getting categories", e);
                PluginContext.Operations.AddWarningMessage(Resources.MessageErrorOnRenewMenu, "NORSAVAN SST");
            }
        }

        private void ReloadSettings(IViewManager viewManager, IReceiptPrinter printer)
        {
            try
            {
                ConfigStorage.FillStorage();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Caught Exception reloading settings", e);
                PluginContext.Operations.AddWarningMessage(Resources.MessageErrorOnRenewMenu, "NORSAVAN SST");
            }
        }

        public void Dispose()
        {
            // A Stack enumerates from the last item pushed, so buttons are released in reverse
            // order of creation.
            foreach(var sub in _subscriptions)
            {
                sub.Dispose();
            }
        }
    }
}
