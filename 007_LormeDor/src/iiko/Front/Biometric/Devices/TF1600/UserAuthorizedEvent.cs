/*
 * Parses one comma-split real-time log line, where field 0 is the time (parsed with
 * DateTime.Parse) and field 4 is the event code. Codes 0 and 14 also read the PIN from field 1 and
 * mark success. Codes 27 and 34 mark failure.
 */
using System;

namespace LormeDor.iiko.Front.Biometric.Devices.TF1600
{
    public class UserAuthorizedEvent
    {

        public DateTime Time { get; set; }

        public bool Success { get; set; }

        /// <summary>
        /// Stays -1 for failed or unrecognized codes.
        /// </summary>
        public int Pin { get; set; } = -1;

        public UserAuthorizedEvent(string[] data)
        {
            if (data[4] == "0" || data[4] == "14")
            {
                Time = DateTime.Parse(data[0]);
                Pin = int.Parse(data[1]);
                Success = true;
            }
            else if (data[4] == "27" || data[4] == "34")
            {
                Time = DateTime.Parse(data[0]);
                Success = false;
            }
        }

        public override string ToString()
        {
            return $"AUTORIZED: Card - {Pin}, Time - {Time}";
        }

    }
}
