/*
 * Checks whether the biometric device components are present on this machine without loading them.
 * ComProcessor asks COM for registered ProgIDs and tests fixed file paths. Dll looks for keys
 * named by fixed GUIDs under HKEY_CLASSES_ROOT. Each check is a read-only yes/no probe that
 * depends on no other, so callers can run them in any order and combine the answers themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Resto.Front.Api;
using Microsoft.Win32;

namespace LormeDor.iiko.Front.Biometric.Helpers
{
    /// <summary>
    /// Holds two separate presence probes: IsComObjectsExist checks COM registration and
    /// IsZKObjects checks files on disk, so one can be true while the other is false.
    /// </summary>
    class ComProcessor
    {
        private readonly string _sysWow64Path = @"C:\Windows\SysWOW64";
        private readonly string _x64Com = "zkemkeeper.dll";

        private readonly List<string> _x64dlls = new List<string>
        {
            "commpro.dll",
            "comms.dll",
            "plcommpro.dll",
            "plcomms.dll",
            "plrscagent.dll",
            "plrscomm.dll",
            "pltcpcomm.dll",
            "plusbcomm.dll",
            "rscagent.dll",
            "rscomm.dll",
            "tcpcomm.dll",
            "usbcomm.dll",
            "usbstd.dll",
            "zkemkeeper.dll",
            "zkemsdk.dll"
        };

        public ComProcessor()
        {
        }

        /// <summary>
        /// True only when all four ProgIDs resolve. The lookups run in sequence and the first
        /// unregistered one returns false, so the Info lines in the log show how far the chain got
        /// before it stopped.
        /// </summary>
        public bool IsComObjectsExist
        {
            get
            {
                Type type;
                // GetTypeFromProgID returns null, rather than throwing, for an unregistered
                // ProgID, and the null checks below rely on that.
                try { type = Type.GetTypeFromProgID("zkemkeeper.ZKEM"); }
                // a runtime without COM activation (not Windows) has none of them registered
                catch (NotImplementedException) { return false; }
                if (type == null)
                {
                    return false;
                }
                else
                {
                    PluginContext.Log.Info("zkemkeeper.ZKEM exist!");
                    // The versioned ProgID is looked up separately from the plain one above, and
                    // both must be registered.
                    type = Type.GetTypeFromProgID("zkemkeeper.ZKEM.1"); 
                    if (type == null)
                    {
                        return false;
                    }
                    else
                    {
                        PluginContext.Log.Info("zkemkeeper.ZKEM.1 exist!");
                        type = Type.GetTypeFromProgID("ZKFPEngXControl.ZKFPEngX"); 
                        if (type == null)
                        {
                            return false;
                        }
                        else
                        {
                            PluginContext.Log.Info("ZKFPEngXControl.ZKFPEngX exist!");
                            type = Type.GetTypeFromProgID("zkonline.AFXOnlineMain"); 
                            if (type == null)
                            { 
                                return false;
                            }
                            else
                            {
                                PluginContext.Log.Info("zkonline.AFXOnlineMain exist!");
                                return true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only if all 21 listed files exist. The &amp;&amp; chain stops at the first
        /// missing file, so a false result does not say which file was absent. The paths are
        /// absolute, so files installed on another drive or in another folder count as missing.
        /// File.Exists also answers false when a path cannot be checked, for example without read
        /// permission.
        /// </summary>
        public bool IsZKObjects()
        {
            if ((File.Exists(@"C:\Windows\System32\libcorrect.dll"))
            && (File.Exists(@"C:\Windows\System32\libsilkid.dll"))
            && (File.Exists(@"C:\Windows\System32\libzkfp.dll"))
            && (File.Exists(@"C:\Windows\System32\libzkfpcsharp.dll"))
            && (File.Exists(@"C:\Windows\System32\ZKFPCap.dll"))
            && (File.Exists(@"C:\Windows\System32\fppswsk.dll"))
            && (File.Exists(@"C:\Windows\System32\zkfinger10.dll"))
            && (File.Exists(@"C:\Windows\System32\fpslib.dll"))
            && (File.Exists(@"C:\Windows\System32\zkfpslibLow.dll"))
            && (File.Exists(@"C:\Windows\System32\ZKFPSensors\libsilkidcap.dll"))
            && (File.Exists(@"C:\Windows\System32\ZKFPSensors\libzklibcap.dll"))
            && (File.Exists(@"C:\Program Files (x86)\FPSensor\Biokey\ZKFPSensors\libsilkidcap.dll"))
            && (File.Exists(@"C:\Program Files (x86)\FPSensor\Biokey\ZKFPSensors\libzklibcap.dll"))
            && (File.Exists(@"C:\Program Files (x86)\FPSensor\Biokey\biokey.ocx"))
            && (File.Exists(@"C:\Program Files (x86)\FPSensor\Biokey\libcorrect.dll"))
            && (File.Exists(@"C:\Program Files (x86)\FPSensor\Biokey\libsilkid.dll"))
            && (File.Exists(@"C:\Program Files (x86)\FPSensor\Biokey\mi.dll"))
            && (File.Exists(@"C:\Program Files (x86)\FPSensor\Biokey\USB.dll"))
            && (File.Exists(@"C:\Program Files (x86)\FPSensor\Biokey\usb_dll.dll"))
            && (File.Exists(@"C:\Program Files (x86)\FPSensor\Biokey\wd_utils.dll"))
            && (File.Exists(@"C:\Program Files (x86)\FPSensor\Biokey\ZKFPCap.dll")))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Each method opens HKEY_CLASSES_ROOT in the registry view matching the process bitness. It
    /// reports only whether one key exists and reads no values under it.
    /// </summary>
    class Dll
    {
        /// <summary>
        /// Looks first under Wow6432Node\CLSID, which holds 32-bit COM class registrations on
        /// 64-bit Windows, and falls back to the plain CLSID branch, so a class registered in
        /// either place counts as present.
        /// </summary>
        public bool СheckZKOnline()
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default))
            {
                string keyPath = "{A318A9AC-E75F-424C-9364-6B40A848FC6B}";

                using (RegistryKey subKey = baseKey.OpenSubKey($"Wow6432Node\\CLSID\\{keyPath}") ??
                                            baseKey.OpenSubKey($"CLSID\\{keyPath}"))
                {
                    if (subKey != null)
                    {
                        subKey.Dispose();
                        return true;
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Unlike the CLSID checks, this looks only under TypeLib, with no Wow6432Node fallback, so
        /// it detects a registered type library rather than a class.
        /// </summary>
        public bool СheckZKOnline_ocx()
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default))
            {
                string keyPath = "{02060A64-B3DC-43C3-A85B-5F5BABAB57BC}";

                using (RegistryKey subKey = baseKey.OpenSubKey($"TypeLib\\{keyPath}"))
                {
                    if (subKey != null)
                    {
                        subKey.Dispose();
                        return true;
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Same single-branch TypeLib probe as СheckZKOnline_ocx, with a different GUID.
        /// </summary>
        public bool СheckZKOnline_key()
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default))
            {
                string keyPath = "{D95CB779-00CB-4B49-97B9-9F0B61CAB3C1}";

                using (RegistryKey subKey = baseKey.OpenSubKey($"TypeLib\\{keyPath}"))
                {
                    if (subKey != null)
                    {
                        subKey.Dispose();
                        return true;
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Same two-branch CLSID lookup as СheckZKOnline, with a different GUID; false only when
        /// neither branch has the key.
        /// </summary>
        public bool СheckZKFPEngX_Control()
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default))
            {
                string keyPath = "{CA69969C-2F27-41D3-954D-A48B941C3BA7}";

                using (RegistryKey subKey = baseKey.OpenSubKey($"Wow6432Node\\CLSID\\{keyPath}") ??
                                            baseKey.OpenSubKey($"CLSID\\{keyPath}"))
                {
                    if (subKey != null)
                    {
                        subKey.Dispose();
                        return true;
                    }

                    return false;
                }
            }
        }
    }
}
