/*
 * Serves the HTTP calls the waiter app makes for a POS order: a ping, a GET that reports the
 * guest's wallet or bonus payment limit, a POST that binds a guest to the order, and a DELETE that
 * unbinds them. These calls are linked through the order's "GuestInfo" external data. Checkin
 * saves the serialized guest info there, the GET reads it back, and checkout deletes it before
 * removing the order's clients. Three methods share the action name "orders", so the HTTP verb
 * picks which one runs. Checkin and checkout report failures as a 200 response with WaiterMessage
 * set, not as an error status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using LormeDor.Front.Remarked.JsonRpc.Properties;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.GetGuest;
using LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.WaiterApi.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.WaiterApi
{
    [Route("[controller]")]
    public class RemarkedController : ApiController
    {
        /// <summary>
        /// Prefix added to the start of each log line this controller writes.
        /// </summary>
        static readonly string Sourse = "[RemarkedLoyalty.RemarkedController]:";

        readonly string _webServerEndPoint = $"http://localhost:{RemarkedPlugin.CurrentPluginSettings.Loyalty.IikoWaiterSettings.Port}/Remarked";

        /// <summary>
        /// requset in official iiko waiter from AndroidManifest.xml meta-data androidiiko:androidResourceLoyaltyApiBaseUrl
        /// </summary>
        [HttpGet]
        [ActionName("ping")]
        public void Get()
        {
            // Only writes a log line; because the action returns void, the app gets 204 No Content
            // with no body.
            PluginContext.Log.Info(Sourse + "Ping from iiko waiter, request " + _webServerEndPoint + "/ping");
        }

        /// <summary>
        /// Запрос дополнительной информации по уже добавленным клиентами бонусным картам и собственным деньгам
        /// </summary>
        [HttpGet]
        [ActionName("orders")]
        public IHttpActionResult Loyalty(Guid id, string name)
        {
            // This call is outside the try block, so if it fails, the failure is not turned into
            // the 204 that the catch returns.
            var order = PluginContext.Operations.GetOrderById(id);
            // Starts with an empty wallet list, so a loyalty answer with no guest still contains
            // an empty UserWallets array.
            var loyaltyResponse = new LoyaltyResponse { UserWallets = new List<UserWallet>() };
            var paymentLimitsResponse = new PaymentLimitsResponse(0);
            try
            {
                // GuestCheckin writes this value. If it is missing or empty, no guest is checked
                // in and guestRegistrationResponse stays null.
                var guestInfo = order.TryGetOrderExternalDataByKey("GuestInfo");
                GuestRegistrationResponse guestRegistrationResponse = null;
                if (!string.IsNullOrEmpty(guestInfo))
                {
                    guestRegistrationResponse = JsonConvert.DeserializeObject<GuestRegistrationResponse>(guestInfo);
                }

                // The comparison is ordinal and case-sensitive, so "Loyalty" does not match and
                // drops through to the empty Ok at the end.
                if (string.Equals(name, "loyalty", StringComparison.Ordinal))
                {
                    PluginContext.Log.Info(Sourse + "Get loyalty from iiko waiter " + _webServerEndPoint);
                    if (guestRegistrationResponse != null)
                    {
                        // The wallet uses the order id, not a guest id. Its name joins Name and
                        // Surname with one space, so "X" and "Y" give "X Y".
                        var userWallet = new UserWallet
                        {
                            Id = id,
                            Balance = (decimal)guestRegistrationResponse.TotalBalance,
                            Name = guestRegistrationResponse.Name + " " + guestRegistrationResponse.Surname
                        };
                        loyaltyResponse.UserWallets.Add(userWallet);
                    }

                    PluginContext.Log.Info(Sourse + "Loyalty response " + JsonConvert.SerializeObject(loyaltyResponse));
                    // Returned even without guest info; in that case UserWallets is empty.
                    return Ok(loyaltyResponse);
                }

                if (string.Equals(name, "paymentLimits", StringComparison.Ordinal))
                {
                    PluginContext.Log.Info(Sourse + "Get paymentLimits from iiko waiter " + _webServerEndPoint);
                    if (guestRegistrationResponse != null)
                    {
                        // If the helper returns null, or the limit is null, BonusSum falls back to
                        // 0; a limit of 150 gives BonusSum 150.
                        var discountsWithBonusAmount = LoyaltyHelper.GetDiscountsAndGiftsInfo(order, guestRegistrationResponse.Id)?.WithdrawBonusLimit;
                        paymentLimitsResponse.BonusSum = discountsWithBonusAmount ?? 0;

                        PluginContext.Log.Info(Sourse + "paymentLimits response " + JsonConvert.SerializeObject(paymentLimitsResponse));
                        return Ok(paymentLimitsResponse);
                    }
                }

                // Reached for paymentLimits without guest info and for any other name; Ok() sends
                // a 200 with no body.
                PluginContext.Log.Info(Sourse + "paymentLimits external data with guest indo is null, returning 0 bonus sum");
                return Ok();
            }
            catch (Exception ex)
            {
                // The format string gets the whole exception, so the logged text includes its type
                // and stack trace.
                var errorMessage = string.Format(Resource.RemarkedControllerGetloyaltyError, ex);
                PluginContext.Log.Error(Sourse + errorMessage);
                loyaltyResponse.WaiterMessage = errorMessage;
                // Any failure inside the try block reaches the app as 204 No Content with no body.
                return StatusCode(HttpStatusCode.NoContent);
            }
        }

        /// <summary>
        /// Привязка, валидация и отвязка гостя к/от заказа для отображения в iikoWaiter.
        /// </summary>
        /// <param name="id">id заказа</param>
        /// <param name="name">checkin</param>
        /// <param name="request">id карты или номер </param>
        [HttpPost]
        [ActionName("orders")]
        public IHttpActionResult Checkin(Guid id, string name, CheckinRequest request)
        {
            var operationService = PluginContext.Operations;
            var checkinResponse = new CheckinResponse();
            var order = operationService.GetOrderById(id);

            // Only the name "checkin" is handled; any other value ends in the 404 below.
            if (name == "checkin")
            {
                PluginContext.Log.Info($"{Sourse}Checkin from iiko waiter, request {_webServerEndPoint}/orders/{id}/checkin , order # {order.Number}");
                try
                {

                    // Spaces are removed from the card id or number, so "12 34" becomes "1234". A
                    // null request throws here and is reported by the general catch.
                    return GuestCheckin(operationService, order, request.Value.Replace(" ", ""), checkinResponse);
                }
                catch (AggregateException aggregateException)
                {
                    // Handle runs the lambda for each inner exception. An inner exception that is
                    // not an ApiResponseException is rethrown from inside this catch block, so the
                    // catch blocks below never see it and it leaves the action.
                    aggregateException.Handle((ex) =>
                    {
                        if (!(ex is ApiResponseException apiResponseException))
                            throw ex;

                        // This is a substring match on the message text. When there are several
                        // inner exceptions, the last one handled sets WaiterMessage.
                        if (apiResponseException.Message.Contains("guest not found"))
                        {
                            // Shows the value exactly as the waiter typed it, spaces included.
                            checkinResponse.WaiterMessage = string.Format(Resource.RemarkedControllerGuestNotFrondError, request.Value);
                        }
                        else
                        {
                            PluginContext.Log.Error(string.Format("{0}Checkin Validation Failed:\n{1}", Sourse, apiResponseException));
                            checkinResponse.WaiterMessage = "Checkin Validation Failed. \n" + apiResponseException.Message + ".";
                        }

                        return true;
                    });
                    return Ok(checkinResponse);
                }
                catch (HttpRequestException httpRequestException)
                {
                    var errorText = string.Format("Checkin validation failed!\n{0}", httpRequestException);
                    PluginContext.Log.Error(errorText);
                    checkinResponse.WaiterMessage = errorText;
                    return Ok(checkinResponse);
                }
                catch (EntityAlreadyInUseException)
                {
                    // Raised when the order is being edited at the checkout; the app is told to
                    // try again later.
                    PluginContext.Log.Error(Sourse + "Checkin Validation Failed. Entity already in use.");
                    checkinResponse.WaiterMessage =
                        "Checkin Validation Failed. At the moment, the order is being edited at the checkout. Try later.";
                    return Ok(checkinResponse);
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error(string.Format("{0}Checkin Validation Failed:\n{1}", Sourse, ex));
                    checkinResponse.WaiterMessage = "Checkin Validation Failed. \n" + ex.Message + ".";
                    return Ok(checkinResponse);
                }
            }
            // Any name other than "checkin" gets 404 Not Found.
            throw new HttpResponseException(HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Отмена чекина
        /// </summary>
        /// <param name="id">id заказа</param>
        /// <param name="name">checkin</param>
        /// <param name="request">id карты или номер </param>
        [HttpDelete]
        [ActionName("orders")]
        public IHttpActionResult CheckOut(Guid id, string name, CheckinRequest request)
        {
            var operationService = PluginContext.Operations;
            var checkinResponse = new CheckinResponse();
            var order = operationService.GetOrderById(id);

            // Same rule as checkin: only "checkin" is handled, and anything else gets 404.
            if (name == "checkin")
            {
                PluginContext.Log.Info($"{Sourse}Checkout from iiko waiter, request {_webServerEndPoint}/orders/{id}/checkin , order # {order.Number}");
                try
                {
                    return CheckOut(order, operationService, checkinResponse);
                }
                catch (HttpRequestException httpRequestException)
                {
                    var errorText = string.Format("Checkout validation failed!\n{0}", httpRequestException);
                    PluginContext.Log.Error(errorText);
                    checkinResponse.WaiterMessage = errorText;
                    return Ok(checkinResponse);
                }
                catch (EntityAlreadyInUseException)
                {
                    PluginContext.Log.Error(Sourse + "Checkout Validation Failed. Entity already in use.");
                    checkinResponse.WaiterMessage =
                        "Checkout Validation Failed. At the moment, the order is being edited at the checkout. Try later.";
                    return Ok(checkinResponse);
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error(string.Format("{0}Checkout Validation Failed:\n{1}", Sourse, ex));
                    checkinResponse.WaiterMessage = "Checkout Validation Failed. \n" + ex.Message + ".";
                    return Ok(checkinResponse);
                }
            }
            throw new HttpResponseException(HttpStatusCode.NotFound);
        }

        IHttpActionResult CheckOut(IOrder order, IOperationService os, CheckinResponse response)
        {
            // Whether GuestInfo is present decides the path. Without it, nothing is removed and
            // the "guest not found in order" message is returned.
            if (!string.IsNullOrEmpty(order.TryGetOrderExternalDataByKey("GuestInfo")))
            {
                // The guest data is deleted first, so if the removals below fail, GuestInfo is
                // already gone.
                os.DeleteOrderExternalData("GuestInfo", order, LoyaltyProvider.Credentials);
                // Re-read so the removals below work on the order as it stands after the deletion.
                order = os.GetOrderById(order.Id);

                if (order.CustomerIds.Any())
                {
                    // The order is re-read before each removal. The method returns 204 as soon as
                    // one client is removed, so clients later in the list stay on the order.
                    foreach (Guid customerId in order.CustomerIds)
                    {
                        order = os.GetOrderById(order.Id);
                        if (os.RemoveOrderClient(order, os.GetClientById(customerId), LoyaltyProvider.Credentials))
                        {
                            return StatusCode(HttpStatusCode.NoContent);
                        }
                    }
                }
            }
            else
            {
                response.WaiterMessage = string.Format(Resource.RemarkedControllerGuestNotFoundInOrderError, order.Number);
                return Ok(response);
            }

            // Reached when GuestInfo existed but the order had no customers, or no removal
            // returned true.
            response.WaiterMessage = string.Format(Resource.RemarkedControllerCheckoutError, order.Number);
            return Ok(response);
        }

        /// <summary>
        /// Returns 204 when the guest is bound to the order, or a 200 carrying WaiterMessage when
        /// binding fails.
        /// </summary>
        IHttpActionResult GuestCheckin(IOperationService operationService, IOrder order, string guestSearchData, CheckinResponse checkinResponse)
        {
            // Looks up the guest from the search text, then finds or creates the POS client by
            // phone and updates its details.
            var guestInfo = LoyaltyHelper.GetGuestInfo(guestSearchData);
            var client = LoyaltyHelper.GetOrCreateOrChangeInfoClientByPhone(guestInfo, operationService);
            if (operationService.AddClientToOrder(order, client, LoyaltyProvider.Credentials))
            {
                PluginContext.Log.Info(string.Format("{0}Client {1} {2} was successfully binding to order {3}", Sourse, client.Name, client.Surname, order.Number));
                PluginContext.Operations.AddNotificationMessage(
                    string.Format(Resource.RemarkedControllerSuccessCheckinMessage, client.Name, client.Surname, order.Number), "RemarkedPlugin");
                // Re-read after binding, so the external data is written against the order's
                // current state.
                order = PluginContext.Operations.GetOrderById(order.Id);
                // The GET action and checkout later read this GuestInfo value.
                operationService.AddOrderExternalDataWithRetries("GuestInfo", JsonConvert.SerializeObject(guestInfo), false, order,
                    LoyaltyProvider.Credentials);
                if (RemarkedPlugin.CurrentPluginSettings.Loyalty.MakeDiscountAfterCheckin)
                {
                    // Runs only when the setting is on; it applies the discounts and gifts found
                    // for this guest on this order.
                    LoyaltyProvider.CheckLoyaltyResponse(LoyaltyHelper.GetDiscountsAndGiftsInfo(order, guestInfo.Id), operationService, order);
                }

                return StatusCode(HttpStatusCode.NoContent);
            }
            PluginContext.Log.Warn(string.Format("{0}Failed binding client to order {1}(", Sourse, order.Number));
            var errorMessage = string.Format(Resource.RemarkedControllerCheckinError, order.Number);

            // The error is shown on the POS and also sent back to the app.
            PluginContext.Operations.AddErrorMessage(errorMessage, "RemarkedPlugin");
            checkinResponse.WaiterMessage = errorMessage;

            return Ok(checkinResponse);
        }
    }
}
