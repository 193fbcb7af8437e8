using System;
using System.Collections.Generic;

namespace LormeDor.Biometric.ApiClient.Models
{
    // Сущности REST API сервера биометрического контроля доступа (ApiClient), с полями, которые читают вызывающие.

    public class Employee
    {
        /// <summary>
        /// Server-side key; the other classes refer to an employee through this int
        /// (FingerprintModel.Owner, BiometricEvent.OwnerId).
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Non-nullable, so a body without this field leaves it as Guid.Empty rather than null. The
        /// same holds for DefaultUnitId.
        /// </summary>
        public Guid ExtId { get; set; }
        public string Card { get; set; }
        public Guid DefaultUnitId { get; set; }
        public int Org { get; set; }
        /// <summary>
        /// No initializer: these lists stay null unless the body carries them, so check for null
        /// before iterating.
        /// </summary>
        public List<int> AllowedUnits { get; set; }
        public List<int> AllowedZones { get; set; }
    }

    /// <summary>
    /// Fingerprint is the template string that FingerprintListener puts into the reader's cache
    /// under Id.
    /// </summary>
    public class FingerprintModel
    {
        public int Id { get; set; }
        public int Number { get; set; }
        public string Fingerprint { get; set; }
        /// <summary>Id сотрудника-владельца на сервере.</summary>
        public int Owner { get; set; }
    }

    public class FaceModel
    {
        public int Id { get; set; }
        public int Owner { get; set; }
        /// <summary>Шаблон лица от сканера (ModelData).</summary>
        public string Face { get; set; }
        /// <summary>Фото лица в base64, зашифрованное номером карты.</summary>
        public string FaceImg { get; set; }
    }

    /// <summary>
    /// Members take the values 0 to 4 in declaration order. Inserting or reordering one changes
    /// which number each existing value maps to.
    /// </summary>
    public enum BiometricEventType
    {
        Success,
        Fraud,
        TimeControlOpen,
        TimeControlClose,
        TimeControlInvalid
    }

    /// <summary>
    /// FingerprintListener reports recognised fingers as Finger, not Fingerprint.
    /// </summary>
    public enum BiometricType
    {
        Face,
        Fingerprint,
        FaceRecognition,
        FaceScanner,
        Finger
    }

    public class BiometricEvent
    {
        public int Id { get; set; }
        public int OwnerId { get; set; }
        public int OrganizationId { get; set; }
        public BiometricEventType EventType { get; set; }
        public BiometricType BiometricType { get; set; }
    }

    public class DeviceLicense
    {
        public int Id { get; set; }
        public int OrganizationId { get; set; }
        public string ModuleId { get; set; }
        public int Total { get; set; }
    }

    public class RoleModel
    {
        public int Id { get; set; }
    }

    public class Controller
    {
        public int Id { get; set; }
        public Guid ControllerId { get; set; }
        public int OrgUnit { get; set; }
        /// <summary>JSON настроек подключения (Ip, Login, Pass).</summary>
        public object ConnectionProperties { get; set; }
    }

    public class ControllerModel
    {
        public int Id { get; set; }
    }

    public class ControllerType
    {
        public int Id { get; set; }
    }

    public class Company
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class OrgAccess
    {
        public int Id { get; set; }
        public int AccessLevel { get; set; }
        public int Org { get; set; }
        public int User { get; set; }
    }

    public class Organization
    {
        public int Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Nullable, unlike the other ints here: it is null when the server sends no parent.
        /// </summary>
        public int? Parent { get; set; }
        public string ExtId { get; set; }
        public int PluginType { get; set; }
    }

    public class PatchOrg
    {
        public string ExtId { get; set; }
    }

    public class Server
    {
        public int Id { get; set; }
        public string Addr { get; set; }
        public int Port { get; set; }
        public string Title { get; set; }
        public string Login { get; set; }
        public string Passwd { get; set; }
        public int Org { get; set; }
    }

    public class OrgUnit
    {
        public int Id { get; set; }
        public Guid ExtKey { get; set; }
        public int Org { get; set; }
        public string Title { get; set; }
    }

    public class Zone
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public int Org { get; set; }
    }

    public class TimeSheetRecord
    {
        public int Id { get; set; }
    }

    public class UserResponse
    {
        public int Id { get; set; }
    }

    public class CreateUser
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    /// <summary>Пара JWT: токен доступа и токен обновления.</summary>
    public class Token
    {
        /// <summary>
        /// TokenRefresh carries only Access, so a refresh replaces this value and keeps Refresh.
        /// </summary>
        public string Access { get; set; }
        public string Refresh { get; set; }
    }

    public class TokenUser
    {
        public string Login { get; set; }
        public string Password { get; set; }
    }

    public class TokenRefresh
    {
        public string Access { get; set; }
    }

    public class TokenLicense
    {
        public string Address { get; set; }
        public int Port { get; set; }
        public string[] Codes { get; set; }
    }

    public class TokenLicenseResponse
    {
        public string Token { get; set; }
    }
}
