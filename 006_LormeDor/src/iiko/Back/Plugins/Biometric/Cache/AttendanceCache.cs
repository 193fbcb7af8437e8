/*
 * Holds one shared cache of attendance records, each paired with a boolean, reached through the
 * static Instance property. Dispose hands disposal on to that cache.
 */
using System;
using System.Runtime.Serialization.Json;

using LormeDor.Common.Cache;

using LormeDor.iiko.Back.Plugins.Biometric.Utility;

using Newtonsoft.Json;
using LormeDor.Biometric.External.ExternalModels;

namespace LormeDor.iiko.Back.Plugins.Biometric.Cache
{
    public class AttendanceCache
    {
        private static readonly AttendanceCache _instance = new AttendanceCache();

        private readonly object _cacheFileLock;
        private const string fileName = "attendancecache.json";
        private string _cacheFilePath;
        public static AttendanceCache Instance
        {
            get
            {
                return _instance;
            }
        }

        public SerializableCache<Tuple<IikoAttendance, bool>> Cache { get; set; }
        /// <summary>
        /// An explicit static constructor, even an empty one, stops the type from being marked
        /// beforefieldinit. So _instance is built on first use of the type, not at an earlier point
        /// the runtime chooses.
        /// </summary>
        static AttendanceCache()
        {
            
        }

        public void Dispose()
        {
            this.Cache.Dispose();
        }
    }
}
