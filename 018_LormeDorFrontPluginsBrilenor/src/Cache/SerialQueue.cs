/*
 * Runs queued actions one at a time on the thread pool by chaining each new task onto the previous
 * one; the lock keeps the chain in call order across threads, and Dispose waits for the last
 * queued task.
 */
using System;
using System.Threading.Tasks;

namespace LormeDor.Front.Plugins.Brilenor.Cache
{
     /// <summary>
     /// Serial queue. Replaces using lock-construct and provides this.
     /// </summary>
     public class SerialQueue : IDisposable
     {
          private readonly object _locker = new object();
          /// <summary>
          /// Held weakly, so once the last task has been collected, the next Enqueue starts a new
          /// chain with Task.Run.
          /// </summary>
          private WeakReference<Task> _lastTask;

          public Task Enqueue(Action action) => Enqueue<object>(() =>
          {
               action();
               return null;
          });
          public Task<T> Enqueue<T>(Func<T> function)
          {
               lock (_locker)
               {
                    Task task = null;
                    Task<T> newTask;
                    if (_lastTask != null && _lastTask.TryGetTarget(out task))
                    {
                         // ContinueWith runs the function even if the previous task faulted, so
                         // one failure does not stop later work.
                         newTask = task.ContinueWith(_ => function());
                    }
                    else
                    {
                         newTask = Task.Run(function);
                    }

                    _lastTask = new WeakReference<Task>(newTask);
                    return newTask;
               }
          }

          public void Dispose()
          {
               lock (_locker)
               {
                    Task task = null;
                    if (_lastTask != null && _lastTask.TryGetTarget(out task))
                    {
                         task.Wait();
                    }
               }
          }
     }
}
