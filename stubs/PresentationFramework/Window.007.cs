// Stand-in for WPF's System.Windows.Window (not the real one; Mono has no WPF): only the type, so that a plugin class
// with a window-typed field (007's BiometricPlugin, SearchUser dialog) loads under Mono. No window can be shown here.
namespace System.Windows
{
    public class Window : Threading.DispatcherObject { }
}
