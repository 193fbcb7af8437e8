/*
 * Runs queued work one item after another. Each Enqueue call chains the new delegate as a
 * continuation of the most recently queued task, which is held only through a weak reference.
 * Dispose blocks until that last task has finished.
 */
using System;
using System.Threading.Tasks;

namespace LormeDor.Plugin.Front.SmartKiosk.Serializable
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
                Task<T> toReturn;
                if (_lastTask != null && _lastTask.TryGetTarget(out var target))
                {
                    // ContinueWith with default options runs after the previous task ends in any
                    // state, so an item that fails does not stop later items.
                    toReturn = target.ContinueWith(_ => function());
                }
                else
                {
                    toReturn = Task.Run(function);
                }
                _lastTask = new WeakReference<Task>(toReturn);

                return toReturn;
            }
        }
        public void Dispose()
        {
            lock (_locker)
            {
                if (_lastTask != null && _lastTask.TryGetTarget(out var target))
                {
                    target.Wait();
                }
            }
        }
    }
}
