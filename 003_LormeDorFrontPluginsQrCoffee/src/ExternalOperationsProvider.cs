/*
 * Serves the cashier front end's request for extra receipt data for an order, returning one
 * printable QR entry per coded product group. It checks the order, skips orders without a kiosk
 * payment that carries additional data, then asks OrderPacketGenerator for codes and wraps each
 * non-empty one in a response. RegisterExternalOperations must run first, because it creates the
 * client and sets the shared order cache that is written after each successful build. Every
 * failure reaches the caller as an ExternalOperationException carrying the same error code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Handlers;
using Get.Component.KioskExternalOperations.Models.Common;
using Get.Component.KioskExternalOperations.Models.Common.Responses;
using LormeDor.Front.Plugins.QrCoffee.Cache;
using LormeDor.Front.Plugins.QrCoffee.Configuration;
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;

namespace LormeDor.Front.Plugins.QrCoffee
{
    public class ExternalOperationsProvider : ICommonOperationsProcessor, IDisposable
    {
        /// <summary>
        /// Error code attached to every ExternalOperationException this class throws, including
        /// wrapped unexpected errors.
        /// </summary>
        private const short UnexpectedParametersErrorCode = 2041;

        private ExternalOperationsClient _externalOperationsClient;
        /// <summary>
        /// Static, so every instance shares the cache that RegisterExternalOperations sets; it
        /// stays null until that method has run.
        /// </summary>
        private static OrderCache _cache;
        public OrderPacketGenerator _orderPacketGenerator = new OrderPacketGenerator();
        #region [. Методы: ICommonOperationsProcessor .]

        public void RegisterExternalOperations()
        {
            // The client is created under the plugin name as a fiscalization-service type; Dispose
            // releases it.
            _externalOperationsClient =
                new ExternalOperationsClient("QrCoffeePlugin", ExternalServicePluginType.FiscalizationService);
            _cache = OrderCache.Instance;
        }

        /// <inheritdoc />
        public List<AdditionalPrintInfoResponse> AdditionalPrintInformationOperation(Guid orderId)
        {
            try
            {
                var additionalDataToPrint = new List<AdditionalPrintInfoResponse>();
                // Validation runs in order: empty id, then unknown order, then an order with no
                // items. Each case throws with the shared error code.
                if (orderId.Equals(Guid.Empty))
                {
                    const string variableName = nameof(orderId);
                    throw new ExternalOperationException(UnexpectedParametersErrorCode,
                        new ArgumentException(
                            $"Field \"{variableName}\" can't be equal \"{Guid.Empty}\".", variableName));
                }

                //Получение заказа по идентификатору
                var order = PluginContext.Operations.TryGetOrderById(orderId);
                if (order == null)
                {
                    throw new ExternalOperationException(UnexpectedParametersErrorCode,
                        new NullReferenceException($"Order with id \"{orderId}\" not found."));
                }

                // This pattern fails both when Items is null and when it is empty.
                if (!(order.Items is {Count: > 0}))
                {
                    throw new ExternalOperationException(UnexpectedParametersErrorCode,
                        new NullReferenceException("Order items not found."));
                }

                //Исключить чеки, где нет введенных данных о PLU и оплаты с типом "Kiosk" от поставщика 
                if (!order.Payments.Any(p => p.Type.Kind == PaymentTypeKind.Kiosk && p.AdditionalData != null))
                {
                    // An order without a kiosk payment that has AdditionalData gets an empty list
                    // and is not added to the cache.
                    PluginContext.Log.Warn(
                        $"Order {order.Id} has no external kiosk payment, additional print info will not be sent.");
                    return additionalDataToPrint;
                }


                // Products whose PLU could not be resolved come back with an empty Code, which
                // this filter removes. Those products get no receipt entry.
                var additionalInfo = _orderPacketGenerator.GeneratePacketsForOrder(orderId)
                    .Where(i => !string.IsNullOrEmpty(i.Code)).ToList();


                foreach (var info in additionalInfo)
                {
                    // The configured header starts every entry's text and is read again for each
                    // item.
                    var forPrint = QrCoffeePlugin.PluginConfigService.Get<string>(s => s.Header);
                    // With kiosk QR printing enabled, the text adds product name, size and amount,
                    // then the print date and shop name on separate lines. Otherwise it is just
                    // the header.
                    if (QrCoffeePlugin.PluginConfigService.Get<bool>(s => s.IsKioskQrPrintingEnabled))
                    {
                        forPrint += $"\n{info.Name} {info.Size} Х {info.Amount}"
                                    + $" \nДата: {info.PrintDateTime}"
                                    + $" \nТочка:{info.ShopName}";
                        PluginContext.Log.Info($"Header for kiosk printing: {forPrint}");

                        // The QR payload is info.Code, and the text goes in the ClientAddress data
                        // type.
                        var additionalInfoResponse =
                            new AdditionalPrintInfoResponse(info.Code, AdditionalPrintDataType.ClientAddress, forPrint);
                        additionalDataToPrint.Add(additionalInfoResponse);
                    }
                    else
                    {
                        var additionalInfoResponse =
                            new AdditionalPrintInfoResponse(info.Code, AdditionalPrintDataType.ClientAddress, forPrint);
                        additionalDataToPrint.Add(additionalInfoResponse);
                    }
                }

                // The order is cached only after all responses have been built; if _cache is still
                // unset, the exception here is wrapped by the general catch below.
                _cache.Add(orderId);
                return additionalDataToPrint;
            }
            catch (ExternalOperationException externalOperationException)
            {
                // Already-typed errors, including the validation errors above, are logged and
                // rethrown unchanged.
                PluginContext.Log.Error($"Error sendind additional print info for order with id \"{orderId}\".", externalOperationException);
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(
                    $"Unknown error when trying sending additional print info for order with id \"{orderId}\".", e);
                // Any other exception is wrapped with the same error code so the caller sees one
                // exception type.
                throw new ExternalOperationException(UnexpectedParametersErrorCode,
                    e);
            }
        }

        #endregion

        #region [. Методы: IDisposable .]

        public void Dispose()
        {
            // The null check covers Dispose being called before RegisterExternalOperations.
            _externalOperationsClient?.Dispose();
        }

        #endregion
    }
}
