/*
 * Purchase payload: shop and client ids as strings, the payment type, total price, points, an
 * optional order flag and the product lines.
 */
namespace LormeDor.Front.Plugins.Brilenor.WebApiClient.Dto;

public class ApiPurchase
{
    public string ShopGUID { get; set; }

    public string ClientGUID { get; set; }

    public ApiPaymentType TypePayment { get; set; }

    public decimal Price { get; set; }

    public int Points { get; set; }

    public int? OrderFlag { get; set; }

    public ApiProduct[] Products { get; set; }
}
