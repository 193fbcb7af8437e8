using System.Reflection;
using System.Runtime.InteropServices;

// The plugin-settings key shared with the back-office half (009): SKRegistration, SSTConfigs, "SSTConfig <MAC>".
[assembly: Guid("3c1f8a52-7d4e-4b0a-9e61-5f2d8c7b4a90")]
// Major.Minor must equal the version the back-office half stores in the version record (SettingsLoader).
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
