/*
 * Exposes one process-wide pool of attendance records paired with a boolean, reached through
 * Instance. IikoApiClient.CheckCache walks the pool's List, resends each entry, and removes those
 * that succeed. In that loop, true means the entry is sent as a close and false means it is sent
 * as a create.
 */
using LormeDor.Common.Cache;
using LormeDor.Biometric.External.ExternalModels;
using LormeDor.iiko.Back.Plugins.Biometric.Utility;
using NLog;
using System;
using System.Runtime.Serialization.Json;

namespace LormeDor.iiko.Back.Plugins.Biometric.Cache
{
    public class AttendanceToSendCache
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
    }
}
