/*
 * Carries an order's customer as an identifier plus a string naming its type.
 */
namespace LormeDor.Front.Plugins.JsonRPC.DTO
{
    public class NewOrderRequestCustomer
    {
        public string Identifier { set; get; }

        public string IdentifierType { set; get; }
    }
}
