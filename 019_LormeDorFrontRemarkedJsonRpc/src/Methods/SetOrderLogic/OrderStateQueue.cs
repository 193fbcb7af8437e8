/*
 * Holds orders, each paired with a request id, until a matching callback string appears in the
 * plugin's shared callback list. Constructing the queue starts a background loop that never ends.
 * Every two seconds it checks each queued entry once. An entry leaves the queue only when a
 * callback containing both its request id and its order id is found and removed; any other entry
 * is re-enqueued for the next pass.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic
{
    public class OrderInQueue
    {
        public string RequestId { get; set; }
        public IOrder Order { get; set; }

        public OrderInQueue(string requestId, IOrder order)
        {
            RequestId = requestId;
            Order = order;
        }
    }
    public class OrderStateQueue
    {
        /// <summary>
        /// A concurrent queue, so Enqueue callers and the background loop can run on different
        /// threads without extra locking.
        /// </summary>
        ConcurrentQueue<OrderInQueue> _queue { get; set; }
        
        public void Enqueue(OrderInQueue orderInQueue)
        {
            _queue.Enqueue(orderInQueue);
        }

        public OrderStateQueue()
        {
            _queue = new ConcurrentQueue<OrderInQueue>();
            // Processing starts here, so entries may be inspected as soon as they are enqueued.
            StartProcessing();
        }

        private void StartProcessing()
        {
            Task.Factory.StartNew(async () =>
            {
                while (true)
                {
                    await Task.Delay(2000);
                    // The count is taken up front so that entries re-enqueued during this pass are
                    // not checked again until the next pass.
                    var queueCount = _queue.Count;
                    for (var n = 0; n < queueCount; n++)
                    {
                        try
                        {
                            _queue.TryDequeue(out var orderToQueue);
                            // A matched entry is dropped from the queue; an unmatched one is
                            // pushed to the back below.
                            if (orderToQueue == null || TryUpdateTableStatus(orderToQueue)) continue;
                            _queue.Enqueue(orderToQueue);
                        }
                        catch (Exception e)
                        {
                            PluginContext.Log.Error($"Got {e.GetType()} in {nameof(StartProcessing)}");
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Returns true only when this call itself removes the matching callback from the shared
        /// list.
        /// </summary>
        private bool TryUpdateTableStatus(OrderInQueue orderToQueue)
        {
            try
            {
                string goodCallback;
                lock (RemarkedPlugin.CallBackDataListLocker)
                {
                    // A callback matches when its text contains both the request id and the order
                    // id as substrings.
                    goodCallback = RemarkedPlugin.CallBackDataList.FirstOrDefault(c =>
                        c.Contains(orderToQueue.RequestId) && c.Contains(orderToQueue.Order.Id.ToString()));
                }
                if (!string.IsNullOrEmpty(goodCallback))
                    lock (RemarkedPlugin.CallBackDataListLocker)
                    {
                        // If another thread removed the string between the two locks, Remove
                        // returns false and the entry stays queued.
                        if (RemarkedPlugin.CallBackDataList.Remove(goodCallback))
                            return true;
                    }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"TryUpdateTableStatus error \n{e}");
            }
            // Both no match and a logged exception end here, so the entry is retried on the next
            // pass.
            return false;
        }
    }
}
