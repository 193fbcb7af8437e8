using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LormeDor.Biometric.External.ExternalModels
{
    /// <summary>
    /// A shift (attendance) as the POS server's REST API reads and writes it in XML.
    /// </summary>
    [XmlRoot("attendance")]
    public class IikoAttendance
    {
        [XmlElement("id")]
        public string Id { get; set; }
        [XmlElement("employeeId")]
        public string EmployeeId { get; set; }
        [XmlElement("departmentId")]
        public string DepartmentId { get; set; }
        [XmlElement("dateFrom")]
        public DateTime DateFrom { get; set; }
        [XmlElement("dateTo")]
        public DateTime DateTo { get; set; }
        [XmlElement("comment")]
        public string Comment { get; set; }
    }

    /// <summary>
    /// One item of the employee's shift list (attendance/byEmployee).
    /// </summary>
    public class Attendance
    {
        [XmlElement("id")]
        public Guid Id { get; set; }
        [XmlElement("employeeId")]
        public string EmployeeId { get; set; }
        [XmlElement("departmentId")]
        public string DepartmentId { get; set; }
        [XmlElement("dateFrom")]
        public DateTime DateFrom { get; set; }
        [XmlElement("dateTo")]
        public DateTime DateTo { get; set; }
    }

    /// <summary>
    /// The employee list (resto/api/employees/), bound from the JSON that Json.NET makes of its XML.
    /// </summary>
    public class MainXml
    {
        public Employees Employees { get; set; }
    }

    public class Employees
    {
        public List<IikoEmployee> Employee { get; set; }
    }

    public class IikoEmployee
    {
        public string Id { get; set; }
        public string PreferredDepartmentCode { get; set; }
    }

    /// <summary>
    /// The department list (resto/api/corporation/departments).
    /// </summary>
    [XmlRoot("corporateItemDtoes")]
    public class CorporateItemDtoes
    {
        [XmlElement("corporateItemDto")]
        public List<CorporateItemDto> CorporateItemDto { get; set; }
    }

    public class CorporateItemDto
    {
        [XmlElement("id")]
        public string Id { get; set; }
        [XmlElement("code")]
        public string Code { get; set; }
    }
}
