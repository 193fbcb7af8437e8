/*
 * Watches iiko front screen and order notifications to show a matched user's photo and record how
 * a payment of the configured type was authorized. Screen changes set the current order and attach
 * or detach the card and fingerprint handlers. A card read from the keyboard or serial port stores
 * false in CardRolls under that order, and a fingerprint read stores true. OnOrderChanged shows a
 * photo popup once per order holding that payment and, when the order is closed, sends a
 * FireBaseOrder tagged Card, Finger or Pin. Orders whose send fails go to _firebaseCache, and
 * serial lines are also written to the named pipe.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.IO.Pipes;
using System.Linq;
using LormeDor.Biometric.ApiClient;
using System.Reactive.Disposables;
using System.Windows;
using LormeDor.Devices.KeyboardListener;
using LormeDor.iiko.Front.Biometric.Cache;
using LormeDor.iiko.Front.Biometric.FirebaseApiClient;
using LormeDor.iiko.Front.Biometric.Properties;
using LormeDor.iiko.Front.Biometric.UI;
using Resto.Front.Api.V4;
using Resto.Front.Api.V4.Data.Orders;
using Resto.Front.Api.V4.Data.Payments;
using Resto.Front.Api.V4.Data.Screens;
using Resto.Framework.Attributes.JetBrains;
using Resto.Framework.Common;
using Resto.Framework.Common.Helpers;

namespace LormeDor.iiko.Front.Biometric
{
    class OrderChangedSubscriber : IDisposable
    {
        #region Private_fields

        /// <summary>
        /// Order of the screen now shown, or null when the screen has none; every read is recorded
        /// against this order's id.
        /// </summary>
        private IOrder _currentOrder = null;
        /// <summary>
        /// Holds the screen and order subscriptions so Dispose ends both at once.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        /// <summary>
        /// Tracked payment type; stays null when no enabled type has Settings.PaymentId, and then
        /// OnOrderChanged treats every order as having no tracked payment.
        /// </summary>
        private IPaymentType _paymentType;
        private KeyboardListener _keyboardListener;
        private FingerprintListener _fingerprintListener;
        /// <summary>
        /// Last read per order id: false for card, true for fingerprint. A later read of either
        /// kind overwrites the earlier one, so the last read decides the type sent.
        /// </summary>
        private Dictionary<Guid, bool> CardRolls = new Dictionary<Guid, bool>();
        /// <summary>
        /// Orders already sent as Card or Finger, so a later Closed notification for them does not
        /// send a Pin record.
        /// </summary>
        private readonly HashSet<Guid> _rollSentOrders = new HashSet<Guid>();
        private SerialPort _serialListener;
        private NamedPipeClientStream _pipeClient;
        private FirebaseCache _firebaseCache = new FirebaseCache();
        private ImageCache _imageCache = new ImageCache();

        #endregion

        #region Constructor

        /// <summary>
        /// Orders whose popup was shown; an id leaves the list once a notification shows the order
        /// without the tracked payment, so the popup can appear again if that payment returns.
        /// </summary>
        private List<Guid> alreadyShown = new List<Guid>();

        public OrderChangedSubscriber(NamedPipeClientStream pipeClient, [CanBeNull] FingerprintListener listener)
        {
            _fingerprintListener = listener;
            _pipeClient = pipeClient;
            // A failure to create or open the port is only logged and the plugin carries on;
            // Dispose closes the port only if it is open.
            try
            {
                _serialListener = new SerialPort(Properties.Settings.Default.ComPort);
                _serialListener.DataReceived += DataReceivedHandler;
                _serialListener.Open();

            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Couldn`t initialize ComPort Listener", ex);
            }

            PluginContext.Log.Info("Available payment types");

            // Enabled payment types are logged by name and id so the value for Settings.PaymentId
            // can be looked up.
            var pt = PluginContext.Operations.GetPaymentTypes().Where(p => p.IsEnabled).ToList();
            foreach (var p in pt)
            {
                PluginContext.Log.Info($"{p.Name}: {p.Id}");
            }

            _keyboardListener = new KeyboardListener(';', '?');
            _paymentType = pt.FirstOrDefault(p => p.Id == Properties.Settings.Default.PaymentId);
            // The subscriptions come last because both handlers use _keyboardListener and
            // _paymentType, set just above.
            var screenSubscription = PluginContext.Notifications.ScreenChanged.Subscribe(OnScreenChanged);
            var orderSubscription = PluginContext.Notifications.OrderChanged.Subscribe(OnOrderChanged);

            _subscriptions.Add(screenSubscription);
            _subscriptions.Add(orderSubscription);
        }

        #endregion

        #region Public_methods
        /// <summary>
        /// Only later screen changes use the new listener; handlers on the previous one are not
        /// detached here.
        /// </summary>
        public void SetFingerPrintListener(FingerprintListener listener)
        {
            _fingerprintListener = listener;
        }
        #endregion

        #region Helper_methods

        /// <summary>
        /// A screen with an order but not an edit screen attaches the read handlers; an edit screen
        /// detaches them; a screen with no order detaches them and clears _currentOrder.
        /// </summary>
        private void OnScreenChanged(IScreen screen)
        {
            var screenWithOrderScreen = screen as IScreenWithOrder;
            var orderEditScreen = screen as IOrderEditScreen;
            if (screenWithOrderScreen != null)
            {
                _currentOrder = screenWithOrderScreen.Order;
                if (orderEditScreen == null)
                {
                    _keyboardListener.Clear();
                    _keyboardListener.NewText += CardReaded;
                    if (_fingerprintListener != null)
                    {
                        _fingerprintListener.FingerRolled += FingerReaded;
                    }
                }
                else
                {
                    _keyboardListener.Clear();
                    _keyboardListener.NewText -= CardReaded;
                    if (_fingerprintListener != null)
                    {
                        _fingerprintListener.FingerRolled -= FingerReaded;
                    }
                    // Dropping the read on entering the edit screen means a read made earlier no
                    // longer counts; without a new read the order is sent as Pin on close, unless
                    // it is already in _rollSentOrders.
                    if (CardRolls.Any(p => p.Key == _currentOrder.Id))
                    {
                        CardRolls.Remove(_currentOrder.Id);
                    }
                }
            }
            else
            {
                _keyboardListener.Clear();
                _keyboardListener.NewText -= CardReaded;
                if (_fingerprintListener != null)
                {
                    _fingerprintListener.FingerRolled -= FingerReaded;
                }
                _currentOrder = null;
            }
        }

        /// <summary>
        /// The logged text drops the first and last character: ";1234?" has length 6, so
        /// Substring(1, 4) logs "1234".
        /// </summary>
        void CardReaded(object sender, NewStringEventArgs e)
        {
            if (_currentOrder != null)
            {
                PluginContext.Log.Info($"Считана строка {e.Text.Substring(1, e.Text.Length - 2)} с помощью карты");
                if (CardRolls.Any(p => p.Key == _currentOrder.Id))
                {
                    CardRolls[_currentOrder.Id] = false;
                }
                else
                    CardRolls.Add(_currentOrder.Id, false);
            }
        }

        void FingerReaded(object sender, FingerRollEventArgs e)
        {
            if (_currentOrder != null)
            {
                PluginContext.Log.Info($"Считана строка {e.Text} с помощью считывателя отпечатков");
                if (CardRolls.Any(p => p.Key == _currentOrder.Id))
                {
                    CardRolls[_currentOrder.Id] = true;
                }
                else
                    CardRolls.Add(_currentOrder.Id, true);
            }
        }

        /// <summary>
        /// Reads one line from the port, trims CR and LF, writes its UTF-8 bytes to the pipe, then
        /// records a card read; if the pipe write throws, the read is not recorded and only the
        /// error is logged.
        /// </summary>
        void DataReceivedHandler(
                    object sender,
                    SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort sp = (SerialPort)sender;
                string indata = sp.ReadLine().Trim(new char[] { '\r', '\n' });
                byte[] sendData = System.Text.Encoding.UTF8.GetBytes(indata);
                PluginContext.Log.Info($"Считана строка {indata} с помощью карты");
                _pipeClient.Write(sendData, 0, sendData.Length);
                if (_currentOrder != null)
                {
                    if (CardRolls.Any(p => p.Key == _currentOrder.Id))
                    {
                        CardRolls[_currentOrder.Id] = false;
                    }
                    else
                        CardRolls.Add(_currentOrder.Id, false);
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Couldn`t process ComPort data", ex);
            }
        }

        private void OnOrderChanged(IOrder order)
        {
            IPaymentItem writeoffPayment = null;
            if (_paymentType != null)
            {
                writeoffPayment = order.GetPayments(PluginContext.Operations).FirstOrDefault(p => p.Type.Id == _paymentType.Id);
            }
            if (writeoffPayment != null)
            {
                // The payment's extra data, or null when it is of another kind; its Reason is the
                // user name looked up in _imageCache and sent with the order.
                var data = (writeoffPayment.AdditionalData as WriteoffPaymentItemAdditionalData);
                if (!alreadyShown.Contains(order.Id))
                {
                    alreadyShown.Add(order.Id);
                    System.Drawing.Image photo = null;
                    string message;

                    if (data != null)
                    {
                        // Three messages: cached with a photo gives the photo and user name;
                        // cached without one gives the name plus a "photo not found" line; not
                        // cached gives Reason plus that line.
                        var cachedData = _imageCache.TryGetByName(data.Reason);
                        if (cachedData.HasValue)
                        {
                            var imgData = cachedData.Value;

                            if (!imgData.Base64.IsNullOrEmpty())
                            {
                                photo = ImageHelper.FromBase64String(imgData.Base64);
                                message = imgData.UserName;
                            }
                            else
                                message = imgData.UserName + Environment.NewLine + "Фото не найдено";
                        }
                        else
                            message = data.Reason + Environment.NewLine + "Фото не найдено";
                    }
                    else
                        message = "Не удалось найти пользователя." +
                                  Environment.NewLine +
                                  "Что-то пошло не так...";

                    // WPF windows must be created on the UI thread, so the popup is built and
                    // shown through UiDispatcher.
                    UiDispatcher.Execute(() =>
                    {
                        var popup = new ImagePopup(photo, message) { AllowsTransparency = true };

                        popup.Owner = null;
                        popup.ShowDialog();
                    });
                }

                // A card read is checked before a fingerprint read, then Pin. Example: a
                // fingerprint read stores true, so the close sends Finger, adds the id to
                // _rollSentOrders and removes the entry; a repeated Closed notification then finds
                // neither and sends nothing.
                if (order.Status == OrderStatus.Closed)
                {
                    var terminalGroup = PluginContext.Operations.GetHostTerminalsGroup().Name;
                    // Only the date of CloseTime is kept; the time of day is dropped.
                    var date = order.CloseTime?.Date;
                    
                    if (CardRolls.Any(p => p.Key == order.Id && !p.Value))
                    {
                        var orderToSend = new FireBaseOrder(order.Id, date.Value, data?.Reason, terminalGroup, AuthorizeType.Card, order.Number);
                        // The id is marked sent before the send, so a failed send is left in
                        // _firebaseCache and is not sent again here as Pin.
                        _rollSentOrders.Add(order.Id);
                        if (!FireBaseClient.SendOrder(orderToSend))
                        {
                            _firebaseCache.AddOrUpdate(order.Id, orderToSend);
                        }
                        CardRolls.Remove(order.Id);
                    }
                    else if (CardRolls.Any(p => p.Key == order.Id && p.Value))
                    {
                        var orderToSend = new FireBaseOrder(order.Id, date.Value, data?.Reason, terminalGroup, AuthorizeType.Finger, order.Number);
                        _rollSentOrders.Add(order.Id);

                        if (!FireBaseClient.SendOrder(orderToSend))
                        {
                            _firebaseCache.AddOrUpdate(order.Id, orderToSend);
                        }
                        CardRolls.Remove(order.Id);
                    }
                    else if (!_rollSentOrders.Contains(order.Id))
                    {
                        // PIN is recorded whenever no card or fingerprint read was kept or sent for
                        // this order.
                        var orderToSend = new FireBaseOrder(order.Id, date.Value, data?.Reason, terminalGroup, AuthorizeType.Pin, order.Number);

                        if (!FireBaseClient.SendOrder(orderToSend))
                        {
                            _firebaseCache.AddOrUpdate(order.Id, orderToSend);
                        }
                    }
                }
            }
            else
            {
                // No tracked payment now, so the order may show its popup again later.
                if (alreadyShown.Contains(order.Id))
                    alreadyShown.Remove(order.Id);
            }
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
            if (_serialListener != null && _serialListener.IsOpen)
                _serialListener?.Close();
        }

        #endregion
    }
}
