/*
 * Adds a scan button to the order edit screen and opens the mark-scanning window when it is
 * pressed. The constructor registers the button, and the registration is held in a composite so
 * that Dispose removes it. Each press builds a new topmost window on the UI dispatcher and shows
 * it modally.
 */
using System;
using System.Reactive.Disposables;
using LormeDor.Front.UI;
using Get.Plugin.PritaVex.WPF;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Get.Plugin.PritaVex
{
    public class ButtonsHandler: IDisposable

    {
        /// <summary>
        /// Holds the button registration returned by the host, so Dispose removes the button from
        /// the screen.
        /// </summary>
        private readonly CompositeDisposable _subscribers = new CompositeDisposable();
        
        /// <summary>
        /// Replaced on every button press, so it refers to the window opened most recently.
        /// </summary>
        public static ScanMarkView ScanMarkView { get; private set; }
        
        public ButtonsHandler()
        {
            _subscribers.Add(PluginContext.Operations.AddButtonToOrderEditScreen("Сканирование марки", OrderEditScreenButtonCallback));
        }

        /// <summary>
        /// The order, operation service and view manager in the tuple are not used here.
        /// </summary>
        private void OrderEditScreenButtonCallback((IOrder, IOperationService, IViewManager) tuple)
        {
            try
            {
                UiDispatcher.DispatcherCallback(() =>
                    {
                        ScanMarkView = new ScanMarkView
                        {
                            Topmost = true,
                            WindowState = System.Windows.WindowState.Normal
                        };
                        ScanMarkView.ShowDialog();
                    }
                );
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("ButtonsHandler, Got exception in OrderEditScreenButtonCallback", e);
            }
        }

        public void Dispose()
        {
            _subscribers?.Dispose();
        }
    }
}
