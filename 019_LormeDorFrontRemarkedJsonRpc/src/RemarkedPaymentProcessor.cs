using System;
using Resto.Front.Api;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;
using Newtonsoft.Json;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Transaction;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Data.Organization;
using System.Globalization;
using System.Collections.Generic;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Extensions;
using System.Collections.ObjectModel;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.GetGuest;
using System.Linq;

namespace LormeDor.Front.Remarked.JsonRpc
{
    /// <summary>
    /// Процессор для типа оплаты "Remarked" 
    /// </summary>
    public class RemarkedPaymentProcessor : IPaymentProcessor
    {
        /// <summary>  (Выводится в  администраторе как тип данного процессора.)
        /// Имя системы оплаты
        /// </summary>
        public string PaymentSystemKey
        {
            get { return "Remarked"; }
        }

        /// <summary>
        /// Название системы оплаты
        /// </summary>
        public string PaymentSystemName
        {
            get { return "Remarked payment"; }
        }
        
        #region Sale 
        /// <summary>
        ///  Получение требуемых для оплаты данных
        /// </summary>
        /// <param name="orderId">Идентификатор заказа: Guid</param>
        /// <param name="paymentTypeId">Идентификатор "вида оплаты" (значение в администраторе: $IikoCard5Type): Guid </param>
        /// <param name="cashier">Авторизованный сотрудник: <see cref="IUser"/></param>
        /// <param name="printer">Экземпляр принтера: <see cref="IReceiptPrinter"/> </param>
        /// <param name="viewManager">Экземпляр класса для работы с пользовательским интерфейсом:  <see cref="IViewManager"/></param>
        /// <param name="context">Экземпляр контекста оплаты : <see cref="IPaymentDataContext"/> </param>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Производит оплату заказа.
        /// Если необходимо, в окнах выводимых из этого метода их владельцем должен быть окно POS'а, чтобы работала блокировка РМА
        /// В случае если процессор работает по асинхронной схеме с процессинговым центром, должны дёргаться методы <see cref="IOperationService.OnPaymentWaitingForCommunication"/> и <see cref="IOperationService.OnPaymentSuccess"/> 
        /// ForImpl
        /// </summary>
        /// <param name="sum">Сумма оплаты</param>
        /// <param name="order">Заказ: <see cref="IOrder"/></param>
        /// <param name="paymentItem">Платеж, связанный с вызовом процессора: <see cref="IPaymentItem"/></param>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="pointOfSale">Рабочая станция</param>
        /// <param name="cashier">Авторизованный сотрудник: <see cref="IUser"/> </param>
        /// <param name="operationService">Экземпляр сервиса для взаимодействия с операциями клиента: <see cref="IOperationService"/></param>
        /// <param name="printer">Экземпляр принтера<see cref="IReceiptPrinter"/> </param>
        /// <param name="viewManager">Экземпляр класса для взаимодействия с пользовательским интерфейсом ( <see cref="IViewManager"/>)</param>
        /// <param name="context">Экземпляр контекста оплаты ( <see cref="IPaymentDataContext"/>)</param>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                // The transaction saved on the order by OnPaymentAdded is the only link to the
                // loyalty service; with no stored transaction this method confirms nothing and the
                // payment goes through without a remote call.
                var info = order.TryGetOrderExternalDataByKey(LoyaltyProvider.TransactionId);

                if (!string.IsNullOrEmpty(info))
                {
                    // Only the transaction id is taken from the stored JSON; the confirm request
                    // is built fresh, so other stored fields are not sent back.
                    var order_transaction = JsonConvert.DeserializeObject<Transaction>(info);
                    var reqTransaction = new BaseRpcRequest<Transaction>
                    {
                        Method = "LoyaltyV1API.ConfirmTransaction",
                        Params = new Transaction { TransactionId = order_transaction.TransactionId }
                    };

                    // The async request is blocked on here because the payment processor interface
                    // is synchronous and the front expects the outcome before Pay returns.
                    var OrderTransaction = JsonConvert.DeserializeObject<BaseRpcResponse<Transaction>>(ApiClient.Instance.PostRequest(reqTransaction, false).GetAwaiter().GetResult(), new JsonSerializerSettings() { ContractResolver = new GenericContractResolver<Transaction>() });

                    // The stored rollback data is the confirmed transaction id as text;
                    // ReturnPayment reads it back and parses it as an integer, so it must stay a
                    // plain number.
                    if (!string.IsNullOrEmpty(OrderTransaction.Result.TransactionId.ToString()))
                    {
                        // После проведения операции передаем ID операции для откатывания
                        context.SetRollbackData(OrderTransaction.Result.TransactionId.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{LoyaltyProvider.Sourse}[{nameof(Pay)}] - error:\n{ex}");
                // Any failure, including a network or JSON error, is rethrown as
                // PaymentActionFailedException so the front reports the payment as not done.
                throw new PaymentActionFailedException("Ошибка при оплате!\n" + ex.Message);
            }
        }

        /// <summary>
        /// Производит отмену оплаты.
        /// Если необходимо, в окнах выводимых из этого метода их владельцем должен быть окно POS'а, чтобы работала блокировка РМА
        /// В случае если процессор работает по асинхронной схеме с процессинговым центром, должны дёргаться методы <see cref="IOperationService.OnPaymentWaitingForCommunication"/> и <see cref="IOperationService.OnPaymentCancelSuccess"/> 
        /// ForImpl
        /// </summary>
        /// <param name="sum">Сумма оплаты</param>
        /// <param name="orderId">ID для заказа</param>
        /// <param name="paymentTypeId">Идентификатор "вида оплаты" (значение в администраторе: $IikoCard5Type): Guid</param>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="pointOfSale">Рабочая станция</param>
        /// <param name="cashier">Авторизованный сотрудник: <see cref="IUser"/></param>
        /// <param name="printer">Экземпляр принтера: <see cref="IReceiptPrinter"/> </param>
        /// <param name="viewManager">Экземпляр класса для работы с пользовательским интерфейсом:  <see cref="IViewManager"/></param>
        /// <param name="context">Экземпляр контекста оплаты : <see cref="IPaymentDataContext"/> </param>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                // Rollback data is only present if Pay confirmed a transaction; when it is empty
                // the return finishes with no call to the loyalty service.
                var TransactionId = context.GetRollbackData();

                if (!string.IsNullOrEmpty(TransactionId))
                {
                    // Convert.ToInt32 throws on non-numeric text, and the catch below turns that
                    // into a failed return.
                    var reqTransaction = new BaseRpcRequest<Transaction>
                    {
                        Method = "LoyaltyV1API.RollbackTransaction",
                        Params = new Transaction { TransactionId = Convert.ToInt32(TransactionId) }
                    };

                    var rollbackTransaction = JsonConvert.DeserializeObject<BaseRpcResponse<Transaction>>(ApiClient.Instance.PostRequest(reqTransaction, false).GetAwaiter().GetResult(), new JsonSerializerSettings() { ContractResolver = new GenericContractResolver<Transaction>() });

                    if (!string.IsNullOrEmpty(rollbackTransaction.Result.TransactionId.ToString()))
                    {
                        // The notification is only shown after the service answers with a
                        // transaction id.
                        PluginContext.Operations.AddNotificationMessage("Возврат транзакции успешно выполнен!", "Remarked");
                    }
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{LoyaltyProvider.Sourse}[{nameof(ReturnPayment)}] - error:\n{ex}");
                // As in Pay, errors surface as PaymentActionFailedException so the front keeps the
                // payment in place.
                throw new PaymentActionFailedException("Ошибка при возврате оплаты!\n" + ex.Message);
            }
        }

        /// <summary>
        /// Вызывается после добавления данного типа оплаты. Добавилась как до закрытия заказа, так и после. 
        /// Если необходимо, в окнах выводимых из этого метода их владельцем должен быть окно POS'а, чтобы работала блокировка РМА
        /// ForImpl
        /// </summary>
        /// <param name="order">Заказ: <see cref="IOrder"/></param>
        /// <param name="paymentItem">Платеж, связанный с вызовом процессора: <see cref="IPaymentItem"/></param>
        /// <param name="cashier">Авторизованный сотрудник: <see cref="IUser"/> </param>
        /// <param name="operationService">Экземпляр сервиса для взаимодействия с операциями клиента: <see cref="IOperationService"/></param>
        /// <param name="printer">Экземпляр принтера<see cref="IReceiptPrinter"/> </param>
        /// <param name="viewManager">Экземпляр класса для взаимодействия с пользовательским интерфейсом ( <see cref="IViewManager"/>)</param>
        /// <param name="context">Экземпляр контекста оплаты ( <see cref="IPaymentDataContext"/>)</param>
        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Runs when this payment type is added: asks the cashier how many bonuses to write
            // off, sets the payment sum to that amount, and creates or updates the loyalty
            // pre-transaction that Pay later confirms.
            try
            {
                var guestInfo = PluginContext.Operations.TryGetOrderExternalDataByKey(order, LoyaltyProvider.GuestInfoKey);

                // Without a registered guest on the order there is nobody to write bonuses off
                // from, so the payment is left as it is.
                if (string.IsNullOrEmpty(guestInfo))
                {
                    return;
                }
                // A stored transaction means a pre-transaction already exists for this order;
                // further down this chooses between updating it and creating a new one.
                var orderTransaction = PluginContext.Operations.TryGetOrderExternalDataByKey(order, LoyaltyProvider.TransactionId);

                var registerGuest = new GuestRegistrationResponse();
                var existingTransaction = new Transaction();

                if (!string.IsNullOrEmpty(guestInfo))
                {
                    registerGuest = JsonConvert.DeserializeObject<GuestRegistrationResponse>(guestInfo);
                }
                if (!string.IsNullOrEmpty(orderTransaction))
                {
                    existingTransaction = JsonConvert.DeserializeObject<Transaction>(orderTransaction);
                }

                // When GetPaymentItem returns true the method stops here, before the balance
                // window is shown.
                if (LoyaltyHelper.GetPaymentItem(order, out var item))
                {
                    return;
                }

                // Blocks on the task result; the withdraw limit from this reply caps what the
                // balance window lets the cashier enter.
                var guestInfoRes = LoyaltyHelper.GetDiscountsAndGiftsInfo(order, registerGuest.Id, null).Result;

                var maxWithdrawBonus = guestInfoRes.WithdrawBonusLimit;

                LoyaltyProvider.ShowBalance(viewManager, registerGuest, order, maxWithdrawBonus);

                var remarkedPaymentType = LoyaltyHelper.GetRemarkedPaymentType();

                // BonusesToWriteOff is read from the window that ShowBalance just closed, so this
                // must come after ShowBalance.
                var convertedBonuses = Convert.ToDecimal(LoyaltyProvider.ShowBalanceWindow.BonusesToWriteOff);
                
                // The write-off never exceeds the order total; the cap is the total rounded to an
                // integer, for example a total of 350.60 gives 351 and 350.40 gives 350.
                if (convertedBonuses > order.ResultSum)
                {
                    convertedBonuses = Convert.ToInt32(order.ResultSum);
                }

                // Добавляем ОТДЕЛЬНЫЙ платеж для того, чтобы при ДОБАВЛЕНИИ УСПЕШНОГО платежа списывались бонусы

                operationService.ChangePaymentItemSum(convertedBonuses, convertedBonuses, convertedBonuses, order.Payments.FirstOrDefault(p => p.Type.Id == remarkedPaymentType.Id), order, LoyaltyProvider.Credentials);

                // Здесь очень важно обновить заказ !!!!!
                order = PluginContext.Operations.GetOrderById(order.Id);

                // The added amount is kept on the order so that other code can read how many
                // bonuses went into this payment.
                operationService.AddOrderExternalData(LoyaltyProvider.AddedBonuses, convertedBonuses.ToString(), false, order, LoyaltyProvider.Credentials);

                // The log shows the amount entered in the window, which can be larger than the
                // capped sum set on the payment.
                PluginContext.Log.Info($"{LoyaltyProvider.Sourse}Payment item for the amount {LoyaltyProvider.ShowBalanceWindow.BonusesToWriteOff} was added to order {order.Number}");

                // An existing transaction is updated by id with the new write-off; otherwise a
                // full pre-transaction is sent with the guest, order items and promocodes.
                if (!string.IsNullOrEmpty(orderTransaction))
                {
                    var reqTransaction = new BaseRpcRequest<UpdateTransactions>
                    {
                        Method = "LoyaltyV1API.MakePreTransaction",

                        Params = new UpdateTransactions
                        {
                            TransactionId = existingTransaction.TransactionId,

                            WinthdrawBonuses = convertedBonuses < Convert.ToDecimal(LoyaltyProvider.ShowBalanceWindow.BonusesToWriteOff) ? Convert.ToInt32(convertedBonuses) : LoyaltyProvider.ShowBalanceWindow.BonusesToWriteOff
                        }
                    };

                    // The order is fetched again after the call because earlier edits change its
                    // revision, and writing with a stale order object can raise
                    // EntityModifiedException.
                    var transaction = JsonConvert.DeserializeObject<BaseRpcResponse<Transaction>>(ApiClient.Instance.PostRequest(reqTransaction, false).GetAwaiter().GetResult(), new JsonSerializerSettings() { ContractResolver = new GenericContractResolver<Transaction>() });

                    // Здесь очень важно обновить заказ !!!!!
                    order = PluginContext.Operations.GetOrderById(order.Id);

                    if (transaction != null)
                    {
                        // The service reply replaces the stored transaction, so Pay and the cheque
                        // printing always see the latest one.
                        operationService.AddOrderExternalData(LoyaltyProvider.TransactionId, JsonConvert.SerializeObject(transaction.Result), false, order, LoyaltyProvider.Credentials);
                    }
                }
                else
                {
                    // Promocodes are stored on the order as a JSON list of strings; when absent,
                    // null is sent and no promocodes go to the service.
                    var Promocode = order.TryGetOrderExternalDataByKey(LoyaltyProvider.PromocodeExternalDataKey);

                    ICollection<string> LoadedPromocodes = null;

                    if (!string.IsNullOrEmpty(Promocode))
                    {
                        LoadedPromocodes = JsonConvert.DeserializeObject<ObservableCollection<string>>(Promocode);
                    }

                    // The second argument is passed as true; its meaning is set inside
                    // ItemConverter.
                    var ConverterResultList = new Methods.SetOrderLogic.ItemConverter(order, true);

                    var reqTransaction = new BaseRpcRequest<PreTransactionRequest>
                    {
                        Method = "LoyaltyV1API.MakePreTransaction",

                        Params = new PreTransactionRequest
                        {
                            GuestId = registerGuest.Id,

                            WithdrawBonuses = LoyaltyProvider.ShowBalanceWindow.BonusesToWriteOff,

                            Order = new BaseOrder
                            {
                                CreatedAt = order.OpenTime.ToString("yyyy-MM-dd HH:mm:ss"),

                                Guid = order.Id.ToString(),

                                OrderSum = order.ResultSum.ToString(CultureInfo.InvariantCulture),

                                Items = ConverterResultList.ResultList,

                                Promocode = LoadedPromocodes
                            }
                        }
                    };

                    var transaction = JsonConvert.DeserializeObject<BaseRpcResponse<Transaction>>(ApiClient.Instance.PostRequest(reqTransaction, false).GetAwaiter().GetResult(), new JsonSerializerSettings() { ContractResolver = new GenericContractResolver<Transaction>() });

                    // Здесь очень важно обновить заказ !!!!!
                    order = PluginContext.Operations.GetOrderById(order.Id);

                    if (transaction != null)
                    {
                        operationService.AddOrderExternalData(LoyaltyProvider.TransactionId, JsonConvert.SerializeObject(transaction.Result), false, order, LoyaltyProvider.Credentials);
                    }
                }
            }
            catch (EntityModifiedException entryMod)
            {
                PluginContext.Log.Error($"{LoyaltyProvider.Sourse}[{nameof(OnPaymentAdded)}] - Get entity modifier exception:\n{entryMod}");
                // A concurrent order change is rethrown unchanged so the front can tell it apart
                // from other payment errors.
                throw;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{LoyaltyProvider.Sourse}[{nameof(OnPaymentAdded)}] - error:\n{ex}");
                // Other errors become PaymentActionFailedException, which stops the payment from
                // being added.
                throw new PaymentActionFailedException("Ошибка при добавлении типа оплаты " + PaymentSystemName + "!\n" + ex.Message);
            }
        }

        /// <summary>
        /// Возвращает возможность тихой оплаты
        /// </summary>
        /// <param name="sum">Сумма оплаты</param>
        /// <param name="orderId">ID для заказа</param>
        /// <param name="paymentTypeId">Идентификатор "вида оплаты" (значение в администраторе: $IikoCard5Type): Guid</param>
        /// <param name="context">Экземпляр контекста оплаты : <see cref="IPaymentDataContext"/> </param>
        /// <returns>возможность тихой оплаты</returns>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            // Silent payment is never offered, so the front always goes through the interactive
            // Pay path.
            return false;
        }


        #endregion

        #region Emergency 

        /// <summary>
        /// Выполняет отмену оплаты (чека), если недостаточно средств, то выводится ошибка.
        /// При получении этого метода должна возникнуть аварийная ситуация. Вызывается в случае непроведения платежа.
        /// Если необходимо, в окнах выводимых из этого метода их владельцем должен быть окно POS'а, чтобы работала блокировка РМА
        /// ForImpl
        /// </summary>
        /// <param name="sum">Сумма к отмене</param>
        /// <param name="orderId">ID для заказа</param>
        /// <param name="paymentTypeId">Идентификатор "вида оплаты" (значение в администраторе: $IikoCard5Type): Guid</param>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="pointOfSale">Рабочая станция</param>
        /// <param name="cashier">Авторизованный сотрудник: <see cref="IUser"/></param>
        /// <param name="printer">Экземпляр принтера: <see cref="IReceiptPrinter"/> </param>
        /// <param name="viewManager">Экземпляр класса для работы с пользовательским интерфейсом:  <see cref="IViewManager"/></param>
        /// <param name="context">Экземпляр контекста оплаты : <see cref="IPaymentDataContext"/> </param>
        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // The front calls this when a payment was not carried out; at present it always
            // throws.
            throw new NotImplementedException();
        }

        #endregion

        #region NotImpl

        /// <summary>
        /// Вызывается по событию "При сохранении предварительного платежа" (добавлении платежа в дополнении интерфейса OrderSheet), должно использоваться только вместе с флагом "Онлайновый платёж".
        /// <para></para>
        /// Если модель необходимо перезагрузить, то нужно вернуть false, иначе -- true.
        /// Если необходимо, в окнах выводимых из этого метода их владельцем должен быть окно POS'а, чтобы работала блокировка РМА
        /// Not implemented.
        /// В данный момент не используется.
        /// </summary>
        /// <param name="order">Заказ: <see cref="IOrder"/></param>
        /// <param name="paymentItem">Платеж, связанный с вызовом процессора: <see cref="IPaymentItem"/></param>
        /// <param name="cashier">Авторизованный сотрудник: <see cref="IUser"/> </param>
        /// <param name="operationService">Экземпляр сервиса для взаимодействия с операциями клиента: <see cref="IOperationService"/></param>
        /// <param name="printer">Экземпляр принтера<see cref="IReceiptPrinter"/> </param>
        /// <param name="viewManager">Экземпляр класса для взаимодействия с пользовательским интерфейсом ( <see cref="IViewManager"/>)</param>
        /// <param name="context">Экземпляр контекста оплаты ( <see cref="IPaymentDataContext"/>)</param>
        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Выполняет возврат оплаты (чека) в случае отсутствия заказа, если невозможно выполнить тихий возврат без заказа, то выводится ошибка.
        /// <para>Не вызывается на iiko.card (т.е. любая реализация устарела)</para> 
        /// Если необходимо, в окнах выводимых из этого метода их владельцем должен быть окно POS'а, чтобы работала блокировка РМА
        /// Not implemented.
        /// В данный момент не используется.
        /// </summary>
        /// <param name="sum">Сумма к отмене</param>
        /// <param name="orderId">ID для заказа</param>
        /// <param name="paymentTypeId">Идентификатор "вида оплаты" (значение в администраторе: $IikoCard5Type): Guid</param>
        /// <param name="pointOfSale">Рабочая станция</param>
        /// <param name="cashier">Авторизованный сотрудник: <see cref="IUser"/></param>
        /// <param name="printer">Экземпляр принтера: <see cref="IReceiptPrinter"/> </param>
        /// <param name="viewManager">Экземпляр класса для работы с пользовательским интерфейсом:  <see cref="IViewManager"/></param> 
        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Выполняет тихую оплату для заказа, если операция прошла неуспешно, то выводится ошибка. 
        /// Not implemented.
        /// В данный момент не используется.
        /// </summary>
        /// <param name="sum">Сумма платежа</param>
        /// <param name="order">Заказ: <see cref="IOrder"/></param>
        /// <param name="paymentItem">Платеж, связанный с вызовом процессора: <see cref="IPaymentItem"/></param>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="pointOfSale">Рабочая станция</param>
        /// <param name="cashier">Авторизованный сотрудник: <see cref="IUser"/> </param>
        /// <param name="printer">Экземпляр принтера<see cref="IReceiptPrinter"/> </param>
        /// <param name="context">Экземпляр контекста оплаты ( <see cref="IPaymentDataContext"/>)</param>
        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Выполняет аварийную отмену оплаты (чека), если недостаточно средств, то выводится ошибка. 
        /// При получении этого метода НЕ должна возникать аварийная ситуация. Вызывается при запросе аварийной отмены операции оплаты через меню "Операция -> Аварийная отмена операции".
        /// Not implemented.
        /// В данный момент не используется.
        /// </summary>
        /// <param name="sum">Сумма к отмене</param>
        /// <param name="orderId">ID для заказа</param>
        /// <param name="paymentTypeId">Идентификатор "вида оплаты" (значение в администраторе: $IikoCard5Type): Guid</param>
        /// <param name="transactionId">Идентификатор транзакции</param>
        /// <param name="pointOfSale">Рабочая станция</param>
        /// <param name="cashier">Авторизованный сотрудник: <see cref="IUser"/></param>
        /// <param name="printer">Экземпляр принтера: <see cref="IReceiptPrinter"/> </param>
        /// <param name="context">Экземпляр контекста оплаты : <see cref="IPaymentDataContext"/> </param>
        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            throw new NotImplementedException();
        }

        #endregion

    }
}
