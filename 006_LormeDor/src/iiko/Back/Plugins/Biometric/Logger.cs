using System;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository;
using log4net.Repository.Hierarchy;

namespace LormeDor.iiko.Back.Plugins.Biometric
{
	/// <summary>
	/// Отвечает за конфигурацию лога и её выполнение
	/// </summary>
	public static class Logger
	{
		static private readonly log4net.ILog _log;

		static private readonly string _path;

		/// <summary>
		/// Логгер
		/// </summary>
		static public log4net.ILog Log => _log;

		/// <summary>
		/// Статический конструктор, выполняется до любого обращения к полям и методам класса
		/// Отвечает за конфигурацию лога
		/// </summary>
		static Logger()
		{
			// The logger is named after the Logger class itself, so all plugin messages share one
			// logger.
			_log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
			_path = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			// Forward slashes are accepted by Windows path APIs, so this resolves under the user's
			// roaming AppData folder.
			_path = Path.Combine(_path, @"iiko/CashServer/Logs/plugin-LormeDor.iiko.Back.Biometric.txt");
			ConfigureLogging();
		}

		/// <summary>
		/// Конфигурирование лога, лог складывается в %AppData%\iiko\CashServer\Logs\plugin-LormeDor.iiko.Back.Biometric.txt
		/// </summary>
		private static void ConfigureLogging()
		{
			// Формат логов [Дата] Уровень - Текст-сообщения и трассировка-стека
			PatternLayout patternLayout = new PatternLayout("[%date] %level - %message %exception%newline");
			patternLayout.ActivateOptions();

			// Иниализация аппендера с переносом в новый файл с максимальным размером в 10 Мегабайт
			// Всего возможно 5 файлов логгирования(сохраняется в %AppData%\iiko\CashServer\Logs\)
			// Формат имени при переносе: в конец добавляется новый индекс секции
			RollingFileAppender roller = new RollingFileAppender() {
				Layout = patternLayout,
				AppendToFile = true,
				RollingStyle = RollingFileAppender.RollingMode.Size,
				MaxSizeRollBackups = 4,
				MaximumFileSize = "10MB",
				StaticLogFileName = true,
				File = _path
			};
			roller.ActivateOptions();

			// The appender goes on the root logger, so every logger in this repository writes to
			// this file at every level.
			Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();
			hierarchy.Root.AddAppender(roller);
			hierarchy.Root.Level = Level.All;
			// Marking the repository configured stops log4net treating it as unconfigured and
			// ignoring output.
			hierarchy.Configured = true;
		}
	}
}
