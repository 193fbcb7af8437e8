/*
 * Typed request wrapper whose Params take the place of the RpcRequest dictionary; the empty
 * constructor lets the deserializer build it before setting Params.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.Helpers.ExternalOperations.ResultImplementation.Models
{
    public class ExternalOperationRequest<T>
    {
        public T Params { get; set; }
        
        [JsonConstructor] // для сериализации
        public ExternalOperationRequest()
        {
        }

        public ExternalOperationRequest(T requestParams)
        {
            Params = requestParams;
        }
    }
}
