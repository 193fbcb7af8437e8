/*
 * Extension helpers over IOperationService: three message methods tag text with a fixed source
 * name, GetCredentials signs in with a configured PIN, and GetSuitableProductsForOrder keeps
 * active, unrestricted products offered at one of the order's tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.V5;
using Resto.Front.Api.V5.Data.Assortment;
using Resto.Front.Api.V5.Data.Orders;
using Resto.Front.Api.V5.Data.Security;

namespace LormeDor.Front.Plugins.Brilenor
{
	internal static class Extensions
	{
		private const string UserFriendlyPluginName = "Zenrario";

		public static void AddNotificationMessage(this IOperationService service, string message)
		{
			service.AddNotificationMessage(message, UserFriendlyPluginName);
		}

		public static void AddErrorMessage(this IOperationService service, string message)
		{
			service.AddErrorMessage(message, UserFriendlyPluginName);
		}

		public static void AddWarningMessage(this IOperationService service, string message)
		{
			service.AddWarningMessage(message, UserFriendlyPluginName);
		}

		/// <summary>
		/// Read once when the class is first used, so a setting changed afterwards is not picked up
		/// by this process.
		/// </summary>
		private static readonly string UserPin = Properties.Settings.Default.PinForOperations;
		public static ICredentials GetCredentials(this IOperationService service)
		{
			return service.AuthenticateByPin(UserPin);
		}

		/// <summary>
		/// Duplicates collapse under the default equality comparer; a null source makes the HashSet
		/// constructor throw.
		/// </summary>
		public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source)
		{
			return new HashSet<T>(source);
		}

		public static List<IProduct> GetSuitableProductsForOrder(this IOperationService operationService, IOrder order)
		{
			if (operationService == null) throw new ArgumentNullException("operationService");
			if (order == null) throw new ArgumentNullException("order");

			var result = new List<IProduct>();
			var products = operationService.GetActiveProducts().ToList();
			var orderTables = order.Tables;
			// A product passes if any menu section it belongs to lists any of the order's tables:
			// sections with tables {1,2} and {5} against order tables {5} keep it; a product in no
			// section, or an order with no tables, never passes.
			foreach (var product in products.Where(p => operationService.GetIncludedInMenuSectionsByProduct(p).ToList().Exists(section => section.Tables.ToList().Exists(table => orderTables.Contains(table)))))
			{
				if (operationService.IsProductSellingRestricted(product))
				{
					continue;
				}

				result.Add(product);
			}
			return result;
		}
	}
}
