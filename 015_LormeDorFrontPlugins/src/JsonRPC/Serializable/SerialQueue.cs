/*
 * Runs queued work one item at a time, in the order it was enqueued, by chaining each new task as
 * a continuation of the last one. Dispose blocks until the most recently tracked task finishes. If
 * that task is no longer reachable, the next item starts at once through Task.Run.
 */
using System;
using System.Threading.Tasks;

namespace LormeDor.Front.Plugins.JsonRPC.Serializable
{
    internal class SerialQueue : IDisposable
    {
        WeakReference<Task> _lastTask;
        readonly object _locker = new object();

        public Task Enqueue(Action action) => Enqueue<object>(() => { action(); return null; });

        public Task<T> Enqueue<T>(Func<T> function)
        {
            lock (_locker)
            {
                Task<T> task;
                if (_lastTask != null && _lastTask.TryGetTarget(out var lt))
                {
                    // ContinueWith with default options runs the function whether the previous
                    // task succeeded or faulted, so one failure does not stop later items.
                    task = lt.ContinueWith(_ => function());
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
            lock (_locker)
            {
                if (_lastTask != null && _lastTask.TryGetTarget(out var lt))
                {
                    lt.Wait();
                }
            }
        }
    }
}
