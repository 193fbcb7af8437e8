using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using LormeDor.Devices.KeyboardListener;
using LormeDor.Front.Plugins.Brilenor.WebApiClient.Dto;
using Resto.Front.Api.V5;
using Resto.Front.Api.V5.Data.Security;
using Resto.Front.Api.V5.UI;
using ApiException = LormeDor.Front.Plugins.Brilenor.WebApiClient.Dto.ApiException;
using Tseh85WebApiClient = LormeDor.Front.Plugins.Brilenor.WebApiClient.Tseh85WebApiClient;

namespace LormeDor.Front.Plugins.Brilenor
{
	// Класс, который создает кастомные кнопки на вкладке Интеграция
	internal class Buttons : IDisposable
	{
		/// <summary>
		/// Holds the three button registrations; disposing it removes the buttons from the
		/// Integration tab.
		/// </summary>
		private readonly CompositeDisposable _subscriptions;
		// Устройство для считывания кода со штрих-кода отсюда
		private readonly KeyboardListener _keyboardListener;
		// Handler для ожидания считывания штриход
		private readonly AutoResetEvent _qrReceived;
		// Настройки карт и телефонов для ввода на POS-терминале
		private readonly ExtendedInputSettings _cardInputSettings = new ExtendedInputSettings();
		private readonly ExtendedInputSettings _phoneInputSettings = new ExtendedInputSettings();
		// Текущий код
		private string _qrCode;
		// Максимальное время, в течении которого нужно считать штрих-код
		private static readonly TimeSpan MaxWait = TimeSpan.FromSeconds(10);

		// Конструктор, принимает экземпляр класса чтения штрих-кода
		public Buttons(KeyboardListener keyboardListener)
		{
			_keyboardListener = keyboardListener;
			// Starts unsignalled; only ChangeCurrentQr sets it, and each successful wait resets it
			// automatically.
			_qrReceived = new AutoResetEvent(false);

			_cardInputSettings.EnableCardSlider = true;

			_phoneInputSettings.EnablePhone = true;
			_phoneInputSettings.TabTitlePhone = "Zenrario";

			_subscriptions = new CompositeDisposable
			{
				// Добавляем кнопки на вкладку Интеграция
				PluginContext.Integration.AddButton(
					new Button(
						"Zenrario: Выгрузка номенклатуры", SyncNomenclature)),
				PluginContext.Integration.AddButton(
					new Button(
						"Zenrario: Регистрация нового клиента", RegisterNewCard)),
				PluginContext.Integration.AddButton(
					new Button(
						"Zenrario: Выдача новой карты", ReplaceOldCard))
			};
		}

		// Выгрузка номенклатуры
		private void SyncNomenclature(
			IViewManager viewManager,
			IReceiptPrinter printer,
			IProgressBar progressBar)
		{
			// Получение актуальной номенклатуры
			var actualProducts = PluginContext.Operations.GetActiveProducts()
				.Where(p => p.IsActive && (p.Type == Resto.Front.Api.V5.Data.Assortment.ProductType.Goods ||
				                           p.Type == Resto.Front.Api.V5.Data.Assortment.ProductType.Dish)).ToList();

			// Iterates a copy because modifier products are appended to actualProducts inside the
			// loop; only the original dishes and goods are scanned for modifiers, not the added
			// modifiers themselves.
			foreach (var product in actualProducts.ToList())
			{
				var simpleModifiers = PluginContext.Operations.GetSimpleModifiersByProduct(product);
				foreach (var mod in simpleModifiers)
				{
					// Skips products already in the list by Id, so a modifier shared by several
					// dishes is uploaded once.
					if (actualProducts.Any(prod => prod.Id == mod.Product.Id)) continue;
					actualProducts.Add(mod.Product);
				}

				var groupModifiers = PluginContext.Operations.GetGroupModifiersByProduct(product);
				foreach (var mod in groupModifiers.SelectMany(item => item.Items))
				{
					if (actualProducts.Any(prod => prod.Id == mod.Product.Id)) continue;
					actualProducts.Add(mod.Product);
				}
			}

			// Добавление товаров на сервер акций (webapi)
			try
			{
				// Any exception other than WebException or ApiException propagates to the button
				// caller.
				Tseh85WebApiClient.AddProducts(actualProducts);
			}
			catch (System.Net.WebException)
			{
				PluginContext.Operations.AddErrorMessage("Отсутствует связь с сервером!");
			}
			catch (ApiException ex)
			{
				PluginContext.Operations.AddErrorMessage(ex.Error);
			}
		}

		// Регистрация новой карты
		private void RegisterNewCard(IViewManager viewManager,
			IReceiptPrinter printer,
			IProgressBar progressBar)
		{
			var phoneInputResult = viewManager.ShowExtendedNumericInputPopup("Введите номер телефона", "",
				_phoneInputSettings) as Resto.Front.Api.V5.Data.View.IPhoneInputResult;
			if (phoneInputResult == null)
				return;
			// Drops the first character of the entered phone; with input "+79001234567" the server
			// gets "79001234567". An empty phone string would throw here.
			var phoneNumber = phoneInputResult.PhoneNumber.Substring(1);
			PluginContext.Log.Info(phoneNumber);
			// Очистка старого кода
			_keyboardListener.Clear();
			// Добавление обработчика поступления нового кода
			_keyboardListener.NewText += ChangeCurrentQr;

			// Уведомление о необходимости отской
			progressBar.ChangeMessage("Просканируйте QR код...");

			// Ожидание штрих-кода в течение MaxWait
			if (_qrReceived.WaitOne(MaxWait) == false)
			{
				// если не появился – пишем в лог и в интерфейс
				_qrCode = null;
				// The handler must be detached on timeout too, otherwise later scans would keep
				// writing _qrCode and setting the event, and the next wait could end at once on a
				// stale scan.
				_keyboardListener.NewText -= ChangeCurrentQr;
				// Логирование
				PluginContext.Log.Warn("Пользователь не просканировал штрих-код. Операция отменена");
				// Уведомление в заголовок сообщений кассы
				PluginContext.Operations.AddErrorMessage("QR-код не просканирован");
				return;
			}

			// Убираем обработчик сканирования
			_keyboardListener.NewText -= ChangeCurrentQr;

			// Регистрация карты на сервере лояльности
			try
			{
				// _qrCode is the upper-cased scan, so lookups and registration always use upper
				// case.
				var info = Tseh85WebApiClient.GetClientInfo(_qrCode);
				if (info != null)
				{
					// Если карта уже привязана к телефону
					if (info.Phone.ToString() == phoneNumber)
					{
						PluginContext.Operations.AddErrorMessage(
							"Не удалось зарегистрировать карту, Клиент " + phoneNumber + " уже владеет этой картой!");
						return;
					}

					// Card exists but belongs to a different phone: nothing is registered, only a
					// warning is shown.
					PluginContext.Operations.AddWarningMessage("Карта уже зарегистрирована в системе лояльности!");
					// Логирование
					PluginContext.Log.Warn("Карта уже зарегистрирована в системе лояльности");
					return;
				}

				// Регистрация карта вместе с клиентом
				var response = Tseh85WebApiClient.RegisterNewClient(phoneNumber, _qrCode);
				// Отсутстввие ошибки (result == 0)
				if (response.Result == 0)
				{
					PluginContext.Operations.AddNotificationMessage("Карта зарегистрирована");
					return;
				}

				PluginContext.Operations.AddErrorMessage("Не удалось зарегистрировать карту, " + response.ErrorMessage);
			}
			catch (System.Net.WebException ex)
			{
				// Таймаут
				// Логирование
				PluginContext.Log.Error("Нет связи с сервером. Операция прервана", ex);
				// Уведомление в заголовок сообщений кассы
				PluginContext.Operations.AddErrorMessage("Отсутствует связь с сервером!");
			}
			catch (ApiException ex)
			{
				// Ошибка
				// Логирование
				PluginContext.Log.Error("Нет связи с сервером. Операция прервана", ex);
				// Уведомление в заголовок сообщений кассы
				PluginContext.Operations.AddErrorMessage(ex.Error);
			}
		}

		// Выдача новой карты
		private void ReplaceOldCard(
			IViewManager viewManager,
			IReceiptPrinter printer,
			IProgressBar progressBar)
		{
			// Only a swiped card result is accepted; any other result or a cancelled popup aborts
			// before the QR scan starts.
			if (viewManager.ShowExtendedNumericInputPopup("Проведите старую карту", "", _cardInputSettings)
				is Resto.Front.Api.V5.Data.View.ICardInputResult oldCardInputResult)
			{
				PluginContext.Log.Info(oldCardInputResult.Track2);
			}
			else
			{
				PluginContext.Operations.AddErrorMessage("Карта не считана");
				return;
			}

			// Очистка старого кода
			_keyboardListener.Clear();
			// Добавление обработчика поступления нового кода
			_keyboardListener.NewText += ChangeCurrentQr;

			// Уведомление о необходимости отской
			progressBar.ChangeMessage("Просканируйте QR код...");

			// Ожидание штрих-кода в течение MaxWait
			if (_qrReceived.WaitOne(MaxWait) == false)
			{
				// если не появился – пишем в лог и в интерфейс
				_qrCode = null;
				_keyboardListener.NewText -= ChangeCurrentQr;
				// Логирование
				PluginContext.Log.Warn("Пользователь не просканировал штрих-код. Операция отменена");
				// Уведомление в заголовок сообщений кассы
				PluginContext.Operations.AddErrorMessage("QR-код не просканирован");
				return;
			}

			// Убираем обработчик сканирования
			_keyboardListener.NewText -= ChangeCurrentQr;

			// Регистрация карты на сервере лояльности
			try
			{
				// The new QR card must be unknown to the loyalty server; an already registered
				// card is rejected rather than reassigned.
				var info = Tseh85WebApiClient.GetClientInfo(_qrCode);
				if (info != null)
				{
					PluginContext.Log.Warn("Карта уже зарегистрирована в системе лояльности");
					PluginContext.Operations.AddErrorMessage("Карта уже зарегистрирована в системе лояльности");
					return;
				}

				// The old card is identified by its raw Track2 data and the new one by the scanned
				// QR string.
				var response = Tseh85WebApiClient.ReplaceClientCard(oldCardInputResult.Track2, _qrCode);
				// Отсутстввие ошибки (result == 0)
				if (response.Result == 0)
				{
					PluginContext.Operations.AddNotificationMessage("Карта заменена");
					return;
				}

				PluginContext.Operations.AddErrorMessage("Не удалось заменить карту, " + response.ErrorMessage);
			}
			catch (System.Net.WebException ex)
			{
				// Таймаут
				// Логирование
				PluginContext.Log.Error("Нет связи с сервером. Операция прервана", ex);
				// Уведомление в заголовок сообщений кассы
				PluginContext.Operations.AddErrorMessage("Отсутствует связь с сервером!");
			}
			catch (ApiException ex)
			{
				// Ошибка
				// Логирование
				PluginContext.Log.Error("Нет связи с сервером. Операция прервана", ex);
				// Уведомление в заголовок сообщений кассы
				PluginContext.Operations.AddErrorMessage(ex.Error);
			}
		}
		
		/// <summary>
		/// Runs on the listener's thread; it stores the code before setting the event so the
		/// waiting button handler reads the new value. Non-matching input is ignored and the wait
		/// continues.
		/// </summary>
		private void ChangeCurrentQr(object sender, NewStringEventArgs e)
		{
			// Accepted form: exactly a 36-character GUID, or a GUID followed by '.' and anything
			// else, e.g. "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx.7".
			if (e.Text.Length < 36)
				return;
			if (e.Text.Length >= 37 && e.Text[36] != '.')
				return;
			var guidStr = e.Text.Substring(0, 36);
			// Only the first 36 characters must parse as a GUID; the suffix after the dot is kept
			// unchecked.
			if (Guid.TryParse(guidStr, out _))
			{
				PluginContext.Log.Info("Считана строка " + e.Text);
				_qrCode = e.Text.ToUpper();
				_qrReceived.Set();
			}
		}

		public void Dispose()
		{
			_subscriptions.Dispose();
		}
	}
}
