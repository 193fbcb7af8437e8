// Stand-in for the cash-desk host (not the real program): what the cash desk does around an order that the loyalty
// part of plugin 019 hooks into (bill, orders from other origins, storno, deletion, a card slid on the order screen),
// with the notifications the host sends on the way.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.View;

namespace Resto.Front.Api.Host
{
    public partial class FrontHostState
    {
        /// <summary>The cashier prints the bill: the plugins are told first, then the bill cheque prints (with their additions).</summary>
        public void PrintBill(Order order)
        {
            if (order.Status != OrderStatus.New)
                throw new InvalidOperationException($"Order {order.Number} is {order.Status} and cannot be billed");
            Notifications.BeforeOrderBillSubject.OnNext((order, Users.First(), Operations, Operations.ViewManager));
            order.Status = OrderStatus.Bill;
            Notifications.BillChequePrinting.Raise(order.Id);
            Print($"[PRINT {ReceiptPrinterName}] bill of order #{order.Number}, sum {order.ResultSum}");
            OrderChanged(order);
        }

        /// <summary>An order made elsewhere (a waiter terminal, a web shop...) appears on the cash desk.</summary>
        public Order OrderFromOrigin(string origin)
        {
            var order = OpenOrder();
            order.OriginName = origin;
            OrderChanged(order, EntityEventType.Created);
            return order;
        }

        /// <summary>The cashier storns a closed order: a closed storno order is made and the plugins are told.</summary>
        public Order StornOrder(Order order)
        {
            if (order.Status != OrderStatus.Closed)
                throw new InvalidOperationException($"Order {order.Number} is {order.Status}; only a closed order can be storned");
            var storno = OpenOrder();
            storno.Status = OrderStatus.Closed;
            storno.CloseTime = DateTime.Now;
            Notifications.OrderStornedSubject.OnNext((storno, order.Id, Users.First()));
            return storno;
        }

        /// <summary>The cashier deletes an open order: the plugins are told first, then it is Deleted.</summary>
        public void DeleteOrder(Order order)
        {
            if (order.Status == OrderStatus.Closed || order.Status == OrderStatus.Deleted)
                throw new InvalidOperationException($"Order {order.Number} is {order.Status} and cannot be deleted");
            Notifications.BeforeDeleteOrderSubject.OnNext((order, Users.First(), Operations.ViewManager));
            order.Status = OrderStatus.Deleted;
            OrderChanged(order);
        }

        /// <summary>A card is slid while the order screen is open; true from a plugin: it handled the card.</summary>
        public List<bool> SlideCard(Order order, string track) =>
            Notifications.OrderEditCardSlided.Raise((new CardInputDialogResult(track, track), order, Operations, Operations.ViewManager));
    }
}
