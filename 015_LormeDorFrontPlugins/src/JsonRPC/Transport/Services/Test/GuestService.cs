using AustinHarris.JsonRpc;
using LormeDor.Front.Plugins.JsonRPC.DTO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LormeDor.Front.Plugins.JsonRPC.Transport.Services.Interfaces;
using Resto.Front.Api;
using System;
using LormeDor.Front.Plugins.JsonRPC.iiko;

namespace LormeDor.Front.Plugins.JsonRPC.Transport.Services.Test
{
    /// <summary>
    /// Simulated loyalty backend for testing. Every lookup uses the static Guests list, which
    /// InitTestData can replace from a file.
    /// </summary>
    public class GuestService : JsonRpcService, IGuestService, ITestService
    {
        public static Random RND = new Random();
        

        #region TestData
        /// <summary>
        /// Lookups use FirstOrDefault, so when entries share an Id, card or phone, the first one in
        /// list order wins.
        /// </summary>
        public static List<GuestData> Guests = new List<GuestData>()
        {
            new GuestData() {
                Id = "1",
                LockCode = "",
                Name = "Bunny",
                Points = 200000,
                PointsEnabled = true,
                PointsEquiv = 2000,
                CardTrack = "bunny",
                PhoneNumber = "79000000001",
            },
            new GuestData() {
                Id = "1",
                LockCode = "",
                Name = "Semi",
                Points = 150,
                PointsEnabled = true,
                PointsEquiv = 100,
                CardTrack = "semi",
                PhoneNumber = "79000000099",
            },
            new GuestData() {
                Id = "125",
                LockCode = "",
                Name = "Pauper",
                Points = 0,
                PointsEnabled = false,
                PointsEquiv = 0,
                CardTrack = "pauper",
                PhoneNumber = "79000000012",
                FailHold = true,
            },
            new GuestData() {
                Id = "12",
                LockCode = "",
                Name = "Dalmatian",
                Points = 0,
                PointsEnabled = false,
                PointsEquiv = 110,
                CardTrack = "101",
                PhoneNumber = "79000000012",
                FailHold = true,
            },
            new GuestData() {
                Id = "12A",
                LockCode = "",
                Name = "Semi Dalmatian",
                Points = 0,
                PointsEnabled = false,
                PointsEquiv = 99,
                CardTrack = "99",
                PhoneNumber = "79000000099",
                FailHold = false,
            },
            new GuestData() {
                Id = "BF",
                LockCode = "",
                Name = "Moneybag",
                Points = 200000,
                PointsEnabled = true,
                PointsEquiv = 200000,
                CardTrack = "moneybag",
                PhoneNumber = "79000001116",
            },
            new GuestData() {
                Id = "s4g",
                LockCode = "",
                Name = "Sucker",
                Points = 200000,
                PointsEnabled = true,
                PointsEquiv = 200000,
                CardTrack = "sucker",
                PhoneNumber = "79070001116",
                FailOrder = true,
                FailHold = true,
            }
        };
        
        /// <summary>
        /// The random values are drawn once, when the type is initialized. Every gift card hold
        /// therefore returns the same receipt until the process restarts.
        /// </summary>
        public static Dictionary<string, Receipt> ReceiptData = new Dictionary<string, Receipt>() {
            ["GIFT_CARD"] = new Receipt {
                Template = "giftcard",
                Arguments = new Dictionary<string, string>() {
                    ["cardNumber"] = $"{RND.Next(11111,99999)}{RND.Next(11111,99999)}{RND.Next(11111,99999)}*****",
                    ["transactionNumber"] = $"{RND.Next(11111,99999)}{RND.Next(11111,99999)}{RND.Next(11111,99999)}",
                    ["referenceNumber"] = $"{RND.Next(11111,99999)}{RND.Next(11111,99999)}",
                    ["merchantId"] = $"{RND.Next(11111111,99999999)}",
                    ["cardBalance"] = $"{RND.Next(111,999)}",
                    ["expireDate"] = DateTime.Now.ToString("MM/dd/yyyy"),
                },
            },
        };
        public bool TestDataInitiated { get; set; }
        #endregion TestData
        
        public void InitTestData(){

            // When no file exists, the built-in list is written out so it can be edited. The
            // built-in data stays in use this time.
            var fromfile = DebugHelper.LoadFromFile<List<GuestData>>("guestData");
            if (fromfile == null) {
                DebugHelper.DumpToFile("guestData", Guests);
                PluginContext.Log.Info("Test data loaded from property.");
                return;
            }

            // Groups with more than one member are duplicate Ids. If any exist, the whole file is
            // rejected and the current list is kept.
            var data = fromfile.GroupBy(g => g.Id)
                .Where(x => x.Skip(1).Any());
            if (data.Any()) {
                var names = data.Select(d => d.Key).Distinct();
                PluginContext.Log.Warn($"Not loading data from file because of duplicated user ids: {string.Join(",", names)}");
                return;
            }

            Guests = fromfile;

            PluginContext.Log.Info("Test data loaded from file.");
        }
        #region JsonMethods

        /// <summary>
        /// identification
        /// Идентификация и авторизация гостя по любому параметру
        /// </summary>
        /// <param name="identifier"> 
        /// Значение идентификатора. Может быть значением карты 
        /// лояльности, ИД пользователя, телефонным номером 
        /// пользователя и т.д. 
        /// </param>
        /// <param name="identifierType">
        /// Тип идентификатора, например:
        /// 1-номер карты лояльности,
        /// 2-телефонный номер,
        /// 3-ИД пользователя.
        /// 
        /// В зависимости от способа идентификации на Кассовый 
        /// Сервер можно передать произвольное значение, например, 
        /// сгенерированное ИД пользователя.
        /// </param>
        /// <param name="userSession"> 
        /// Сессионный ключ авторизованого пользователя. 
        /// В случае использования токенной авторизации в СВИ 
        /// или кука для доступа к ФО этот параметр может 
        /// отсутствовать!
        /// </param>
        [JsonRpcMethod("identifyGuest")]
        public GuestIdentificationResult Identify(
                string identifier,
                IdentifierType identifierType,
                string userSession
        ) {
            // Sleeps 3 to 6 whole seconds (Next's upper bound is exclusive) to mimic a slow remote
            // system.
            for (var m = RND.Next(3,7); m > 0; m--) {
                Thread.Sleep(1000);
            }

            GuestData guestData = null;
            switch (identifierType) {
                case IdentifierType.Card:
                    // Card lookup is an exact match on CardTrack.
                    guestData = Guests.FirstOrDefault(g => g.CardTrack == identifier);
                    break;
                case IdentifierType.Phone:
                    // Phone lookup is a substring match, so "99" finds Semi before Semi Dalmatian.
                    // Any other identifier type falls through to not found.
                    guestData = Guests.FirstOrDefault(g => g.PhoneNumber.Contains(identifier));
                    break;
            }

            if (guestData != null) return guestData;
            
            // Code 3001 is used for every simulated failure in this service.
            throw new JsonRpcException(3001, $"Guest with identifier {identifier} not found.", null);
        }

        /// <summary>
        /// holdPayment
        /// Холдирование суммы на лицевом счете пользователя в PAS
        /// </summary>
        /// <param name="guestId"> Ид гостя</param>
        /// <param name="paymentSystemKey"> Тип оплаты/ключ платежной системы в IIKO</param>
        /// <param name="paymentSum"> Сумма холдирования</param>
        /// <param name="userSession"> 
        /// Сессионный ключ авторизованого пользователя. 
        /// В случае использования токенной авторизации в СВИ 
        /// или кука для доступа к ФО этот параметр может 
        /// отсутствовать! 
        /// В случае ошибки холдирования необходимо так же вернуть 
        /// ошибку таймаута ответа.
        /// </param>
        [JsonRpcMethod("holdPayment")]
        public PaymentHoldResult HoldPayment(
                string guestId,
                string paymentSystemKey,
                int paymentSum,
                string userSession
        ) {
            // Uses the same 3 to 6 second delay as Identify.
            for (var i = RND.Next(3,7); i > 0; i--) {
                Thread.Sleep(1000);
            }

            var guestData = Guests.FirstOrDefault(g => g.Id == guestId);
            if (guestData == null) {
                throw new JsonRpcException(3001, $"Guest {guestId} was not found at {paymentSystemKey}.", null);
            }
            // The checks run in a fixed order. An unknown guest fails first, then a guest flagged
            // FailHold, then a sum above PointsEquiv.
            if (guestData.FailHold) {
                throw new JsonRpcException(3001, $"Payment for guest {guestId} at {paymentSystemKey} failed.", null);
            }
            if (paymentSum > guestData.PointsEquiv) {
                throw new JsonRpcException(3001, $"Insufficient amount for {guestId} at {paymentSystemKey}.", null);
            }

            // Approves only half of sums above 300 that are not multiples of 200, using integer
            // division. For example, 500 gives 250, while 400 and 300 are approved in full.
            return new PaymentHoldResult {
                ApprovedSum = paymentSum > 300 && paymentSum % 200 != 0 ? paymentSum/2 : paymentSum,
                PaymentSystemKey = paymentSystemKey,
                Receipt = ReceiptData.ContainsKey(paymentSystemKey) ? ReceiptData[paymentSystemKey] : null
            };
        }

        /// <summary>
        /// holdAuth
        /// Холдирование суммы на лицевом счете пользователя PAS после 
        /// введения кода но до оформления заказа в Кассовом Сервере.
        /// </summary>
        /// <param name="extPaymentId"> Идентификатор гостя во внешней системе</param>
        /// <param name="paymentSystemKey"> Тип оплаты/ключ платежной системы в IIKO</param>
        /// <param name="extPaymentPass">Код, вводимый гостем</param>
        /// <param name="userSession"> 
        /// Сессионный ключ авторизованого пользователя. 
        /// В случае использования токенной авторизации в СВИ 
        /// или кука для доступа к ФО этот параметр может 
        /// отсутствовать! 
        /// В случае ошибки холдирования необходимо так же вернуть 
        /// ошибку таймаута ответа.
        /// </param>
        /// <returns>
        /// {
        ///     "ExtPaymentvalidate": "string",  
        ///     "Points": 0,    //количество отложеных балов, обязательный параметр
        ///     "PointsEquiv": 0,   // возможная сумма оплаты, обязательный параметр
        ///     "PaymentSystemKey": "string"  // тип оплаты/ключ платежной системы в IIKO
        /// }
        /// </returns>
        [JsonRpcMethod("holdAuth")]
        public AuthHoldResult HoldAuth(
                string extPaymentId,
                string paymentSystemKey,
                string extPaymentPass,
                string userSession
        ){
            // Looks the guest up by Id only. The pass code is not checked, and no delay is
            // applied.
            var guestData = Guests.FirstOrDefault(g => g.Id == extPaymentId);
            if (guestData == null) {
                throw new JsonRpcException(3001, $"Guest {extPaymentId} was not found at {paymentSystemKey}.", null);
            }

            return new AuthHoldResult {
                Points = guestData.Points,
                PointsEquiv = guestData.PointsEquiv,
                ExtPaymentvalidate = null,
                PaymentSystemKey = paymentSystemKey,
            };
        }

        /// <summary>
        /// cancelPayment
        /// Отмена холдирования с возвратом средств на лицевой счет*)
        /// </summary>
        /// <param name="paymentSystemKey"> Тип оплаты/ключ платежной системы в IIKO</param>
        /// <param name="userSession"> 
        /// Сессионный ключ авторизованого пользователя. 
        /// В случае использования токенной авторизации в СВИ 
        /// или кука для доступа к ФО этот параметр может 
        /// отсутствовать! 
        /// В случае ошибки холдирования необходимо так же вернуть 
        /// ошибку таймаута ответа.
        /// </param>
        /// <returns> "OK"</returns>
        [JsonRpcMethod("cancelPayment")]
        public String CancelPayment(
                string paymentSystemKey,
                string userSession
        ){
            // Always reports success. Nothing is held here that would need releasing.
            return "OK";
        }
        #endregion
    }
}
