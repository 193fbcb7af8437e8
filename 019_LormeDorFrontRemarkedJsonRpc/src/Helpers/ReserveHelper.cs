/*
 * Turns front reserves into orders using credentials from the PIN in the plugin settings.
 * TryStartReserve activates a plain reserve, then binds a found or created client to the resulting
 * order. TryStartBanquet makes sure the banquet has an order, creating and binding one through
 * CreateOrder if needed, then starts the banquet and re-reads the reserve and order. Each method
 * rethrows any exception to its caller.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using LormeDor.Front.Remarked.JsonRpc.RpcMethods;
using System;
using Resto.Front.Api.Data.Organization.Sections;
using System.Collections.Generic;
using Resto.Front.Api.Data.Security;

namespace LormeDor.Front.Remarked.JsonRpc.Helpers
{
    internal static class ReserveHelper
    {
        internal static bool TryStartReserve(IReserve reserve, Guest guest, out IOrder order)
        {
            try
            {
                var credentials = PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.UserPin);
                var editSession = PluginContext.Operations.CreateEditSession();
                // Activation and the order guest are committed together in one submit.
                var orderStub = editSession.ActivateReserve(reserve);
                // Throws if the reserve has no client.
                editSession.AddOrderGuest(reserve.Client.Name, orderStub);
                var submitedStubs = PluginContext.Operations.SubmitChanges(editSession, credentials);
                order = submitedStubs.Get(orderStub);
                // The order must exist before a client can be attached, so a missing order ends
                // the method with false.
                if (order == null)
                    return false;
                // A new edit session is used for creating the client.
                var client = 
                    GuestHelper.GetOrCreateClient(guest, PluginContext.Operations.CreateEditSession(), credentials);
                //привязываем  клиента к заказу
                if (!PluginContext.Operations.AddClientToOrder(order, client, credentials))
                    PluginContext.Log.Error(
                        $"Failed added client \"{client.Name}\" to reserve order #{order.Number} ({order.Id}).");
                return true;
            }
            catch (Exception)
            {
                throw;
            }

        }

        internal static bool TryStartBanquet(IReserve banquet, out IOrder order)
        {
            //начинать будем с ордера, если его нету, то нужно создать ордер
            try
            {
                // This order is only a starting value and is replaced after the banquet starts.
                order = banquet.Order ?? CreateOrder(banquet);
                // Re-read so the reserve reflects the order bound by CreateOrder.
                banquet = PluginContext.Operations.GetReserveById(banquet.Id);
                var credentials = PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.UserPin);
                var editSession = PluginContext.Operations.CreateEditSession();
                var user = PluginContext.Operations.GetUser(credentials);
                // Started by the user behind the PIN credentials.
                editSession.StartBanquet(banquet, user);
                PluginContext.Operations.SubmitChanges(editSession, credentials);
                //после того как создали заказ, нужно заново получить резерв из базы, для того что бы у резерва появился заказ. То же самое с заказом
                banquet = PluginContext.Operations.TryGetReserveById(banquet.Id) ??
                          throw new NullReferenceException(
                              $"Error receiving banquet with id '{banquet.Id}' after start.");
                // Throws when the started banquet still has no order.
                if(banquet.Order == null)
                    throw new NullReferenceException(
                        $"Order not found or not created aftef start banquet '{banquet.Id}'.");
                // Re-read by id so the caller gets the order as it is after the banquet started.
                order = PluginContext.Operations.TryGetOrderById(banquet.Order.Id);
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Создать заказ для банкета
        /// </summary>
        private static IOrder CreateOrder(IReserve banquet)
        {
            try
            {
                IReadOnlyList<ITable> tables = banquet.Tables;
                var credentials = PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.UserPin);
                var editSession = PluginContext.Operations.CreateEditSession();
                //создаем ордер
                var orderStub = editSession.CreateOrder(tables, null, false, null);
                editSession.AddOrderGuest(banquet.Client.Name, orderStub);
                //связываем резерв и ордер
                editSession.BindReserveToOrder(banquet, orderStub);
                editSession.ChangeEstimatedOrderGuestsCount(banquet.GuestsCount, orderStub);
                //сохраняем изменения
                var submitedStubs = PluginContext.Operations.SubmitChanges(editSession, credentials);
                var createdOrder = submitedStubs.Get(orderStub);
                // Re-read by id before attaching the client.
                createdOrder = PluginContext.Operations.GetOrderById(createdOrder.Id);
                //привязываем  клиента к заказу
                PluginContext.Operations.AddClientToOrder(createdOrder, banquet.Client, credentials);
                // Read again so the returned order includes the attached client.
                var processedOrder = PluginContext.Operations.GetOrderById(createdOrder.Id);
                return processedOrder;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
