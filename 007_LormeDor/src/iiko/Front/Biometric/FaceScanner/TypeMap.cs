/*
 * Turns a face-scanner log record's minor event type into a text label and copies it into the
 * caller's char array. Any exception, such as an array too short for the label, is logged rather
 * than thrown.
 */
using LormeDor.Biometric.External.FaceHelper.CHCNetSDK;
using Resto.Front.Api;
using System;

namespace LormeDor.iiko.Front.Biometric.FaceScanner {
	public class TypeMap {
		public static void EventMinorTypeMap(
				CHCNetSDK.NET_DVR_LOG_V30 stLogInfo,
				char[] csTmp) {
			try {
				string str = null;

				switch (stLogInfo.dwMinorType) {
					case 75:
						str = string.Format("MINOR_FACE_VERIFY_PASS");
						break;
					case 76:
						str = string.Format("MINOR_FACE_VERIFY_FAIL");
						break;
					default:
						// Codes other than 75 and 76 get a hex label, so 77 becomes "Main Event
						// unknown:0x4d".
						str = string.Format("Main Event unknown:0x{0:x}", stLogInfo.dwMinorType);
						break;
				}

				str.CopyTo(0, csTmp, 0, str.Length);
			} catch (Exception ex) {
				PluginContext.Log.Error("ex" + ex.Message);
			}
		}
	}
}
