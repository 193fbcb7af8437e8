using Newtonsoft.Json;
using System;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto
{
    /// <summary>
    /// Базовый запрос по протоколу JSON RPC в виде обертки
    /// </summary>
    /// <typeparam name="T">Параметры запроса</typeparam>
    public class BaseRpcRequest<T>
    {
	    /// <summary>
	    /// Fixed protocol version; getter-only, so it is written on serialization and ignored when
	    /// reading.
	    /// </summary>
	    [JsonProperty("jsonrpc")]
	    public string Jsonrpc => "2.0";

        [JsonProperty("method")] 
        public string Method { get; set; }

        [JsonProperty("params")] 
        public T Params { get; set; }

        /// <summary>
        /// Each new instance gets a fresh GUID id, so every request is distinguishable when
        /// matching responses.
        /// </summary>
        [JsonProperty("id")] public string Id { get; set; } = Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Базовый ответ по протоколу JSON RPC в виде обертки
    /// </summary>
    /// <typeparam name="T">Результат запроса</typeparam>
    public class BaseRpcResponse<T> : BaseRpcRequest<T>
    {
	    
        /// <summary>
        /// A response is expected to fill either Result or Error; check Error before using Result.
        /// </summary>
        [JsonProperty("result")]
        public T Result { get; set; }
        
        /// <summary>
        /// Ошибка
        /// </summary>
        [JsonProperty("error")] 
        public Error Error { get; set; }
    }

    /// <summary>
    /// Ошибка
    /// </summary>
    public class Error
    {
        /// <summary>
        /// Код ошибки
        /// </summary>
        [JsonProperty("code")]
        public int Code { get; set; }
        
        /// <summary>
        /// Сообщение
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
