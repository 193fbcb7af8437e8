/*
 * Pairs the payment request parameters with the Guid of the order they belong to.
 */
using System;

namespace LormeDor.Front.Plugins.EvreVik.WebApiClient.Dto
{
    public class ApiPaymentCache
    {
        public ApiPaymentRequest RequestParameters { get; set; }
        
        public Guid OrderId { get; set; }
    }
}
