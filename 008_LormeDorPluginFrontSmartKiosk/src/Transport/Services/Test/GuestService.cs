/*
 * Simulated loyalty and payment backend for tests, working on an in-memory guest list that
 * InitTestData may replace from a file. Identify and HoldPayment block for 3 to 6 seconds to
 * imitate network latency, while HoldAuth, CancelPayment and NotifyOnReady answer at once.
 * Identify finds a guest by card track or phone number. HoldPayment finds a guest by Id and checks
 * the FailHold flag and PointsEquiv before returning an approved sum and an optional receipt.
 * Failures are reported as JsonRpcException codes 3001 and 41xx.
 */
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LormeDor.Plugin.Front.SmartKiosk.DTOs;
using AustinHarris.JsonRpc;

using LormeDor.Plugin.Front.SmartKiosk.iiko;
using LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Interfaces;

namespace LormeDor.Plugin.Front.SmartKiosk.Transport.Services.Test
{
    public class GuestService : JsonRpcService, IGuestService, ITestService
    {
        /// <summary>
        /// Shared generator used to fill the receipt fields when the type is initialized.
        /// </summary>
        public static Random RND = new Random();

        /// <summary>
        /// Default guests. Lookups by Id use FirstOrDefault, so of the two entries with Id "1" the
        /// first one (Bunny) is the one found. FailHold makes every hold for that guest fail.
        /// </summary>
        public static List<GuestData> Guests = new List<GuestData>()
        {
            new GuestData{ Id = "1", LockCode = "", Name = "Bunny", Points = 200000, PointsEnabled = true, PointsEquiv = 2000, CardTrack="bunny", PhoneNumber="79000000001" },
            new GuestData{ Id = "1", LockCode = "", Name = "Semi", Points = 150, PointsEnabled = true, PointsEquiv = 100, CardTrack="semi", PhoneNumber="79000000099" },
            new GuestData{ Id = "125", LockCode = "", Name = "Pauper", Points = 0, PointsEnabled = false, PointsEquiv = 0, CardTrack="pauper", PhoneNumber="79000000012", FailHold = true },
            new GuestData{ Id = "12", LockCode = "", Name = "Dalmatian", Points = 0, PointsEnabled = false, PointsEquiv = 110, CardTrack="101", PhoneNumber="79000000012", FailHold = true },
            new GuestData{ Id = "12A", LockCode = "", Name = "Semi Dalmatian", Points = 0, PointsEnabled = false, PointsEquiv = 99, CardTrack="99", PhoneNumber="79000000099", FailHold = false },
            new GuestData{ Id = "BF", LockCode = "", Name = "Moneybag", Points = 200000, PointsEnabled = true, PointsEquiv = 200000, CardTrack="moneybag", PhoneNumber="79000001116" },
            new GuestData{ Id = "s4g", LockCode = "", Name = "Sucker", Points = 200000, PointsEnabled = true, PointsEquiv = 200000, CardTrack = "sucker", PhoneNumber="79070001116", FailOrder = true, FailHold = true }
        };

        /// <summary>
        /// Receipts keyed by payment system key. The values are generated once at type
        /// initialization, so every GIFT_CARD hold returns the same numbers until restart.
        /// Next(11111, 99999) yields five-digit values from 11111 to 99998.
        /// </summary>
        public static Dictionary<string, Receipt> ReceiptData = new Dictionary<string, Receipt>() { 
            { "GIFT_CARD", new Receipt(){Template="giftcard", Arguments=new Dictionary<string, string>{
                { "cardNumber", string.Format("{0}{1}{2}*****", RND.Next(11111,99999), RND.Next(11111, 99999), RND.Next(11111, 99999))},
                { "transactionNumber", string.Format("{0}{1}{2}", RND.Next(11111,99999), RND.Next(11111, 99999), RND.Next(11111, 99999))},
                { "referenceNumber", string.Format("{0}{1}", RND.Next(11111,99999), RND.Next(11111, 99999))},
                { "merchantId", string.Format("{0}", RND.Next(11111111,99999999))},
                { "cardBalance", string.Format("{0}", RND.Next(111,999))},
                { "expireDate", DateTime.Now.ToString("MM/dd/yyyy")}
            }
            }}
        };
        public bool TestDataInitiated { get; set; }
        public void InitTestData()
        {
            // A null result means nothing could be loaded from "guestData", and the defaults are
            // then written to that file.
            var loadedBack = DebugHelper.LoadFromFile<List<GuestData>>("guestData");
            if (loadedBack == null)
            {
                DebugHelper.DumpToFile("guestData", Guests);
                PluginContext.Log.Info("Test data loaded from property.");
            }
            else
            {
                // Groups whose second element exists, i.e. Ids used two or more times. A single
                // duplicate rejects the whole file and keeps the current list.
                var duplicatedIds = loadedBack.GroupBy(g => g.Id).Where(x => x.Skip(1).Any());
                if (duplicatedIds.Any())
                {
                    var dupIds = duplicatedIds.Select(d => d.Key).Distinct();
                    PluginContext.Log.Warn($"Not loading data from file because of duplicated user ids: {String.Join(",", dupIds)}");
                }
                else
                {
                    Guests = loadedBack;
                    PluginContext.Log.Info("Test data loaded from file.");
                }

            }
        }

        [JsonRpcMethod("identifyGuest")]
        public GuestIdentificationResult Identify(string identifier, IdentifierType identifierType, string userSession)
        {
            // Next(3, 7) gives 3 to 6. The loop blocks the calling thread for that many seconds.
            var breakTime = (new Random()).Next(3, 7);
            for (int i=0; i<breakTime; i++)
            { 
                Thread.Sleep(1000);
            }

            GuestData foundGuest = null;
            switch (identifierType)
            {
                case IdentifierType.CardTrack:
                // Card track must match exactly.
                foundGuest = Guests.FirstOrDefault(g => g.CardTrack == identifier);
                    break;
                case IdentifierType.PhoneNumber:
                // Phone lookup is a substring match, so the first listed guest whose number
                // contains the identifier wins. For example, "99" finds Semi before Semi
                // Dalmatian.
                foundGuest = Guests.FirstOrDefault(g => g.PhoneNumber.Contains(identifier));
                    break;
            }
            if (foundGuest != null)
            {
                return foundGuest;
            }

            // Also reached for an identifier type other than CardTrack or PhoneNumber.
            throw new JsonRpcException(3001, "Guest with identifier " + identifier + " not found.", null);
        }

        [JsonRpcMethod("holdPayment")]
        public PaymentHoldResult HoldPayment(String guestId, String paymentSystemKey, int paymentSum, string userSession)
        {
            var breakTime = (new Random()).Next(3, 7);
            for (int i = 0; i < breakTime; i++)
            {
                Thread.Sleep(1000);
            }

            var foundGuest = Guests.FirstOrDefault(g => g.Id == guestId);
            if (foundGuest == null)
            {                
                throw new JsonRpcException(3001, "Guest " +guestId + " was not found at " + paymentSystemKey + ".", null);
            }

            // FailHold is checked before the balance, so a flagged guest fails even for a small
            // sum.
            if (foundGuest.FailHold)
            {
                throw new JsonRpcException(3001, "Payment for guest " + guestId + " at " + paymentSystemKey + " failed.", null);
            }

            // The sum is checked against PointsEquiv, not Points.
            if (paymentSum > foundGuest.PointsEquiv)
            {
                throw new JsonRpcException(3001, "Insufficient amount for " + guestId + " at " + paymentSystemKey + ".", null);
            }

            // Sums above 300 that are not multiples of 200 are half-approved with integer
            // division. For example, 500 gives 250 and 501 gives 250, while 400 and 300 are
            // approved in full. Keys missing from ReceiptData give a null receipt.
            return new PaymentHoldResult()
            {
                ApprovedSum = (paymentSum > 300 && paymentSum % 200 != 0) ? paymentSum / 2 : paymentSum,
                PaymentSystemKey = paymentSystemKey,
                Receipt = ReceiptData.ContainsKey(paymentSystemKey) ? ReceiptData[paymentSystemKey] : null
            };
        }

        [JsonRpcMethod("holdAuth")]
        public AuthHoldResult HoldAuth(string extPaymentId, string paymentSystemKey, string extPaymentPass, string userSession)
        {
            // Looks up the guest by extPaymentId against Id with no simulated delay. An unknown id
            // throws 3001.
            var foundGuest = Guests.FirstOrDefault(g => g.Id == extPaymentId);
            if (foundGuest == null)
            {
                throw new JsonRpcException(3001, "Guest " + extPaymentId + " was not found at " + paymentSystemKey + ".", null);
            }

            return new AuthHoldResult()
            {
                Points = foundGuest.Points,
                PointsEquiv = foundGuest.PointsEquiv,
                ExtPaymentvalidate = null,
                PaymentSystemKey = paymentSystemKey
            };
        }

        [JsonRpcMethod("cancelPayment")]
        public string CancelPayment(string paymentSystemKey, string userSession)
        {
            // Always reports success, whatever key or session is given.
            return "OK";
        }

        [JsonRpcMethod("notifyOnReady")]
        public bool NotifyOnReady(string notifyId, string notifyMethod, string userSession)
        {
            // The method name is compared case-insensitively, so "SMS" is accepted.
            if (notifyMethod.ToLower() == "sms")
            {
                // Phone validation is delegated to the non-test Transport.Services.GuestService; a
                // number that fails it gets 4102.
                if (Transport.Services.GuestService.IsPhoneNumber(notifyId, notifyMethod))
                {
                    if (new Random().Next(1) != 1)
                    {
                        return true;
                    }
                    else
                    {
                        throw new JsonRpcException(4110, "Error while registering notification", null);
                    }
                }
                else
                {
                    throw new JsonRpcException(4102, "Invalid notifyId for notifyMethod " + notifyMethod + ": " + notifyId, null);
                }
            }
            // Any method other than sms ends here with 4101.
            throw new JsonRpcException(4101, "Unknown notifyMethod: " + notifyMethod, null);
        }
    }
}
