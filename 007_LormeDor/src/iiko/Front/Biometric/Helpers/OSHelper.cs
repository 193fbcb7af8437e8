using System;
using System.Runtime.InteropServices;
using Resto.Front.Api;

namespace LormeDor.iiko.Front.Biometric.Helpers
{
    /// <summary>
    /// Bitness checks for the running process and for executables.
    /// </summary>
    public class OSHelper
    {
        [DllImport("kernel32.dll")]
        public static extern bool GetBinaryType(string lpApplicationName, out BinaryType lpBinaryType);
        /// <summary>
        /// Only the two GetBinaryType codes the code tests are listed.
        /// </summary>
        public enum BinaryType : uint
        {
            SCS_32BIT_BINARY = 0, 
            SCS_64BIT_BINARY = 6  
        }
        public enum OSType
        {
            x64,
            x32
        }
        /// <summary>
        /// PROCESSOR_ARCHITEW6432 is set only for a 32-bit process on 64-bit Windows, so x64 means
        /// exactly that case. A 64-bit process reports x32.
        /// </summary>
        public static OSType? Check()
        {
            try
            {
                var osType = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"));
                if (osType==true)
                {
                    return OSType.x64;
                }
                return OSType.x32;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                return null;
            }
        }

        /// <summary>
        /// True only for a 32-bit Windows executable. False for 64-bit, for other types, or when
        /// GetBinaryType fails, for example on a missing file.
        /// </summary>
        public static bool ExeType(string ExeFilePath)
        {
            BinaryType type;
            bool res = GetBinaryType(ExeFilePath, out type);

            if (!res)
                return false;

            switch (type)
            {
                //32-битное приложение
                case BinaryType.SCS_32BIT_BINARY:
                    return true;
                //64-битное приложение
                case BinaryType.SCS_64BIT_BINARY:
                    return false;
            }
            return false;
        }
    }
}
