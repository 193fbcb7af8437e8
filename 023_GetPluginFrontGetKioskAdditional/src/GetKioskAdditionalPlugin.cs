using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using System;
using System.Collections.Generic;

using LormeDor.Binaries.ExternalOperations.RPC;

using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;

namespace Get.Plugin.Front.GetKioskAdditional
{
    [UsedImplicitly]
    [PluginLicenseModuleId(21016318)]
    public class GetKioskAdditionalPlugin : IFrontPlugin
    {
        /// <summary>
        /// Credentials are obtained once, when the plugin instance is constructed, and reused for
        /// every external number change.
        /// </summary>
        private readonly ICredentials _credentials = PluginContext.Operations.AuthenticateByPin("0000");

        public GetKioskAdditionalPlugin()
        {
            PluginContext.Operations.RegisterExternalOperation("GET_KIOSK_ADDITIONAL", "changeOrderExternalNumber", ChangeOrderExternalNumber);
        }

        //########## HANDLER CHANGE ORDER EXTERNAL NUMBER #############
        private byte[] ChangeOrderExternalNumber((byte[] data, string caller, int moduleId, Guid terminalId) call)
        {
            PluginContext.Log.Info("ChangeOrderExternalNumber External called");

            RpcResponse response = new RpcResponse();
            // This runs before the try block, so a failure to parse the request is not turned into
            // an RpcResponse.
            RpcRequest data = Helper.ByteArrayToRequest(call.data);

            try 
            { 
                // A missing key leaves the value null, so the ToString call below throws and the
                // caller gets a failure response.
                data.Params.TryGetValue("orderId", out object orderId);
                data.Params.TryGetValue("extOrderNumber", out object extOrderNumber);

                IOrder order = PluginContext.Operations.GetOrderById(Guid.Parse(orderId.ToString()));

                PluginContext.Log.Info($"Try change order #{order.Number} external number {extOrderNumber}");

                PluginContext.Operations.ChangeOrderExternalNumber(extOrderNumber.ToString(), order, _credentials);
                // The order is read again so the response carries the values stored after the
                // change.
                order = PluginContext.Operations.GetOrderById(Guid.Parse(orderId.ToString()));

                // теперь вернем данные по новой ВКЛЮЧАЯ НОМЕР ЗАКАЗА
                response.Success = true;
                response.Params = new Dictionary<string, object>
                {
                    { "orderNumber", order.Number },
                    { "extOrderNumber", order.ExternalNumber }
                };
                PluginContext.Log.Info("End call.");
                return Helper.ResponseToByteArray(response);
            }
            catch (Exception e)
            {
                // Every failure is reported with Success false and only the exception message.
                PluginContext.Log.Error($"{e}");
                 response.Success = false;
                 response.Exception = new RpcException(e.Message);
                 return Helper.ResponseToByteArray(response);
            }
        }

        public void Dispose() { }
    }
}
