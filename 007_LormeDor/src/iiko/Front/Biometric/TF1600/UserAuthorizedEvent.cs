/*
 * Parses one comma-separated device event line into the time, card PIN and success flag of an
 * authorization.
 */
using System;

namespace LormeDor.iiko.Front.Biometric.TF1600
{
    public class UserAuthorizedEvent
    {
        DateTime time;

        public DateTime Time
        {
            get { return time; }
            set { time = value; }
        }

        int pin;

        /// <summary>
        /// Authorized user card PIN
        /// </summary>
        public int Pin
        {
            get { return pin; }
            set { pin = value; }
        }

        /// <summary>
        /// Whether user has been successfully authorized
        /// </summary>
        public bool Success
        {
            get { return success; }
            set { success = value; }
        }

        bool success;

        /// <summary>
        /// Field 0 is the time, field 1 the PIN, and success is set only when field 4 is "14". A
        /// PIN field of "0" skips parsing; any parse or index error is swallowed, leaving fields
        /// not yet set at their defaults.
        /// </summary>
        public UserAuthorizedEvent(string eventData)
        {
            try
            {
                var parts = eventData.Split(',');
                if (parts[1] != "0")
                {
                    time = DateTime.Parse(parts[0]);
                    pin = Int32.Parse(parts[1]);
                    success = (parts[4] == "14");
                }
            }
            catch { }
        }

        public override string ToString()
        {
            return $"AUTORIZED: Card - {pin}, Time - {time}";
        }
    }
}
