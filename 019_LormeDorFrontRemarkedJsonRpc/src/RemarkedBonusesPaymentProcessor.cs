using System;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.Data.Screens;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Transaction;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Models;
using Newtonsoft.Json;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.GetGuest;
using LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic;

namespace LormeDor.Front.Remarked.JsonRpc
{
    /// <summary>
    /// Класс, реализующий оплату бонусами remarked
    /// </summary>
    public class RemarkedBonusesPaymentProcessor : IPaymentProcessor
    {
        /// <summary>
        /// Ключ платежной системы - сквозной идентификатор способа оплаты
        /// </summary>
        public string PaymentSystemKey => "Remarked";

        /// <summary>
        /// Имя способа оплаты для отображения в интерфейсе
        /// </summary>
        public string PaymentSystemName => "Remarked payment";

        /// <summary>
        /// Обработчик оплаты бонусами во время оплаты
        /// </summary>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="paymentTypeId">Идентификатор типа оплаты</param>
        /// <param name="cashier">Кассир</param>
        /// <param name="printer">Принтер</param>
        /// <param name="viewManager">Управление представлениями</param>
        /// <param name="context">Контекст</param>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Only the payment type name is needed, for error messages; it is null if the id is
            // not found.
            var paymentType = PluginContext.Operations.GetPaymentTypes().FirstOrDefault(p => p.Id.Equals(paymentTypeId))?.Name;
            // Bonus payment is allowed only from the order pay screen, as tracked by the plugin.
            if (!(RemarkedPlugin.CurrentScreen is IOrderPayScreen))
            {
                throw new PaymentActionFailedException(string.Format(Properties.Resource.RemarkedBonusesPaymentProcessorUseOnlyFromPayScreenError, paymentType));
            }
            var order = PluginContext.Operations.TryGetOrderById(orderId);
            var guestInfo = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "GuestInfo");
            // The guest must have checked in first, which leaves "GuestInfo" external data on the
            // order.
            if (string.IsNullOrEmpty(guestInfo))
            {
                throw new PaymentActionFailedException(string.Format(Properties.Resource.RemarkedBonusesPaymentProcessorUseWithotCheckinError, paymentType));
            }
        }

        /// <summary>
        /// Вызывается на этапе добавления бонусов. 
        /// Здесь подготавливается корзина, в зависимости от ответа от сервера. 
        /// Начисляется сумма, которую мы указали списать
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="paymentItem">Произведенный платеж в заказе</param>
        /// <param name="cashier">Кассир, инициировавший платёж</param>
        /// <param name="operationService"></param>
        /// <param name="printer">Принтер</param>
        /// <param name="viewManager">Управление представлениями</param>
        /// <param name="context">Дополнительные данные для платежа</param>
        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                // Without a checked-in guest there is nothing to write off, so the payment is left
                // unchanged and no error is raised.
                string guestInfo = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "GuestInfo");

                if (string.IsNullOrEmpty(guestInfo))
                {
                    return;
                }

                var transactionFromOrder = order.TryGetOrderExternalDataByKey("AddedTransactionId"); // добавленная транзакция

                int? transactionId = null;
                // A transaction must already be stored on the order under "AddedTransactionId";
                // its id is reused so the server updates that transaction instead of creating
                // another.
                if (!string.IsNullOrEmpty(transactionFromOrder))
                {
                    transactionId = JsonConvert.DeserializeObject<Transaction>(transactionFromOrder).TransactionId;
                }
                else
                {
                    // This ArgumentException is caught below and reported to the cashier as a
                    // PaymentActionFailedException.
                    throw new ArgumentException("In payment contex transaction id can't be null", "transactionId");
                }

                GuestRegistrationResponse guest = new GuestRegistrationResponse();

                // guestInfo is known to be non-empty here, so this branch always runs.
                if (!string.IsNullOrEmpty(guestInfo))
                {
                    guest = JsonConvert.DeserializeObject<GuestRegistrationResponse>(guestInfo);
                }

                // Returns early when GetPaymentItem reports true for an existing bonus payment
                // item, so the balance window is not shown a second time.
                if (LoyaltyHelper.GetPaymentItem(order, PaymentProcessorTypes.Bonuses, out var pi))
                {
                    return;
                }

                // The server-side write-off limit is passed to the balance window so the cashier
                // cannot choose more than allowed.
                int writeOffLimit = LoyaltyHelper.GetDiscountsAndGiftsInfo(order, guest.Id, null).WithdrawBonusLimit;

                LoyaltyProvider.ShowBalance(viewManager, guest, order, writeOffLimit);

                var remarkedPaymentType = LoyaltyHelper.GetRemarkedPaymentType(PaymentProcessorTypes.Bonuses);

                // The amount chosen in the balance window, read back after ShowBalance returns.
                var sum = Convert.ToDecimal(LoyaltyProvider.ShowBalanceWindow.BonusesToWriteOff);

                // The write-off is capped at the order total, truncated to a whole number: with a
                // total of 450.70 and 500 chosen, the sum becomes 450.
                if (sum > order.ResultSum)
                {
                    sum = Math.Truncate(order.ResultSum);
                }

                // The order is re-read before each edit because each change makes the earlier
                // IOrder instance stale; using it can raise EntityModifiedException.
                order = PluginContext.Operations.GetOrderById(order.Id);

                // Sets the first payment item of the bonus payment type to the capped sum, passing
                // the same value for all three amount arguments.
                operationService.ChangePaymentItemSum(sum, sum, sum, order.Payments.FirstOrDefault(p => p.Type.Id == remarkedPaymentType.Id), order, LoyaltyProvider.Credentials);

                order = PluginContext.Operations.GetOrderById(order.Id);

                // The capped sum is stored so later steps can see how many bonuses were applied.
                operationService.AddOrderExternalDataWithRetries("AddedBonuses", sum.ToString(), false, order, LoyaltyProvider.Credentials);

                // The logged figure is the amount chosen in the window, which can be above the
                // capped sum actually set.
                PluginContext.Log.Info($"{LoyaltyProvider.Sourse}Payment item for the amount {LoyaltyProvider.ShowBalanceWindow.BonusesToWriteOff} was added to order {order.Number}");

                // Окно закрыто крестиком/ничего не списали
                if (LoyaltyProvider.ShowBalanceWindow.WindowWasClosed)
                {
                    return;
                }

                // Order items are converted and their discounts filled before the request, so the
                // server sees current line prices.
                var itemConverter = new ItemConverter(order, true);

                LoyaltyHelper.FillDiscountsForItems(order, itemConverter.ResultList);

                // The request carries the capped sum that the payment item holds.
                var request = LoyaltyHelper.CreateTransactionRequest(order, guest.Id, transactionId, Convert.ToInt32(sum));

                // Blocks on the async call with .Result; a fault arrives wrapped in an
                // AggregateException and is handled by the generic catch below.
                var transactionResponse = ApiClient.Instance.PostRequestAsync<MakeOrUpdateTransactionRequest, Transaction>(request, "loyalty/transaction/makeorupdate", "OnPaymentAdded").Result;

                // A null response leaves the previous "AddedTransactionId" in place.
                if (transactionResponse != null)
                {
                    // Server-side messages are shown only when the response has a window or a
                    // popup.
                    if (transactionResponse.ShowInfo.Windows != null || transactionResponse.ShowInfo.Popup != null)
                    {
                        CustomInfoViewHandler.Handle(transactionResponse.ShowInfo, order.Id);
                    }

                    order = PluginContext.Operations.GetOrderById(order.Id);

                    // Overwrites the stored transaction so the next call updates this one.
                    operationService.AddOrderExternalDataWithRetries("AddedTransactionId", JsonConvert.SerializeObject(transactionResponse), false, order, LoyaltyProvider.Credentials); // добавляем данные транзакции в кэш заказа
                }
            }
            catch (EntityModifiedException entityModifiedException)
            {
                PluginContext.Log.Error($"{LoyaltyProvider.Sourse}[{nameof(OnPaymentAdded)}] - Get entity modifier exception:\n{entityModifiedException}");
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{LoyaltyProvider.Sourse}[{nameof(OnPaymentAdded)}] - error:\n{e}");
                throw new PaymentActionFailedException(string.Format(Properties.Resource.RemarkedBonusesPaymentProcessorAddPaymentError, PaymentSystemName, e.Message));
            }
        }

        /// <summary>
        /// Проведение оплаты. Дополнительных действий не выполняется.
        /// </summary>
        /// <param name="sum">сумма</param>
        /// <param name="order">Заказ</param>
        /// <param name="paymentItem">Произведенный платеж в заказе</param>
        /// <param name="transactionId">идентификатор транзакции</param>
        /// <param name="pointOfSale">Точка продаж</param>
        /// <param name="cashier">Кассир, инициировавший возврат</param>
        /// <param name="operationService"></param>
        /// <param name="printer">Принтер</param>
        /// <param name="viewManager">Управление представлениями</param>
        /// <param name="context">Дополнительные данные для возврата платежа</param>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Определяет, можно ли провести оплату без участия кассира
        /// </summary>
        /// <param name="sum">Сумма</param>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="paymentTypeId">Идентификатор типа оплаты</param>
        /// <param name="context">Дополнительные данные для возврата платежа</param>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            return true;
        }

        /// <summary>
        /// Вызывается при удалении платежа из заказа
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="paymentItem">Произведённый платёж в заказе</param>
        /// <param name="cashier">Кассир, инициировавший удаление</param>
        /// <param name="operationService"></param>
        /// <param name="printer">Принтер</param>
        /// <param name="viewManager">Управление представлениями</param>
        /// <param name="context">Дополнительные данные для возврата платежа</param>
        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Тихо вызывается возврат платежа для создания обратного или возвращающего документа по платежу
        /// </summary>
        /// <param name="sum">Сумма</param>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="paymentTypeId">Идентификатор типа оплаты</param>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="pointOfSale">Точка добавления платежа</param>
        /// <param name="cashier">Кассир, инициировавший транзакцию (если была)</param>
        /// <param name="printer">Принтер</param>
        /// <param name="context">Дополнительные данные для возврата платежа</param>
        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Вызывается при чрезвычайной отмене проведённых платежей в версии lite для отмены обратной или возвратной транзакции по платежу
        /// </summary>
        /// <param name="sum">Сумма</param>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="paymentTypeId">Идентификатор типа оплаты</param>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="pointOfSale">Точка добавления платежа</param>
        /// <param name="cashier">Кассир, инициировавший транзакцию (если была)</param>
        /// <param name="printer">Принтер</param>
        /// <param name="viewManager">Управление представлениями</param>
        /// <param name="context">Дополнительные данные для возврата платежа</param>
        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Emergency cancellation is not supported for bonus payments.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Вызывается, когда платеж должен быть изменен или удален по запросу кассира
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="paymentItem">Произведенный платеж в заказе</param>
        /// <param name="cashier">Кассир, инициировавший транзакцию</param>
        /// <param name="operationService"></param>
        /// <param name="printer">Принтер</param>
        /// <param name="viewManager">Управление представлениями</param>
        /// <param name="context">Дополнительные данные для возврата платежа</param>
        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Editing a preliminary payment is not supported and throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Вызывается при возврате платежа без привязки к заказу
        /// </summary>
        /// <param name="sum">Сумма</param>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="paymentTypeId">Идентификатор типа оплаты</param>
        /// <param name="pointOfSale">Точка добавления платежа</param>
        /// <param name="cashier">Кассир, инициировавший транзакцию (если была)</param>
        /// <param name="printer">Принтер</param>
        /// <param name="viewManager">Управление представлениями</param>
        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            // Returns without an order are not supported, because bonuses depend on the order's
            // guest and transaction.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Вызывается только для предварительных платежей для перехода на тихую печать платежа
        /// </summary>
        /// <param name="sum">Сумма</param>
        /// <param name="order">Заказ</param>
        /// <param name="paymentItem">Произведенный платеж в заказе</param>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="pointOfSale">Точка добавления платежа</param>
        /// <param name="cashier">Кассир, инициировавший транзакцию (если была)</param>
        /// <param name="printer">Принтер</param>
        /// <param name="context">Дополнительные данные для оплаты</param>
        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Вызывается для тихой чрезвычайной отмены транзакций в lite
        /// </summary>
        /// <param name="sum">Сумма</param>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="paymentTypeId">Идентификатор типа оплаты</param>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="pointOfSale">Точка добавления платежа</param>
        /// <param name="cashier">Кассир, инициировавший транзакцию (если была)</param>
        /// <param name="printer">Принтер</param>
        /// <param name="context">Дополнительные данные для возврата платежа</param>
        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            throw new NotSupportedException();
        }
    }
}
