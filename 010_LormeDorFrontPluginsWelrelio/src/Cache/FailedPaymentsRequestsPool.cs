using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using LormeDor.Front.Plugins.Welrelio.Models;
using LormeDor.Front.Plugins.Welrelio.Properties;
using LormeDor.Front.Plugins.Welrelio.WebApiClient;
using Newtonsoft.Json;
using Resto.Front.Api.V4;
using Resto.Front.Api.V4.Data.Orders;

namespace LormeDor.Front.Plugins.Welrelio.Cache
{
    /// <summary>
    /// Closed orders whose points could not be registered for lack of connection; kept in a file in the plugin data
    /// directory and sent again, in order, by SendAll.
    /// </summary>
    internal class FailedPaymentsRequestsPool
    {
        private const string FileName = "failedpayments.json";

        private readonly string _filePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), FileName);

        private readonly object _lock = new object();

        public void Add(ILoyaltyCard card, IOrder order)
        {
            lock (_lock)
            {
                var requests = Load();
                requests.Add(new PaymentRequest
                {
                    AccountNumber = card.AccountNumber,
                    Date = order.CloseTime ?? DateTime.Now,
                    Sum = order.ResultSum,
                    OrderNumber = order.Number,
                    TerminalId = Settings.Default.TerminalId
                });
                Save(requests);
            }
        }

        /// <summary>
        /// Sends the pooled requests; stops at the first lost connection, drops those the server refuses.
        /// </summary>
        public void SendAll()
        {
            lock (_lock)
            {
                var requests = Load();
                while (requests.Count > 0)
                {
                    var request = requests[0];
                    try
                    {
                        WelrelioWebApiClient.RegisterPayment(request.AccountNumber, request.Date, request.Sum, request.OrderNumber, request.TerminalId);
                        PluginContext.Log.Info($"Заказ {request.OrderNumber} из пула запросов успешно отправлен.");
                    }
                    catch (ApiException e)
                    {
                        PluginContext.Log.Error($"Сервер отклонил заказ {request.OrderNumber} из пула запросов", e);
                    }
                    catch (WebException e)
                    {
                        PluginContext.Log.Warn($"Пул запросов не отправлен: {e.Message}");
                        break;
                    }

                    requests.RemoveAt(0);
                    Save(requests);
                }
            }
        }

        private List<PaymentRequest> Load()
        {
            return File.Exists(_filePath)
                ? JsonConvert.DeserializeObject<List<PaymentRequest>>(File.ReadAllText(_filePath)) ?? new List<PaymentRequest>()
                : new List<PaymentRequest>();
        }

        private void Save(List<PaymentRequest> requests)
        {
            File.WriteAllText(_filePath, JsonConvert.SerializeObject(requests));
        }

        private class PaymentRequest
        {
            public string AccountNumber { get; set; }
            public DateTime Date { get; set; }
            public decimal Sum { get; set; }
            public int OrderNumber { get; set; }
            public int TerminalId { get; set; }
        }
    }
}
