/*
 * Links front-end orders to a loyalty checkin cache and a remote web API by reacting to order
 * notifications and to navigation to the payment screen. The constructor snapshots the ids of
 * orders that are already closed. It then routes closed orders, and deleted orders not in that
 * snapshot, to OnOrderClosed; open orders that have a checkin go to OnOrderChanghed, and
 * payment-screen navigation goes to OnNavigatingToPaymentScreen. The checkin cache is the shared
 * state: the payment screen validates it or seeds it, the change handler keeps its points amount
 * in step with the order's points payment, and the close handler consumes and removes it. Dispose
 * ends all three subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using LormeDor.Front.Plugins.Brilenor.Cache;
using LormeDor.Front.Plugins.Brilenor.WebApiClient;
using LormeDor.Front.Plugins.Brilenor.WebApiClient.Dto;
using LormeDor.Front.UI;
using Resto.Front.Api.V5;
using Resto.Front.Api.V5.Data.Orders;
using Resto.Front.Api.V5.Data.Payments;
using Resto.Front.Api.V5.Extensions;

namespace LormeDor.Front.Plugins.Brilenor
{
  class OrderChangedSubscriber : IDisposable
  {
    /// <summary>
    /// Keyed by order id; an entry means a client checkin is attached to the order, and every
    /// handler reads, rewrites or deletes it.
    /// </summary>
    private readonly OrderCheckinCache _checkinCache;
    /// <summary>
    /// Filled once in the constructor and never updated, so it only stops deletion handling for
    /// orders that were already closed at that moment.
    /// </summary>
    private readonly HashSet<Guid> _closedOrderIds;
    private readonly System.Reactive.Disposables.CompositeDisposable _subscriptions = new System.Reactive.Disposables.CompositeDisposable();
    /// <summary>
    /// Holds purchases by order id; an entry makes a closed order skip sending and lets a deleted
    /// order be cancelled remotely through its ClientId.
    /// </summary>
    private readonly PurchaseCache _purchaseCache;
    /// <summary>
    /// Supplies the active payment types for points and the PaymentSystemKey that OnOrderChanghed
    /// matches against payment type names.
    /// </summary>
    private readonly PaymentProcessor _processor;
    /// <summary>
    /// Supplies the active payment types used for the card amount the client already paid in the
    /// app.
    /// </summary>
    private readonly AppPaymentProcessor _appProcessor;
    /// <summary>
    /// Last points-payment sum seen, shared across all orders, so an unchanged sum makes
    /// OnOrderChanghed return early.
    /// </summary>
    private int _previousState = 0;

    public OrderChangedSubscriber(OrderCheckinCache checkinCache, PurchaseCache purchaseCache, ref PaymentProcessor paymentProcessor, ref AppPaymentProcessor appPaymentProcessor)
    {
      if (checkinCache == null)
        throw new ArgumentNullException("checkinCache");
      if (purchaseCache == null)
        throw new ArgumentNullException("purchaseCache");

      _processor = paymentProcessor;
      _appProcessor = appPaymentProcessor;

      _checkinCache = checkinCache;
      _purchaseCache = purchaseCache;

      // Taken before subscribing so the deleted-order filter below can tell which orders were
      // closed before this instance existed.
      _closedOrderIds = PluginContext.Operations.GetOrders().Where(o => o.Status == OrderStatus.Closed).Select(o => o.Id).ToHashSet();

      var orderClosedSubscriptions = PluginContext.Notifications.OrderChanged
        .Where(o => o.Status == OrderStatus.Closed || (o.Status == OrderStatus.Deleted && !_closedOrderIds.Contains(o.Id)))
        .Subscribe(OnOrderClosed);

      // Only still-open orders with a checkin are tracked, so OnOrderChanghed can rely on the
      // cache entry existing.
      var paymentSubscription = PluginContext.Notifications.OrderChanged
        .Where(o => o.Status != OrderStatus.Closed && o.Status != OrderStatus.Deleted && _checkinCache.Contains(o.Id))
        .Subscribe(OnOrderChanghed);

      var paymentScreenSubscriptions = PluginContext.Notifications.SubscribeOnNavigatingToPaymentScreen(OnNavigatingToPaymentScreen);

      _subscriptions.Add(orderClosedSubscriptions);
      _subscriptions.Add(paymentSubscription);
      _subscriptions.Add(paymentScreenSubscriptions);
    }
  
    public void Dispose()
    {
      // Disposing the composite unsubscribes all three handlers at once.
      _subscriptions.Dispose();
    }
    void OnNavigatingToPaymentScreen(IOrder order, IOperationService operations, Resto.Front.Api.V5.UI.IProgressBar progressBar)
    {
      try
      {
        // Without a checkin, promo items are stripped and the method returns; with one, the
        // purchase is checked remotely first.
        var findResult = _checkinCache.TryGetById(order.Id, out var orderCheckin);

        if (!findResult)
        {
          var orderItems = order.Items.ToList();

          // Promo items are the product items whose category name equals "Промо"; items with no
          // category are skipped through the null-conditional.
          var promotionalProductItems = orderItems.Where(i => i is IOrderProductItem)
            .Select(i => i as IOrderProductItem)
            .Where(p => p.Product.Category?.Name == "Промо").ToList();

          PluginContext.Log.Info($"В заказе нет чекина, начинаем процесс удаления Промо товаров ");

          foreach (var item in promotionalProductItems)
          {
            PluginContext.Log.Info($"Удаление {item.Product.Name}");
            operations.DeleteOrderItem(order, item, Extensions.GetCredentials(operations));
            // The order is re-read after each deletion so the next DeleteOrderItem call works on
            // the current state of the order.
            order = operations.GetOrderById(order.Id);
          }

          PluginContext.Log.Info("Закончен процесс удаления Промо товаров");

          if (promotionalProductItems.Any())
          {
            var strBuilder = new StringBuilder();
            promotionalProductItems.ForEach(p => strBuilder.AppendLine(p.Product.Name));
            // AppendLine already ends each name with a newline, so the popup shows one name per
            // line after the label.
            MessagePopup.ShowPopup($"Гость не может принять участие в данной акции.\nПозиции: {strBuilder}будут удалены из заказа.", "Внимание!!!");
          }

          PluginContext.Log.Info($"Заказ {order.Number} не будет отправлен, не было привязки карты");
          return;
        }

        // A non-zero Result means the check failed; the checkin is then dropped, every payment is
        // removed and rejected promo items are deleted.
        var result = Tseh85WebApiClient.CheckPurchase(orderCheckin.ClientInfo.Id, orderCheckin.PointsToSpend, order, orderCheckin.ClientInfo.OrderFlag);

        if (result.Result != 0)
        {
          _checkinCache.Delete(order.Id);

          // The payments are copied to a list before the loop deletes them one by one.
          var payments = order.Payments.ToList();

          foreach (var payment in payments)
          {
            operations.DeletePaymentItem(payment, order, Extensions.GetCredentials(operations));
          }

          var items = order.Items.ToList();

          var products = items.Where(i => i is IOrderProductItem)
            .Select(i => i as IOrderProductItem)
            .Where(p => p.Product.Category?.Name == "Промо").ToList();

          if (products.Any())
          {
            // Keeps only error products whose Code equals the string form of a promo item's
            // product id.
            var list = result.ErrorProducts.Where(ep => products.Any(p => p.Product.Id.ToString() == ep.Code)).ToList();

            PluginContext.Log.Info("Начинаем процесс удаления Промо товаров");

            if (YesNoPopup.ShowPopup("Посмотреть причины подробнее?", "В заказе присутствуют продукты, не подходящие условиям акции, они будут удалены из заказа."))
            {
              var choise = -1;
              // Maps each error to its product name; the chooser returns the picked index, and -1
              // ends the loop, so the user can view several entries in turn.
              var errors = list.Select(ep => products.First(p => p.Product.Id.ToString() == ep.Code).Product.Name).ToList();

              do
              {
                choise = ChooserPopup.ShowPopup("Выберите продукт для просмотра ошибки", "", errors);
                if (choise != -1)
                {
                  MessagePopup.ShowPopup(errors[choise], null);
                }
              } while (choise != -1);
            }

            // Only promo items named in the error list are removed; other promo items stay in the
            // order.
            foreach (var product in products)
            {
              if (list.Any(p => p.Code == product.Product.Id.ToString()))
              {
                PluginContext.Log.Info($"Удаление {product.Product.Name}");
                operations.DeleteOrderItem(order, product, Extensions.GetCredentials(operations));
                order = operations.GetOrderById(order.Id);
              }
            }

            PluginContext.Log.Info("Закончен процесс удаления Промо товаров");
          }
        }
        else if (orderCheckin.ClientInfo.OrderType == ApiOrderType.CurrentPaid
          || orderCheckin.ClientInfo.OrderType == ApiOrderType.CurrentNotPaid)
        {
          //AddPayments
          var info = new OrderCheckin();

          // The new checkin reuses ClientInfo, while PointsToSpend is set below from the app's
          // points payment.
          info.ClientInfo = orderCheckin.ClientInfo;

          // A positive card amount paid in the app becomes a payment item of the first active app
          // payment type. For example, PaidCart 300 adds a payment of 300.
          if (orderCheckin.ClientInfo.PaidCart.HasValue && orderCheckin.ClientInfo.PaidCart.Value > 0)
          {
            var paymentTypes = operations.GetActivePaymentTypes(_appProcessor);

            var paidSum = orderCheckin.ClientInfo.PaidCart.Value;

            if (paymentTypes.Any())
            {
              operations.AddPaymentItem(paidSum, null, paymentTypes.First(), order, Extensions.GetCredentials(operations));

              order = operations.GetOrderById(order.Id);
            }
            else
            {
              PluginContext.Log.Error($"Не удалось найти подходящий тип оплаты, из мобильного приложения было оплачено {paidSum} картой");
              Extensions.AddErrorMessage(operations, $"Не удалось найти подходящий тип оплаты, из мобильного приложения было оплачено {paidSum} картой");
            }
          }
            
            // Points paid in the app are stored in the checkin before a payment item of the same
            // amount is added.
            if (orderCheckin.ClientInfo.PaidPoints.HasValue && orderCheckin.ClientInfo.PaidPoints.Value > 0)
          {
            info.PointsToSpend = orderCheckin.ClientInfo.PaidPoints.Value;
            _checkinCache.AddOrUpdate(order.Id, info);

            var paymentTypes = operations.GetActivePaymentTypes(_processor);

            if (paymentTypes.Any())
            {
              operations.AddPaymentItem(info.PointsToSpend, null, paymentTypes.First(), order, Extensions.GetCredentials(operations));

              order = operations.GetOrderById(order.Id);
            }
            else
            {
              PluginContext.Log.Error($"Не удалось найти подходящий тип оплаты, из мобильного приложения было оплачено {info.PointsToSpend} бонусами");
              Extensions.AddErrorMessage(operations, $"Не удалось найти подходящий тип оплаты, из мобильного приложения было оплачено {info.PointsToSpend} бонусами");
            }
          }
          else
          {
            // With no points paid, the checkin is still stored, with zero points to spend.
            info.PointsToSpend = 0;
            _checkinCache.AddOrUpdate(order.Id, info);
          }
        }
      }
      catch (Exception ex)
      {
        // Any exception in the handler is logged and not rethrown.
        PluginContext.Log.Error("Got Error in paymentScreenSubscriber", ex);
      }
    }

    /// <summary>
    /// Runs for closed orders and for deleted ones; without a checkin, nothing is sent and the
    /// cache is left as it is.
    /// </summary>
    void OnOrderClosed(IOrder order)
    {
      bool found = _checkinCache.Contains(order.Id);

      if (!found)
      {
        PluginContext.Log.Info(String.Format("Заказ {0} не будет отправлен, не было привязки карты", order.Number));
      }
      else if (order.Status == OrderStatus.Closed)
      {
        // A purchase entry means the order was paid with points, so it is not sent and only its
        // checkin is dropped.
        bool paidWithPoints = _purchaseCache.Contains(order.Id);
        if (paidWithPoints)
        {
          PluginContext.Log.Info(String.Format("Заказ {0} не будет отправлен, он был оплачен бонусами", order.Number));

          _checkinCache.Delete(order.Id);
        }
        else
        {
          var orderCheckin = _checkinCache.GetById(order.Id);

          // The checkin is read before it is deleted and passed to the background send, so
          // removing the cache entry right away does not affect the send.
          SendOrderAsync(order, orderCheckin);
          _checkinCache.Delete(order.Id);
        }
      }
      else if (order.Status == OrderStatus.Deleted)
      {
        if (_purchaseCache.Contains(order.Id))
        {
          PluginContext.Log.Info(String.Format("Заказ {0} будет отменён", order.Number));
          var purchase = _purchaseCache.GetById(order.Id);
          // Result 0 removes the purchase entry; any other value returns early and keeps both
          // cache entries for this order.
          var result = Tseh85WebApiClient.CancelPurchase(purchase.ClientId);
          switch (result.Result)
          {
            case 0:
              {
                PluginContext.Log.Info(String.Format("Заказ {0} отменён", order.Number));
                _purchaseCache.Delete(order.Id);
                break;
              }
            default:
              {
                PluginContext.Log.Info(String.Format("Не удалось отменить заказ {0}", order.Number));
                return;
              }
          }
        }
        else
          PluginContext.Log.Info(String.Format("Заказ {0} не будет отправлен, он был удалён", order.Number));
        // Reached for deleted orders without a purchase and after a successful cancel.
        _checkinCache.Delete(order.Id);
      }
    }

    void OnOrderChanghed(IOrder order)
    {
      // The subscription filter ensured the checkin exists when this handler is subscribed.
      var orderCheckin = _checkinCache.GetById(order.Id);

      var info = new OrderCheckin();

      info.ClientInfo = orderCheckin.ClientInfo;
      info.PointsToSpend = orderCheckin.PointsToSpend;

      var payments = order.Payments.ToList();
      // Takes the MaxSum of the first payment whose type name equals the processor's key, or 0
      // when there is none; for example, a points payment of 150 gives 150.
      var state = payments?.FirstOrDefault(p => p.Type.Name == _processor.PaymentSystemKey)?.MaxSum ?? 0;

      if (_previousState == Convert.ToInt32(state))
        return;

      _previousState = Convert.ToInt32(state);

      // For example, a cached amount of 100 with a state of 150 rewrites the checkin with 150
      // points, and removing the points payment sets it to 0.
      if (state != orderCheckin.PointsToSpend)
      {
        info.PointsToSpend = Convert.ToInt32(state);
        _checkinCache.AddOrUpdate(order.Id, info);
      }
    }

    void SendOrderAsync(IOrder order, OrderCheckin info)
    {
      // The task is started and not awaited, so the close handler returns at once and the result
      // is only logged or shown.
      var task = new Task(() =>
      {
        var result = Tseh85WebApiClient.AddPurchase(info.ClientInfo.Id, info.PointsToSpend, order, info.ClientInfo.OrderFlag);
        // -1 means there was no connection and the order was put in the pool, 0 means it was sent,
        // and any other value warns that no points will be credited.
        switch (result.Result)
        {
          case -1:
            {
              PluginContext.Log.Info(String.Format("Нет соединения с интернетом. Закрытый заказ {0} отправлен в пулл.", order.Number));
              break;
            }
          case 0:
            {
              PluginContext.Log.Info(String.Format("Закрытый заказ {0} успешно отправлен.", order.Number));
              break;
            }
          default:
            {
              PluginContext.Log.Warn(String.Format("Ошибка при отправке заказа #{0} ({1}). Баллы не будут зачислены.", order.Number, result.ErrorMessage));

              Extensions.AddWarningMessage(PluginContext.Operations, String.Format("Ошибка при отправке заказа #{0} ({1}). Баллы не будут зачислены.", order.Number, result.ErrorMessage));
              break;
            }
        }
        // Runs after every outcome, so pooled orders get another send attempt.
        Tseh85WebApiClient.SendPool();
      });

      task.Start();
    }
  }
}
