/*
 * Records, per order id, the loyalty payment already registered for that order, held in memory
 * only. PaymentProcessor checks it so that spending is sent to the loyalty server once per order.
 * When the cafe session closes, the whole dictionary is written as a JSON report named after the
 * current date and then emptied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Resto.Front.Api.V4;
using Resto.Front.Api.V4.Data.Common;
using Resto.Front.Api.V4.Data.Orders;
using Resto.Front.Api.V4.UI;
using Resto.Front.Api.V4.Extensions;
using LormeDor.Front.Plugins.Welrelio.Models;
using JetBrains.Annotations;

namespace LormeDor.Front.Plugins.Welrelio.Cache
{
    internal class PaymentsCache : IPaymentsCache
    {
        private readonly IDisposable _subscription;

        private readonly IDictionary<Guid, ILoyaltyPayment> _dictionary = new Dictionary<Guid, ILoyaltyPayment>();

        public PaymentsCache()
        {
            //Планируем обновление кэша
            _subscription = PluginContext.Notifications.SubscribeOnCafeSessionClosing(ClearOnCafeClosing);
        }

        public void Dispose()
        {
            _subscription?.Dispose();
        }

        public bool Contains(Guid orderId)
        {
            return _dictionary.ContainsKey(orderId);
        }

        public void Add(Guid orderId, [NotNull] ILoyaltyPayment payment)
        {
            if (payment == null) throw new ArgumentNullException(nameof(payment));
            // A second payment for the same order is refused; callers test Contains first to avoid
            // this exception.
            if (Contains(orderId)) { throw new ArgumentException("orderId already exists in cache."); }

            _dictionary.Add(orderId, payment);
            PluginContext.Log.Info($"В кэш добавлена оплата заказа №{PluginContext.Operations.GetOrderById(orderId).Number} с картой {payment.Card.AccountNumber} на сумму {payment.Sum}");
        }
        
        [NotNull]
        public ILoyaltyPayment GetById(Guid orderId)
        {
            if (!Contains(orderId)) { throw new ArgumentException($"{nameof(orderId)} with value {orderId} not exists in cache."); }

            return _dictionary[orderId];
        }

        public bool TryGetById(Guid orderId, [CanBeNull] out ILoyaltyPayment payment)
        {
            return _dictionary.TryGetValue(orderId, out payment);
        }
        
        private void ClearOnCafeClosing(IReceiptPrinter printer, IProgressBar bar)
        {
            // The name uses a two-digit year, month and day, so a second session closed on the
            // same day overwrites the earlier report.
            string filePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), $"{DateTime.Now:yy-MM-dd}-payments.json");
            File.WriteAllText(filePath, JsonConvert.SerializeObject(_dictionary));
            PluginContext.Log.Info("Отчет о проводках по платежам сохранен в " + filePath);
            // Clearing after the report is written means the next session starts with no recorded
            // payments, and every order can register spending again.
            Clear();
        }
        private void Clear()
        {
            _dictionary.Clear();
        }
    }
}
