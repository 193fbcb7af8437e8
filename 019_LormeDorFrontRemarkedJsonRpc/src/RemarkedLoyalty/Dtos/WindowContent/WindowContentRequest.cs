using System;
using System.Collections.Generic;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Certificate;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Transaction;
using Newtonsoft.Json;
using SetOrderDTO = LormeDor.Front.Remarked.JsonRpc.Methods.SetOrderLogic.SetOrderDTO;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dtos.WindowContent
{
    /// <summary>
    /// Заказ, отправляемый на адрес пользовательской страницы, и размер окна для неё.
    /// </summary>
    public class WindowContentRequest : BaseToken
    {
        /// <summary>
        /// The order is built here from the raw values, so its created_at carries the local offset
        /// set by BaseOrder.
        /// </summary>
        public WindowContentRequest(Guid orderId, DateTime openDate, decimal resultSum, List<SetOrderDTO.Item> items,
            ICollection<string> promocodes, OrderCertificatesInfo certificatesInfo, WindowSize windowSize)
        {
            Order = new BaseOrder(orderId, openDate, resultSum, items, promocodes, certificatesInfo);
            WindowSize = windowSize;
        }

        [JsonProperty("order")]
        public BaseOrder Order { get; set; }

        [JsonProperty("window")]
        public WindowSize WindowSize { get; set; }
    }

    public class WindowSize
    {
        /// <summary>
        /// Sizes are stored as given, with no check for zero or negative values.
        /// </summary>
        public WindowSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        [JsonProperty("width")]
        public double Width { get; set; }

        [JsonProperty("height")]
        public double Height { get; set; }
    }

    /// <summary>
    /// Default size for the custom page window: 800 wide, 600 high.
    /// </summary>
    public static class CustomWindowSettings
    {
        public const double DefaultWindowWidth = 800;
        public const double DefaultWindowHeight = 600;
    }
}
