/*
 * Shows a loyalty client's details and products beside the order editor, and queues those products
 * to be added to the order. The constructor subscribes to screen changes and builds two
 * always-on-top windows: a full panel and a narrow tab that replaces it when collapsed. On an
 * order edit screen, a scanned card string or a cached check-in is sent to Tseh85WebApiClient. The
 * reply is stored in the check-in cache under the order id and shown through Update. Leaving for a
 * screen without an order drains the KeyPresses queue filled by AddToOrderInitiated, adding the
 * cached products to each queued order in one edit session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reactive.Disposables;
using System.Windows;
using LormeDor.Devices.KeyboardListener;
using LormeDor.Front.Plugins.Brilenor.Cache;
using LormeDor.Front.Plugins.Brilenor.WebApiClient;
using LormeDor.Front.Plugins.Brilenor.WebApiClient.Dto;
using LormeDor.Front.UI;
using Resto.Front.Api.V5;
using Resto.Front.Api.V5.Data.Orders;
using Resto.Front.Api.V5.Data.Screens;
using Resto.Front.Api.V5.Editors.Stubs;

namespace LormeDor.Front.Plugins.Brilenor.UI;

/// <summary>Floating window.</summary>
public class FloatingWindow : IDisposable
{
    /// <summary>
    /// Full panel; Update sets its DataContext to the client info, and FloatingWindowControl swaps
    /// it for OpenWindow.
    /// </summary>
    internal Window Window;
    /// <summary>
    /// Collapsed tab, shown instead of Window after the hide button; both windows stay null until
    /// PrepareWindow runs.
    /// </summary>
    internal Window OpenWindow;

    /// <summary>
    /// Holds the ScreenChanged subscription so Dispose can end it.
    /// </summary>
    private readonly CompositeDisposable _unsubscribe = new();

    /// <summary>
    /// Order of the edit screen being shown, or null on any other screen; CardReaded,
    /// AddToOrderInitiated and RemoveCardInitiated do nothing while it is null.
    /// </summary>
    private IOrder _currentOrder;

    /// <summary>
    /// Maps order ids to the client check-in linked to that order; the same entry feeds the panel
    /// refresh and the product queue.
    /// </summary>
    private OrderCheckinCache _checkinCache;

    private KeyboardListener _listener;

    /// <summary>
    /// Queue of order ids with a repeat count; AddToOrderInitiated appends entries with a count of
    /// 1, and a second click on the same order adds a separate entry that adds the products again.
    /// </summary>
    private List<KeyValuePair<Guid, int>> KeyPresses = new();

    /// <summary>Initializes new instance of the floating window.</summary>
    public FloatingWindow(OrderCheckinCache checkinCache, KeyboardListener listener)
    {
        // If setup throws, the subscription collected so far is disposed before the exception goes
        // on to the caller.
        try
        {
            _checkinCache = checkinCache;
            _listener = listener;
            // Subscribing and creating the WPF windows go through the UI dispatcher, since WPF
            // windows belong to the thread that created them.
            UiDispatcher.DispatcherCallback(() =>
            {
                _unsubscribe.Add(PluginContext.Notifications.ScreenChanged.Subscribe(screen =>
                    OnScreenChanged(screen)
                ));

                PrepareWindow();
            });
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    /// <summary>
    /// Height of one row of the screen grid: the primary screen height less 6, divided by 11, with
    /// 768 used for a height of 100 or less; for 1080 it is 1074 / 11 ≈ 97.6.
    /// </summary>
    private double DefaultRowHeight
    {
        get
        {
            var screenHeight = SystemParameters.PrimaryScreenHeight;
            return ((screenHeight > 100 ? screenHeight : 768) - 6) / 11;
        }
    }

    private double WindowHeight
    {
        get
        {
            var screenHeight = SystemParameters.PrimaryScreenHeight;
            // Fourteen seventeenths of the height left after four rows, less 49; for 1080 that is
            // 14 × (1074 − 390.5) / 17 − 49 ≈ 513.8.
            return 14 * ((screenHeight > 100 ? screenHeight : 768) - 6 - 4 * DefaultRowHeight) / 17 - 49;
        }
    }

    private double WindowTop
    {
        // Two rows down plus 23, which is ≈ 218.3 on a 1080-high screen.
        get => 2 * DefaultRowHeight + 23;
    }

    private double WindowWidth
    {
        get
        {
            var screenWidth = SystemParameters.PrimaryScreenWidth;
            // Two fifths of the width less 3, minus 1, with 1024 used for a width of 100 or less;
            // a 1920-wide screen gives 2 × 1917 / 5 − 1 = 765.8.
            return 2 * ((screenWidth > 100 ? screenWidth : 1024) - 3) / 5 - 1;
        }
    }

    private double OpenWidth
    {
        get => 60;
    }

    private double OpenHeight
    {
        get => 240;
    }

    /// <summary>
    /// Builds both windows without showing them; Update and the control buttons show and hide them
    /// later.
    /// </summary>
    private void PrepareWindow()
    {
        // The panel sits at the left edge with no border and no resizing, and its control gets the
        // same size as the window.
        Window = new Window
        {
            Left = 0,
            Top = WindowTop,
            Width = WindowWidth,
            Height = WindowHeight,
            Topmost = true,
            ShowInTaskbar = false,
            AllowsTransparency = false,
            WindowStyle = WindowStyle.None,
            ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = WindowStartupLocation.Manual,
            SizeToContent = SizeToContent.WidthAndHeight,
            Content = new FloatingWindowControl(this)
            {
                Width = WindowWidth,
                Height = WindowHeight
            }
        };

        // Topmost is set again whenever the application or the panel loses activation, so the
        // panel returns to the top after focus moves elsewhere.
        Application.Current.Deactivated += (s, e) => Window.Topmost = true;
        Window.Deactivated += (s, e) => Window.Topmost = true;

        // The tab is 60 × 240 at the left edge, with its top at the panel's middle raised by a
        // third of its own height; on a 1080-high screen that is 218.3 − 80 + 256.9 ≈ 395.2.
        OpenWindow = new Window
        {
            Width = OpenWidth,
            Height = OpenHeight,
            Topmost = true,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            WindowStartupLocation = WindowStartupLocation.Manual,
            SizeToContent = SizeToContent.WidthAndHeight,
            Left = 0,
            Top = WindowTop - OpenHeight / 3 + WindowHeight / 2,
            AllowsTransparency = false,
            WindowStyle = WindowStyle.None,
            Content = new FloatingWindowControlHidden(this)
            {
                Width = OpenWidth,
                Height = OpenHeight
            }
        };
    }

    /// <summary>
    /// Prepares client info for display and shows the full panel in place of the tab. A new
    /// InfoResponse is built field by field, so PaidCart, PaidPoints and OrderFlag are not carried
    /// over; info.Products must be non-null because ToArray is called on it.
    /// </summary>
    private void Update(InfoResponse info)
    {
        var currentInfo = new InfoResponse();
        currentInfo.Name = info.Name;
        currentInfo.DateOfBirth = info.DateOfBirth;
        currentInfo.EMail = info.EMail;
        currentInfo.Id = info.Id;
        currentInfo.OrderType = info.OrderType;
        currentInfo.Phone = info.Phone;
        currentInfo.Points = info.Points;
        currentInfo.Products = info.Products.ToArray();

        // Each product's and each child's Price is multiplied by its Quantity, so the list shows
        // line totals; a missing quantity counts as 0, so Price 120 with Quantity 3 becomes 360
        // and with no quantity becomes 0.
        foreach (var product in currentInfo.Products)
        {
            product.Price *= product.Quantity.GetValueOrDefault();

            if (product.Products != null)
            {
                foreach (var productChild in product.Products)
                {
                    productChild.Price *= productChild.Quantity.GetValueOrDefault();
                }
            }
        }

        // The binding and the window swap run on the UI dispatcher, and UpdateLayout makes the
        // order list lay out again for the new data.
        UiDispatcher.DispatcherCallback(() =>
        {
            Window.DataContext = currentInfo;
            (Window.Content as FloatingWindowControl).lstOrder.UpdateLayout();
            OpenWindow.Hide();
            Window.Show();
        });
    }

    /// <summary>
    /// Drives the panel from the screen shown. On an order edit screen it attaches CardReaded and
    /// refreshes any cached client. On any other screen it detaches, hides both windows and, where
    /// no order is shown at all, applies the queued product additions.
    /// </summary>
    private void OnScreenChanged(IScreen screen)
    {
        if (screen is IScreenWithOrder screenWithOrder && screen is IOrderEditScreen orderEdit)
        {
            _currentOrder = screenWithOrder.Order;
            _listener.Clear();
            _listener.NewText += CardReaded;
            // A cached check-in is refreshed from the server rather than shown as stored.
            if (_checkinCache.Contains(_currentOrder.Id))
            {
                var checkin = _checkinCache.GetById(_currentOrder.Id);
                // The query string is the client id, plus a dot and the order flag when one is
                // set; flag 2 gives "<id>.2", the same shape CardReaded accepts.
                var qrcode = checkin.ClientInfo.Id;
                if (checkin.ClientInfo.OrderFlag.HasValue)
                    qrcode += $".{checkin.ClientInfo.OrderFlag.Value}";

                try
                {
                    var clientInfo = Tseh85WebApiClient.GetClientInfo(qrcode);
                    // A null reply leaves the cached check-in in place and the panel unchanged.
                    if (clientInfo == null)
                    {
                        PluginContext.Log.Warn("Сервер не вернул информацию о клиенте");
                        PluginContext.Operations.AddWarningMessage("Карта не зарегистрирована в системе лояльности.");
                        return;
                    }

                    var orderCheckIn = new OrderCheckin();
                    orderCheckIn.ClientInfo = clientInfo;
                    // The cache entry is replaced by a new check-in that holds only the fresh
                    // reply.
                    _checkinCache.AddOrUpdate(_currentOrder.Id, orderCheckIn);
                    Update(clientInfo);
                }
                catch (WebException e)
                {
                    PluginContext.Log.Warn(
                        $"Ошибка при выполнении запроса информации о клиенте. {e}"
                    );
                    PluginContext.Operations.AddWarningMessage(
                        "Ошибка при выполнении запроса информации о клиенте.\n Старая карта отвязана."
                    );
                    // After a network failure the order's check-in is dropped, so later visits to
                    // this order hide the panel until a card is read again.
                    _checkinCache.Delete(_currentOrder.Id);
                }
                catch (ApiException e)
                {
                    PluginContext.Log.Warn(
                        $"Ошибка при выполнении запроса информации о клиенте. {e}"
                    );
                    PluginContext.Operations.AddErrorMessage(e.Error);
                    // An API error also unlinks the card, after its Error text is shown.
                    _checkinCache.Delete(_currentOrder.Id);
                }
            }
            else
            {
                // No client is linked to this order, so both windows are hidden.
                UiDispatcher.DispatcherCallback(() =>
                {
                    Window.Hide();
                    OpenWindow.Hide();
                });
            }
        }
        else
        {
            // CardReaded is detached so cards read outside an order edit screen are ignored.
            _listener.NewText -= CardReaded;
            _currentOrder = null;

            UiDispatcher.DispatcherCallback(() =>
            {
                Window.Hide();
                OpenWindow.Hide();
            });

            // Проверка, если это не экран редактирования - то проверка очереди добавления продуктов
            if (screen is not IScreenWithOrder)
                foreach (var keyPress in KeyPresses.ToList())
                {
                    // The loop walks a copy made by ToList, so entries can be removed from
                    // KeyPresses at the end of each pass. An entry is applied only if its order
                    // still has a check-in, and the order and a first guest exist.
                    if (_checkinCache.Contains(keyPress.Key))
                    {
                        var orderInfo = _checkinCache.GetById(keyPress.Key);
                        var order = PluginContext.Operations.TryGetOrderById(keyPress.Key);
                        if (order != null)
                        {
                            // One edit session collects every product for this order and is
                            // submitted once below.
                            var editSession = PluginContext.Operations.CreateEditSession();
                            // All products go to the first guest; an order without guests gets
                            // nothing added and shows no message.
                            var guestItem = order.Guests.FirstOrDefault();
                            // Set by any missing or failing product and by a failed submit; it
                            // chooses between the error message and the success message.
                            var error = false;
                            if (guestItem != null)
                            {
                                // Запускаться будет только 1 раз, так как список задетектился 1 раз
                                for (var i = 0; i < keyPress.Value; i++)
                                {
                                    // Every product in the cached reply is added, using the
                                    // reply's own quantity as the amount.
                                    foreach (var apiProduct in orderInfo.ClientInfo.Products)
                                    {
                                        try
                                        {
                                            // Code must parse as a Guid; a malformed code throws
                                            // into the catch below, which marks an error and moves
                                            // on to the next product.
                                            var product = PluginContext.Operations.TryGetProductById(Guid.Parse(apiProduct.Code));

                                            if (product != null)
                                            {
                                                INewOrderProductItemStub productItem = null;
                                                // A product with no quantity, or a quantity of 0 or
                                                // less, is not added, and productItem stays null for
                                                // its modifiers.
                                                if (apiProduct.Quantity.HasValue && apiProduct.Quantity > 0)
                                                {
                                                    productItem = editSession.AddOrderProductItem(
                                                        apiProduct.Quantity.Value,
                                                        product,
                                                        order,
                                                        guestItem,
                                                        null,
                                                        OrderItemCourse.Main,
                                                        null
                                                    );
                                                }

                                                // Children of the API product are added as
                                                // modifiers; a null list counts as empty, and a
                                                // modifier not found in the catalog is skipped.
                                                foreach (var modifier in apiProduct.Products ?? Enumerable.Empty<ApiProduct>())
                                                {
                                                    var modifierObj = PluginContext.Operations.TryGetProductById(Guid.Parse(modifier.Code));
                                                    if (modifierObj == null)
                                                        continue;

                                                    // Parent group of the modifier product, passed with
                                                    // it to AddOrderModifierItem.
                                                    var modifierGroup = PluginContext.Operations.TryGetParentByProduct(modifierObj);

                                                    if (
                                                        modifier.Quantity.HasValue
                                                        && modifier.Quantity > 0
                                                    )
                                                    {
                                                        // Modifier amounts are whole numbers; Math.Round on
                                                        // a decimal uses banker's rounding, so 1.6 becomes 2
                                                        // and 2.5 becomes 2.
                                                        editSession.AddOrderModifierItem(
                                                            (int)Math.Round(modifier.Quantity.Value),
                                                            modifierObj,
                                                            modifierGroup,
                                                            order,
                                                            productItem,
                                                            null
                                                        );
                                                    }
                                                }
                                            }
                                            else
                                                error = true;
                                        }
                                        catch (Exception e)
                                        {
                                            // A failure on one product does not stop the others,
                                            // but a failure in a modifier skips the rest of that
                                            // product's modifiers.
                                            error = true;
                                            PluginContext.Log.Error("Не удалось добавить продукт", e);
                                        }
                                    }
                                }

                                try
                                {
                                    // Changes are submitted with the current credentials; a
                                    // failure here marks the whole batch as failed.
                                    PluginContext.Operations.SubmitChanges(PluginContext.Operations.GetCredentials(), editSession);
                                }
                                catch (Exception e)
                                {
                                    error = true;
                                    PluginContext.Log.Error("Не удалось добавить продукты", e);
                                }

                                // The operator sees one message per order, naming its number.
                                if (error)
                                    PluginContext.Operations.AddErrorMessage($"В заказ №{order.Number} не удалось добавить все продукты");
                                else
                                    PluginContext.Operations.AddNotificationMessage($"В заказ №{order.Number} добавлены продукты");
                            }
                        }
                    }

                    // Each queued entry is processed once and then removed, whatever the
                    // outcome, also when its card was unlinked meanwhile.
                    KeyPresses.Remove(keyPress);
                }
        }
    }

    /// <summary>
    /// Queues the current order for product adding; OnScreenChanged applies the products only after
    /// the editor is left for a screen without an order, as the notification tells the operator.
    /// </summary>
    public void AddToOrderInitiated()
    {
        if (_currentOrder != null)
        {
            PluginContext.Operations.AddNotificationMessage("Чтобы продукты добавились, выйдите из окна редактирования.");

            PluginContext.Log.Info("Нажата кнопка добавления товаров");
            KeyPresses.Add(new KeyValuePair<Guid, int>(_currentOrder.Id, 1));
        }
    }

    /// <summary>
    /// Unlinks the client from the current order by deleting its check-in; a failing delete is
    /// shown as an error and logged rather than thrown.
    /// </summary>
    public void RemoveCardInitiated()
    {
        if (_currentOrder != null)
        {
            try
            {
                _checkinCache.Delete(_currentOrder.Id);
                PluginContext.Operations.AddNotificationMessage("Привязка к заказу отменена.");
            }
            catch (Exception ex)
            {
                PluginContext.Operations.AddErrorMessage(
                    "Не удалось отвязать пользователя от заказа."
                );
                PluginContext.Log.Error("Не удалось отвязать пользователя от заказа", ex);
            }
        }
    }

    /// <summary>
    /// Handles a scanned string while an order is being edited. The text must start with a
    /// 36-character Guid, optionally followed by a dot and more: "&lt;guid&gt;" and
    /// "&lt;guid&gt;.3" pass, while "&lt;guid&gt;x" and anything shorter are ignored.
    /// </summary>
    private void CardReaded(object sender, NewStringEventArgs e)
    {
        if (_currentOrder != null)
        {
            if (e.Text.Length < 36)
                return;

            if (e.Text.Length >= 37 && e.Text[36] != '.')
                return;

            // Only the leading Guid is checked, but the full text, suffix included, is sent to the
            // server.
            var qrcode = e.Text.Substring(0, 36);
            var newId = Guid.Empty;
            if (!Guid.TryParse(qrcode, out newId))
            {
                return;
            }

            PluginContext.Log.Info("Считана строка " + e.Text);
            try
            {
                var clientInfo = Tseh85WebApiClient.GetClientInfo(e.Text);
                if (clientInfo == null)
                {
                    PluginContext.Log.Warn("Сервер не вернул информацию о клиенте");
                    PluginContext.Operations.AddWarningMessage("Карта не зарегистрирована в системе лояльности.");
                    return;
                }

                var orderCheckIn = new OrderCheckin();
                orderCheckIn.ClientInfo = clientInfo;
                // A successful reply links the client to the order, replacing any earlier card,
                // and shows the panel.
                _checkinCache.AddOrUpdate(_currentOrder.Id, orderCheckIn);
                Update(clientInfo);
            }
            catch (WebException webException)
            {
                // Unlike OnScreenChanged, a failure here leaves any existing check-in in the
                // cache.
                PluginContext.Log.Warn($"Ошибка при выполнении запроса информации о клиенте. {webException}");
                PluginContext.Operations.AddWarningMessage("Ошибка при выполнении запроса информации о клиенте.");
            }
            catch (ApiException apiException)
            {
                PluginContext.Operations.AddErrorMessage(apiException.Error);
            }
            catch (Exception ex)
            {
                // Any other exception is only logged, so a scan never throws out of the listener
                // event.
                PluginContext.Log.Warn(
                    $"Окно было закрыто во время выполнения запроса информации о клиенте. {ex}"
                );
            }
        }
    }

    /// <summary>
    /// Destructs an instance of the floating window.
    /// </summary>
    public void Dispose()
    {
        // Ends the ScreenChanged subscription, so later screen changes no longer reach
        // OnScreenChanged.
        _unsubscribe.Dispose();
    }
}
