/*
 * Holds one terminal user record as ten string fields, filled by position from a downloaded row.
 * It formats the record back into the tab-separated key=value strings that are written to the user
 * and userauthorize tables.
 */
namespace FingerApiSelfHost.TF1600
{
    class UserInfo
    {
        private string _uid;
        private string _cardNumber;
        private string _pin;
        private string _password;
        private string _group;
        private string _startTime;
        private string _endTime;
        private string _name;
        private string _privelege;
        private string _superAuthorize;

        public string UID
        {
            get { return _uid; }
            set { _uid = value; }
        }
        public string CardNumber
        {
            get { return _cardNumber; }
            set { _cardNumber = value; }
        }
        public string Pin
        {
            get { return _pin; }
            set { _pin = value; }
        }
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        public string Group
        {
            get { return _group; }
            set { _group = value; }
        }
        public string StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }
        public string EndTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Privilege
        {
            get { return _privelege; }
            set { _privelege = value; }
        }
        public string SuperAuthorize
        {
            get { return _superAuthorize; }
            set { _superAuthorize = value; }
        }
        //ToString user info
        public override string ToString()
        {
            // Produces one row ending in \r\n, for example "UID=1\tCardNo=555\tPin=12\t…";
            // string.Format prints null fields as empty values.
            return string.Format("UID={0}\tCardNo={1}\tPin={2}\tPassword={3}\tGroup={4}\tStartTime={5}\tEndTime={6}\tName={7}\tPrivilege={8}\tSuperAuthorize={9}\r\n",
                UID, CardNumber, Pin, Password, Group, StartTime, EndTime, Name, Privilege, SuperAuthorize);
        }

        //SetString for access
        public string ToAccessDoor()
        {
            // The separators inside this verbatim literal are tab characters, matching the
            // \t-separated rows built elsewhere; only Pin varies, and the door and time zone are
            // always 1.
            return string.Format(@"Pin={0}	AuthorizeTimezoneId=1	AuthorizeDoorId=1",
                Pin);
        }
    }
}
