// Stand-in for the cash-desk host's plugin API (not the real assembly): the users, roles, user session, plugin settings
// and terminal culture the biometric plugin (007) calls. Written from its calls; the behaviour is the in-memory host in
// Host/HostOperations.007.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Settings;

namespace Resto.Front.Api
{
    public partial interface IOperationService
    {
        /// <summary>The user whose session is open on this cash desk.</summary>
        IUser GetCurrentUser();
        IReadOnlyList<IRole> GetUserRoles(IUser user);
        IUser GetUserById(Guid id);
        IUser TryGetUserById(Guid id);
    }

    public partial interface IIntegrationService
    {
        /// <summary>The settings record stored for the plugin key (and record id, if given) by the back office.</summary>
        IPluginSettings GetPluginSettings(Guid pluginKey, Guid? id = null);
    }

    public static partial class UserExtensions
    {
        public static IReadOnlyList<IRole> GetUserRoles(this IUser user) => PluginContext.Operations.GetUserRoles(user);
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public partial interface IRestaurant { Guid DepartmentId { get; } }
    public partial interface ITerminalSettings { CultureInfo Culture { get; } }
}

namespace Resto.Front.Api.Data.Security
{
    public partial interface IUser { string Card { get; } }
    public partial interface IRole { string Name { get; } }
}

namespace Resto.Front.Api.Data.Settings
{
    public partial interface IPluginSettings { IList<ISetting> GetSettings(); }
    public partial interface ISetting { string Key { get; } }

    public partial class TextBox : ISetting
    {
        public string Key { get; set; }
        public string LabelText { get; set; }
        public bool IsReadonly { get; set; }
        public string Value { get; set; }
    }
}
