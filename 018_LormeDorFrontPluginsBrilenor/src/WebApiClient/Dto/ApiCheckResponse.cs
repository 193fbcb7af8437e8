/*
 * Server check reply; Result and ErrorMessage keep these defaults when a reply omits them, and
 * ErrorProducts lists per-product errors.
 */
using System.Collections.Generic;

namespace LormeDor.Front.Plugins.Brilenor.WebApiClient.Dto;

public class ApiCheckResponse
{
    public int Result { get; set; } = 1;

    public string ErrorMessage { get; set; } = "Ошибка запроса к серверу(обратитесь в службу поддержки)";

    public List<ApiErrorProduct> ErrorProducts { get; set; }
}
