/*
 * Starts a hidden WPF Application on its own background STA thread the first time the class is
 * used, so that code without a UI thread can run delegates on a dispatcher. The static constructor
 * blocks until the application raises Startup, so any later DispatcherCallback or Execute call
 * finds the dispatcher already running.
 */
using System.Windows;
using System;
using System.Threading;

namespace LormeDor.Front.UI
{
    public class UiDispatcher
    {
        static UiDispatcher() { Initialize(); }

        /// <summary>
        /// Runs Callback synchronously on the current application's dispatcher; if there is no
        /// current application, the callback is skipped without an error.
        /// </summary>
        public static void DispatcherCallback(Action Callback)
        {
            if (Application.Current?.Dispatcher != null)
                Application.Current.Dispatcher.Invoke(Callback);
        }
        /// <summary>
        /// Returns default(T) when no dispatcher is available.
        /// </summary>
        public static T DispatcherCallback<T>(Func<T> Callback) => Application.Current?.Dispatcher == null ? default : Application.Current.Dispatcher.Invoke(Callback);

        public static void Execute(Action Callback) => DispatcherCallback(Callback);

        private static void Initialize()
        {
            using (var uiThreadStartedSignal = new ManualResetEvent(false))
            {
                var thread = new Thread(() =>
                {
                    var app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown};

                    StartupEventHandler startupHandler = null;

                    startupHandler = (_, __) =>
                    {
                        uiThreadStartedSignal.Set();

                        app.Startup -= startupHandler;
                    };

                    app.Startup += startupHandler;

                    app.Run();
                });

                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();

                uiThreadStartedSignal.WaitOne();
            }
        }
    }
}
