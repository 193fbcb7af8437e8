/*
 * Declares creating an order within a user session and reporting a returned payment by order Guid.
 */
using System;
using LormeDor.Front.Plugins.JsonRPC.DTO;

namespace LormeDor.Front.Plugins.JsonRPC.Transport.Services.Interfaces
{
    internal interface IOrderService
    {
        CreateOrderResponse CreateOrder(NewOrderRequest orderRequest, string userSession);

        void PaymentReturned(Guid orderId);
    }
}
