/*
 * Adds five buttons to the terminal's plugins menu and runs each one's action: reloading the kiosk
 * menu, settings or product images, sending a shift-reopen request to a connected kiosk client,
 * and offering a cached kiosk order for refund again. Every registration returns an IDisposable,
 * which the constructor keeps and Dispose releases. The refund and shift handlers use the view
 * manager from the tuple to show popups. The refund and reload handlers catch failures and log
 * them instead of letting them reach the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using LormeDor.Plugin.Front.SmartKiosk;
using LormeDor.Plugin.Front.SmartKiosk.Services;
using Properties = LormeDor.Plugin.Front.SmartKiosk.Properties;

namespace LormeDor.Front.Plugin.SmartKiosk
{
    internal class Buttons : IDisposable
    {
        private readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();

        /// <summary>
        /// Registers the buttons in a fixed order, each with a caption from the plugin resources
        /// and the handler it runs when pressed.
        /// </summary>
        public Buttons()
        {
            _subscriptions.Push(Resto.Front.Api.PluginContext.Operations.AddButtonToPluginsMenu(
                Properties.Resources.RenewSSTMenuButton,
                ReloadMenu));
            _subscriptions.Push(Resto.Front.Api.PluginContext.Operations.AddButtonToPluginsMenu(
                Properties.Resources.RenewSSTSettingsButton,
                ReloadSettings));
            _subscriptions.Push(Resto.Front.Api.PluginContext.Operations.AddButtonToPluginsMenu(
                Properties.Resources.RenewSSTImagesButton,
                ReloadProductImages));
            _subscriptions.Push(Resto.Front.Api.PluginContext.Operations.AddButtonToPluginsMenu(
                Properties.Resources.RepoenSSTShiftButton,
                ReopenShift));
            _subscriptions.Push(Resto.Front.Api.PluginContext.Operations.AddButtonToPluginsMenu(
                Properties.Resources.RepeatRefundSSTButton,
                RepeatRefund));
        }

        /// <summary>
        /// Lists deleted orders and cancelled delivery orders that have a kiosk cache entry with
        /// NotifyForRefund false, lets the operator pick one and passes it to
        /// OrdersObserver.OrderDeleted.
        /// </summary>
        private void RepeatRefund((Resto.Front.Api.UI.IViewManager, Resto.Front.Api.IReceiptPrinter) tuple)
        {
            Resto.Front.Api.PluginContext.Log.Info("RepeatRefund button pressed.");
            try
            {
                var ordersList = new List<string>();
                var listedOrders = new List<Resto.Front.Api.Data.Orders.IOrder>();
                // Ordinary orders count only when deleted and delivery orders only when cancelled;
                // both kinds go into one list.
                var orders = Resto.Front.Api.PluginContext.Operations.GetOrders().Where(x =>
                        x.Status == Resto.Front.Api.Data.Orders.OrderStatus.Deleted)
                    .ToList();
                orders.AddRange(
                    Resto.Front.Api.PluginContext.Operations.GetDeliveryOrders()
                        .Where(x => x.DeliveryStatus == Resto.Front.Api.Data.Brd.DeliveryStatus.Cancelled));
                // Drops every order that has no entry in the kiosk order cache.
                orders = orders.Where(x => SmartKioskPlugin.KioskOrderCache.Keys.Contains(x.Id)).ToList();
                foreach (var order in orders)
                {
                    if (SmartKioskPlugin.KioskOrderCache.TryGetById(order.Id, out LormeDor.Plugin.Front.SmartKiosk.iiko.KioskOrderСache kioskorder))
                    {
                        // Orders whose cache entry already has NotifyForRefund set are left out of
                        // the chooser.
                        if (!kioskorder.NotifyForRefund)
                        {
                            ordersList.Add($"{Properties.Resources.Order} #{order.Number}");
                            listedOrders.Add(order);
                        }
                    }
                }

                if (ordersList.Count > 0)
                {
                    var choose = tuple.Item1.ShowChooserPopup(Properties.Resources.SelectOrder, ordersList, -1,
                        Resto.Front.Api.UI.ButtonWidth.Double);
                    // A result of -1 means no choice was made, and the handler ends without
                    // acting.
                    if (choose == -1) return;
                    Resto.Front.Api.PluginContext.Log.Info($"Choosed index {choose}");
                    // The chooser index is also the index into the list of listed orders.
                    Front.Plugin.SmartKiosk.iiko.OrdersObserver.OrderDeleted(listedOrders[choose]);
                }
                else
                {
                    // With nothing to offer, the operator sees an error popup instead of an empty
                    // chooser.
                    Resto.Front.Api.PluginContext.Log.Info("No orders to repeat refund");
                    tuple.Item1.ShowErrorPopup(Properties.Resources.NoOrdersToRefund);
                }
            }
            catch (Exception e)
            {
                Resto.Front.Api.PluginContext.Log.Error($"{e}");
            }
        }

        /// <summary>
        /// Sends a ReopenShift notification to one connected client, and only while every cafe
        /// session is open; if no client is connected, nothing is sent.
        /// </summary>
        private void ReopenShift((Resto.Front.Api.UI.IViewManager, Resto.Front.Api.IReceiptPrinter) tuple)
        {
            var connectionTerminals = Socket.RPCServer.Clients
                .Select(s => s)
                .ToList();
            if (Resto.Front.Api.PluginContext.Operations.IsAllCafeSessionsOpen())
            {
                // With several clients, the operator picks one by the Hostname header of its
                // connection, and the chooser index matches the snapshot's order.
                if (connectionTerminals.Count > 1)
                {
                    var terminalsNames = new List<string>();
                    foreach (var connection in connectionTerminals)
                    {
                        terminalsNames.Add(connection.Value.Item1.Headers.Get("Hostname"));
                    }

                    var chooseResult = tuple.Item1.ShowChooserPopup(Properties.Resources.ChooseTerminals,
                        terminalsNames,
                        -1, Resto.Front.Api.UI.ButtonWidth.Triple);
                    if (chooseResult == -1) return;
                    // The notified key belongs to the first client whose Item2 value equals the
                    // chosen client's; that is the chosen client unless an earlier client has the
                    // same value.
                    Socket.RPCServer.NotifyClient(connectionTerminals.First(f => f.Value.Item2.Value == connectionTerminals[chooseResult].Value.Item2.Value).Key,
                        "ReopenShift", null);
                }
                else if (connectionTerminals.Count == 1)
                {
                    Socket.RPCServer.NotifyClient(connectionTerminals.First(f => f.Value.Item2.Value == connectionTerminals[0].Value.Item2.Value).Key,
                        "ReopenShift", null);
                }
            }
            else
            {
                // A closed session only raises a terminal error message, and no client is
                // notified.
                Resto.Front.Api.PluginContext.Operations.AddErrorMessage(
                    Properties.Resources.ClosedCafeSession, "JsonRPC");
            }
        }

        /// <summary>
        /// On failure, logs the error and shows the same warning text that a failed menu reload
        /// shows.
        /// </summary>
        private void ReloadProductImages((Resto.Front.Api.UI.IViewManager, Resto.Front.Api.IReceiptPrinter) tuple)
        {
            try
            {
                SavedImageService.ReloadImagesDictionary();
            }
            catch (Exception e)
            {
                Resto.Front.Api.PluginContext.Log.Error("Caught Exception reloading images", e);
                Resto.Front.Api.PluginContext.Operations.AddWarningMessage(
                    Properties.Resources.MessageErrorOnRenewMenu, "BOS SST");
            }
        }

        /// <summary>
        /// Only failures raised by the PlanReload call itself are caught here.
        /// </summary>
        private void ReloadMenu((Resto.Front.Api.UI.IViewManager, Resto.Front.Api.IReceiptPrinter) tuple)
        {
            try
            {
                MenuLoader.PlanReload();
            }
            catch (Exception e)
            {
                Resto.Front.Api.PluginContext.Log.Error("Caught Exception getting categories", e);
                Resto.Front.Api.PluginContext.Operations.AddWarningMessage(
                    Properties.Resources.MessageErrorOnRenewMenu, "BOS SST");
            }
        }

        /// <summary>
        /// Reloads general settings first and then refills ConfigStorage, the same order the plugin
        /// uses at startup.
        /// </summary>
        private void ReloadSettings((Resto.Front.Api.UI.IViewManager, Resto.Front.Api.IReceiptPrinter) tuple)
        {
            try
            {
                GeneralSettingsLoader.LoadSettings();
                ConfigStorage.FillStorage();
            }
            catch (Exception e)
            {
                Resto.Front.Api.PluginContext.Log.Error("Caught Exception reloading settings", e);
                Resto.Front.Api.PluginContext.Operations.AddWarningMessage(
                    Properties.Resources.MessageErrorOnRenewMenu, "BOS SST");
            }
        }

        /// <summary>
        /// Enumerating a Stack starts at the last item pushed, so the buttons are released in
        /// reverse order of registration.
        /// </summary>
        public void Dispose()
        {
            foreach (var subscription in _subscriptions)
            {
                subscription.Dispose();
            }
        }
    }
}
