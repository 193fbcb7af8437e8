/*
 * Plugin entry point that wires one order-checkin cache into an external payment processor and
 * keeps that cache and the loyalty service in step with order changes. The constructor builds the
 * cache, the keyboard listener and the static PaymentProcessor, then registers subscriptions whose
 * disposables are collected for Dispose. On terminals where the IsMain setting is on,
 * ObserverCallback handles each order change. Closed orders without this processor's payment go to
 * the loyalty API, deleted orders lose their checkin, and other changes re-sync the cached bonus
 * with the linked payment item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Web;
using LormeDor.Devices.KeyboardListener;
using LormeDor.Front.Plugins.AzsLoyalty.Cache;
using LormeDor.Front.Plugins.AzsLoyalty.WebApiClient;
using LormeDor.Front.Plugins.AzsLoyalty.WebApiClient.Dto;
using LormeDor.Front.UI;
using Newtonsoft.Json;
using Resto.Front.Api.V6;
using Resto.Front.Api.V6.Attributes;
using Resto.Front.Api.V6.Data.Common;
using Resto.Front.Api.V6.Data.Orders;
using Resto.Front.Api.V6.Data.Payments;
using Resto.Front.Api.V6.Data.View;
using Resto.Front.Api.V6.Exceptions;
using Resto.Front.Api.V6.UI;
using IClient = Resto.Front.Api.V6.Data.Brd.IClient;

namespace LormeDor.Front.Plugins.AzsLoyalty
{
    [PluginLicenseModuleId(21016318)]
    public sealed class AzsLoyaltyPlugin : IFrontPlugin, IDisposable
    {
        /// <summary>
        /// Static and shared with the payment system registration; it is replaced with a new
        /// instance every time the plugin is constructed.
        /// </summary>
        internal static PaymentProcessor PaymentProcessor;
        private readonly KeyboardListener _keyboardListener;
        private readonly OrderCheckinCache _checkinCache;

        /// <summary>
        /// Holds the cache and every registration result; Dispose releases them in insertion order,
        /// so the cache is disposed first.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

        public AzsLoyaltyPlugin()
        {
            PluginContext.Log.Info("Initializing AzsLoyalty Plugin");

            _checkinCache = new OrderCheckinCache();
            _subscriptions.Add(_checkinCache);

            _keyboardListener = new KeyboardListener();
            PaymentProcessor = new PaymentProcessor(_keyboardListener, _checkinCache);
            try
            {
                // Order-change tracking runs only where the IsMain setting is on, while the
                // payment system is registered on every terminal.
                if (Properties.Settings.Default.IsMain)
                    _subscriptions.Add(
                        PluginContext.Notifications.OrderChanged.Subscribe(ObserverCallback));
                _subscriptions.Add(
                    PluginContext.Operations.RegisterPaymentSystem(
                        PaymentProcessor));
            }
            catch (LicenseRestrictionException ex)
            {
                // Registration failures are only logged, so construction still completes and the
                // plugin starts without whatever failed to subscribe.
                PluginContext.Log.Error(ex.Message);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message);
            }
            PluginContext.Log.Info("AzsLoyalty Plugin started");
        }


        public void ObserverCallback(EntityChangedEventArgs<IOrder> args)
        {
            try
            {
                var order = args.Entity;
                switch (order.Status)
                {
                    case OrderStatus.Closed:
                        {
                            var orderPaymentTypes = PluginContext.Operations.GetActivePaymentTypes(PaymentProcessor);
                            // Orders paid through this processor are sent to the loyalty API from
                            // Pay, so this branch sends only orders with none of its active
                            // payment types, attaching the cached checkin when one exists.
                            if (!order.Payments.Any(p => orderPaymentTypes.Contains(p.Type)))
                            {
                                if (_checkinCache.TryGetById(order.Id, out var checkin))
                                {
                                    AzsApiClient.AddOrder(order, checkin);
                                }
                                else
                                    AzsApiClient.AddOrder(order);
                            }
                            break;
                        }
                    case OrderStatus.Deleted:
                        {
                            if (_checkinCache.Contains(order.Id))
                            {
                                _checkinCache.Delete(order.Id);
                            }
                            break;
                        }
                    default:
                        {
                            // Keeps the cached bonus equal to the sum of the payment item recorded
                            // in the checkin, replacing the cache entry with a copy rather than
                            // editing it.
                            if (_checkinCache.Contains(order.Id))
                            {
                                IPaymentItem changedItem = null;
                                var checkin = _checkinCache.GetById(order.Id);
                                var newChekin = new OrderCheckin
                                {
                                    ClientCode = checkin.ClientCode,
                                    Bonus = checkin.Bonus,
                                    WalletId = checkin.WalletId,
                                    PaymentId = checkin.PaymentId
                                };
                                changedItem = order.Payments.ToList().FirstOrDefault(p => p.Id == checkin.PaymentId);
                                // A removed payment item gives a sum of 0; Convert.ToInt32 rounds
                                // a decimal to the nearest integer, ties to even, before the
                                // comparisons below.
                                var newPaymentSum = changedItem?.MaxSum ?? 0;
                                // Example: Bonus 50 and MaxSum 50 returns here; Bonus 0 with the
                                // item gone also returns, since the sum falls back to 0.
                                if (checkin.Bonus == Convert.ToInt32(newPaymentSum))
                                    return;
                                // Bonus 50 with the payment item gone drops the whole checkin
                                // instead of setting its bonus to 0.
                                if (checkin.Bonus != 0 && changedItem == null)
                                {
                                    _checkinCache.Delete(order.Id);
                                    return;
                                }
                                // Example: Bonus 50 and MaxSum 30 stores a copy with Bonus 30,
                                // keeping client code, wallet and payment id.
                                if (newPaymentSum != checkin.Bonus)
                                {
                                    newChekin.Bonus = Convert.ToInt32(newPaymentSum);
                                    _checkinCache.AddOrUpdate(order.Id, newChekin);
                                }
                            }

                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Every exception is logged and swallowed, so the callback never throws back into
                // the notification source.
                PluginContext.Log.Error("Got Error in Order Sub", ex);
            }
        }

        public void Dispose()
        {
            foreach (var subscription in _subscriptions)
                subscription.Dispose();
        }
    }
}
