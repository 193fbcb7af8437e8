/*
 * Same pattern as Orders, but for reserve ids. A lazily created shared instance holds a Dictionary
 * from reserve id to DateTime, and AddOrUpdate fills it so each id keeps only its latest time.
 */
using System;
using System.Collections.Generic;
using Resto.Front.Api;

namespace LormeDor.Front.DradeNo.JsonRpc.Cache.Memory
{
	public class Reserves
	{
		private static Reserves _instance { get; set; }

		public Dictionary<Guid, DateTime> ReservesCollection { get; set; }

		private Reserves()
		{
			this.ReservesCollection = new Dictionary<Guid, DateTime>();
		}

		public static Reserves GetInstance()
		{
			if (_instance == null)
			{
				PluginContext.Log.Info("Reserves Instance constructed");
				_instance = new Reserves();
			}
			return _instance;
		}

		public void AddOrUpdate(Guid guid, DateTime dateTime)
		{
			if (this.ReservesCollection.ContainsKey(guid))
			{
				this.ReservesCollection.Remove(guid);
				this.ReservesCollection.Add(guid, dateTime);
			}
			else
			{
				this.ReservesCollection.Add(guid, dateTime);
			}
		}
	}
}
