// Stand-in for the Gmoji coupon API the plugin 014 calls (not the real service), at its ApiAddress
// (http://127.0.0.1:<port>/api/), every request with the header X-Api-Key (else 401). Coupons (code, product, price,
// PIN, state) are kept in memory: GET jipons?code= finds them by the full code or by its last four digits;
// POST jipons/<id>/spend {pin} spends an active coupon once, with the right PIN. Errors answer {"error": text}
// with 403 (wrong PIN), 404 (no coupon) or 409 (already spent).
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Servers.Biometric;

namespace Servers.Gmoji
{
    public class GmojiServer : HttpStandIn
    {
        private readonly object _lock = new object();

        public override string Name => "gmoji";

        public List<Coupon> Coupons { get; } = new List<Coupon>
        {
            new Coupon { Id = 1, Code = "4650001112223331", Product = new Product { Name = "Капучино", Price = 150m }, Pin = "1234", State = "active" },
            new Coupon { Id = 2, Code = "4650001112224441", Product = new Product { Name = "Пицца Маргарита", Price = 500m }, Pin = "2345", State = "active" },
            new Coupon { Id = 3, Code = "4650001112225551", Product = new Product { Name = "Десерт", Price = 300m }, Pin = "3456", State = "spent" },
            new Coupon { Id = 4, Code = "4650009998883331", Product = new Product { Name = "Чай", Price = 100m }, Pin = "4567", State = "active" }
        };

        public class Product
        {
            public string Name { get; set; }
            public decimal Price { get; set; }
        }

        public class Coupon
        {
            public long Id { get; set; }
            public string Code { get; set; }
            public Product Product { get; set; }
            [JsonIgnore] public string Pin { get; set; }
            public string State { get; set; }
        }

        protected override (int, string, string) Answer(HttpListenerRequest request, string body)
        {
            if (string.IsNullOrEmpty(request.Headers["X-Api-Key"]))
                return Error(401, "no api key");
            var path = request.Url.AbsolutePath.TrimEnd('/').Split('/');
            lock (_lock)
            {
                if (request.HttpMethod == "GET" && path.Length == 3 && path[2] == "jipons")
                {
                    var code = request.QueryString["code"] ?? "";
                    var found = Coupons.Where(c => code.Length == 4 ? c.Code.EndsWith(code) : c.Code == code).ToList();
                    return (200, "application/json", JsonConvert.SerializeObject(found));
                }
                if (request.HttpMethod == "POST" && path.Length == 5 && path[2] == "jipons" && path[4] == "spend")
                {
                    var coupon = Coupons.FirstOrDefault(c => c.Id.ToString() == path[3]);
                    if (coupon == null)
                        return Error(404, "no coupon " + path[3]);
                    if (coupon.State != "active")
                        return Error(409, $"coupon {coupon.Code} is already spent");
                    if ((string)JObject.Parse(body)["pin"] != coupon.Pin)
                        return Error(403, $"wrong pin for coupon {coupon.Code}");
                    coupon.State = "spent";
                    return (200, "application/json", JsonConvert.SerializeObject(coupon));
                }
                return Error(404, "no route " + request.HttpMethod + " " + request.Url.AbsolutePath);
            }
        }

        private static (int, string, string) Error(int status, string message) =>
            (status, "application/json", new JObject { ["error"] = message }.ToString(Formatting.None));
    }
}
