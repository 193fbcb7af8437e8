/*
 * Plain in-memory snapshot of an order with no JSON attributes. TableStatusChanged uses its Id to
 * look the live order up again, and falls back to its Tables and Number when that lookup fails.
 */
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;

namespace LormeDor.Front.DradeNo.JsonRpc.SendingRequests.DTOs
{
    class OrderPart
    {
        public Guid Id { get; set; }
        public OrderStatus Status { get; set; }
        public int Number { get; set; }
        
        public List<Resto.Front.Api.Data.Organization.Sections.ITable> Tables { get; set; }


    }
}
