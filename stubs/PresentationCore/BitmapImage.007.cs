// Stand-in for WPF's System.Windows.Media.Imaging.BitmapImage (PresentationCore; not the real one, Mono has no WPF):
// only the type, which the face scanner client (007 DeviceClient.Client.DownloadImg) creates and never uses, so that
// the download runs under Mono.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows.Media.Imaging
{
    public class BitmapImage { }
}
