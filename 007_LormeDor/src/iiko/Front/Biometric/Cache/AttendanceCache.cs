using System;
using System.IO;
using LormeDor.Common.Cache;
using LormeDor.Biometric.External.ExternalModels;
using Resto.Front.Api;

namespace LormeDor.iiko.Front.Biometric.Cache
{
    /// <summary>
    /// The open attendances by user id (the flag: opened on the server, so it is closed with an update). Kept in the
    /// plugin's data folder.
    /// </summary>
    public class AttendanceCache : IDisposable
    {
        private static readonly AttendanceCache _instance = new AttendanceCache();

        private const string fileName = "attendancecache.json";
        private readonly string _cacheFilePath;
        public static AttendanceCache Instance
        {
            get
            {
                return _instance;
            }
        }

        public SerializableCache<Tuple<IikoAttendance, bool>> Cache { get; set; }
        static AttendanceCache()
        {
            
        }

        private AttendanceCache()
        {
            _cacheFilePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), fileName);
            Cache = new SerializableCache<Tuple<IikoAttendance, bool>>(_cacheFilePath);
        }

        public void Dispose()
        {
            this.Cache.Dispose();
        }
    }
}
