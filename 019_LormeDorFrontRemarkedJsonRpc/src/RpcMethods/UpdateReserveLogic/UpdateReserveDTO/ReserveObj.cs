/*
 * JSON shape of a reservation sent for creation or update, including guest, tables, dishes and
 * deposits. The typed constructors take DateTime values and store them as strings in one fixed
 * pattern with a time zone offset, so the JSON carries text that has already been formatted. The
 * two typed constructors differ only in whether dishes and deposits are set. The parameterless
 * constructor leaves every property at its default.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods.UpdateReserveLogic.UpdateReserveDTO
{
    public class ReserveObj
    {
        /// <summary>
        /// A null ReserveId serializes as "guid": null.
        /// </summary>
        [JsonProperty("guid")]
        public Guid? ReserveId { get; set; }
        /// <summary>
        /// Date, RegisterTime, ComingTime and ClosingTime are text; the typed constructors fill
        /// them in the "yyyy-MM-ddTHH:mm:sszzzz" pattern, with a literal T between date and time
        /// and the offset at the end.
        /// </summary>
        [JsonProperty("date")]
        public string Date { get; set; }
        [JsonProperty("registerTime")]
        public string RegisterTime { get; set; }
        [JsonProperty("comingTime")]
        public string ComingTime { get; set; }
        [JsonProperty("closingTime")]
        public string ClosingTime { get; set; }
        [JsonProperty("guest")]
        public Guest Guest { get; set; }
        /// <summary>
        /// Duration and GuestCount are ints, so both are always written, as 0 when not set.
        /// </summary>
        [JsonProperty("duration")]
        public int Duration { get; set; }
        [JsonProperty("number")]
        public string Number { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("guestCount")]
        public int GuestCount { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("comment")]
        public string Comment { get; set; }
        [JsonProperty("tablesGUIDs")]
        public List<string> TablesIds { get; set; }
        /// <summary>
        /// IsRemind and IsBanquet are nullable, and when unset they are written as null.
        /// </summary>
        [JsonProperty("isRemind")]
        public bool? IsRemind { get; set; }
        [JsonProperty("cancelReason")]
        public string CancelReason { get; set; }
        /// <summary>
        /// Dishes and Deposits stay null unless the second constructor is used or they are set
        /// directly.
        /// </summary>
        [JsonProperty("dishes")]
        public List<Dish> Dishes { get; set; }
        [JsonProperty("deposits")]
        public List<Deposits> Deposits { get; set; }
        [JsonProperty("isBanquet")]
        public bool? IsBanquet { get; set; }

        public ReserveObj()
        {
            // Default constructor is needed for a correct deserialization 
            // from JSON on the server side	
        }

        /// <summary>
        /// The argument order differs from the property order: number comes fourth, before the
        /// times. Date and registerTime are always formatted; a missing comingTime or closingTime
        /// becomes null, and Dishes and Deposits are not set.
        /// </summary>
        public ReserveObj(Guid? guid, DateTime date, DateTime registerTime, string number, DateTime? comingTime, DateTime? closingTime,
            Guest guest, int duration, string type, int guestCount, string status, string comment, List<string> tablesGUIDs, bool? isRemind, string cancelReason, bool? isBanquet)
        {
            ReserveId = guid;
            Date = date.ToString("yyyy-MM-ddTHH:mm:sszzzz");
            RegisterTime = registerTime.ToString("yyyy-MM-ddTHH:mm:sszzzz");
            // Only a value that is present is formatted, so an absent coming or closing time is
            // sent as JSON null rather than as a default date.
            ComingTime = comingTime.HasValue ? comingTime.Value.ToString("yyyy-MM-ddTHH:mm:sszzzz") : null;
            ClosingTime = closingTime.HasValue ? closingTime.Value.ToString("yyyy-MM-ddTHH:mm:sszzzz") : null;
            Guest = guest;
            Duration = duration;
            Number = number;
            Type = type;
            GuestCount = guestCount;
            Status = status;
            Comment = comment;
            TablesIds = tablesGUIDs;
            IsRemind = isRemind;
            CancelReason = cancelReason;
            IsBanquet = isBanquet;
        }
        /// <summary>
        /// Same as the constructor above, but it also sets dishes and deposits, and isBanquet moves
        /// to the end, after them; any change to the date pattern must be made in both
        /// constructors.
        /// </summary>
        public ReserveObj(Guid? guid, DateTime date, DateTime registerTime, string number, DateTime? comingTime, DateTime? closingTime,
            Guest guest, int duration, string type, int guestCount, string status, string comment, List<string> tablesGUIDs, bool? isRemind, string cancelReason, List<Dish> dishes, List<Deposits> deposits, bool? isBanquet)
        {
            ReserveId = guid;
            Date = date.ToString("yyyy-MM-ddTHH:mm:sszzzz");
            RegisterTime = registerTime.ToString("yyyy-MM-ddTHH:mm:sszzzz");
            ComingTime = comingTime.HasValue ? comingTime.Value.ToString("yyyy-MM-ddTHH:mm:sszzzz") : null;
            ClosingTime = closingTime.HasValue ? closingTime.Value.ToString("yyyy-MM-ddTHH:mm:sszzzz") : null;
            Guest = guest;
            Duration = duration;
            Number = number;
            Type = type;
            GuestCount = guestCount;
            Status = status;
            Comment = comment;
            TablesIds = tablesGUIDs;
            IsRemind = isRemind;
            CancelReason = cancelReason;
            Dishes = dishes;
            Deposits = deposits;
            IsBanquet = isBanquet;
        }
    }
}
