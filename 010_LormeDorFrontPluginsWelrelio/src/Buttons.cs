/*
 * Adds four cashier-screen buttons that register a loyalty card, look up a client by phone or by
 * card, and replace a client's card. Each button calls the loyalty web API synchronously. Card
 * numbers come from the keyboard listener. A flow subscribes ChangeCurrentQr to NewText, then
 * blocks up to MaxWait on the shared AutoResetEvent until a nine-digit string arrives, and reads
 * that string back from the shared _qrCode field. Phones come from TryReadPhone's numeric popup.
 * Results reach the cashier as front notifications or as a message box with the card's text.
 */
namespace LormeDor.Front.Plugins.Welrelio
{
	using System;
	using System.Net;
	using System.Reactive.Disposables;
	using System.Text.RegularExpressions;
	using System.Threading;
	using System.Windows;
	using Cache;
	using Devices.KeyboardListener;
	using JetBrains.Annotations;
	using Resto.Front.Api.V4;
	using Resto.Front.Api.V4.Data.Orders;
	using Resto.Front.Api.V4.Data.View;
	using Resto.Front.Api.V4.UI;
	using WebApiClient;
	using WebApiClient.Dto;
	using Models;
	using UI;

	internal class Buttons : IDisposable
	{
		/// <summary>
		/// How long each scanning flow blocks on _qrReceived before it gives up and returns without
		/// a card.
		/// </summary>
		private static readonly TimeSpan MaxWait = TimeSpan.FromSeconds(10);
		private readonly IOrderCheckinCache _checkinCache;
		private readonly KeyboardListener _keyboardListener;
		/// <summary>
		/// Set by ChangeCurrentQr once a valid code is stored. Because it is auto-reset, one Set
		/// releases one WaitOne and the handle goes back to unsignalled.
		/// </summary>
		private readonly AutoResetEvent _qrReceived;
		private readonly CompositeDisposable _subscriptions;
		/// <summary>
		/// Last nine-digit code scanned. It is written from the listener's event and read by the
		/// waiting flow after WaitOne returns. Timeouts, RegisterNewClient and ChangeCardOfClient
		/// set it back to null.
		/// </summary>
		private string _qrCode;

		public Buttons([NotNull] IOrderCheckinCache cache, [NotNull] KeyboardListener listener)
		{
			if (cache == null) throw new ArgumentNullException(nameof(cache));
			if (listener == null) throw new ArgumentNullException(nameof(listener));

			_checkinCache = cache;

			// Each AddButton result goes into the composite, so disposing the composite disposes
			// every registration. The phone-search button is chosen once, here, by the SendSMS
			// setting: true gives the SMS-code check and false gives the plain lookup.
			_subscriptions = new CompositeDisposable
			{
				PluginContext.Integration.AddButton(
					new Button("Регистрация клиента", RegisterNewClient)),

				PluginContext.Integration.AddButton(LormeDor.Front.Plugins.Welrelio.Properties.Settings.Default.SendSMS
					? new Button("Поиск клиента по номеру телефона (СМС)", CheckUserPhone)
					: new Button("Поиск клиента по номеру телефона", FindUserByPhone)),

				PluginContext.Integration.AddButton(
					new Button("Поиск клиента по карте", FindUserByQr)),

				PluginContext.Integration.AddButton(
					new Button("Замена карты клиента", ChangeCardOfClient))
			};

			_qrReceived = new AutoResetEvent(false);

			_keyboardListener = listener;
		}

		/// <summary>
		/// Buttons owns the listener passed to its constructor, so Dispose disposes the listener
		/// together with the button registrations and the wait handle.
		/// </summary>
		public void Dispose()
		{
			_subscriptions.Dispose();
			_qrReceived.Dispose();
			_keyboardListener.Dispose();
		}

		private void ChangeCardOfClient(IViewManager viewManager, IReceiptPrinter printer,
			IProgressBar progressBar)
		{
			PluginContext.Log.Info("Начата процедура замены карта клиента.");
			_keyboardListener.Clear();
			// The event is reset before subscribing, so a Set left over from an earlier scan
			// cannot end this wait at once.
			_qrReceived.Reset();
			_keyboardListener.NewText += ChangeCurrentQr;

			progressBar.ChangeMessage("Просканируйте новый QR код...");

			// Blocks the calling thread for up to MaxWait. On timeout the handler is detached so
			// that later scans do not reach this flow.
			if (!_qrReceived.WaitOne(MaxWait))
			{
				_qrCode = null;
				_keyboardListener.NewText -= ChangeCurrentQr;
				PluginContext.Log.Info("QR код не был прочитан, отмена операции");
				return;
			}

			_keyboardListener.NewText -= ChangeCurrentQr;

			PluginContext.Log.Info($"QR код для замены - {_qrCode}");

			string phone;

			try
			{
				// The new card must be unknown to the server. If the card already has an owner,
				// the replacement stops here.
				var existedUser = WelrelioWebApiClient.GetUserByAccountNumber(_qrCode);

				if (existedUser != null)
				{
					PluginContext.Log.Info("Данная карта уже зарегистрирована в системе лояльности. Замена отменена");
					PluginContext.Operations.AddErrorMessage("Данная карта уже зарегистрирована в системе лояльности.");
					return;
				}
			}
			catch (Exception e)
			{
				PluginContext.Operations.AddErrorMessage("Ошибка при запросе к серверу.");
				PluginContext.Log.Error("Ошибка при запросе к серверу:", e);
				return;
			}

			if (!TryReadPhone(viewManager, out phone))
			{
				PluginContext.Log.Info("Телефон не был введен, отмена операции");
				return;
			}

			progressBar.ChangeMessage("Ищем клиента в системе лояльности...");

			try
			{
				// Unlike registration, replacement requires the phone to be registered already.
				var existedUser = WelrelioWebApiClient.GetUserByPhone(phone);

				if (existedUser == null)
				{
					PluginContext.Log.Info("Телефон " + phone +
										   " не зарегистрирован в системе лояльности, отмена операции");
					PluginContext.Operations.AddErrorMessage("Данный телефон не зарегистрирован в системе лояльности.");
					return;
				}
			}
			catch (Exception e)
			{
				PluginContext.Operations.AddErrorMessage("Ошибка при запросе к серверу.");
				PluginContext.Log.Error("Ошибка при запросе к серверу:", e);
				return;
			}

			try
			{
				WelrelioWebApiClient.ReplaceAccount(phone, _qrCode);
				PluginContext.Operations.AddNotificationMessage("Карта успешно заменена.");
				PluginContext.Log.Info($"Замена произведена успешно. Карта:{_qrCode} Номер:{phone}");
			}
			catch (Exception e)
			{
				PluginContext.Operations.AddErrorMessage("Ошибка при запросе к серверу");
				PluginContext.Log.Error("Ошибка при запросе к серверу", e);
			}
			// Cleared after the request, whether it succeeded or failed. The earlier returns leave
			// the code in place until the next scan overwrites it.
			_qrCode = null;
		}

		/// <summary>
		/// Uses the same scan-and-wait steps as the other flows, then shows the card found by
		/// account number. Only WebException is caught here, and the code is not cleared after use.
		/// </summary>
		private void FindUserByQr(IViewManager viewManager, IReceiptPrinter printer, IProgressBar progressBar)
		{
			_keyboardListener.Clear();
			_qrReceived.Reset();
			_keyboardListener.NewText += ChangeCurrentQr;
			progressBar.ChangeMessage("Просканируйте QR код...");

			if (!_qrReceived.WaitOne(MaxWait))
			{
				_qrCode = null;
				_keyboardListener.NewText -= ChangeCurrentQr;
				return;
			}
			_keyboardListener.NewText -= ChangeCurrentQr;

			try
			{
				var user = WelrelioWebApiClient.GetUserByAccountNumber(_qrCode);
				if (user == null)
				{
					PluginContext.Operations.AddErrorMessage("Данная карта не зарегистрирована в системе лояльности.");
					return;
				}
				var card = new LoyaltyCard(user);
				UiCaller.ShowMessageBox(card.ToString());
			}
			catch (WebException)
			{
				PluginContext.Operations.AddErrorMessage("Отсутствует связь с сервером!");
			}
		}

		/// <summary>
		/// Plain lookup, used when SendSMS is false. If the phone popup is cancelled, the flow ends
		/// without a message.
		/// </summary>
		private void FindUserByPhone(IViewManager viewManager, IReceiptPrinter printer, IProgressBar progressBar)
		{

			string phone;
			if (!TryReadPhone(viewManager, out phone)) return;
			try
			{
				var user = WelrelioWebApiClient.GetUserByPhone(phone);
				if (user == null)
				{
					PluginContext.Operations.AddErrorMessage("Данный телефон не зарегистрирован в системе лояльности.");
					return;
				}
				var card = new LoyaltyCard(user);
				UiCaller.ShowMessageBox(card.ToString());
			}
			catch (WebException)
			{
				PluginContext.Operations.AddErrorMessage("Отсутствует связь с сервером!");
			}
		}

		/// <summary>
		/// SMS variant: the CheckUserPhone result carries SecretWord, and the card is shown only
		/// when the cashier types a matching code.
		/// </summary>
		private void CheckUserPhone(IViewManager viewManager, IReceiptPrinter printer, IProgressBar progressBar)
		{

			string phone;
			if (!TryReadPhone(viewManager, out phone)) return;
			try
			{
				var user = WelrelioWebApiClient.CheckUserPhone(phone);
				if (user == null)
				{
					PluginContext.Operations.AddErrorMessage("Данный телефон не зарегистрирован в системе лояльности.");
					return;
				}

				var checkResult = CheckSecretWord(viewManager, user.SecretWord);
				// A cancelled code popup gives null, which is reported the same way as a wrong
				// code.
				if (checkResult.HasValue && checkResult.Value)
				{
					var card = new LoyaltyCard(user);
					UiCaller.ShowMessageBox(card.ToString());
				}
				else PluginContext.Operations.AddErrorMessage("Неверный код из смс.");

			}
			catch (WebException)
			{
				PluginContext.Operations.AddErrorMessage("Отсутствует связь с сервером!");
			}
		}

		/// <summary>
		/// Runs for each NewText while subscribed. Text that is not exactly nine digits, such as
		/// "12345678" or "1234567890", is ignored and the wait continues.
		/// </summary>
		private void ChangeCurrentQr(object sender, NewStringEventArgs e)
		{
			var pattern = "^[0-9]{9}$";
			var regex = new Regex(pattern);
			if (regex.IsMatch(e.Text))
			{
				_qrCode = e.Text;
				_qrReceived.Set();
			}
		}

		/// <summary>
		/// Registration requires both the scanned card and the phone to be unknown to the server.
		/// Only then is RegisterClient called, with the card first and the phone second.
		/// </summary>
		private void RegisterNewClient(IViewManager manager, IReceiptPrinter printer, IProgressBar progressBar)
		{
			PluginContext.Log.Info("Начата процедура регистрации карты клиента.");

			_keyboardListener.Clear();
			_qrReceived.Reset();
			_keyboardListener.NewText += ChangeCurrentQr;

			progressBar.ChangeMessage("Просканируйте QR код...");

			if (!_qrReceived.WaitOne(MaxWait))
			{
				_qrCode = null;
				_keyboardListener.NewText -= ChangeCurrentQr;
				PluginContext.Log.Info("QR код не был прочитан, отмена операции");
				return;
			}

			_keyboardListener.NewText -= ChangeCurrentQr;

			PluginContext.Log.Info($"QR код для регистрации - {_qrCode}");

			try
			{
				var existedUser = WelrelioWebApiClient.GetUserByAccountNumber(_qrCode);

				if (existedUser != null)
				{
					PluginContext.Log.Info("Данная карта уже зарегистрирована в системе лояльности. Регистрация отменена");
					PluginContext.Operations.AddErrorMessage("Данная карта уже зарегистрирована в системе лояльности.");
					return;
				}
			}
			catch (Exception e)
			{
				PluginContext.Operations.AddErrorMessage("Ошибка при запросе к серверу.");
				PluginContext.Log.Error("Ошибка при запросе к серверу:", e);
				return;
			}

			string phone;
			if (!TryReadPhone(manager, out phone)) return;

			try
			{
				var existedUser = WelrelioWebApiClient.GetUserByPhone(phone);

				if (existedUser != null)
				{
					PluginContext.Log.Info("Телефон " + phone + " уже зарегистрирован в системе лояльности, отмена операции");
					PluginContext.Operations.AddErrorMessage("Данный телефон уже зарегистрирован в системе лояльности.");
					return;
				}
			}
			catch (Exception e)
			{
				PluginContext.Operations.AddErrorMessage("Ошибка при запросе к серверу.");
				PluginContext.Log.Error("Ошибка при запросе к серверу:", e);
				return;
			}

			PluginContext.Log.Info($"Начата регистрация карты {_qrCode} на номер {phone}");

			try
			{
				WelrelioWebApiClient.RegisterClient(_qrCode, phone);
				PluginContext.Operations.AddNotificationMessage("Карта успешно зарегистрирована.");
				PluginContext.Log.Info($"Регистрация произведена успешно. Карта:{_qrCode} Номер:{phone}");
			}
			catch (Exception e)
			{
				PluginContext.Operations.AddErrorMessage("Ошибка при запросе к серверу");
				PluginContext.Log.Error("Ошибка при запросе к серверу", e);
			}
			_qrCode = null;
		}

		/// <summary>
		/// Returns false, with phone null, when the popup is cancelled or gives no phone number.
		/// </summary>
		internal static bool TryReadPhone(IViewManager manager, out string phone)
		{
			phone = null;
			var result = (IPhoneInputResult) manager.ShowExtendedNumericInputPopup("Запрос телефона клиента", "Введите номер клиента без кода страны", new ExtendedInputSettings
			{
				EnablePhone = true,
				TabTitlePhone = "Номер клиента",
			});

			if (result?.PhoneNumber == null)
			{
				return false;
			}

			phone = result.PhoneNumber;
			// Drops the first two characters of the popup's number, so a 12-character value
			// becomes its last 10 characters.
			phone = phone.Substring(2, phone.Length - 2);

			return true;
		}

		/// <summary>
		/// Has three results: null when the popup closes without a number, otherwise whether the
		/// entered number equals secretWord.
		/// </summary>
		internal static bool? CheckSecretWord(IViewManager manager, int secretWord)
		{

			var result = (INumberInputResult)manager.ShowInputPopup("Введите код клиента из смс", InputTypes.Number);
			if (result?.Number == null) return null;
			return result.Number == secretWord;
		}
	}
}
