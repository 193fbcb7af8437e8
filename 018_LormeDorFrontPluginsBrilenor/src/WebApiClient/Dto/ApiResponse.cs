/*
 * Generic server reply whose Result and ErrorMessage keep these defaults when a reply omits them.
 */
namespace LormeDor.Front.Plugins.Brilenor.WebApiClient.Dto
{
    public class ApiResponse
    {
        public int Result { get; set; } = 1;
        public string ErrorMessage { get; set; } = "Ошибка запроса к серверу(обратитесь в службу поддержки)";
    }
}
