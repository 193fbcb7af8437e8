/*
 * Order record sent to Firebase and stored in the cache file; the constructor keeps only the date
 * part, formatted with the current culture's short date pattern.
 */
using Newtonsoft.Json;
using System;

namespace LormeDor.iiko.Front.Biometric.FirebaseApiClient
{
    public class FireBaseOrder
    {
        public Guid Id { get; set; }
        public string Date { get; set; }
        public string AuthorizedName { get; set; }
        public string GroupName { get; set; }
        public AuthorizeType AuthorizeType { get; set; }
        public int Number { get; set; }

        public FireBaseOrder(Guid id, DateTime date, string authorizedName, string groupName, AuthorizeType authorizeType, int number)
        {
            Id = id;
            Date = date.ToShortDateString();
            AuthorizedName = authorizedName;
            GroupName = groupName;
            AuthorizeType = authorizeType;
            Number = number;
        }
    }

    /// <summary>
    /// With default settings Json.NET writes these as their numbers, 0 to 2.
    /// </summary>
    public enum AuthorizeType
    {
        Pin = 0,
        Card = 1,
        Finger = 2
    }
}
