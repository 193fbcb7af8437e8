using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("LormeDor.iiko.Back.Plugins.Biometric")]
[assembly: ComVisible(false)]
[assembly: Guid("47bb7fbc-a521-48e0-8bab-c0fde49d1e30")]
// The front plugin compares Major.Minor of the Version stored with the settings with its own (1.0).
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
