/*
 * Extends the guest lookup result with a phone number, a card track, and two flags, FailHold and
 * FailOrder, that default to false.
 */
using LormeDor.Front.Plugins.JsonRPC.DTO;
using System.Collections.Concurrent;
using Resto.Front.Api;

namespace LormeDor.Front.Plugins.JsonRPC.Transport.Services.Test {
    public class GuestData : GuestIdentificationResult {
        public string PhoneNumber { get; set; } = null;
        public string CardTrack { get; set; } = null;
        public bool FailHold { get; set; } = false;
        public bool FailOrder { get; set; } = false;
    }
}
