/*
 * Shows a message box when the pay screen opens for an order that already has a loyalty card
 * checked in, with the card's text appended. Only IOrderPayScreen screen changes reach
 * CheckPayingOrder, and the subscription lasts until Dispose.
 */
namespace LormeDor.Front.Plugins.Welrelio
{
	using System;
	using System.Diagnostics;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;
	using Cache;
	using JetBrains.Annotations;
	using Resto.Front.Api.V4;
	using Resto.Front.Api.V4.Data.Screens;
	using UI;

	internal class PayScreenSubscriber : IDisposable
	{
		private readonly IOrderCheckinCache _checkinCache;
		private readonly CompositeDisposable _subscriptions;

		public PayScreenSubscriber([NotNull] IOrderCheckinCache cache)
		{
			if (cache == null)
			{
				throw new ArgumentNullException(nameof(cache));
			}
			_checkinCache = cache;
			_subscriptions = new CompositeDisposable
			{
				PluginContext
					.Notifications
					.ScreenChanged
					.OfType<IOrderPayScreen>()
					.Subscribe(CheckPayingOrder)
			};
			Debug.WriteLine("orderScreenSubsriber ctor finished");
		}

		public void Dispose()
		{
			_subscriptions.Dispose();
		}

		private void CheckPayingOrder(IOrderPayScreen payScreen)
		{
			// An order with no entry in the checkin cache produces no message.
			if (payScreen != null && _checkinCache.Contains(payScreen.Order.Id))
			{
				UiCaller.ShowMessageBox($"К заказу уже привязана карта\n{_checkinCache.GetById(payScreen.Order.Id)}");
			}
		}
	}
}
