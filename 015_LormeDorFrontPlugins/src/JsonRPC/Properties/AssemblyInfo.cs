using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("LormeDor.Front.Plugins.JsonRPC")]
// The settings key shared with the back-office half (021), which stores the kiosk menu and configs under it.
[assembly: Guid("50691b54-08fc-47e3-a490-55490599234c")]
// Major.Minor must equal the version the back-office half stores in "SSTAssembly".
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
