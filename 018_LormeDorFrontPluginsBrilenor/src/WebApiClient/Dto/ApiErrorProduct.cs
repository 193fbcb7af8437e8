/*
 * One product error in a server reply: a product code and a message, both nullable.
 */
namespace LormeDor.Front.Plugins.Brilenor.WebApiClient.Dto
{
    public class ApiErrorProduct
    {
        public string? Code { get; set; }
        public string? Message { get; set; }
    }
}
