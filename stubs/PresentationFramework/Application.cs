// Stand-in for WPF's System.Windows.Application (not the real one; Mono has no WPF): the members the front plugins
// call to run their own UI thread. Run pumps the thread's dispatcher (Mono's WindowsBase) until the dispatcher shuts
// down. Windows do not exist here: work posted to the dispatcher that needs one fails, and is reported on stderr.
using System.Reflection;
using System.Windows.Threading;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public enum ShutdownMode
    {
        OnLastWindowClose,
        OnMainWindowClose,
        OnExplicitShutdown
    }

    public class StartupEventArgs : EventArgs { }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class Application : DispatcherObject
    {
        public Application()
        {
            // Creates the dispatcher of this thread, which DispatcherObject.Dispatcher then returns.
            Dispatcher.CurrentDispatcher.GetHashCode();
            Current = this;
        }

        public static Application Current { get; private set; }

        public ShutdownMode ShutdownMode { get; set; }

        public event StartupEventHandler Startup;

        public int Run()
        {
            Startup?.Invoke(this, new StartupEventArgs());
            // Mono's dispatcher looks at its shutdown only when it has work: a heartbeat gives it some.
            using (new System.Threading.Timer(_ => Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { })), null, 100, 100))
                while (!Dispatcher.HasShutdownStarted)
                {
                    try
                    {
                        Dispatcher.PushFrame(new DispatcherFrame());
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("[WPF stand-in] not shown (no WPF here): " + (e.InnerException ?? e).Message);
                    }
                }
            return 0;
        }
    }
}
