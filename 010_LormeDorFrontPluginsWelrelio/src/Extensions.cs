/*
 * Extension helpers for the plugin. The front-message shortcuts tag each message with the plugin's
 * display name. The others provide PIN-based credential lookups, a HashSet builder, and Russian
 * display names for card statuses.
 */
namespace LormeDor.Front.Plugins.Welrelio
{
    using System.Collections.Generic;
    using System.Security.Principal;
    using System.Windows;
    using Models;
    using Resto.Front.Api.V4;
    using Resto.Front.Api.V4.Data.Security;
    using Resto.Front.Api.V4.UI;
    using Settings = Properties.Settings;

    internal static class Extensions
    {
        private const string UserFriendlyPluginName = "Бонус-клуб";

        /// <summary>
        /// Read from settings once, when the class is first used, so later changes to the setting
        /// do not reach this field.
        /// </summary>
        private static readonly string UserPin = Settings.Default.PinForOperations;

        private const string DeliveryAdminPin = "DELIVERY_ADMIN_PIN";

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
        /// Authenticates with the fixed DeliveryAdminPin constant, whereas GetCredentials uses the
        /// configured UserPin.
        /// </summary>
        public static ICredentials GetDeliveryAdminCredentials(this IOperationService service)
        {
            return service.AuthenticateByPin(DeliveryAdminPin);
        }

        public static ICredentials GetCredentials(this IOperationService service)
        {
            return service.AuthenticateByPin(UserPin);
        }

        /// <summary>
        /// Duplicates in source collapse to a single entry.
        /// </summary>
        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source)
        {
            return new HashSet<T>(source);
        }

        public static string ToHumanReadableName(this CardStatus status)
        {
            switch (status)
            {
                case CardStatus.New:
                    return "Новая";
                case CardStatus.Active:
                    return "Активированная";
                case CardStatus.Archived:
                    return "Удаленная";
                case CardStatus.Blocked:
                    return "Заблокированная";
                // Any other status gives an empty string rather than an exception.
                default:
                    return "";
            }
        }
    }
}
