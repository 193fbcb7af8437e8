using AustinHarris.JsonRpc;                                         // Required for JSON-RPC functionality.
using Resto.Front.Api;                                              // Required to use Resto.Front.Api functionality.
using Resto.Front.Api.Data.Brd;                                     // Required for the IReserve interface.
using Resto.Front.Api.Data.Common;                                  // Required for the IEntity interface.
using Resto.Front.Api.Data.Orders;                                  // Required for the IOrder interface.
using System;                                                       // Required for the Guid type.
using System.Collections.Generic;                                   // Required for the List<T> type.

namespace LormeDor.Front.Remarked.JsonRpc.RpcMethods.GuestComeReserveLogic
{
	/// <summary>
	/// JSON-RPC service for marking guests as arrived for a plain reserve. It activates the
	/// reserve, which creates its order.
	/// </summary>
	internal class RPCMethods : JsonRpcService
	{
		#region Methods names

		private const string _methodName = "GuestComeReserve";

		#endregion

		[JsonRpcMethod]
		public static object GuestComeReserve(
			System.Guid guid,                                           // GUID of the reserve.
			System.DateTime date,                                       // Date of the reserve.
			DateTime? registerTime,                                     // Time of the reserve registration.
			DateTime? comingTime,                                       // Time of the guests arriving.
			Guest guest,                                                // Information about the guest.
			int duration,                                               // Duration of the reserve.
			string type,                                                // Type of reserve.
			int guestCount,                                             // Number of guests.
			string status,                                              // Status of the reserve.
			string comment,                                             // Reserve comment.
			List<string> tablesGUIDs,                                   // List of table GUIDs.
			bool isBanquet                                              // Indicator that the reserve is a banquet.
		)
		{
			try
			{
				// Look up the reserve.
				IReserve reserve = PluginContext.Operations.TryGetReserveById(guid)
					?? throw new Exception($"Reserve with id '{guid}' not found.");

				// Check order type
				if (!type.Equals("reserve"))
				{
					// Only the exact, case-sensitive type "reserve" is accepted. Banquets go
					// through GuestComeBanquet.
					throw new Exception($"For the GuestComeReserve method, the order type {type} is not valid.");
				}

				// Check order status
				if (!status.Equals("come"))
				{
					// Only the status "come" is accepted. A null type or status ends as error
					// -27000.
					throw new Exception($"For the GuestComeReserve method, the order status {status} is not valid.");
				}

				IOrder order;
				// The log line is written only when activation returns an order.
				if (TryStartReserve(reserve, out order))
				{
					PluginContext.Log.Info($"Reserve '{reserve.Id}' started. Order #{order.Number}({order.Id}) created.");
				}

				// Reload the reserve to get its state after activation.
				reserve = PluginContext.Operations.TryGetReserveById(guid) ?? reserve;

				// Create the object expected by our service.
				var obj = new GuestComeReserveDTO.GuestComeReserveObjToReturn()
				{
					Guid = reserve.Id,
					Date = reserve.EstimatedStartTime,
					ComingTime = (DateTime)reserve.GuestsComingTime,
					Status = status,
					IsBanquet = reserve.IsBanquet.ToString()
				};

				// Construct a response that our service understands.
				var ret = new RpcRequestConstructor<GuestComeReserveDTO.GuestComeReserveObjToReturn>(_methodName, obj);

				// Drops the cached entry for this reserve once the guests have come.
				if (RemarkedPlugin.ReservesObjectCache.Contains(reserve.Id))
				{
					RemarkedPlugin.ReservesObjectCache.Delete(reserve.Id);
				}

				// Return response.
				return ret;
			}
			catch (JsonRpcException ex)
			{
				PluginContext.Log.Error($"error in {_methodName} method {ex}");
				throw ex;
			}
			catch (Exception ex)
			{
				PluginContext.Log.Error($"error in {_methodName} method {ex}");
				// Any failure other than a JSON-RPC error reaches the caller as error -27000 with
				// the exception text.
				throw new JsonRpcException(-27000, $"error in {_methodName} method {ex}", null);
			}
		}

		/// <summary>
		/// Activates the reserve, adds the client name as a guest and submits everything in one
		/// session. The out parameter receives the created order.
		/// </summary>
		private static bool TryStartReserve(IReserve reserve, out IOrder order)
		{
			try
			{
				var credentials = PluginContext.Operations.AuthenticateByPin("PIN_PLACEHOLDER");
				var session = PluginContext.Operations.CreateEditSession();
				var stubOrder = session.ActivateReserve(reserve);

				session.AddOrderGuest(reserve.Client.Name, stubOrder);

				var entries = PluginContext.Operations.SubmitChanges(session, credentials);
				// Get maps the stub from ActivateReserve to the order that was actually created.
				order = entries.Get(stubOrder);

				PluginContext.Log.Info($"Reserve '{reserve.Id}' started. Order #{order.Number} ({order.Id}) created.");

				// Return TRUE if the order was found, otherwise, FALSE.
				return order != null;
			}
			catch (Exception)
			{
				throw;
			}
		}
	}
}
