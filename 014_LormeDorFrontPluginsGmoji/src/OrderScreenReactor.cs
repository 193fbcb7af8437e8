/*
 * Watches which front screen is open and, while an order edit screen is shown, reacts to codes
 * from the keyboard listener by looking them up on the Gmoji server and posting the result as a
 * notification. ScreenChangedHandler sets or clears the current order, and CodeReceived drops
 * every code while that order is null, so scans made on other screens are ignored. The server
 * lookup runs on a background task, so the event handler returns at once. Dispose detaches the
 * event, disposes the listener and ends the screen subscription.
 */
using System;
using System.Linq;
using System.Net;
using LormeDor.Devices.KeyboardListener;
using LormeDor.Front.Plugins.Gmoji.ApiClient;
using Resto.Front.Api.V4;
using Resto.Front.Api.V4.Data.Orders;
using Resto.Front.Api.V4.Data.Screens;

namespace LormeDor.Front.Plugins.Gmoji
{
    /// <summary>
    /// Класс, отслеживающий смену состояний экранов, перехватывающий события от сканера и сообщающий информацию по просканированному купону.
    /// </summary>
    public class OrderScreenReactor : IDisposable
    {
        private readonly GmojiApiClient _client;
        private readonly KeyboardListener _listener;
        private readonly IDisposable _subscription;
        /// <summary>
        /// Set only while an order edit screen is shown; null means scanned codes are ignored.
        /// </summary>
        private IOrder _currentOrder;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="client">Клиент Gmoji</param>
        /// <param name="listener">Устройство - из него читаются события</param>
        public OrderScreenReactor(GmojiApiClient client, KeyboardListener listener)
        {
            if (client == null)
                throw new ArgumentNullException("client");
            if (listener == null)
                throw new ArgumentNullException("listener");
            _client = client;
            _listener = listener;
            _listener.NewText += CodeReceived;
            // The subscription is kept so Dispose can end it; until the first screen change
            // arrives the current order stays null and scans are ignored.
            _subscription = PluginContext.Notifications.ScreenChanged.Subscribe(ScreenChangedHandler);
        }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        public void Dispose()
        {
            _listener.NewText -= CodeReceived;
            _listener.Dispose();
            _subscription.Dispose();
        }

        /// <summary>
        /// Обработчик нового кода купона. Запрашивает информацию по джипону и выводит уведомление.
        /// </summary>
        /// <param name="sender">Источник</param>
        /// <param name="e">Аргументы события получения нового кода купона</param>
        private void CodeReceived(object sender, NewStringEventArgs e)
        {
            if (_currentOrder == null)
                return;
            PluginContext.Log.Info(string.Format("В редактировании заказе {0} (guid:{1}) просканирован код {2}", _currentOrder.Number, _currentOrder.Id, e.Text));
            PluginContext.Operations.AddNotificationMessage("Начат запрос информации по джипону...");
            // The lookup runs on a task-pool task; the notifications and log entries below are
            // issued from that task, not from the listener's event.
            System.Threading.Tasks.Task.Factory.StartNew(()=>
                {
                    try
                    {

                        var jipons = _client.FindJipons(e.Text);
                        // Only the first coupon found is reported, even when the code matches
                        // several.
                        if (jipons.IsEmpty())
                        {
                            PluginContext.Operations.AddWarningMessage("Не найдено активных джипонов по штрихкоду.");
                            return;
                        }
                        var message = string.Format("Найден активный джипон. Имя товара:{0}", jipons.First().Product.Name);
                        PluginContext.Operations.AddNotificationMessage(message);
                        PluginContext.Log.Info(message);
                    }
                    catch (WebException ex)
                    {
                        // Network or HTTP failures are logged and shown to the cashier as a
                        // warning; any other exception below is only logged, with no message on
                        // screen.
                        PluginContext.Log.Error("Ошибка при запросе джипона на экране заказа", ex);
                        PluginContext.Operations.AddWarningMessage("Ошибка при запросе джипона");
                    }
                    catch (Exception ex)
                    {
                        PluginContext.Log.Error("Выброшено исключение при обработке джипона на экране редактирования заказа", ex);
                    }
                });

        }

        private void ScreenChangedHandler(IScreen screen)
        {
            // Listener state is reset on every screen change, whichever screen is opened.
            _listener.Reset();
            var orderEditScreen = screen as IOrderEditScreen;
            if (orderEditScreen != null)
            {
                // The order is captured when the edit screen opens; CodeReceived logs its number
                // and id with each scanned code.
                _currentOrder = orderEditScreen.Order;
                _listener.Reset();
            }
            else
            {
                _currentOrder = null;//не считывать ссканированные данные на других экранах
            }
        }

        
    }
}
