/*
 * Before each Z report, sends every queued gift card cancellation to the gift card service as a
 * void and moves each voided record into the reconciliation cache. It then submits all
 * reconciliation records for the session's business date. Reconciliation is tried up to three
 * times per round, and the cashier is asked whether to run another round. Both caches come from
 * the constructor, so whoever builds the processor decides what they hold. The voids must run
 * first so that the records they add are part of the same reconciliation. The other cheque task
 * hooks do nothing, and BeforeDoCheckAction returns null.
 */
using System;
using System.Net;
using System.Threading;
using LormeDor.Common.Cache;
using LormeDor.Front.Plugins.EvreVik.Properties;
using LormeDor.Front.Plugins.EvreVik.WebApiClient;
using LormeDor.Front.Plugins.EvreVik.WebApiClient.Dto;
using LormeDor.Front.Plugins.EvreVik.WebApiClient.GiftCardDTO;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using SolvimexApiClient = LormeDor.Front.Plugins.EvreVik.WebApiClient.SolvimexApiClient;

namespace LormeDor.Front.Plugins.EvreVik
{
    /// <summary>
    /// Derives from MarshalByRefObject so the host can call it across an application domain
    /// boundary; the lifetime override below keeps the remote object alive.
    /// </summary>
    internal class ChequeTaskProcessor : MarshalByRefObject, IChequeTaskProcessor
    {
        /// <summary>
        /// Holds records of completed voids until a reconciliation succeeds. It is cleared only
        /// then, so records carry over to the next Z report.
        /// </summary>
        private SerializableCache<ReconciliationRecord> _giftcard_reconciliation_cache;
        /// <summary>
        /// Holds cancellations still waiting to be voided. An entry is removed only after its void
        /// succeeds.
        /// </summary>
        private SerializableCache<ReconciliationRecord> _giftCancelCache;
        public bool IsPrimary => true;

        public override object InitializeLifetimeService()
        {
            // A null lease means the remoting lease never expires, so the object is not
            // disconnected while the host still holds a proxy to it.
            return null;
        }

        /// <summary>
        /// Read once from settings when the object is built, then sent with every reconciliation
        /// request.
        /// </summary>
        private readonly string _merchantId = Settings.Default.GiftMerchantId;


        public ChequeTaskProcessor(SerializableCache<ReconciliationRecord> giftcardreconciliationCache, SerializableCache<ReconciliationRecord> _giftcardCancellationCache)
        {
            _giftcard_reconciliation_cache = giftcardreconciliationCache;
            _giftCancelCache = _giftcardCancellationCache;
        }


        public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager)
        {
            try
            {
                // Voids run in enumeration order. The first failure throws and ends the loop, so
                // that item and any later ones stay queued.
                foreach (var queued in _giftCancelCache.KeyValuePair)
                {
                    var item = queued.Value;
                    try
                    {
                        PluginContext.Log.Info($"Call Gift ApiVoidRequest.");
                        var cancelResult = GiftCardApiClient.ApiVoidRequest(item);

                        // Any failure stops here, so the item is not added for reconciliation.
                        if (!cancelResult.IsSuccessful)
                        {
                            PluginContext.Log.Error($"ApiVoidRequest returne Status: {cancelResult.IsSuccessful} Message: {cancelResult.ErrorMessage}");
                            // Any CafeSessionException stops the remaining voids, skips
                            // reconciliation and the Z report; the outer catch logs it.
                            throw new CafeSessionException(Resource.RefundFailed ?? "");
                        }
                        PluginContext.Log.Info($"End call.");
                        // A new Guid key for each void means a record never overwrites another
                        // entry in the reconciliation cache.
                        _giftcard_reconciliation_cache.AddOrUpdate(Guid.NewGuid(), item);
                        // A voided item leaves the queue, so the next Z report does not void it again.
                        _giftCancelCache.Delete(queued.Key);
                    }
                    catch (WebException ex)
                    {
                        PluginContext.Log.Error("Failed to cancel payment: " + item.ReferenceNumber + ". CardNo: " + item.Gencode + item.CardNumber);
                        // Turning a network error into a CafeSessionException sends it to the
                        // outer catch, which rethrows it and so stops the Z report.
                        throw new CafeSessionException(ex.Message);
                    }

                }

                // The while loop runs another round only when a popup answer sets tryAgain;
                // reconciled records whether any round succeeded.
                var tryAgain = true;
                var reconciled = false;
                while (tryAgain)
                {
                    try
                    {
                        // Reset at the start of each round, so only a popup answer can schedule
                        // another round.
                        tryAgain = false;
                        // The date comes from the session's open time and not from the clock, so a
                        // session opened before midnight reports its opening day. If no session is
                        // found, the resulting exception goes to the catch below, which offers a
                        // retry.
                        var businessDate = PluginContext.Operations.TryGetCafeSessionByCashRegister(device).OpenTime.Date.ToString("yyyyMMdd");

                        var giftReconciliationRequest = new ApiReconciliationRequest
                        {
                            MerchantId = _merchantId,
                            BusinessDate = businessDate,
                            ReconciliationRecords = _giftcard_reconciliation_cache.Items
                        };

                        var counter = 0;
                        var giftcardReconciliationResult = new ApiReconciliationResponse { IsSuccessful = false };
                        //USE THREE ATTEMPTS IF YOU GET A RESPONSE FROM THE SERVER
                        do
                        {
                            PluginContext.Log.Info($"Call Gift ApiReconciliationRequest.");
                            // An "as" cast that yields null counts as a failure, like an
                            // unsuccessful response.
                            giftcardReconciliationResult = GiftCardApiClient.ApiReconciliationRequest(giftReconciliationRequest) as ApiReconciliationResponse;
                            PluginContext.Log.Info($"End call.");
                            counter++;
                            // The one-second pause follows every call, including a successful one.
                            // A round of fail, fail, success therefore makes three calls and waits
                            // three seconds.
                            Thread.Sleep(1000);
                        } while (counter < 3 && !(giftcardReconciliationResult?.IsSuccessful ?? false));

                        if (!(giftcardReconciliationResult?.IsSuccessful ?? false))
                        {
                            if (giftcardReconciliationResult?.ErrorMessage != null)
                            {
                                viewManager.ShowErrorPopup(
                                    $"{giftcardReconciliationResult.ErrorMessage}\n" +
                                    $"Error Code: {giftcardReconciliationResult.ErrorCode}");
                            }

                            tryAgain = viewManager.ShowYesNoPopup("Gift Card service is unavailable.", "Want to try again?");
                            if (tryAgain)
                                continue;
                            // This exception is caught by the catch below, which shows a second
                            // retry popup. Declining that popup too ends the loop with reconciled
                            // still false, and the method then returns without throwing.
                            throw new CafeSessionException("The user canceled the repetition of the script.");
                        }

                        reconciled = true;
                    }
                    catch (Exception ex)
                    {
                        PluginContext.Log.Error(ex.Message);
                        // Any error in a round ends up here, whether from the service, a missing
                        // session or the decline above. The cashier's answer decides whether the
                        // loop runs again.
                        tryAgain = viewManager.ShowYesNoPopup($"Gift Card service: " + ex.Message, "Want to try again?");
                    }
                }

                // Cleared only after a successful reconciliation; otherwise records are kept.
                if (reconciled)
                    _giftcard_reconciliation_cache.Clear();
            }
            catch (Resto.Front.Api.Exceptions.CafeSessionException ex)
            {
                // A failed void stops the Z report, so the voids and the reconciliation are tried
                // again before the session closes.
                PluginContext.Log.Error(ex.Message);
                throw;
            }
        }


        //INTERFACE IChequeTaskProcessor

        public void AfterDoCheckAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager)
        {
        }

        public void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager)
        {
        }

        public BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions,
            IViewManager viewManager)
        {
            return null;
        }

        public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {

        }

        public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {

        }

    }
}
