// Stand-in for the back-office host's plugin API (not the real assembly): the members the biometric back plugin (006)
// calls - users, roles, departments, the corporation, company setup, the server session, the users service, the OLAP
// sales report, and the array form of UpdatePluginSettings. Written from 006's calls; the data is BackHostState's.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Resto.BackApi.Host;
using Resto.Data;
using Resto.Framework.Data;

namespace Resto.Data
{
    /// <summary>A back-office user (employee or system login).</summary>
    public partial class User : PersistedEntity
    {
        public LocalizableName Name { get; set; }
        [JsonIgnore] public string NameLocal => Name?.Local;
        public string LoginName { get; set; }
        public string Code { get; set; }
        public string Pin { get; set; }
        public Card AuthCard { get; set; }
        public bool Employee { get; set; }
        public bool PluginUser { get; set; }
        public Guid? PreferredDepartmentId { get; set; }
        [JsonIgnore] public DepartmentEntity PreferredDepartment =>
            PreferredDepartmentId == null ? null : EntityManager.INSTANCE.GetAll<DepartmentEntity>().FirstOrDefault(d => d.Id == PreferredDepartmentId);
        /// <summary>The department names the user answers for, as the user card shows them (e.g. "All subdivisions").</summary>
        public string ResponsibilityDepartmentsText { get; set; }
        public string AssignedToDepartmentsText { get; set; }

        public bool IsVisible() => !Deleted;
        public bool IsVisibleForDepartment(DepartmentEntity department) => IsVisible() && PreferredDepartmentId == department.Id;

        /// <summary>The login of the user signed in to the back office.</summary>
        public static string GetCurrentLogin() => BackHostState.Current.CurrentLogin;
    }

    public partial class Card
    {
        public Card(string slip) { Slip = slip; }
        /// <summary>The card's track (its number).</summary>
        public string Slip { get; set; }
    }

    /// <summary>The users service's answer to a save.</summary>
    public partial class UserWithValidationInfo
    {
        public User User { get; set; }
    }

    public partial class Role : PersistedEntity
    {
        public string ChildName { get; set; }
    }

    public partial class DepartmentEntity : PersistedEntity
    {
        public string Name { get; set; }
    }

    public partial class Department : DepartmentEntity { }

    public partial class Corporation : PersistedEntity
    {
        public string NameLocal { get; set; }
    }

    public static partial class CompanySetup
    {
        public static bool IsChain => BackHostState.Current.IsChain;
        public static bool IsStandaloneRms => BackHostState.Current.IsStandaloneRms;
        public static bool IsRMS => BackHostState.Current.IsRMS;
    }

    public enum OlapReports { SALES }

    public enum DishDeletionStatus { NOT_DELETED, DELETED_WITHOUT_WRITEOFF, DELETED_WITH_WRITEOFF }

    public abstract partial class FilterCriteria
    {
        internal abstract bool Matches(object value);
    }

    /// <summary>Values from <see cref="From"/> (inclusive) to <see cref="To"/> (exclusive).</summary>
    public partial class FilterDateRangeCriteria : FilterCriteria
    {
        public FilterDateRangeCriteria(DateTime from, DateTime to) { From = from; To = to; }
        public DateTime From { get; }
        public DateTime To { get; }
        internal override bool Matches(object value) => value is DateTime d && d >= From && d < To;
    }

    public partial class FilterIncludeValuesCriteria : FilterCriteria
    {
        public FilterIncludeValuesCriteria(params object[] values) { Values = values; }
        public object[] Values { get; }
        internal override bool Matches(object value) => Values.Contains(value);
    }

    /// <summary>A built OLAP report: Data is a List&lt;Dictionary&lt;string, object&gt;&gt;, one row per group.</summary>
    public partial class Report
    {
        public object Data { get; set; }
    }
}

namespace Resto.Common
{
    public partial class ServerSession
    {
        public static ServerSession CurrentSession { get; } = new ServerSession();
        /// <summary>The server's address as the back office connected to it, e.g. http://127.0.0.1:8080/resto.</summary>
        public string ServerUrl => BackHostState.Current.ServerUrl;
    }

    public partial class FrontUpdateService
    {
        public IServiceMethodCall<object> UpdatePluginSettings(ByValue<PluginSettings>[] settings) => UpdatePluginSettings(settings.ToList());
    }

    public partial class UsersService
    {
        /// <summary>Stores the user (replacing the one with its Id).</summary>
        public IServiceMethodCall<UserWithValidationInfo> UpdateUser(ByValue<User> user) =>
            new ServiceMethodCall<UserWithValidationInfo>(() =>
            {
                var host = BackHostState.Current;
                var index = host.Users.FindIndex(u => u.Id == user.Value.Id);
                if (index < 0)
                    host.Users.Add(user.Value);
                else
                    host.Users[index] = user.Value;
                host.Print($"[HOST] user saved: {user.Value.NameLocal}, card {user.Value.AuthCard?.Slip}");
                return new UserWithValidationInfo { User = user.Value };
            });
    }

    public partial class OlapReportService
    {
        /// <summary>Builds the report over BackHostState.Sales: the records that pass every filter, grouped by the row and
        /// column fields, with the aggregate fields summed.</summary>
        public IServiceMethodCall<Report> BuildReport(OlapReports report, bool summary, List<string> groupByRowFields,
            List<string> groupByColFields, List<string> aggregateFields, Dictionary<string, FilterCriteria> filters) =>
            new ServiceMethodCall<Report>(() =>
            {
                var groupFields = groupByRowFields.Concat(groupByColFields).ToList();
                var rows = BackHostState.Current.Sales.Select(s => s.Fields())
                    .Where(f => filters.All(filter => filter.Value.Matches(f[filter.Key])))
                    .GroupBy(f => string.Join("|", groupFields.Select(g => f[g])))
                    .Select(g =>
                    {
                        var row = groupFields.ToDictionary(field => field, field => g.First()[field]);
                        foreach (var field in aggregateFields)
                            row[field] = g.Sum(f => (decimal)f[field]);
                        return row;
                    }).ToList();
                return new Report { Data = rows };
            });
    }
}

namespace Resto.UI.Common
{
    public static partial class ServiceClientFactory
    {
        public static Resto.Common.UsersService UsersService { get; } = new Resto.Common.UsersService();
        public static Resto.Common.OlapReportService OlapReportService { get; } = new Resto.Common.OlapReportService();
    }

    public partial class AsyncCallHelper<T>
    {
        /// <summary>The result of the last Call.</summary>
        public T Value { get; private set; }
    }
}

namespace Resto.Framework.Data
{
    public partial class EntityManager
    {
        /// <summary>The one entity of a type the server holds once (e.g. the corporation).</summary>
        public T GetSingleton<T>() => GetAll<T>().FirstOrDefault();
    }
}

namespace Resto.Framework.Attributes
{
    /// <summary>The framework's attributes namespace (006 imports it and uses nothing from it).</summary>
    internal static class NamespaceMarker { }
}

namespace Resto.Framework.Attributes.JetBrains
{
    /// <summary>The framework's copy of the JetBrains annotations (006 imports it and uses nothing from it).</summary>
    internal static class NamespaceMarker { }
}

namespace Resto.BackApi.Core.Plugin
{
    /// <summary>A nav-bar item that runs the plugin's handler (e.g. opens a dialog) instead of a tab.</summary>
    public partial class CommandMenuItem : BaseMenuItem
    {
        public CommandMenuItem(string caption, EventHandler click) : base(caption) { Click = click; }
        public EventHandler Click { get; }
    }
}
