/*
 * Plain data holders. FailedUpdateReserveCacheData keeps a raw request body for the file-backed
 * failed-update pool. Order carries an order's id, number, open time, status and tables.
 * UpdateReserveCacheData pairs a reserve id with a creation stamp, both held as strings.
 */
using Resto.Front.Api.Data.Organization.Sections;
using System;
using System.Collections.Generic;

namespace LormeDor.Front.DradeNo.JsonRpc.Cache.DTOs
{
    internal class FailedUpdateReserveCacheData
    {
        /// <summary>
        /// Holds the request body as unparsed text, and FailedUpdateReserveCache stores instances
        /// of this class in its file pool.
        /// </summary>
        public string RequestBody { get; set; }
    }

    public class Order
    {
        public Guid Id { get; set; }

        public int Number { get; set; }

        public DateTime OpenTime { get; set; }

        public string Status { get; set; }

        public IReadOnlyList<ITable> Tables { get; set; }
    }

    internal class UpdateReserveCacheData
    {
        public string ReserveId { get; set; }

        public string CreateByRequestAt { get; set; }
    }
}
