/*
 * Returns the payment types that are both enabled and allowed for external processing, each as a
 * name and a string id. Failures are logged; a JsonRpcException passes through, and anything else
 * becomes code -27000.
 */
using AustinHarris.JsonRpc;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods
{
    internal partial class RPCMethods : JsonRpcService
    {
        [JsonRpcMethod]
        public List<PaymentTypesDto> GetPaymentTypes()
        {
            try
            {
                var listPaymentTypesDto = new List<PaymentTypesDto>();
                // Both flags must be set. A disabled type, or one that cannot be processed
                // externally, is left out, so the list may be empty.
                var paymentTypes = PluginContext.Operations.GetPaymentTypes().Where(p => p.IsEnabled && p.CanBeExternalProcessed);

                listPaymentTypesDto.AddRange(paymentTypes.Select(paymentItem => new PaymentTypesDto { Name = paymentItem.Name, PaymentTypeId = paymentItem.Id.ToString() }));
                return listPaymentTypesDto;
            }
            catch (JsonRpcException jex)
            {
                PluginContext.Log.Error($"error in GetPaymentTypes method {jex}");
                throw jex;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"error in GetPaymentTypes method {ex}");
                throw new JsonRpcException(-27000, $"error in GetPaymentTypes method {ex}", null);
            }


        }
    }
}
