/*
 * Subscribes to the front's cash cheque printing notification for the plugin's lifetime and keeps
 * the check-in, purchase and gift card reconciliation caches for its handler,
 * OnCashChequePrinting. GenerateChequeNumber turns an integer into a four-character cheque number.
 * Dispose releases each subscription in turn.
 */
using System;
using System.Collections.Generic;
using LormeDor.Common.Cache;
using LormeDor.Front.Plugins.EvreVik.Cache;
using LormeDor.Front.Plugins.EvreVik.Printer;
using LormeDor.Front.Plugins.EvreVik.WebApiClient.GiftCardDTO;
using Resto.Front.Api;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.UI;

namespace LormeDor.Front.Plugins.EvreVik
{
    internal partial class Observer : IDisposable
    {
        private readonly List<IDisposable> _subscriptions;
        private readonly SerializableCache<OrderCheckin> _checkinCache;
        private readonly SerializableCache<OrderCheckin> _purchaseCache;
        private SerializableCache<ReconciliationRecord> _giftcardreconciliationCache;
        public Observer(SerializableCache<OrderCheckin> checkinCache, SerializableCache<OrderCheckin> purchaseCache, SerializableCache<ReconciliationRecord> giftcardreconciliationCache)
        {
            PluginContext.Log.Info("Initializing Observer");

            _subscriptions = new List<IDisposable>();
            _checkinCache = checkinCache;
            _purchaseCache = purchaseCache;
            _giftcardreconciliationCache = giftcardreconciliationCache;

            // The subscription token is kept so that Dispose can stop the notifications.
            var subscription = PluginContext.Notifications.CashChequePrinting.Subscribe(OnCashChequePrinting);
            _subscriptions.Add(subscription);

            PluginContext.Log.Info("Observer is initialized");
        }
        /// <summary>
        /// Pads the number with leading zeros to four characters, or keeps only its last four
        /// digits when it is longer. For example, 7 gives "0007" and 12345 gives "2345".
        /// </summary>
        private string GenerateChequeNumber(int number)
        {
            string strNumber = number.ToString();
            if (strNumber.Length <= 4)
            {
                string result = string.Empty;
                for (int i = 4 - strNumber.Length; i > 0; i--)
                {
                    result += '0';
                }
                result += strNumber;
                return result;
            }
            return strNumber.Substring(strNumber.Length - 4, 4);
        }

        public void Dispose()
        {
            // Each token is disposed in its own try, so one failure is logged and the rest are
            // still disposed.
            foreach (var token in _subscriptions)
            {
                try
                {
                    PluginContext.Log.Info($"Trying to dispose {token.GetType()}");
                    token.Dispose();
                    PluginContext.Log.Info($"{token.GetType()} disposed");
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"Got error while disposing {token.GetType()}", ex);
                }
            }
        }
    }
}
