/*
 * Reports the version parts of this assembly, together with session state and working mode.
 */
using System;
using System.Reflection;
using LormeDor.SST.Plugins.Back.Enums;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.JsonRPC.DTO {
    public class AuthResponse {
        public int Major => Version.Major;
        public int Minor => Version.Minor;
        public int Patch => Version.Build;
        public int Revision => Version.MinorRevision;
        private Version Version { get; } = Assembly.GetExecutingAssembly().GetName().Version;
        public bool SessionState { get; set; }
        public WorkingState WorkingMode { get; set; }
    }
}
