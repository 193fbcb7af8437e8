// SettingsLoader (namespace Settings) and BiometricController (namespace Classes) are used bare in files that do not
// import their namespaces.
global using LormeDor.iiko.Back.Plugins.Biometric.Settings;
global using LormeDor.iiko.Back.Plugins.Biometric.Classes;
