using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Handlers;
using LormeDor.Binaries.ExternalOperations.RPC;
using Newtonsoft.Json.Linq;
using Resto.Front.Api;

namespace Get.Component.KioskExternalOperations.Models.Common
{
    /// <summary>
    /// Registers the kiosk's external operations with the host under the plugin's name and answers
    /// them through the plugin's <see cref="ICommonOperationsProcessor"/>. Requests and replies are
    /// the kiosk's RPC messages: <c>{"Params": {...}}</c> in, <c>{"Success", "Params", "Exception"}</c> out.
    /// </summary>
    public class ExternalOperationsClient : IDisposable
    {
        public const string AdditionalPrintInfoOperation = "GetOrderAdditionalPrintInfoExternal";

        private readonly Type _processorType;
        private readonly List<IDisposable> _registrations = new List<IDisposable>();

        /// <summary>
        /// The processor is the calling plugin's class implementing <see cref="ICommonOperationsProcessor"/>;
        /// a new instance answers each call, so it keeps what it shares in static fields.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExternalOperationsClient(string pluginName, ExternalServicePluginType pluginType)
        {
            _processorType = Assembly.GetCallingAssembly().GetTypes()
                .First(t => typeof(ICommonOperationsProcessor).IsAssignableFrom(t) && !t.IsAbstract);

            if (pluginType == ExternalServicePluginType.FiscalizationService)
            {
                _registrations.Add(PluginContext.Operations.RegisterExternalOperation(
                    pluginName, AdditionalPrintInfoOperation, AdditionalPrintInfo));
            }
        }

        private byte[] AdditionalPrintInfo((byte[] data, string caller, int moduleId, Guid terminalId) call)
        {
            var response = new RpcResponse();
            try
            {
                var request = Helper.ByteArrayToRequest(call.data);
                var orderRequest = JObject.FromObject(request.Params ?? new Dictionary<string, object>()).ToObject<OrderRequest>();
                var processor = (ICommonOperationsProcessor)Activator.CreateInstance(_processorType);

                response.Params = new Dictionary<string, object>
                {
                    ["AdditionalPrintInfo"] = processor.AdditionalPrintInformationOperation(orderRequest.OrderId)
                };
                response.Success = true;
            }
            catch (ExternalOperationException e)
            {
                // The error code travels in the exception's Data, the cause in its message.
                response.Exception = new RpcException(e.Message);
                response.Exception.Data["Code"] = e.Code;
            }
            catch (Exception e)
            {
                response.Exception = new RpcException(e.Message);
            }

            return Helper.ResponseToByteArray(response);
        }

        public void Dispose()
        {
            _registrations.ForEach(r => r.Dispose());
            _registrations.Clear();
        }
    }

    /// <summary>
    /// The request Params of the order operations: <c>{"orderId": "..."}</c>.
    /// </summary>
    internal class OrderRequest
    {
        public Guid OrderId { get; set; }
    }
}
