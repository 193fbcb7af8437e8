/*
 * Wraps IOperationService.AddOrderExternalData in a retry loop for EntityModifiedException. Each
 * attempt re-reads the order by id, waits 200 ms and writes the value. The loop ends after the
 * first successful write.
 */
using System.Threading.Tasks;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty
{
    public static class OperationsServiceExtensions
    {
        private const int MaxRetryCount = 5;
        public static void AddOrderExternalDataWithRetries(this IOperationService operationService,
            string key, string value, bool isPublic, IOrder order, ICredentials credentials)
        {
            var retryCount = 0;
            // Allows at most 5 attempts; any other exception type is not caught and ends the loop
            // on the attempt that throws it.
            while (retryCount < MaxRetryCount)
            {
                try
                {
                    order = PluginContext.Operations.GetOrderById(order.Id);
                    Task.Delay(200).Wait();
                    operationService.AddOrderExternalData(key, value, isPublic, order, credentials);
                }
                catch (EntityModifiedException)
                {
                    retryCount++;
                    PluginContext.Log.Warn(
                        $"Got entity modified exception, trying to rewrite external data with key {key}, retry count: {retryCount}");
                    // After the fifth failure, the exception is rethrown to the caller.
                    if (retryCount >= MaxRetryCount)
                    {
                        PluginContext.Log.Warn(
                            $"Can't rewrite external data with key {key}, after {MaxRetryCount} retries!");
                        throw;
                    }
                    continue;
                }
                break;
            }
        }
    }
}
