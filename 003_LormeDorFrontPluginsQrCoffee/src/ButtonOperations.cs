/*
 * Adds a "QrCoffeePlugin" entry to the plugins menu and, when clicked, shows a chooser of named
 * actions and runs the one picked. The only action starts a refresh of the PLU list through
 * PluService. The menu subscription is kept until Dispose removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeDor.Front.Plugins.QrCoffee.Configuration;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using SharpRaven.Data;

namespace LormeDor.Front.Plugins.QrCoffee
{
    internal class ButtonOperations : IDisposable
    {
        #region Service fields and properties.
        /// <summary>
        /// Holds the menu-button registration; Dispose releases each entry, which removes the
        /// button.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        #endregion


        #region Constructor.
        /// <summary>
        /// Creation and start time constructor.
        /// </summary>
        public ButtonOperations()
        {
            // The button is registered as soon as the object is built, so the menu entry exists
            // for the object's whole lifetime.
            _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu("QrCoffeePlugin", BasePluginOperations));
        }
        #endregion


        #region Operation start.
        /// <summary>
        /// Start operation.
        /// </summary>
        private void BasePluginOperations((IViewManager viewManager, IReceiptPrinter receiptPrinter) tuple)
        {
            try
            {
                #region Create action dictionary.
                // Chooser labels map to handlers; the keys become the popup items and also select
                // the handler.
                var actionsByMessage = new Dictionary<string, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)>>
                {
                    {"Обновить коды PLU", UpdatePluList},
                };
                #endregion

                #region Ask user action.
                var actionsName = actionsByMessage.Keys.ToList();
                // The returned index points into actionsName, which is built from the same
                // dictionary keys, so the index matches its label.
                var index = tuple.viewManager.ShowChooserPopup("QrCoffeePlugin", actionsName);
                // -1 means the user closed the chooser without picking, so nothing runs.
                if (index == -1) return;
                #endregion

                #region Call dictionary action.
                actionsByMessage[actionsName[index]](tuple);
                #endregion
            }
            #region Catch error.
            catch (Exception e)
            {
                // Errors from the chooser or a synchronous failure in a handler are logged and
                // then shown to the user, not rethrown.
                PluginContext.Log.Error("Failed start or initialize button operation.", e);
                tuple.viewManager.ShowErrorPopup(e.Message);
            }
            #endregion
        }
        #endregion

        #region Operations.

        private void UpdatePluList((IViewManager viewManager, IReceiptPrinter receiptPrinter) tuple)
        {
            // The update task is started but not awaited, so the handler returns while the PLU
            // refresh may still be running.
            PluService.UpdatePluList().ConfigureAwait(false);
            return;
        }
        #endregion


        public void Dispose()
        {
            _subscriptions.ForEach(s => s.Dispose());
        }
    }
}
