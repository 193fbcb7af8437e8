using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;

namespace LormeDor.Front.DradeNo.JsonRpc.Cache.DTOs
{
    /// <summary>
    /// Snapshot of a terminal reserve, kept to compare the next change with and to build the outgoing UpdateReserve.
    /// </summary>
    public class Reserve
    {
        public Guid Id { get; set; }

        public IClient Client { get; set; }

        public DateTime? GuestsComingTime { get; set; }

        public DateTime EstimatedStartTime { get; set; }

        public string Comment { get; set; }

        public ReserveStatus Status { get; set; }

        public IReadOnlyList<ITable> Tables { get; set; }

        public int GuestsCount { get; set; }

        public TimeSpan Duration { get; set; }

        public bool ShouldRemind { get; set; }

        public IOrder Order { get; set; }
    }
}
