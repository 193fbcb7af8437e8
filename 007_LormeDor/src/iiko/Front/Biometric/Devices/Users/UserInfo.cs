/*
 * Holds one device user record in string form, built either from a comma-split device row or from
 * an employee. The record can be written back as a tab-separated key=value line for one controller
 * model.
 */
using LormeDor.iiko.Front.Biometric.Cache;
using LormeDor.Biometric.ApiClient.NewDTOs;

namespace LormeDor.iiko.Front.Biometric.Devices.Users
{
    public class UserInfo
    {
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
        /// Which index maps to which field depends on the model. Ministar2 needs at least 10 fields
        /// and SF100 at least 12. Any other model leaves every property null.
        /// </summary>
        public UserInfo(string[] rawData, ControllerModelEnum type)
        {
            switch (type)
            {
                case ControllerModelEnum.Ministar2:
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

                    break;
                case ControllerModelEnum.SF100:
                    UID = rawData[0];
                    Pin = rawData[2];
                    Password = rawData[1];
                    // For SF100, CardNumber is copied from Pin. Privilege is assigned twice, so
                    // the value from index 8 is the one kept and then copied into SuperAuthorize.
                    CardNumber = Pin;
                    Privilege = rawData[4];
                    Group = rawData[6];
                    StartTime = rawData[11];
                    EndTime = rawData[7];
                    Privilege = rawData[8];
                    SuperAuthorize = Privilege;
                    break;
            }
        }

        /// <summary>
        /// UID, CardNumber and Password all take the employee Id, while Pin comes from the
        /// employee's Card. Privilege and SuperAuthorize are fixed at "0".
        /// </summary>
        public UserInfo(EmployeeModelExtended employee)
        {
            UID = employee.Id.ToString();
            CardNumber = UID;
            Password = UID;
            Pin = employee.Card.ToString();
            Privilege = "0";
            SuperAuthorize = "0";
        }

        /// <summary>
        /// Returns an empty string for any model other than the two handled. The SF100 line writes
        /// UID into the Name field.
        /// </summary>
        public string ToString(ControllerModelEnum type)
        {
            switch (type)
            {
                case ControllerModelEnum.Ministar2:
                    return
                        $"UID={UID}\tCardNo={CardNumber}\tPin={Pin}\tPassword={Password}\tGroup={Group}\tStartTime={StartTime}\tEndTime={EndTime}\tName={Name}\tPrivilege={Privilege}\tSuperAuthorize={SuperAuthorize}\r\n";
                case ControllerModelEnum.SF100:
                    return
                      $"Pin={Pin}\tName={UID}\tPassword={Password}\tCardNo={CardNumber}\tPri={Privilege}\tGroup={Group}\tStartDatetime={StartTime}\tEndDatetime={EndTime}\tSuperAuthorize={SuperAuthorize}\r\n";
                    
            }

            return "";
        }

        public string ToAccessDoor()
        {
            // Grants this Pin access with timezone 1 and door 1, which are fixed in the string.
            return $"Pin={Pin}\tAuthorizeTimezoneId=1\tAuthorizeDoorId=1";
        }
    }
}
