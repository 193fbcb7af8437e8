/*
 * Helpers over the front operation service: message wrappers that tag notifications, errors and
 * warnings with the plugin's display name, credentials obtained by authenticating with a fixed PIN
 * constant, and a client lookup by card track. ToHashSet wraps any sequence in a HashSet, dropping
 * duplicates by default equality.
 */
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.V6;
using Resto.Front.Api.V6.Data.Brd;
using Resto.Front.Api.V6.Data.Search;
using Resto.Front.Api.V6.Data.Security;

namespace LormeDor.Front.Plugins.AzsLoyalty
{
    internal static class Extensions
    {
        private const string UserFriendlyPluginName = "AZS Loyalty";
        private static readonly string UserPin = "USER_PIN_PLACEHOLDER";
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
        /// Used by PaymentProcessor.OnPaymentAdded to change a payment item's sum under these
        /// PIN-based credentials rather than the cashier's.
        /// </summary>
        public static ICredentials GetCredentials(this IOperationService service)
        {
            return service.AuthenticateByPin(UserPin);
        }
        /// <summary>
        /// Searches through PluginContext.Operations, not the service argument, for an exact
        /// card-track match and returns the first hit or null when none is found.
        /// </summary>
        public static IClient TryGetClientByCardNumber(this IOperationService service, string cardNumber)
        {
            var clients = PluginContext.Operations.SearchClients(cardNumber, SearchType.Exact, ClientFields.CardTrack);
            if (!clients.Any())
            {
                return null;
            }

            return clients.First();
        }

        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source)
        {
            return new HashSet<T>(source);
        }
    }
}
