using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("LormeDor.Back.Plugins.SST")]
[assembly: AssemblyProduct("LormeDor.Back.Plugins.SST")]
// The front kiosk plugin (015) reads the settings stored under this GUID, and checks its Major.Minor against the
// version this plugin stores in "SSTAssembly".
[assembly: Guid("50691b54-08fc-47e3-a490-55490599234c")]
[assembly: AssemblyVersion("1.0.0")]
[assembly: AssemblyFileVersion("1.0.0")]
