/*
 * Represents one row of the device user table, built either from a parsed device line or from an
 * employee record. It serializes back into the tab-separated key=value text that the device write
 * calls take.
 */
using LormeDor.Biometric.ApiClient.Models;

namespace LormeDor.iiko.Front.Biometric.Devices.TF1600
{
    public class UserInfo
    {
        /// <summary>
        /// Fields are read by position, so the array must hold at least ten entries.
        /// </summary>
        public UserInfo(string[] rawData)
        {
            UID = rawData[0];
            CardNumber = rawData[1];
            Pin = rawData[2];
            Password = rawData[3];
            Group = rawData[4];
            StartTime = rawData[5];
            EndTime = rawData[6];
            Name = rawData[7];
            Privilege = rawData[8];
            SuperAuthorize = rawData[9];
        }

        /// <summary>
        /// Card number comes from the employee id and PIN from its pin. Password, Group, StartTime,
        /// EndTime and Name stay null and are written out as empty values.
        /// </summary>
        public UserInfo(EmployeeModel employee)
        {
            UID = "0";
            CardNumber = employee.id.ToString();
            Pin = employee.pin.ToString();
            Privilege = "0";
            SuperAuthorize = "0";
        }

        public string UID { get; set; }

        public string CardNumber { get; set; }

        public string Pin { get; set; }

        public string Password { get; set; }

        public string Group { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public string Name { get; set; }

        public string Privilege { get; set; }

        public string SuperAuthorize { get; set; }

        /// <summary>
        /// Ends with CRLF, and null properties print as empty, so Name gives "Name=" followed by a
        /// tab.
        /// </summary>
        public override string ToString()
        {
            return $"UID={UID}\t" +
                   $"CardNo={CardNumber}\t" +
                   $"Pin={Pin}\t" +
                   $"Password={Password}\t" +
                   $"Group={Group}\t" +
                   $"StartTime={StartTime}\t" +
                   $"EndTime={EndTime}\t" +
                   $"Name={Name}\t" +
                   $"Privilege={Privilege}\t" +
                   $"SuperAuthorize={SuperAuthorize}\r\n";
        }

        /// <summary>
        /// Grants time zone 1 and door 1 to the PIN.
        /// </summary>
        public string ToAccessDoor()
        {
            return $"Pin={Pin}\t" +
                   $"AuthorizeTimezoneId=1\t" +
                   $"AuthorizeDoorId=1";

        }
    }
}
