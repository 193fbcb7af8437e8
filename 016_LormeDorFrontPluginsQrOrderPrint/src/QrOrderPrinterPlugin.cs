/*
 * Turns text typed by a scanner, received through a keyboard listener, into a kitchen status
 * change for one order. The scanned text holds an order number and a cooking place separated by
 * "___". The place is widened to every place that shares a configured group with it. The open
 * order with that number, last changed on a terminal of this host's group, is then matched to its
 * kitchen order. That kitchen order's non-deleted items at those places move to the status given
 * in settings. The constructor wires the listener to ChangeCurrentQr, and Dispose unhooks and
 * releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LormeDor.Devices.KeyboardListener;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.UI;
using Resto.Front.Api.Data.Orders;

namespace LormeDor.Front.Plugins.QrOrderPrinter
{	
	[PluginLicenseModuleId(21016318)]
    public sealed class QrOrderPrinterPlugin : IFrontPlugin
	{
		/// <summary>
		/// Holds only "Ru" or "En" after the constructor normalizes the setting.
		/// </summary>
		private string keyboardLayoutLanguage;
		/// <summary>
		/// Each entry is disposed in Dispose in its own try block, so one failing disposal does not
		/// stop the rest.
		/// </summary>
		private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
		private KeyboardListener _keyboardListener;

		/// <summary>
		/// Any exception here is logged and swallowed, so the host still loads the plugin, but
		/// without a listener if the failure came before the subscription.
		/// </summary>
		public QrOrderPrinterPlugin()
		{
			try
			{
				PluginContext.Log.Info("Initializing QrOrderPrinter Plugin");
				// The comparison ignores case: "ru" gives "Ru", while "De", an empty value or null
				// all give "En".
				keyboardLayoutLanguage = string.Equals(Properties.Settings.Default.KeyboardLayoutLanguage, "Ru", StringComparison.OrdinalIgnoreCase) ? "Ru" : "En";
				_keyboardListener = new KeyboardListener(keyboardLayoutLanguage);
				_keyboardListener.Clear();
				// Each text the listener produces runs the whole lookup and status change in
				// ChangeCurrentQr.
				_keyboardListener.NewText += ChangeCurrentQr;

                PluginContext.Log.Info("QrOrderPrinter Plugin started");
                PluginContext.Operations.AddNotificationMessage("Plugin QrOrderPrinter successfully started", "QrOrderPrinter", null);
            }
            catch (Exception e)
			{
				PluginContext.Log.Error(e.Message);
			}
		}

		/// <summary>
		/// Runs the same pipeline as ChangeCurrentQr but reads only the text in Item1. It returns
		/// false on a malformed code or an unknown order, and true otherwise, even when no kitchen
		/// order or no matching item is found.
		/// </summary>
		private bool ScanQr((string, IOrder, IOperationService, IViewManager) arg)
		{
			PluginContext.Log.Info("Got Message from QR Scanner " + arg.Item1);
			// Empty pieces are dropped, so "15___Bar" and "15______Bar" both give ["15","Bar"].
			// "15___" gives one piece and is rejected, and "15___Bar___x" ignores "x".
			string[] barcode = arg.Item1.Split(new[] { "___" }, StringSplitOptions.RemoveEmptyEntries);

			if (barcode.Length < 2 || string.IsNullOrEmpty(barcode[0]) || string.IsNullOrEmpty(barcode[1]))
			{
				PluginContext.Log.Error("Invalid barcode format");
				return false;
			}

			string orderIdFromQr = barcode[0];
			string cookingPlaceFromQr = barcode[1];
			PluginContext.Log.Info("Order ID in QR " + orderIdFromQr);
			PluginContext.Log.Info("Cooking places in QR " + cookingPlaceFromQr);

			List<string> cookingPlaces = new List<string>();

			// Each entry is a ';'-separated group. An exact, case-sensitive hit on any member adds
			// the whole group. With the defaults, scanning "Бар" hits both entries and adds Кухня,
			// Бар, Бар, Кальян.
			foreach (var united in Properties.Settings.Default.UnitedTMP)
			{
				string[] splittedUnited = united.Split(new[] { ';' });

				foreach (string place in splittedUnited)
				{
					if (place.Equals(cookingPlaceFromQr))
					{
						cookingPlaces.AddRange(splittedUnited);
						// Stops only the current entry, so later entries are still checked and a
						// place in several groups merges all of them.
						break;
					}
				}
			}
			// Added unconditionally, so a place that is in no group still yields a one-item list.
			cookingPlaces.Add(cookingPlaceFromQr);
			// Removes the duplicates that overlapping groups create and keeps first-seen order;
			// the example above ends as Кухня, Бар, Кальян.
			cookingPlaces = cookingPlaces.Distinct().ToList();

			var hostTerminalsGroup = PluginContext.Operations.GetHostTerminalsGroup();
			var terminals = PluginContext.Operations.GetTerminalsGroupTerminals(hostTerminalsGroup);
			// This is a lazy sequence, so it is enumerated again for every order tested in the
			// filter below.
			var terminalIds = terminals.Select(t => t.Id);

			// Numbers are compared as strings, so the scanned text must equal Number.ToString()
			// exactly; "015" does not match order 15.
			var order = PluginContext.Operations.GetOrders(false, false)
				.FirstOrDefault(i => terminalIds.Contains(i.LastChangedTerminalId) && i.Number.ToString() == orderIdFromQr);

			if (order == null)
			{
				PluginContext.Log.Warn("Couldn`t find order");
				return false;
			}

			PluginContext.Log.Info($"Order: {order.Number}: {order.Id}");
			PluginContext.Log.Info("The cooking spots are selected: " + string.Join(", ", cookingPlaces) + ".");

			if (!string.IsNullOrEmpty(cookingPlaceFromQr))
			{
				// If several kitchen orders point to the same base order, only the first returned
				// is used.
				var kitchenOrder = PluginContext.Operations.GetKitchenOrders()
					.FirstOrDefault(o => o.BaseOrderId == order.Id);

				if (kitchenOrder != null)
				{
					try
					{
						PluginContext.Log.Info($"Kitchen order №{kitchenOrder.Number} : {kitchenOrder.Id}. BaseOrderId {kitchenOrder.BaseOrderId}");

						PluginContext.Log.Info("Items: ");
						foreach (var item in kitchenOrder.Items)
						{
							PluginContext.Log.Info($"item ID{item.Id}. Kitchen.Name: {item.Kitchen.Name} : {item.Kitchen.Id}");
						}

						// Items are matched by kitchen name, not id, and the name must equal an
						// entry of the widened list exactly.
						var cookingItems = kitchenOrder.Items
							.Where(i => !i.Deleted && cookingPlaces.Contains(i.Kitchen.Name))
							.ToList();

						PluginContext.Log.Info("Order positions:");
						foreach (var i in kitchenOrder.Items)
						{
							PluginContext.Log.Info($"Id: {i.Id}. Type of cooking place: {i.Kitchen.Name} {i.Kitchen.Id}");
						}
						// Nothing is changed when no item matches, and no operator notification is
						// shown.
						if (!cookingItems.Any())
						{
							PluginContext.Log.Error("There are no items in the order with the specified cooking method.");
							return true;
						}

						var itemsToProcess = cookingItems.Select(i => i.Id).ToList();

						var status = Properties.Settings.Default.KitchenOrderItemProcessingStatus;
						KitchenOrderItemProcessingStatus kitchenOrderItemProcessingStatus;

						// The configured integer must be a defined member of the enum; any other
						// value falls back to Sent rather than failing.
						if (Enum.IsDefined(typeof(KitchenOrderItemProcessingStatus), status))
						{
							kitchenOrderItemProcessingStatus = (KitchenOrderItemProcessingStatus)status;
						}
						else
						{
							PluginContext.Log.Error("Incorrect status value. Default value is being used.");
							kitchenOrderItemProcessingStatus = KitchenOrderItemProcessingStatus.Sent;
						}

						// Only items are passed; the modifier list is empty.
						PluginContext.Operations.ChangeKitchenOrderItemsProcessingStatus(
							kitchenOrder,
							cookingItems,
							new List<IKitchenOrderModifierItem>(),
							kitchenOrderItemProcessingStatus
						);

						PluginContext.Log.Info($"[ChangeQr] Order {kitchenOrder.Number} has been successfully processed.");
						PluginContext.Log.Info(
							$"In the order: {kitchenOrder.Number}, dishes {string.Join(", ", itemsToProcess)} have been updated to  {kitchenOrderItemProcessingStatus.ToString()} status");
						// Tells the operator the kitchen order number, the widened places and how
						// many items changed.
						PluginContext.Operations.AddNotificationMessage(
							$"Заказ № {kitchenOrder.Number}. ТМП {string.Join(", ", cookingPlaces)}. Количество блюд, переведённых в статус  {kitchenOrderItemProcessingStatus.ToString()}: {itemsToProcess.Count}.",
							"QrOrderPrinter", null);
					}
					catch (Exception ex)
					{
						// Catches failures from the status change and from logging the items; the
						// notification is then skipped.
						PluginContext.Log.Error("Got Some Error while trying to print order", ex);
					}
				}
				else
				{
					PluginContext.Log.Warn("Couldn`t find order");
				}
			}

			return true;
		}

		/// <summary>
		/// Listener handler that runs the same steps as ScanQr, but each early exit just returns.
		/// </summary>
		private void ChangeCurrentQr(object sender, NewStringEventArgs e)
		{
			PluginContext.Log.Info("Got Message from QR Scanner " + e.Text);
            // Same parsing rule as ScanQr: empty pieces are dropped, at least two must remain, and
            // pieces after the second are ignored.
            string[] barcode = e.Text.Split(new[] { "___" }, StringSplitOptions.RemoveEmptyEntries);

			if (barcode.Length < 2 || string.IsNullOrEmpty(barcode[0]) || string.IsNullOrEmpty(barcode[1]))
            {
                PluginContext.Log.Error("Invalid barcode format");
                return;
            }

			string orderIdFromQr = barcode[0];
			string cookingPlaceFromQr = barcode[1];
			PluginContext.Log.Info("Order ID in QR " + orderIdFromQr);
			PluginContext.Log.Info("Cooking places in QR " + cookingPlaceFromQr);

			List<string> cookingPlaces = new List<string>();

			// Widens the scanned place through the configured groups; it behaves exactly like the
			// loop in ScanQr.
			foreach (var united in Properties.Settings.Default.UnitedTMP)
			{
				string[] splittedUnited = united.Split(new[] { ';' });

				foreach (string place in splittedUnited)
				{
					if (place.Equals(cookingPlaceFromQr))
					{
						cookingPlaces.AddRange(splittedUnited);
						break;
					}
				}
			}
			cookingPlaces.Add(cookingPlaceFromQr);
			cookingPlaces = cookingPlaces.Distinct().ToList();
            
			var hostTerminalsGroup = PluginContext.Operations.GetHostTerminalsGroup();
            var terminals = PluginContext.Operations.GetTerminalsGroupTerminals(hostTerminalsGroup);
            var terminalIds = terminals.Select(t => t.Id);
            
			// Restricts the match to orders last changed on a terminal of the host's group, so
			// same-numbered orders elsewhere are ignored.
			var order = PluginContext.Operations.GetOrders(false, false)
            	.FirstOrDefault(i => terminalIds.Contains(i.LastChangedTerminalId) && i.Number.ToString() == orderIdFromQr);
            
            if (order == null)
            {
            	PluginContext.Log.Warn("Couldn`t find order");
            	return;
            }
            
            PluginContext.Log.Info($"Order: {order.Number}: {order.Id}");
            PluginContext.Log.Info("The cooking spots are selected: " + string.Join(", ", cookingPlaces) + ".");

            if (!string.IsNullOrEmpty(cookingPlaceFromQr))
            {
            	var kitchenOrder = PluginContext.Operations.GetKitchenOrders()
            		.FirstOrDefault(o => o.BaseOrderId == order.Id);
            
            	if (kitchenOrder != null)
            	{
            		try
            		{
            			PluginContext.Log.Info($"Kitchen order №{kitchenOrder.Number} : {kitchenOrder.Id}. BaseOrderId {kitchenOrder.BaseOrderId}");
            
            			PluginContext.Log.Info("Items: ");
            			foreach (var item in kitchenOrder.Items)
            			{
            				PluginContext.Log.Info($"item ID{item.Id}. Kitchen.Name: {item.Kitchen.Name} : {item.Kitchen.Id}");
            			}
            
            			// Deleted items are skipped even when they sit at a matching place.
            			var cookingItems = kitchenOrder.Items
            				.Where(i => !i.Deleted && cookingPlaces.Contains(i.Kitchen.Name))
            				.ToList();
            
            			PluginContext.Log.Info("Order positions:");
            			foreach (var i in kitchenOrder.Items)
            			{
            				PluginContext.Log.Info($"Id: {i.Id}. Type of cooking place: {i.Kitchen.Name} {i.Kitchen.Id}");
            			}
						if (!cookingItems.Any())
						{
							PluginContext.Log.Error("There are no items in the order with the specified cooking method.");
							return;
						}
            
            			var itemsToProcess = cookingItems.Select(i => i.Id).ToList();
            
            			var status = Properties.Settings.Default.KitchenOrderItemProcessingStatus;
            			KitchenOrderItemProcessingStatus kitchenOrderItemProcessingStatus;
            
            			// An undefined configured value falls back to Sent, so a bad setting never
            			// reaches the status call.
            			if (Enum.IsDefined(typeof(KitchenOrderItemProcessingStatus), status))
            			{
            				kitchenOrderItemProcessingStatus = (KitchenOrderItemProcessingStatus)status;
            			}
            			else
            			{
            				PluginContext.Log.Error("Incorrect status value. Default value is being used.");
            				kitchenOrderItemProcessingStatus = KitchenOrderItemProcessingStatus.Sent;
            			}
            
            			PluginContext.Operations.ChangeKitchenOrderItemsProcessingStatus(
            				kitchenOrder,
            				cookingItems,
                            new List<IKitchenOrderModifierItem>(),
            				kitchenOrderItemProcessingStatus
            			);
            
            			PluginContext.Log.Info($"[ChangeQr] Order {kitchenOrder.Number} has been successfully processed.");
            			PluginContext.Log.Info(
            				$"In the order: {kitchenOrder.Number}, dishes {string.Join(", ", itemsToProcess)} have been updated to {kitchenOrderItemProcessingStatus.ToString()} status");
            			PluginContext.Operations.AddNotificationMessage(
            				$"Заказ № {kitchenOrder.Number}. ТМП {string.Join(", ", cookingPlaces)}. Количество блюд, переведённых в статус {kitchenOrderItemProcessingStatus.ToString()}: {itemsToProcess.Count}.",
            				"QrOrderPrinter", null);
            		}
            		catch (Exception ex)
            		{
            			PluginContext.Log.Error("Got Some Error while trying to print order", ex);
            		}
            	}
            	else
            	{
            		PluginContext.Log.Warn("Couldn`t find order");
            	}
            }
        }
		/// <summary>
		/// Disposes collected subscriptions first, then detaches the handler before disposing the
		/// listener, so no later scan reaches ChangeCurrentQr.
		/// </summary>
		public void Dispose()
		{
			foreach (IDisposable subscription in _subscriptions)
			{
				try
				{
					PluginContext.Log.Info($"Trying to dispose {subscription.GetType()}");
					subscription.Dispose();
					PluginContext.Log.Info($"{subscription.GetType()} disposed");
				}
				catch (Exception ex)
				{
					PluginContext.Log.Error(
						$"Got error while disposing {subscription.GetType()}", ex);
				}
			}
			_keyboardListener.NewText -= ChangeCurrentQr;
			_keyboardListener.Dispose();
		}
	}
}
