/*
 * Keeps one in-memory map from order id to a DateTime, which callers reach only through
 * GetInstance. The first GetInstance call creates the instance and logs that, and later calls
 * return the same object, so all callers share one dictionary. AddOrUpdate writes entries so that
 * each id appears once and holds the time passed most recently.
 */
using System;
using System.Collections.Generic;
using LormeDor.Front.DradeNo.JsonRpc.ProcessingRequests.DTOs;
using LormeDor.Front.DradeNo.JsonRpc.SendingRequests;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Editors;

namespace LormeDor.Front.DradeNo.JsonRpc.Cache.Memory
{
	public class Orders
    {
		/// <summary>
		/// Public and writable, so code outside this class can read or change the map directly
		/// without going through AddOrUpdate.
		/// </summary>
		public Dictionary<Guid, DateTime> OrdersCollection;

		private static Orders _instance { get; set; }

		private Orders()
		{
			this.OrdersCollection = new Dictionary<Guid, DateTime>();
		}

		public static Orders GetInstance()
		{
			if (_instance == null)
			{
				PluginContext.Log.Info("Orders Instance constructed");
				_instance = new Orders();
			}
			return _instance;
		}

		/// <summary>
		/// Dictionary.Add throws on a key that is already present, so an existing key is removed
		/// first. Example: AddOrUpdate(g, 10:00) followed by AddOrUpdate(g, 10:05) leaves a single
		/// entry, g → 10:05.
		/// </summary>
		public void AddOrUpdate(Guid guid, DateTime dateTime)
		{
			if (this.OrdersCollection.ContainsKey(guid))
			{
				this.OrdersCollection.Remove(guid);
				this.OrdersCollection.Add(guid, dateTime);
			}
			else
			{
				this.OrdersCollection.Add(guid, dateTime);
			}
		}
	}
}
