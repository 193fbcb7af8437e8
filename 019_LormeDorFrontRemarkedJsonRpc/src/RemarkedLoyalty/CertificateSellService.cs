/*
 * Keeps a JSON list of certificates being sold in an order, stored as order external data under
 * "SellingCertificateData", where each entry pairs a certificate id with the order item that sells
 * it. SellCertificate reads a certificate number, asks the loyalty API whether it is for sale,
 * then adds the configured product priced at the nominal, writes the number into the item comment
 * and appends an entry to the list. When an order with that data changes, entries whose item is
 * deleted or missing are dropped and the shorter list is written back. When an order is split by
 * cash registers, the split orders that carry the list but none of its items are queued in a
 * static set, and DeleteExternalDataFromSplittedOrder later clears the data on each queued order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Certificate;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using LormeDor.Front.Remarked.JsonRpc.Properties;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty
{
    public class CertificateSellService : IDisposable
    {
        /// <summary>
        /// Course value made by casting -1; it is passed to AddOrderProductItem when the
        /// certificate product is added.
        /// </summary>
        private const OrderItemCourse UndefinedCourse = (OrderItemCourse)(-1);

        private readonly CompositeDisposable _subscribers;

        /// <summary>
        /// Static so that the static DeleteExternalDataFromSplittedOrder can read it; holds ids of
        /// split orders whose copied certificate data is still to be deleted, and a HashSet
        /// collapses duplicate ids.
        /// </summary>
        private static HashSet<Guid> _ordersWithSoldCertificateExternalDataToDelete;

        public CertificateSellService()
        {
            // Assigning here resets the shared set, so constructing a second instance drops any
            // ids still queued.
            _ordersWithSoldCertificateExternalDataToDelete = new HashSet<Guid>();
            // Orders that were removed, or that have no certificate data, are filtered out before
            // the handler runs; both subscriptions are released together in Dispose.
            _subscribers = new CompositeDisposable
            {
                PluginContext.Notifications.OrderChanged
                .Where(e => e.EventType != Resto.Front.Api.Data.Common.EntityEventType.Removed)
                .Where(e => !string.IsNullOrEmpty(e.Entity.TryGetOrderExternalDataByKey("SellingCertificateData")))
                .Select(e => e.Entity)
                .Subscribe(OnOrderWithSellingCertificateChanged),
                PluginContext.Notifications.OrderSplittedByCashRegisters
                    .Subscribe(OnOrderSplitted)
            };
        }

        /// <summary>
        /// Acts only on queued ids. The id leaves the set only after the delete succeeds, so on an
        /// exception it stays queued and a later call retries it.
        /// </summary>
        public static void DeleteExternalDataFromSplittedOrder(IOperationService operationService, IOrder order)
        {
            try
            {
                if (!_ordersWithSoldCertificateExternalDataToDelete.Contains(order.Id))
                {
                    return;
                }
                // Reloads the order by id so the delete works on its current state rather than on
                // the instance passed in.
                order = operationService.GetOrderById(order.Id);
                operationService.DeleteOrderExternalData("SellingCertificateData", order, LoyaltyProvider.Credentials);
                _ordersWithSoldCertificateExternalDataToDelete.Remove(order.Id);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got error in DeleteExternalDataFromSplittedOrder", e);
            }
        }

        private void OnOrderSplitted((IOrder order, Guid[] orderGuids, IUser user) orderSplittedContext)
        {
            try
            {
                var splittedOrders = orderSplittedContext.orderGuids
                    .Select(id => PluginContext.Operations.GetOrderById(id))
                    .ToList();
                // Goes on only when every split order carries the copied list; if any one lacks
                // it, nothing is queued.
                if (splittedOrders.Any(o => string.IsNullOrEmpty(o.TryGetOrderExternalDataByKey("SellingCertificateData"))))
                {
                    return;
                }

                // The list is read from the first split order only.
                var soldCerticatesData = splittedOrders.FirstOrDefault()
                    .TryGetOrderExternalDataByKey("SellingCertificateData");
                var soldCertificates = JsonConvert.DeserializeObject<List<SellingCertificate>>(soldCerticatesData);
                // Removes just the first split order that holds an item from the list. The break
                // is required, because removing from splittedOrders while this query still
                // enumerates it would make the next step of the enumeration throw. Example: a
                // split into A, B and C with the certificate item in B queues A and C.
                foreach (var orderWithSoldCertificateToDelete in splittedOrders
                    .Where(order => order.Items.Any(i => soldCertificates
                        .Any(c => c.OrderItemId == i.Id))))
                {
                    splittedOrders.Remove(orderWithSoldCertificateToDelete);
                    break;
                }
                splittedOrders.ForEach(o => _ordersWithSoldCertificateExternalDataToDelete.Add(o.Id));
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got error in OnOrderSplitted", e);
            }
        }

        private void OnOrderWithSellingCertificateChanged(IOrder order)
        {
            try
            {
                var sellingCertificatesData = order.TryGetOrderExternalDataByKey("SellingCertificateData");

                var sellingCertificates = JsonConvert.DeserializeObject<List<SellingCertificate>>(sellingCertificatesData);
                // Drops an entry when its item is present and marked Deleted, or when no item has
                // its id. Example: list [X, Y] with item X deleted gives 1 removed and [Y] written
                // back.
                var numberOfDeletedCertificates = sellingCertificates.RemoveAll(
                    certificate => order.Items.Any(i => i.Id == certificate.OrderItemId && i.Deleted)
                        || order.Items.All(i => i.Id != certificate.OrderItemId));
                // With nothing removed the stored list is left untouched.
                if (numberOfDeletedCertificates == 0)
                {
                    return;
                }

                // If this order is open on the edit screen, the write goes through the
                // current-order edit and its own operation service (Item2) and order (Item1);
                // otherwise the order is reloaded and written through the global operations.
                var currentOrderEditScreen = RemarkedPlugin.CurrentScreen as IOrderEditScreen;
                if (currentOrderEditScreen != null && currentOrderEditScreen.Order.Id == order.Id)
                {
                    PluginContext.Operations.TryEditCurrentOrder(tuple =>
                    {
                        var operationService = tuple.Item2;
                        operationService.AddOrderExternalDataWithRetries("SellingCertificateData",
                            JsonConvert.SerializeObject(sellingCertificates),
                            false,
                            tuple.Item1,
                            LoyaltyProvider.Credentials);
                    });
                }
                else
                {
                    order = PluginContext.Operations.GetOrderById(order.Id);
                    PluginContext.Operations.AddOrderExternalDataWithRetries("SellingCertificateData",
                        JsonConvert.SerializeObject(sellingCertificates),
                        false,
                        order,
                        LoyaltyProvider.Credentials);
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got error in OnOrderWithSellingCertificateChanged", e);
            }
        }

        public void SellCertificate(IViewManager viewManager, IOperationService operationService, IOrder order)
        {
            try
            {
                // Opens a keyboard dialog that accepts either typed text or a scanned barcode.
                var inputDialogResult = viewManager.ShowExtendedKeyboardDialog("RemarkedPlugin", string.Empty, true, int.MaxValue, false, false, false, true, null, null);

                var inputCertificateNumber = string.Empty;
                // Only a barcode result or a string result gives a number; any other result type
                // returns without changes.
                if (inputDialogResult is Resto.Front.Api.Data.View.BarcodeInputDialogResult barcodeInputDialogResult)
                {
                    inputCertificateNumber = barcodeInputDialogResult.Barcode;
                }
                else if (inputDialogResult is Resto.Front.Api.UI.StringInputDialogResult stringInputDialogResult)
                {
                    inputCertificateNumber = stringInputDialogResult.Result;
                }
                else
                {
                    return;
                }

                var request = new GetCertificateRequest(
                    inputCertificateNumber,
                    true);
                // Blocks on .Result until the loyalty API answers; a failed request surfaces as an
                // exception caught below.
                var certificate = ApiClient.Instance.PostRequestAsync<GetCertificateRequest, GetCertificateResponse>(request, "loyalty/certificate/get", "SellCertificate", false, false, false).Result;

                if (!certificate.ForSale)
                {
                    viewManager.ShowErrorPopup(string.Format(Resource.CertificateSellServiceCerticateUnavailableForSell, inputCertificateNumber));
                    return;
                }

                AddSellingCertificateDish(certificate, inputCertificateNumber, viewManager, operationService, order);
            }
            catch (Exception e)
            {
                // All failures, including the API call and the product lookup below, go to the
                // shared handler with the view manager.
                HandleExceptionHelper.Handle(e, nameof(SellCertificate), viewManager);
            }
        }

        private void AddSellingCertificateDish(GetCertificateResponse certificate,
            string inputCertificateNumber,
            IViewManager viewManager,
            IOperationService operationService,
            IOrder order)
        {
            // Guid.Parse throws on a malformed DishGuid setting, and that exception reaches the
            // catch in SellCertificate.
            var product = PluginContext.Operations.TryGetProductById(Guid.Parse(RemarkedPlugin.CurrentPluginSettings.SaleOfCertificates.DishGuid));
            if (product == null)
            {
                viewManager.ShowErrorPopup(string.Format(Resource.CertificateSellServiceProductForRefillNotFoundError, RemarkedPlugin.CurrentPluginSettings.SaleOfCertificates.DishGuid));
                return;
            }
            // Adds one unit of the product to the first guest, priced at the certificate nominal
            // converted to decimal.
            var productOrderItem = operationService.AddOrderProductItem(1, product, order, order.Guests.First(), null, LoyaltyProvider.Credentials, UndefinedCourse, (decimal)certificate.Nominal);
            PluginContext.Log.Info($"Successfully added certificate sell product {productOrderItem.Product.Name}, sum {certificate.Nominal}, result sum {productOrderItem.ResultSum}");
            // Reloads the order after the add so the comment change and the external data read
            // below see the new item.
            order = PluginContext.Operations.GetOrderById(order.Id);
            operationService.ChangeOrderItemComment(inputCertificateNumber, order, productOrderItem, LoyaltyProvider.Credentials);

            // Appends to any list already stored; missing or empty data starts a new list.
            var externalData = order.TryGetOrderExternalDataByKey("SellingCertificateData");
            var sellingCertificates = !string.IsNullOrEmpty(externalData) ?
                JsonConvert.DeserializeObject<List<SellingCertificate>>(externalData) :
                new List<SellingCertificate>();
            sellingCertificates.Add(new SellingCertificate(certificate.Id, productOrderItem.Id));
            // Reloads once more before writing, since the comment change altered the order.
            order = PluginContext.Operations.GetOrderById(order.Id);
            operationService.AddOrderExternalDataWithRetries("SellingCertificateData",
                JsonConvert.SerializeObject(sellingCertificates),
                false,
                order,
                LoyaltyProvider.Credentials);
        }

        public void Dispose()
        {
            _subscribers?.Dispose();
        }
    }
}
