// Stand-in for the back-office host (not the real program): the server data the biometric back plugin (006) reads -
// users, roles, departments, the corporation, company setup, the server session and the sales (OLAP) records.
using System;
using System.Collections.Generic;
using Resto.Data;

namespace Resto.BackApi.Host
{
    public partial class BackHostState
    {
        public List<User> Users { get; set; } = new List<User>();
        public List<Role> Roles { get; set; } = new List<Role>();
        public List<Department> Departments { get; set; } = new List<Department>();
        public List<Corporation> Corporations { get; set; } = new List<Corporation>();
        /// <summary>Sold dishes, one record per order line (the SALES cube).</summary>
        public List<SaleRecord> Sales { get; set; } = new List<SaleRecord>();
        public string ServerUrl { get; set; } = "http://127.0.0.1:8080/resto";
        public string CurrentLogin { get; set; } = "admin";
        public bool IsChain { get; set; }
        public bool IsStandaloneRms { get; set; } = true;
        public bool IsRMS { get; set; } = true;
    }

    /// <summary>One sold line of an order.</summary>
    public class SaleRecord
    {
        public Guid OrderId { get; set; }
        public DateTime OpenDate { get; set; }
        public DateTime? CloseTime { get; set; }
        public decimal ProductCost { get; set; }
        public DishDeletionStatus DeletionStatus { get; set; }

        /// <summary>The record's OLAP fields by name.</summary>
        internal Dictionary<string, object> Fields() => new Dictionary<string, object>
        {
            ["UniqOrderId.Id"] = OrderId,
            ["OpenDate.Typed"] = OpenDate.Date,
            ["CloseTime"] = CloseTime?.ToString("yyyy-MM-dd HH:mm") ?? "",
            ["ProductCostBase.ProductCost"] = ProductCost,
            ["DeletedWithWriteoff"] = DeletionStatus
        };
    }
}
