using System.Reflection;

// Major.Minor must equal the Version of the back office's biometric settings (SettingsLoader.AreVersionsEquals).
[assembly: AssemblyVersion("1.0.0.0")]
