using System;
using Newtonsoft.Json;

namespace LormeDor.Plugin.Front.SmartKiosk.DTO
{
    /// <summary>
    /// Ответ плагина с ошибкой, для кабинета
    /// </summary>
    public class ExternalPluginExceptionResponse
    {
        /// <summary>
        /// Свойство Success
        /// </summary>
        [JsonProperty("Success")]
        public bool Success { get; set; }

        /// <summary>
        /// Свойство Exception
        /// </summary>
        [JsonProperty("Exception")]
        public ExternalPluginException Exception { get; set; }

        /// <summary>
        /// Свойство Params
        /// </summary>
        [JsonProperty("Params")]
        public dynamic Params { get; set; }
    }

    /// <summary>
    /// Сущность плагинной ошибки
    /// </summary>
    public class ExternalPluginException
    {
        /// <summary>
        /// Свойство Error
        /// </summary>
        [JsonProperty("Error")]
        public string Error { get; set; }

        /// <summary>
        /// Свойство Message
        /// </summary>
        [JsonProperty("Message")]
        public string Message { get; set; }

        /// <summary>
        /// Свойство Data
        /// </summary>
        [JsonProperty("Data")]
        public dynamic Data { get; set; }

        /// <summary>
        /// Свойство InnerException
        /// </summary>
        [JsonProperty("InnerException")]
        public dynamic InnerException { get; set; }

        /// <summary>
        /// Свойство StackTrace
        /// </summary>
        [JsonProperty("StackTrace")]
        public dynamic StackTrace { get; set; }

        /// <summary>
        /// Свойство HelpLink
        /// </summary>
        [JsonProperty("HelpLink")]
        public dynamic HelpLink { get; set; }

        /// <summary>
        /// Свойство Source
        /// </summary>
        [JsonProperty("Source")]
        public dynamic Source { get; set; }

        /// <summary>
        /// Свойство HResult
        /// </summary>
        [JsonProperty("HResult")]
        public int HResult { get; set; }
    }
}
