// Stand-in for the AustinHarris.JsonRpc library (not served on NuGet), written from the callers in this repository:
// services derived from JsonRpcService publish their [JsonRpcMethod] methods, JsonRpcProcessor.Process runs one
// JSON-RPC 2.0 request against them (parameters bound by name or position) and answers with a result or an error.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AustinHarris.JsonRpc
{
    /// <summary>Marks a public method of a <see cref="JsonRpcService"/> as callable; an empty name means the method's own name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JsonRpcMethodAttribute : Attribute
    {
        public JsonRpcMethodAttribute(string jsonMethodName = "")
        {
            JsonMethodName = jsonMethodName;
        }

        public string JsonMethodName { get; }
    }

    /// <summary>Error codes of JSON-RPC 2.0 and the one the callers add for an unauthorised connection.</summary>
    public enum JsonRpcErrorCode
    {
        ParseError = -32700,
        InvalidRequest = -32600,
        MethodNotFound = -32601,
        InvalidParams = -32602,
        InternalError = -32603,
        Unauthorized = -32604
    }

    /// <summary>An error that goes back to the caller as the JSON-RPC "error" member.</summary>
    public class JsonRpcException : Exception
    {
        public JsonRpcException(int code, string message, object data = null) : base(message)
        {
            this.code = code;
            this.message = message;
            this.data = data;
        }

        [JsonProperty("code")] public int code { get; }
        [JsonProperty("message")] public string message { get; }
        [JsonProperty("data")] public object data { get; }
    }

    /// <summary>A service: creating an instance publishes its [JsonRpcMethod] methods to the processor.</summary>
    public abstract class JsonRpcService
    {
        protected JsonRpcService()
        {
            JsonRpcProcessor.Register(this);
        }
    }

    /// <summary>The call being processed: the context value given to Process and an error set by the method.</summary>
    public class JsonRpcContext
    {
        [ThreadStatic] private static JsonRpcContext _current;

        private JsonRpcContext(object value)
        {
            Value = value;
        }

        public object Value { get; }

        internal JsonRpcException Exception { get; private set; }

        public static JsonRpcContext Current() => _current;

        /// <summary>Makes the current call answer with this error whatever the method returns.</summary>
        public static void SetException(JsonRpcException exception)
        {
            if (_current != null)
                _current.Exception = exception;
        }

        internal static JsonRpcContext Enter(object value) => _current = new JsonRpcContext(value);

        internal static void Leave() => _current = null;
    }

    public static class JsonRpcProcessor
    {
        private static readonly ConcurrentDictionary<string, Tuple<object, MethodInfo>> Methods =
            new ConcurrentDictionary<string, Tuple<object, MethodInfo>>();

        internal static void Register(JsonRpcService service)
        {
            foreach (var method in service.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                var attribute = method.GetCustomAttribute<JsonRpcMethodAttribute>();
                if (attribute == null)
                    continue;
                var name = string.IsNullOrEmpty(attribute.JsonMethodName) ? method.Name : attribute.JsonMethodName;
                Methods[name] = Tuple.Create((object)service, method);
            }
        }

        public static Task<string> Process(string json, object context = null)
        {
            return Process(json, context, null);
        }

        /// <summary>Runs one request on the calling thread; a notification (no id) gets an empty answer.</summary>
        public static Task<string> Process(string json, object context, JsonSerializerSettings settings)
        {
            var serializer = JsonSerializer.Create(settings ?? new JsonSerializerSettings());
            JToken id = null;
            bool notification = false;
            object response;
            try
            {
                JObject request;
                try
                {
                    // Dates stay text until a parameter's type asks for them.
                    using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                        request = JObject.Load(reader);
                }
                catch (JsonException ex)
                {
                    throw new JsonRpcException((int)JsonRpcErrorCode.ParseError, "Parse error", ex.Message);
                }
                notification = !request.ContainsKey("id");
                id = request["id"];
                var name = (string)request["method"]
                           ?? throw new JsonRpcException((int)JsonRpcErrorCode.InvalidRequest, "Invalid Request", "method is missing");
                if (!Methods.TryGetValue(name, out var target))
                    throw new JsonRpcException((int)JsonRpcErrorCode.MethodNotFound, "Method not found", name);
                var arguments = BindParameters(target.Item2, request["params"], serializer);

                JsonRpcContext.Enter(context);
                try
                {
                    object result;
                    try
                    {
                        result = target.Item2.Invoke(target.Item1, arguments);
                    }
                    catch (TargetInvocationException ex)
                    {
                        throw ex.InnerException is JsonRpcException rpc
                            ? rpc
                            : new JsonRpcException((int)JsonRpcErrorCode.InternalError, "Internal error", ex.InnerException?.ToString());
                    }
                    if (result is Task task)
                    {
                        task.GetAwaiter().GetResult();
                        result = task.GetType().IsGenericType ? task.GetType().GetProperty("Result")?.GetValue(task) : null;
                    }
                    var error = JsonRpcContext.Current()?.Exception;
                    if (error != null)
                        throw error;
                    response = new JObject { ["jsonrpc"] = "2.0", ["result"] = result == null ? JValue.CreateNull() : JToken.FromObject(result, serializer), ["id"] = id };
                }
                finally
                {
                    JsonRpcContext.Leave();
                }
            }
            catch (JsonRpcException ex)
            {
                response = new JObject
                {
                    ["jsonrpc"] = "2.0",
                    ["error"] = new JObject
                    {
                        ["code"] = ex.code,
                        ["message"] = ex.message,
                        ["data"] = ex.data == null ? JValue.CreateNull() : JToken.FromObject(ex.data, serializer)
                    },
                    ["id"] = id
                };
            }
            return Task.FromResult(notification ? "" : ((JObject)response).ToString(Formatting.None));
        }

        private static object[] BindParameters(MethodInfo method, JToken parameters, JsonSerializer serializer)
        {
            var infos = method.GetParameters();
            var arguments = new object[infos.Length];
            for (var i = 0; i < infos.Length; i++)
            {
                var info = infos[i];
                JToken value = null;
                if (parameters is JObject byName)
                    value = byName.Properties().FirstOrDefault(p => string.Equals(p.Name, info.Name, StringComparison.OrdinalIgnoreCase))?.Value;
                else if (parameters is JArray byPosition && i < byPosition.Count)
                    value = byPosition[i];

                if (value == null)
                {
                    if (info.HasDefaultValue)
                        arguments[i] = info.DefaultValue;
                    else if (!info.ParameterType.IsValueType || Nullable.GetUnderlyingType(info.ParameterType) != null)
                        arguments[i] = null;
                    else
                        throw new JsonRpcException((int)JsonRpcErrorCode.InvalidParams, "Invalid params", $"{info.Name} is missing");
                    continue;
                }
                try
                {
                    arguments[i] = value.ToObject(info.ParameterType, serializer);
                }
                catch (Exception ex) when (ex is JsonException || ex is FormatException || ex is InvalidCastException || ex is ArgumentException)
                {
                    throw new JsonRpcException((int)JsonRpcErrorCode.InvalidParams, "Invalid params", $"{info.Name}: {ex.Message}");
                }
            }
            return arguments;
        }
    }
}
