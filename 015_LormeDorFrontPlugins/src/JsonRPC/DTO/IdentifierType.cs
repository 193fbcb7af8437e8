/*
 * Two kinds of guest identifier, with fixed values 1 and 2.
 */
namespace LormeDor.Front.Plugins.JsonRPC.DTO {
    public enum IdentifierType {
        Card = 1,
        Phone = 2
    }
}
