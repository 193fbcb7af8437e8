using System;

namespace Get.Component.KioskExternalOperations.Models.Common
{
    /// <summary>
    /// The request Params of the order operations: <c>{"orderId": "..."}</c>.
    /// </summary>
    public class OrderRequest
    {
        public Guid OrderId { get; set; }
    }
}
