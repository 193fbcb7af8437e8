// Stand-in for the cash-desk host (not the real program): users with cards and roles, the user session (a card typed
// at the cash desk logs its user in and the screen changes), plugin settings read from the shared settings file the
// back-office host writes, and the terminal culture. For the biometric plugin (007).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Settings;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api.Host
{
    public partial class FrontHostState
    {
        public Guid DepartmentId { get; set; } = Guid.NewGuid();
        public string Culture { get; set; } = "ru-RU";
        /// <summary>Id of the user whose session is open (null: nobody).</summary>
        public Guid? CurrentUserId { get; set; }
        /// <summary>The shared settings file (the back-office host's): a JSON array of records {Id, PluginKey, Name, RawValue,
        /// Deleted, Created}; RawValue is a JSON array of settings {"Type":"TextBox", Key, LabelText, IsReadonly, Value}.</summary>
        public string SettingsFile { get; set; } = Environment.GetEnvironmentVariable("RESTO_PLUGIN_SETTINGS")
            ?? Path.Combine(Path.GetTempPath(), "resto-plugin-settings.json");

        /// <summary>A card is typed at the cash desk: its user logs in and the screen changes. Null when no user has the card.</summary>
        public User LoginByCard(string card)
        {
            var user = Users.FirstOrDefault(u => !string.IsNullOrEmpty(u.Card) && u.Card == card);
            if (user == null)
                return null;
            CurrentUserId = user.Id;
            user.IsSessionOpen = true;
            Print($"[HOST] {user.Name} logged in");
            Notifications.UserSessionChangedSubject.OnNext(Users.Where(u => u.IsSessionOpen).ToList<IUser>());
            Notifications.ScreenChangedSubject.OnNext(new LoginScreen());
            return user;
        }

        private class LoginScreen : Data.Screens.IScreen { }
    }

    public partial class User
    {
        public string Card { get; set; }
        public List<string> Roles { get; set; } = new List<string>();
    }

    public class Role : IRole
    {
        public string Name { get; set; }
    }

    public class HostPluginSettings : IPluginSettings
    {
        public List<ISetting> Settings { get; } = new List<ISetting>();
        public IList<ISetting> GetSettings() => Settings;
    }

    public partial class HostRestaurant
    {
        public Guid DepartmentId => _host.DepartmentId;
        public CultureInfo Culture => CultureInfo.GetCultureInfo(_host.Culture);
    }

    public partial class HostOperations
    {
        public IUser GetCurrentUser() => _host.Users.FirstOrDefault(u => u.Id == _host.CurrentUserId) ?? _host.Users.First();

        public IReadOnlyList<IRole> GetUserRoles(IUser user) =>
            (_host.Users.FirstOrDefault(u => u.Id == user?.Id)?.Roles ?? new List<string>()).Select(r => (IRole)new Role { Name = r }).ToList();

        public IUser GetUserById(Guid id) => TryGetUserById(id) ?? throw new EntityNotFoundException($"User {id} not found");

        public IUser TryGetUserById(Guid id) => _host.Users.FirstOrDefault(u => u.Id == id);

        /// <summary>Read from the shared settings file at each call (newest record first): settings the back office saved later
        /// are seen. Null when there is no such record.</summary>
        public IPluginSettings GetPluginSettings(Guid pluginKey, Guid? id = null)
        {
            var records = File.Exists(_host.SettingsFile) ? JArray.Parse(File.ReadAllText(_host.SettingsFile)) : new JArray();
            var record = records.Where(r => (Guid)r["PluginKey"] == pluginKey && (id == null || (Guid)r["Id"] == id) && !(bool)(r["Deleted"] ?? false))
                .OrderByDescending(r => (DateTime?)r["Created"]).FirstOrDefault();
            if (record == null)
                return null;
            var result = new HostPluginSettings();
            foreach (var item in JArray.Parse((string)record["RawValue"]))
                    if ((string)item["Type"] == "TextBox")
                        result.Settings.Add(item.ToObject<TextBox>());
            return result;
        }
    }
}
