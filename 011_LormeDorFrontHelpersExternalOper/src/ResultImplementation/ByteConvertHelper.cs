/*
 * Generic extension methods that turn any object into UTF-8 JSON bytes and back with
 * Newtonsoft.Json; unlike the RPC Helper, JSON failures propagate unchanged to the caller.
 */
using System.Text;
using Newtonsoft.Json;

namespace LormeDor.Front.Helpers.ExternalOperations.ResultImplementation
{
    public static class ByteConvertHelper
    {
        public static byte[] ConvertToByteArray<T>(this T objectToConvert)
        {
            var jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(objectToConvert);
            return Encoding.UTF8.GetBytes(jsonData);
        }

        public static T ConvertByteArrayToType<T>(this byte[] bytesResponse)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytesResponse));
        }
    }
}
