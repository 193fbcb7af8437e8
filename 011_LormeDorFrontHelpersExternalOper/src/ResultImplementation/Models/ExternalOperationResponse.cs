/*
 * Result type for an external operation: callers build it only through Success or Failure, and the
 * deserializer uses the private empty constructor plus the public setters.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Helpers.ExternalOperations.ResultImplementation.Models
{
    public class ExternalOperationResponse<T>
    {
        [JsonConstructor]
        private ExternalOperationResponse() // для сериализации
        {
        }

        private ExternalOperationResponse(T value)
        {
            Value = value;
            Error = null;
        }

        private ExternalOperationResponse(Error error)
        {
            Value = default;
            Error = error;
        }

        public T Value { get; set; }
        public Error Error { get; set; }

        /// <summary>
        /// Success is derived only from Error, so Failure(null) yields IsSuccess true and a default
        /// Value.
        /// </summary>
        public bool IsSuccess => Error == null;

        public static ExternalOperationResponse<T> Success(T value)
        {
            return new ExternalOperationResponse<T>(value);
        }

        public static ExternalOperationResponse<T> Failure(Error error)
        {
            return new ExternalOperationResponse<T>(error);
        }
    }
}
