using System;
using System.Reactive.Disposables;
using LormeDor.Devices.KeyboardListener;
using LormeDor.Front.Plugins.Gmoji.ApiClient;
using LormeDor.Front.Plugins.Gmoji.Properties;
using Resto.Front.Api.V4;
using Resto.Front.Api.V4.Attributes;
using Resto.Front.Api.V4.Exceptions;
using SharpRaven;

namespace LormeDor.Front.Plugins.Gmoji
{
    /// <summary>
    /// Точка входа плагина: регистрирует оплату купонами Gmoji и сканер купонов на экране заказа
    /// </summary>
    [PluginLicenseModuleId(21016318)]
    public class GmojiPlugin : IFrontPlugin
    {
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public GmojiPlugin()
        {
            var listener = new KeyboardListener();
            var client = new GmojiApiClient(Settings.Default.ApiAddress, Settings.Default.ApiKey);
            var raven = new RavenClient(Settings.Default.Sentry_Address) { Timeout = TimeSpan.FromSeconds(3) };

            var paymentProcessor = new PaymentProcessor(listener, client, raven);
            _subscriptions.Add(paymentProcessor);
            try
            {
                _subscriptions.Add(PluginContext.Operations.RegisterPaymentSystem(paymentProcessor));
            }
            catch (LicenseRestrictionException e)
            {
                PluginContext.Log.Error(e.Message);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message);
            }

            _subscriptions.Add(new OrderScreenReactor(client, listener));

            PluginContext.Log.Info("Плагин Gmoji запущен");
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
        }
    }
}
