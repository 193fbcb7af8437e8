/*
 * Extension check that a deserialized API response exists and reports status code 200.
 */
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty
{
    public static class ResponseValidationHelper
    {
        private const int SuccessfulStatusCode = 200;

        public static bool IsValid(this BaseApiResponse response)
        {
            // Null, or any other code, including other 2xx codes, counts as invalid.
            return response != null && response.StatusCode == SuccessfulStatusCode;
        }
    }
}
