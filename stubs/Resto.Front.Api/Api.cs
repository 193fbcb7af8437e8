// Stand-in for the cash-desk host's plugin API (not the real assembly): the entry types a front plugin sees.
// Members were written from the plugins' calls; the behaviour is the in-memory host in Host/.
using System;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Host;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable { }

    public partial interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public static partial class PluginContext
    {
        public static IOperationService Operations => FrontHostState.Current.Operations;
        public static IIntegrationService Integration => FrontHostState.Current.Operations;
        public static ILog Log => FrontHostState.Current.Log;

        /// <summary>Asks the host to stop this plugin.</summary>
        public static void Shutdown() => FrontHostState.Current.RequestShutdown();
    }

    public partial interface IIntegrationService
    {
        IDisposable AddButton(string caption, Action<(Resto.Front.Api.UI.IViewManager vm, IReceiptPrinter printer, Resto.Front.Api.UI.IProgressBar progressBar)> callback);
        string GetDataStorageDirectoryPath();
    }

    public partial interface IReceiptPrinter { }
}

namespace Resto.Front.Api.UI
{
    public partial interface IProgressBar { }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) { ModuleId = moduleId; }
        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Attributes.JetBrains
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class NotNullAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class CanBeNullAttribute : Attribute { }
}

namespace Resto.Front.Api.Exceptions
{
    public class LicenseRestrictionException : Exception
    {
        public LicenseRestrictionException(string message) : base(message) { }
    }

    /// <summary>Thrown when an entity looked up by id is not in the host.</summary>
    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(string message) : base(message) { }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public partial interface ICredentials { }

    public partial interface IUser
    {
        Guid Id { get; }
        string Name { get; }
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message) { }
    }
}
