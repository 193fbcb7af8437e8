/*
 * Holds one fingerprint string with an int number and employee Guid; the class is internal to its
 * assembly.
 */
using System;

namespace LormeDor.Biometric.ApiClient.Models
{
    class FingerprintModelGet
    {
		public Guid employeeId;
		public string fingerprint;
		public int number;
	}
}
