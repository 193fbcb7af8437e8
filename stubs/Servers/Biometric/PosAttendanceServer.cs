// Stand-in for the POS server's REST API as the biometric plugins use it (not the real service): login and logout with
// a session key, the employee and department lists, and employee attendances (create, update, list by employee, delete
// by id) in XML, kept in memory. A new attendance that overlaps one of the employee's attendances is refused with 409.
// Started from Servers.exe it loads pos-seed.json (login, password, employees, departments).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Servers.Biometric
{
    public class PosAttendanceServer : TcpStandIn
    {
        private readonly HashSet<string> _keys = new HashSet<string>();

        public override string Name => "posattendance";
        public string Login { get; set; } = "admin";
        public string Password { get; set; } = "";
        /// <summary>Employees: id, name, preferredDepartmentCode.</summary>
        public List<(string Id, string Name, string PreferredDepartmentCode)> Employees { get; } = new List<(string, string, string)>();
        /// <summary>Departments: id, code, name.</summary>
        public List<(string Id, string Code, string Name)> Departments { get; } = new List<(string, string, string)>();
        public List<Attendance> Attendances { get; } = new List<Attendance>();
        /// <summary>Every request as "METHOD path", in order.</summary>
        public System.Collections.Concurrent.ConcurrentQueue<string> Requests { get; } = new System.Collections.Concurrent.ConcurrentQueue<string>();

        public class Attendance
        {
            public string Id, EmployeeId, DepartmentId, Comment;
            public DateTime DateFrom, DateTo;
        }

        public override void Start(int port)
        {
            if (Assembly.GetEntryAssembly()?.GetName().Name == "Servers")
                Seed(JObject.Parse(File.ReadAllText(AcsServer.SeedFile("pos-seed.json"))));
            base.Start(port);
        }

        /// <summary>Login, password, employees and departments from the JSON.</summary>
        public void Seed(JObject seed)
        {
            Login = (string)seed["login"];
            Password = (string)seed["password"];
            foreach (var e in seed["employees"]) Employees.Add(((string)e["id"], (string)e["name"], (string)e["preferredDepartmentCode"]));
            foreach (var d in seed["departments"]) Departments.Add(((string)d["id"], (string)d["code"], (string)d["name"]));
        }

        protected override (int, string, string) Answer(StandInRequest request)
        {
            var path = request.Path;
            var body = request.Body;
            var query = request.QueryString;
            Requests.Enqueue(request.HttpMethod + " " + path);
            lock (_keys)
            {
                if (path == "resto/api/auth")
                {
                    if (query["login"] != Login || query["pass"] != Password)
                        return (401, "text/plain", "Wrong login or password");
                    var key = Guid.NewGuid().ToString();
                    _keys.Add(key);
                    return (200, "text/plain", key);
                }
                if (!_keys.Contains(query["key"] ?? ""))
                    return (401, "text/plain", "Token is expired or invalid");
                if (path == "resto/api/logout")
                {
                    _keys.Remove(query["key"]);
                    return (200, "text/plain", query["key"]);
                }
            }
            lock (Attendances)
            {
                if (path == "resto/api/employees")
                    return Xml(new XElement("employees", Employees.Select(e => new XElement("employee",
                        new XElement("id", e.Id), new XElement("name", e.Name), new XElement("preferredDepartmentCode", e.PreferredDepartmentCode)))));
                if (path == "resto/api/corporation/departments")
                    return Xml(new XElement("corporateItemDtoes", Departments.Select(d => new XElement("corporateItemDto",
                        new XElement("id", d.Id), new XElement("code", d.Code), new XElement("name", d.Name)))));
                if (path == "resto/api/employees/attendance/create" && request.HttpMethod == "POST")
                {
                    var created = Read(body);
                    if (Employees.All(e => e.Id != created.EmployeeId))
                        return (400, "text/plain", "Unknown employee " + created.EmployeeId);
                    var clash = Attendances.FirstOrDefault(a => a.EmployeeId == created.EmployeeId && Overlap(a, created));
                    if (clash != null)
                        return (409, "text/plain", $"Attendance overlaps attendance {clash.Id} from {clash.DateFrom:s} to {clash.DateTo:s}");
                    created.Id = Guid.NewGuid().ToString();
                    Attendances.Add(created);
                    return Xml(ToXml(created));
                }
                if (path == "resto/api/employees/attendance/update" && request.HttpMethod == "POST")
                {
                    var changed = Read(body);
                    var old = Attendances.FirstOrDefault(a => a.Id == changed.Id);
                    if (old == null)
                        return (404, "text/plain", "No attendance " + changed.Id);
                    if (changed.DateTo < changed.DateFrom)
                        return (400, "text/plain", "dateTo is before dateFrom");
                    (old.DateFrom, old.DateTo, old.DepartmentId, old.Comment) = (changed.DateFrom, changed.DateTo, changed.DepartmentId ?? old.DepartmentId, changed.Comment);
                    return Xml(ToXml(old));
                }
                if (path.StartsWith("resto/api/employees/attendance/byEmployee/") && request.HttpMethod == "GET")
                {
                    var employeeId = path.Split('/')[5];
                    var from = DateTime.Parse(query["from"]);
                    var to = DateTime.Parse(query["to"]).AddDays(1);
                    return Xml(new XElement("attendances", Attendances.Where(a => a.EmployeeId == employeeId && a.DateFrom < to && a.DateTo >= from).Select(ToXml)));
                }
                if (path.StartsWith("resto/api/employees/attendance/byId/") && request.HttpMethod == "DELETE")
                    return Attendances.RemoveAll(a => a.Id == path.Split('/')[5]) > 0 ? (200, "text/plain", "") : (404, "text/plain", "No such attendance");
            }
            return (404, "text/plain", "Not found");
        }

        /// <summary>Two attendances overlap when one starts within the other ([from, to), an open one is the point from = to).</summary>
        private static bool Overlap(Attendance a, Attendance b) =>
            a.DateFrom <= b.DateFrom && b.DateFrom < a.DateTo || b.DateFrom <= a.DateFrom && a.DateFrom < b.DateTo;

        private static Attendance Read(string body)
        {
            var x = XElement.Parse(body);
            string Value(string name) => x.Element(name)?.Value;
            return new Attendance
            {
                Id = Value("id"), EmployeeId = Value("employeeId"), DepartmentId = Value("departmentId"), Comment = Value("comment"),
                DateFrom = XmlConvert.ToDateTime(Value("dateFrom"), XmlDateTimeSerializationMode.Local),
                DateTo = XmlConvert.ToDateTime(Value("dateTo"), XmlDateTimeSerializationMode.Local)
            };
        }

        private static XElement ToXml(Attendance a) => new XElement("attendance",
            new XElement("id", a.Id), new XElement("employeeId", a.EmployeeId), new XElement("departmentId", a.DepartmentId),
            new XElement("dateFrom", XmlConvert.ToString(a.DateFrom, XmlDateTimeSerializationMode.Local)),
            new XElement("dateTo", XmlConvert.ToString(a.DateTo, XmlDateTimeSerializationMode.Local)),
            new XElement("comment", a.Comment));

        private static (int, string, string) Xml(XElement x) => (200, "application/xml", x.ToString());
    }
}
