/*
 * Order flow: submit a basket against a revision, finalize by locator number, and add a payment
 * with transaction data. These three take userSession; PaymentReturned does not, and refundStatus
 * defaults to false.
 */
using LormeDor.Plugin.Front.SmartKiosk.DTOs;
using System;
using System.Collections.Generic;

namespace LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Interfaces
{
    internal interface IOrderService
    {
        SubmitBasketResponse SubmitBasket(BasketContent basketContent, OrderParams orderParams, string revision, string userSession);
        OrderInfoResponse Finalize(string locatorNum, string userSession);
        string AddPayment(OrderService.Payment payment, Dictionary<string, object> transactionData, string userSession);
        void PaymentReturned(Guid? orderId, string message, bool refundStatus = false);
    }
}
