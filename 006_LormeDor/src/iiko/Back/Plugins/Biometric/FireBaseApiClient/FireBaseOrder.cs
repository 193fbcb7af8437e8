/*
 * Holds one order read from the remote store. OrdersTabPage joins it to report orders by Id and
 * shows its other fields in the grid. Json.NET fills it through this single constructor, matching
 * parameter names to JSON keys.
 */
using System;

namespace LormeDor.iiko.Back.Plugins.Biometric.FireBaseApiClient
{
    public class FireBaseOrder
    {

        public Guid Id { get; set; }


        /// <summary>
        /// Kept as text; FireBaseClient parses it when filtering by date.
        /// </summary>
        public string Date { get; set; }

        public string AuthorizedName { get; set; }

        public string GroupName { get; set; }

        
        public AuthorizeType AuthorizeType { get; set; }
        
        public int Number { get; set; }
        
        public FireBaseOrder(Guid id, string date, string authorizedName, string groupName, AuthorizeType authorizeType, int number)
        {
            Id = id;
            Date = date;
            AuthorizedName = authorizedName;
            GroupName = groupName;
            this.AuthorizeType = authorizeType;
            Number = number;
        }
    }
}
