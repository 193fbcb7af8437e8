/*
 * Pairs a ConflictReason with a string value, both as settable properties.
 */
namespace LormeDor.Biometric.ApiClient.Models
{
    public class ConflictModel
    {
        public ConflictReason reason { get; set; }
        public string value { get; set; }
    }
}
