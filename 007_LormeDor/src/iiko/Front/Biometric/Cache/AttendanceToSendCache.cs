using System;
using System.IO;
using LormeDor.Common.Cache;
using LormeDor.Biometric.External.ExternalModels;
using Resto.Front.Api;

namespace LormeDor.iiko.Front.Biometric.Cache
{
    /// <summary>
    /// Holds the unsent shifts that CheckCache resends. Each entry pairs the shift with a flag:
    /// true for close, false for create.
    /// </summary>
    public class AttendanceToSendCache : IDisposable
    {
        private static object _locker = new object();
        private static readonly AttendanceToSendCache _instance = new AttendanceToSendCache();
        
        private const string fileName = "tosendcache.json";
        private readonly string _cacheFilePath;
        public static AttendanceToSendCache Instance
        {
            get
            {
                return _instance;
            }
        }
        public SerializablePool<Tuple<IikoAttendance, bool>> Cache { get; set; }

        private AttendanceToSendCache()
        {
            _cacheFilePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), fileName);
            Cache = new SerializablePool<Tuple<IikoAttendance, bool>>(_cacheFilePath);
        }

        public void Dispose()
        {
            Cache.Dispose();
        }
    }
}
