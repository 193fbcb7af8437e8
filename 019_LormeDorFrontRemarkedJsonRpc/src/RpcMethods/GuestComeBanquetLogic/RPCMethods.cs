/*
 * Handles the GuestComeBanquet JSON-RPC call. It looks up a reserve by id, rejects the request
 * when the type is "reserve" or the status is not "come", and then starts the banquet through the
 * front API. If the reserve has no order yet, one is created and bound to it first, and then a
 * StartBanquet edit session is submitted. The reserve is then read again, its data goes back
 * wrapped in an RpcRequestConstructor, and its entry is removed from the shared
 * ReservesObjectCache. Any failure is logged and reaches the caller as a JsonRpcException.
 */
using AustinHarris.JsonRpc;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods.GuestComeBanquetLogic
{
	internal class RPCMethods : JsonRpcService
	{
		#region Methods names

		/// <summary>
		/// Used both as the method name in the response and in the error log text.
		/// </summary>
		private const string _methodName = "GuestComeBanquet";

		#endregion

		[JsonRpcMethod]
		public static object GuestComeBanquet(
			System.Guid guid,                                           // GUID of the banquet.
			System.DateTime date,                                       // Date of the banquet.
			DateTime? registerTime,                                     // Time of the banquet registration.
			DateTime? comingTime,                                       // Time of the guests arriving.
			Guest guest,                                                // Information about the guest.
			int duration,                                               // Duration of the banquet.
			string type,                                                // Type of banquet.
			int guestCount,                                             // Number of guests.
			string status,                                              // Status of the banquet.
			string comment,                                             // Banquet comment.
			List<string> tablesGUIDs,                                   // List of table GUIDs.
			bool isBanquet)                                             // Indicator that the reserve is a banquet.
		{
			try
			{
				// Look up the banquet.
				IReserve banquet = PluginContext.Operations.TryGetReserveById(guid)
					?? throw new Exception($"Banquet with id '{guid}' not found.");

				// Check order type
				if (type.Equals("reserve"))
				{
					// Any other type passes this check, because the comparison is an exact,
					// case-sensitive match. A null type throws NullReferenceException, which the
					// generic catch below wraps.
					throw new Exception($"For the GuestComeBanquet method, the order type {type} is not valid.");
				}

				// Check order status
				if (!status.Equals("come"))
				{
					throw new Exception($"For the GuestComeBanquet method, the order status {status} is not valid.");
				}

				// TryStartBanquet either returns true or lets its exception through, so execution
				// only gets here after the start has been submitted.
				var isOrderToBeCreated = TryStartBanquet(banquet);

				// Read again so the order check below sees the reserve as stored after the start.
				banquet = PluginContext.Operations.TryGetReserveById(guid)
					?? throw new Exception($"Error receiving banquet with id '{guid}' after start.");

				if (banquet.Order == null)
				{
					throw new Exception($"Order not found or not created aftef start banquet '{banquet.Id}'.");
				}

				var order = PluginContext.Operations.TryGetOrderById(banquet.Order.Id);
				if (isOrderToBeCreated)
				{
					PluginContext.Log.Info($"Reserve '{banquet.Id}' started. Order #{order.Number}({order.Id}) created.");
				}

				// Create the object expected by our service.
				var obj = new GuestComeBanquetDTO.GuestComeBanquetObjToReturn()
				{
					Guid = banquet.Id,
					Date = banquet.EstimatedStartTime,
					ComingTime = (DateTime)banquet.GuestsComingTime,
					Status = status,
					IsBanquet = banquet.IsBanquet.ToString()
				};

				// Construct a response that our service understands.
				var ret = new RpcRequestConstructor<GuestComeBanquetDTO.GuestComeBanquetObjToReturn>(_methodName, obj);

				// The reserve stays cached if any earlier step throws, for example when the cast
				// of a null GuestsComingTime fails.
				if (RemarkedPlugin.ReservesObjectCache.Contains(banquet.Id))
				{
					RemarkedPlugin.ReservesObjectCache.Delete(banquet.Id);
				}

				// Return response.
				return ret;
			}
			catch (JsonRpcException ex)
			{
				PluginContext.Log.Error($"error in {_methodName} method {ex}");
				// Errors that are already JSON-RPC errors go out with their own code and are not
				// wrapped.
				throw ex;
			}
			catch (Exception ex)
			{
				PluginContext.Log.Error($"error in {_methodName} method {ex}");
				// Every other exception becomes error code -27000, with the full exception text in
				// the message.
				throw new JsonRpcException(-27000, $"error in {_methodName} method {ex}", null);
			}
		}

		/// <summary>
		/// Ensures the reserve has an order, then submits StartBanquet for the current user under
		/// PIN credentials. It re-reads the reserve and demands that an order exists. It returns
		/// true, and any exception propagates.
		/// </summary>
		private static bool TryStartBanquet(IReserve banquet)
		{
			try
			{
				// Create an order if there is none.
				if (banquet.Order == null)
				{
					CreateOrder(banquet);
				}

				// Re-read so that StartBanquet receives the reserve together with any order that
				// CreateOrder just bound to it.
				banquet = PluginContext.Operations.GetReserveById(banquet.Id);

				var credentials = PluginContext.Operations.AuthenticateByPin("PIN_PLACEHOLDER");
				var session = PluginContext.Operations.CreateEditSession();
				var user = PluginContext.Operations.GetCurrentUser();

				// Start the banquet.
				session.StartBanquet(banquet, user);
				PluginContext.Operations.SubmitChanges(session, credentials);

				banquet = PluginContext.Operations.TryGetReserveById(banquet.Id)
					?? throw new System.NullReferenceException($"Error receiving banquet with id '{banquet.Id}' after start.");

				if (banquet.Order == null)
				{
					// GuestComeBanquet catches this as a plain Exception and turns it into error
					// -27000.
					throw new System.NullReferenceException($"Order not found or not created aftef start banquet '{banquet.Id}'.");
				}

				var order = PluginContext.Operations.TryGetOrderById(banquet.Order.Id);
				PluginContext.Log.Info($"Banquet '{banquet.Id}' started. Order #{order.Number}({order.Id}) created.");

				return true;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Creates an order on the reserve's tables in a single edit session. The session adds the
		/// client's name as a guest, binds the reserve and copies its guest count. The client
		/// itself is attached only after the submit.
		/// </summary>
		private static IOrder CreateOrder(IReserve banquet)
		{
			try
			{
				var tables = banquet.Tables;

				var credentials = PluginContext.Operations.AuthenticateByPin("PIN_PLACEHOLDER");
				var session = PluginContext.Operations.CreateEditSession();
				var stubOrder = session.CreateOrder(tables, null, false, null);

				session.AddOrderGuest(banquet.Client.Name, stubOrder);
				session.BindReserveToOrder(banquet, stubOrder);
				session.ChangeEstimatedOrderGuestsCount(banquet.GuestsCount, stubOrder);

				// Get maps the stub from the session to the order created by the submit.
				var tmpOrder = PluginContext.Operations.SubmitChanges(session, credentials).Get(stubOrder);

				tmpOrder = PluginContext.Operations.GetOrderById(tmpOrder.Id);

				// Done outside the session, because it needs the order that the submit has already
				// created.
				PluginContext.Operations.AddClientToOrder(tmpOrder, banquet.Client, credentials);

				return PluginContext.Operations.GetOrderById(tmpOrder.Id);
			}
			catch (Exception)
			{
				throw;
			}
		}
	}
}
