/*
 * Describes a device by type, department Guid, IP, port, int id and password, with DeviceType
 * naming two kinds.
 */
using System;

namespace LormeDor.Biometric.ApiClient.Models
{
    public class DeviceModel
    {
		public DeviceType type;
		public Guid departmentId;
		public string ip { get; set; }
		public int port { get; set; }
		public int id;
		public string password { get; set; }
	}

	/// <summary>
	/// Members start at 1, so an unset DeviceType field holds 0, which matches neither F16 nor
	/// SF100.
	/// </summary>
	public enum DeviceType
	{
		F16 = 1,
		SF100 = 2
	}
}
