/*
 * Serialized by IIkoClient.SendAttendance with XmlSerializer, so the class and property names
 * become the XML element names.
 */
using System;
using System.Xml.Serialization;

namespace LormeDor.iiko.Front.Biometric.Cache
{
    [Serializable]
    public class attendance
    {
        public string employeeId { get; set; }
        public string dateFrom { get; set; }
        public string dateTo { get; set; }
        public string departmentId { get; set; }
    }
}
