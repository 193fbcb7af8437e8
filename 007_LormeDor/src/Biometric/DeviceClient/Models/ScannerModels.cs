using System;
using System.Collections.Generic;

namespace LormeDor.Biometric.DeviceClient.Models
{
    // The face scanner's ISAPI JSON bodies, with the fields the plugin reads and writes.

    public class SetAttendanceStatus
    {
        public Attendance Attendance { get; set; }
    }

    public class Attendance
    {
        public bool Enable { get; set; }
        /// <summary>"checkIn" or "checkOut".</summary>
        public string AttendanceStatus { get; set; }
        public string Label { get; set; }
    }

    public class SearchEmp
    {
        public UserInfoSearchCond UserInfoSearchCond { get; set; }
    }

    public class UserInfoSearchCond
    {
        public string SearchID { get; set; }
        /// <summary>
        /// MaxResults and SearchResultPosition page the search. Position is where the page starts
        /// and MaxResults its size.
        /// </summary>
        public int MaxResults { get; set; }
        public int SearchResultPosition { get; set; }
    }

    public class SearchResult
    {
        public UserInfoSearch UserInfoSearch { get; set; }
    }

    public class UserInfoSearch
    {
        /// <summary>
        /// Starts empty, so a body without UserInfo gives an empty list, not null. An explicit JSON
        /// null still replaces it.
        /// </summary>
        public List<UserInfoEmpl> UserInfo { get; set; } = new List<UserInfoEmpl>();
    }

    public class UserInfoEmpl
    {
        public string EmployeeNo { get; set; }
    }

    public class Img
    {
        public int SearchResultPosition { get; set; }
        public int MaxResults { get; set; }
        public string FaceLibType { get; set; }
        public string FDID { get; set; }
        public string FPID { get; set; }
    }

    public class ImgResult
    {
        /// <summary>Null when the scanner has no face for the person.</summary>
        public List<FaceMatch> MatchList { get; set; }
    }

    public class FaceMatch
    {
        public string FaceURL { get; set; }
        public string ModelData { get; set; }
    }

    public class PutFace
    {
        public string FaceLibType { get; set; }
        public string FDID { get; set; }
        public string FPID { get; set; }
    }

    public class EmployeeJson
    {
        public UserInfo UserInfo { get; set; }
    }

    public class UserInfo
    {
        public string EmployeeNo { get; set; }
        public string Name { get; set; }
        public bool LocalUIRight { get; set; }
        public int MaxOpenDoorTime { get; set; }
        /// <summary>
        /// See Valid: its two times use different types.
        /// </summary>
        public Valid Valid { get; set; }
        public string DoorRight { get; set; }
        public RightPlan[] RightPlan { get; set; }
        public string UserType { get; set; }
        public string Gender { get; set; }
        public string UserVerifyMode { get; set; }
    }

    public class Valid
    {
        public bool Enable { get; set; }
        public string BeginTime { get; set; }
        /// <summary>
        /// A DateTime while BeginTime is a string. BeginTime is written exactly as set; EndTime is
        /// written in the serializer's date format.
        /// </summary>
        public DateTime EndTime { get; set; }
        public string TimeType { get; set; }
    }

    public class RightPlan
    {
        public int DoorNo { get; set; }
        public string PlanTemplateNo { get; set; }
    }

    public class PostCard
    {
        public CardInfo CardInfo { get; set; }
    }

    public class CardInfo
    {
        public string CardNo { get; set; }
        public string EmployeeNo { get; set; }
        public string CardType { get; set; }
    }

    /// <summary>The delete condition of the older DeleteEmployee call (nothing calls it).</summary>
    public class DeleteEmp
    {
    }

    public class AcsEventSearch
    {
        public AcsEventCond AcsEventCond { get; set; }
    }

    public class AcsEventCond
    {
        public string SearchID { get; set; }
        public int SearchResultPosition { get; set; }
        public int MaxResults { get; set; }
        /// <summary>Events from this serial number on.</summary>
        public int BeginSerialNo { get; set; }
    }

    public class AcsEventResult
    {
        public AcsEventList AcsEvent { get; set; }
    }

    public class AcsEventList
    {
        /// <summary>
        /// Starts empty for the same reason as UserInfoSearch.UserInfo.
        /// </summary>
        public List<AcsEventInfo> InfoList { get; set; } = new List<AcsEventInfo>();
    }

    public class AcsEventInfo
    {
        /// <summary>
        /// BeginSerialNo of a search refers to this number.
        /// </summary>
        public int SerialNo { get; set; }
        public string EmployeeNoString { get; set; }
        /// <summary>"checkIn" or "checkOut": the button the person pressed.</summary>
        public string AttendanceStatus { get; set; }
        /// <summary>
        /// Kept as the string received; it is never parsed here.
        /// </summary>
        public string Time { get; set; }
    }
}
