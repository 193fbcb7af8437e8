/*
 * Runs queued work one item at a time. Each new item is chained onto the previous task, or started
 * with Task.Run when there is none. Dispose blocks until the most recent item finishes.
 */
using System;
using System.Threading.Tasks;

namespace LormeDor.Front.Plugins.AzsLoyalty.Cache
{
    /// <summary>
    /// Создает очередь задач
    /// </summary>
    public class SerialQueue : IDisposable
    {
        readonly object _locker = new object();
        WeakReference<Task> _lastTask;

        public Task Enqueue(Action action)
        {
            return Enqueue<object>(() =>
            {
                action();
                return null;
            });
        }

        public Task<T> Enqueue<T>(Func<T> function)
        {
            lock(_locker) // Если выполняется Enqueue, то запрещаем Dispose
            {
                Task innerTask = null;
                Task<T> task = null;

                if(_lastTask != null && _lastTask.TryGetTarget(out innerTask))
                {
                    // ContinueWith runs the next function even if the previous task faulted, so
                    // one failed write does not stop later ones.
                    task = innerTask.ContinueWith(_ => function());
                }
                else
                {
                    task = Task.Run(function);
                }

                _lastTask = new WeakReference<Task>(task);
                return task;
            }
        }

        public void Dispose()
        {
            lock(_locker)
            {
                Task innerTask = null;

                if(_lastTask != null && _lastTask.TryGetTarget(out innerTask))
                {
                    // Because items are chained, waiting on the last one also waits for every
                    // earlier item in its chain.
                    innerTask.Wait();
                }
            }
        }
    }

}
