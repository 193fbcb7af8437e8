/*
 * Plugin entry point. The constructor adds the order screen button, then loads the discount
 * configuration through Helpers.GetDiscountIds. If no configured discount matches an active manual
 * discount type, it shuts the plugin down. Licence and other startup errors are caught, logged and
 * shown to the operator, and Dispose releases the stored button handler.
 */
using System;
using System.Reactive.Disposables;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Exceptions;

namespace Get.Front.TravelLineQrDiscounts
{
    [PluginLicenseModuleId(21_016_318)]
    public class TravelLineQrDiscountsPlugin : IFrontPlugin, IDisposable
    {
        /// <summary>
        /// Key under which the scanned QR is stored in order external data; both attaching and
        /// detaching read or write it.
        /// </summary>
        public const string TravelLineQrExternalDataKey = "TravelLineQr";
        /// <summary>
        /// Static, so it is shared by every instance of the plugin class and by its Dispose.
        /// </summary>
        private static readonly CompositeDisposable _subscribers = new CompositeDisposable();
        public const string PluginName = "TravelLineQr";

        public TravelLineQrDiscountsPlugin()
        {
            try
            {
                // The button is registered before the discounts are checked, so it already exists
                // when Shutdown is called on a bad configuration.
                _subscribers.Add(new ButtonsHandler());
                
                if (!Helpers.GetDiscountIds())
                {
                    PluginContext.Log.Error("Incorrect discounts are specified in the configuration file.");
                    PluginContext.Operations.AddErrorMessage(
                        $"Ошибка при запуске TravelLineQr. Неверно заданы скидки в конфигурационном файле.",
                        TravelLineQrDiscountsPlugin.PluginName);
                    
                    PluginContext.Shutdown();
                }
                else
                {
                    PluginContext.Operations.AddNotificationMessage($"Плагин успешно запущен!",
                        TravelLineQrDiscountsPlugin.PluginName);
                }
            }
            catch (LicenseRestrictionException)
            {
                // Repeats the module id from the class attribute, so both must be kept equal by
                // hand.
                PluginContext.Log.Error($"Licence for plugin mismatch, expected id: { 21_016_318 }");
                PluginContext.Operations.AddErrorMessage(
                    $"Для плагина { PluginName } нет лицензии с id: { 21_016_318 }. Пожалуйста обратитесь в службу технической поддержки!",
                    TravelLineQrDiscountsPlugin.PluginName);
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage(
                    "Непредвиденная ошибка при запуске TravelLineQr. Пожалуйста обратитесь в службу технической поддержки!",
                    TravelLineQrDiscountsPlugin.PluginName);
                
                PluginContext.Log.Error($"Got {e.GetType().Name} in TravelLineQr", e);
            }
        }
        
        #region IDisposable

        public void Dispose()
        {
            _subscribers?.Dispose();
        }

        #endregion
    }
}
