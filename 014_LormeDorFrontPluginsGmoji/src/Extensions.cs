using System.Collections.Generic;
using Resto.Front.Api.V4.UI;
using Resto.Front.Api.V4.Data.Security;
using System;
using LormeDor.Front.Plugins.Gmoji.ApiClient;
using Resto.Front.Api.V4;
using Resto.Front.Api.V4.Data.Common;
using Resto.Front.Api.V4.Exceptions;
using SharpRaven;
using SharpRaven.Data;
using IViewManager = Resto.Front.Api.V4.UI.IViewManager;

namespace LormeDor.Front.Plugins.Gmoji
{
    ///<summary>Расширения плагинов</summary>
    static class Extensions
    {
        /// <summary>
        /// The PIN is read once from settings when the class is first used, so changing the setting
        /// takes effect only after the plugin restarts.
        /// </summary>
        private static readonly string UserPin = Properties.Settings.Default.PinForOperations;
        private const string UserFriendlyPluginName = "Gmoji";

        ///<summary>Добавляет сообщение в списке сообщений сверху и с заголовком списка {UserFriendlyPluginName} и иконкой успеха</summary>
        ///<param name="service">Сервис автоматизации интерфейса</param>
        ///<param name="message">Сообщение</param>
        public static void AddNotificationMessage(this IOperationService service, string message)
        {
            // All three message helpers pass the same fixed title, so every plugin message is
            // grouped under one heading in the message list.
            service.AddNotificationMessage(message, UserFriendlyPluginName);
        }

        ///<summary>Добавляет сообщение в списке сообщений сверху и с заголовком списка {UserFriendlyPluginName} и иконкой об ошибке</summary>
        ///<param name="service">Сервис автоматизации интерфейса</param>
        ///<param name="message">Сообщение</param>
        public static void AddErrorMessage(this IOperationService service, string message)
        {
            service.AddErrorMessage(message, UserFriendlyPluginName);
        }

        ///<summary>Добавляет сообщение в списке сообщений сверху и с заголовком списка {UserFriendlyPluginName} и иконкой предупреждения</summary>
        ///<param name="service">Сервис автоматизации интерфейса</param>
        ///<param name="message">Сообщение</param>
        public static void AddWarningMessage(this IOperationService service, string message)
        {
            service.AddWarningMessage(message, UserFriendlyPluginName);
        }

        ///<summary>Получение авторизационных данных пользователя (для работы с методами сервера)</summary>
        ///<param name="service">Сервис автоматизации интерфейса</param>
        ///<returns>Данные пользователя</returns>
        ///<exception cref="PinAuthorizationException">Не удалось аутентифицировать пользователя по PIN</exception>
        public static ICredentials GetCredentials(this IOperationService service)
        {
            // Authentication uses the configured PIN rather than the current cashier, so server
            // calls made with these credentials carry the rights of that configured user.
            return service.AuthenticateByPin(UserPin);
        }

        /// <summary>Преобразует содержимое последовательности данных в соответствующий хеш-набор</summary>
        /// <param name="source">Последовательность данных</param>
        /// <typeparam name="T">Тип возвращаемого хеш-набора</typeparam>
        /// <exception cref="ArgumentNullException">Коллекция равна null</exception>
        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source)
        {
            // Duplicates in the source collapse into one element, so the set can be smaller than
            // the sequence.
            return new HashSet<T>(source);
        }

        /// <summary>Возвращает true, если строка равна null или пуста</summary>
        /// <param name="s">Строка</param>
        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>Возвращает true, если в коллекции нет элементов</summary>
        /// <param name="source">Коллекция</param>
        public static bool IsEmpty<T>(this ICollection<T> source)
        {
            return source.Count == 0;
        }
    }
}
