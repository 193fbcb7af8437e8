using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using Newtonsoft.Json;
using LormeDor.Biometric.ApiClient.Models;
using System.Linq;

namespace LormeDor.Biometric.ApiClient
{
	/// <summary>
	/// Работа с API видеоаналитической платформы Биометрического контроля доступа.
	/// </summary>
	public class ApiClient
	{
		/// <summary>
		/// Обработчик события
		/// </summary>
		public delegate void _mesHandler(string message, LogMessageType logMessageType);
		/// <summary>
		/// Событие, о новом сообщении
		/// </summary>
		public static event _mesHandler MessageNotify;
		/// <summary>
		/// Создание клиента для работы с API
		/// </summary>
		/// <param name="serverAddress">полный адрес сервера</param>
		/// <param name="timeout">таймаут запросов</param>
		/// <param name="Login">логин для авторизации</param>
		/// <param name="Pas">пароль для авторизации</param>
		public ApiClient(Uri serverAddress, int timeout, string Login, string Pas)
		{
			_login = Login;
			_pas = Pas;
			// A timeout of 0 means the 30 second default; other values, negatives included, are
			// passed on as milliseconds to DELETE, POST, PUT and PATCH. GET and the token calls
			// ignore this value.
			_timeout = timeout != 0 ? timeout : 30000;
			ServerAddress = serverAddress;
			// These ServicePointManager settings are process-wide, so each new client overwrites
			// them for every HTTP call in the application, not just this client.
			System.Net.ServicePointManager.Expect100Continue = true;
			System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
			System.Net.ServicePointManager.ServerCertificateValidationCallback =
				(x, ag, ah, ai) =>
				{

					// Accepts a server certificate only when the platform reports no policy
					// errors, so self-signed or mismatched certificates make requests fail.
					return ai == SslPolicyErrors.None;
				};
			// Raises the per-host connection limit for the whole process so concurrent requests to
			// one server are not queued behind the default limit.
			System.Net.ServicePointManager.DefaultConnectionLimit = 9999;
		}
		private readonly int _timeout;
		private readonly string _login;
		private readonly string _pas;
		public Uri ServerAddress { get; set; }
		/// <summary>
		/// Метод возвращает лицензию подключенного устройства
		/// </summary>
		/// <returns></returns>
		public DeviceLicense GetDeviceLicense(int licenseId)
		{
			var deviceLicense = GetRequest<DeviceLicense>($"device_license/license/{licenseId}/");

			return deviceLicense;
		}
		/// <summary>
		/// Метод возвращает список действующих лицензий подключенных устройств
		/// </summary>
		/// <returns></returns>
		public List<DeviceLicense> GetDeviceLicense()
		{
			var deviceLicenses = GetRequest<List<DeviceLicense>>($"device_license/license/");

			return deviceLicenses;
		}
		/// <summary>
		/// Метод возвращает событие/проход
		/// </summary>
		/// <returns></returns>
		public BiometricEvent GetEvent(int id)
		{
			var biometricEvent = GetRequest<BiometricEvent>($"acl/event/{id}");

			return biometricEvent;
		}
		/// <summary>
		/// Метод возвращает список событий/проходов
		/// </summary>
		/// <returns></returns>
		public List<BiometricEvent> GetEvent()
		{
			var biometricEvents = GetRequest<List<BiometricEvent>>($"acl/event/");

			return biometricEvents;
		}
		/// <summary>
		/// Метод регистрирует новое событие/проход. Возвращает результат добавления.
		/// </summary>
		/// <param name="biometricEvent">новый проход</param>
		/// <returns></returns>
		public bool TryPostEvent(BiometricEvent biometricEvent)
		{
			var httpStatus = PostRequest("acl/event/", biometricEvent);

			return httpStatus == HttpStatusCode.Created;
		}
		/// <summary>
		/// Метод возвращает сотрудника
		/// </summary>
		/// <returns></returns>
		public Employee GetEmployee(int id)
		{
			var employee = GetRequest<Employee>($"acl/employee/{id}/");

			return employee;
		}
		/// <summary>
		/// Метод возвращает список всех сотрудников
		/// </summary>
		/// <returns></returns>
		public List<Employee> GetEmployee(bool includeDeleted = false)
		{
			// When deleted records are excluded, the query parameter is omitted entirely and the
			// server's default applies.
			var getRequest = includeDeleted ? "acl/employee/?includeDeleted=true" : "acl/employee/";
			var employees = GetRequest<List<Employee>>(getRequest);

			return employees;
		}
		/// <summary>
		/// Метод регистрирует нового сотрудника. Возвращает новый объект сотрудника.
		/// </summary>
		/// <param name="employee">новый сотрудник для создания</param>
		/// <returns></returns>
		public Employee PostEmployee(Employee employee)
		{
			var responseEmployee = PostRequestBody("acl/employee/", employee);
			return responseEmployee;
		}
		/// <summary>
		/// Метод регистрирует нового сотрудника. Возвращает результат добавления.
		/// </summary>
		/// <param name="employee">новый сотрудник для создания</param>
		/// <returns></returns>
		public bool TryPostEmployee(Employee employee)
		{
			var responseEmployee = PostRequest("acl/employee/", employee);

			return responseEmployee == HttpStatusCode.Created;
		}
		/// <summary>
		/// Метод изменения сотрудника. Необходимо предоставить полную информацию об сотруднике. 
		/// </summary>
		/// <param name="id">Id сотрудника для метода пути</param>
		/// <param name="employee">изменяемый сотрудник</param>
		/// <returns>Результат изменений</returns>
		public bool TryPutEmployee(int id, Employee employee)
		{
			var allemployee = this.GetEmployee(false);
			// First throws InvalidOperationException when no active employee has this Id, so the
			// PUT is only sent for an employee that already exists. The match is on the body's Id,
			// not the id argument.
			var firstemployee = allemployee.First(x => x.Id.ToString().Equals(employee.Id.ToString()));
			var responseEmployee = PutRequest($"acl/employee/{id}/", employee);
			return (responseEmployee == HttpStatusCode.OK);

		}
		/// <summary>
		/// Метод частичного изменения сотрудника
		/// </summary>
		/// <param name="id">Id сотрудника для метода пути</param>
		/// <param name="employee">изменяемый сотрудник</param>
		/// <returns>Результат изменений</returns>
		public bool TryPatchEmployee(int id, Employee employee)
		{
			var allemployee = this.GetEmployee(false);
			// Throws before the PATCH when the employee's Id is not among active employees.
			var firstemployee = allemployee.First(x => x.Id.ToString().Equals(employee.Id.ToString()));
			var responseEmployee = PatchRequest($"acl/employee/{id}/", employee);

			return (responseEmployee == HttpStatusCode.OK);

		}
		/// <summary>
		/// Метод удаляет сотрудника.
		/// </summary>
		/// <param name="id">Id сотрудника для метода пути</param>
		/// <returns>true, если сотрудник удален</returns>
		public bool TryDeleteEmployee(int id)
		{
			var response = DeleteRequest<Employee>($"acl/employee/{id}/");
			return (response == HttpStatusCode.NoContent);

		}
		/// <summary>
		/// Метод возвращает все записи с проиндексированным лицом.
		/// </summary>
		/// <param name="controllerId">Id контроллера</param>
		/// <param name="includeDeleted">параметр с уадлёнными данными
		/// С удаленными &amp;?includeDeleted=true
		/// Без удаленных &amp; ?includeDeleted=false</param>
		/// <returns>Список проиндексированных лиц</returns>
		public List<FaceModel> GetFace(Guid? controllerId = null, bool includeDeleted = false)
		{
			// Unlike GetEmployee and GetRoles, the flag is always sent explicitly, even when
			// false.
			var includeDelete = includeDeleted ? "?includeDeleted=true" : "?includeDeleted=false";
			// A null or empty Guid means no controller filter; otherwise the controller Id is
			// appended with "&" after the includeDeleted query.
			var face = controllerId == null || controllerId == Guid.Empty 
				? GetRequest<List<FaceModel>>($"acl/face/{includeDelete}") 
				: GetRequest<List<FaceModel>>($"acl/face/{includeDelete}&controllerId={controllerId}");

			return face;
		}
		/// <summary>
		/// Метод возвращает данные индексированного лица
		/// </summary>
		/// <param name="controllerId">Id контроллера</param>
		/// <param name="faceId">Id маркера</param>
		/// <returns></returns>
		public FaceModel GetFace(int faceId, Guid? controllerId = null)
		{
			var face = controllerId == null || controllerId == Guid.Empty 
				? GetRequest<FaceModel>($"acl/face/{faceId}/") 
				: GetRequest<FaceModel>($"acl/face/{faceId}/?controllerId={controllerId}");

			return face;
		}
		/// <summary>
		/// Метод возвращает результат добавления нового лица по его фотографии.
		/// </summary>
		/// <param name="face">новое лицо для создания</param>
		/// <param name="controllerId">Id контроллера</param>
		/// <returns></returns>
		public bool TryPostFace(FaceModel face, Guid? controllerId = null)
		{
			var responseFace = controllerId == null || controllerId == Guid.Empty 
				? PostRequest("acl/face/", face)
				: PostRequest($"acl/face/?controllerId={controllerId}", face);

			return responseFace == HttpStatusCode.Created;
		}
		/// <summary>
		/// Метод удаления записи с проиндексированным лицом.
		/// </summary>
		/// <param name="controllerId">Id контроллера</param>
		/// <returns></returns>
		public bool TryDeleteFace(int id, Guid? controllerId = null)
		{
			var response = controllerId == null || controllerId == Guid.Empty 
				? DeleteRequest<FaceModel>($"acl/face/{id}/") 
				: DeleteRequest<FaceModel>($"acl/face/{id}/?controllerId={controllerId}");

			return (response == HttpStatusCode.NoContent);

		}		
		/// <summary>
		/// Метод возвращает список всех fingerprint.
		/// </summary>
		/// <param name="includeDeleted">параметр с уадлёнными данными
		/// С удаленными &amp;?includeDeleted=true
		/// Без удаленных &amp; ?includeDeleted=false</param>
		/// <returns>Список всех fingerprint</returns>
		public List<FingerprintModel> GetFingerprint(bool includeDeleted = false)
		{
			var includeDelete= includeDeleted ? "?includeDeleted=true" : "?includeDeleted=false";
			var fingerprint = GetRequest<List<FingerprintModel>>($"acl/fingerprint/{includeDelete}");

			return fingerprint;
		}
		/// <summary>
		/// Метод возвращает fingerprint по id.
		/// </summary>
		/// <param name="id">id fingerprint</param>
		/// <returns>fingerprint по id</returns>
		public FingerprintModel GetFingerprint(int id)
		{
			var fingerprint = GetRequest<FingerprintModel>($"acl/fingerprint/{id}/");

			return fingerprint;
		}
		/// <summary>
		/// Метод создает новый fingerprint.
		/// </summary>
		/// <param name="fingerprint">fingerprint для создания</param>
		/// <returns></returns>
		public bool TryPostFingerprint(FingerprintModel fingerprint)
		{
			var fPrint = PostRequest("acl/fingerprint/", fingerprint);
			// Success here is 200, whereas most other creation methods expect 201 Created.
			return (fPrint == HttpStatusCode.OK);
		}
		/// <summary>
		/// Метод изменеия fingerprint.
		/// </summary>
		/// <param name="id">id fingerprint</param>
		/// <param name="fingerprint">fingerprint для изменить</param>
		/// <returns></returns>
		public bool TryPutFingerprint(int id, FingerprintModel fingerprint)
		{
			var allfingerprint = this.GetFingerprint(false);
			// Throws before the PUT when the fingerprint's Id is not among active fingerprints.
			var firstfingerprint = allfingerprint.First(x => x.Id.ToString().Equals(fingerprint.Id.ToString()));

			var fPrint = PutRequest($"acl/fingerprint/{id}/", fingerprint);
			return (fPrint == HttpStatusCode.OK);
		}
		/// <summary>
		/// Метод PATCH для обновления чувствительности.
		/// </summary>
		/// <param name="id">id fingerprint</param>
		/// <param name="fingerprint">fingerprint для изменить</param>
		/// <returns></returns>
		public bool TryPatchFingerprint(int id, FingerprintModel fingerprint)
		{
			var allfingerprint = this.GetFingerprint(false);
			// Throws before the PATCH when the fingerprint's Id is not among active fingerprints.
			var firstfingerprint = allfingerprint.First(x => x.Id.ToString().Equals(fingerprint.Id.ToString()));
			var fPrint = PatchRequest($"acl/fingerprint/{id}/", fingerprint);
			return (fPrint == HttpStatusCode.OK);

		}
		/// <summary>
		/// Метод удаления fingerprint.
		/// </summary>
		/// <param name="id">id fingerprint для удалить</param>
		/// <returns></returns>
		public bool TryDeleteFingerprint(int id)
		{
			var response = DeleteRequest<Employee>($"acl/fingerprint/{id}/");

			return (response == HttpStatusCode.NoContent);
		}
		/// <summary>
		/// Метод возвращает роль
		/// </summary>
		/// <returns></returns>
		public RoleModel GetRole(int id)
		{
			var role = GetRequest<RoleModel>($"acl/role/{id}/");

			return role;
		}
		/// <summary>
		/// Метод возвращает список всех ролей
		/// </summary>
		/// <returns></returns>
		public List<RoleModel> GetRoles(bool includeDeleted = false)
		{
			var getRequest = includeDeleted ? "acl/role/?includeDeleted=true" : "acl/role/";
			var role = GetRequest<List<RoleModel>>(getRequest);

			return role;
		}
		/// <summary>
		/// Метод создает новую роль.
		/// </summary>
		/// <param name="role">новая роль для создания</param>
		/// <returns></returns>
		public bool TryPostRole(RoleModel role)
		{
			var responseRole = PostRequest("acl/role/", role);

			return responseRole == HttpStatusCode.Created;
		}
		/// <summary>
		/// Метод изменяет роль. Необходимо предоставить полную информацию о роли. 
		/// </summary>
		/// <param name="id">Id роли для метода пути</param>
		/// <param name="role">изменяемая роль</param>
		/// <returns></returns>
		public bool TryPutRole(int id, RoleModel role)
		{
			var responseRole = PutRequest($"acl/role/{id}/", role);

			return (responseRole == HttpStatusCode.OK);
		}
		/// <summary>
		/// Метод изменяет параметр в роли. 
		/// </summary>
		/// <param name="id">Id роли для метода пути</param>
		/// <param name="role">изменяемая роль полями для частичного удалённого обновления объекта</param>
		/// <returns></returns>
		public bool TryPatchRole(int id, RoleModel role)
		{
			var responseRole = PatchRequest($"acl/role/{id}/", role);

			return (responseRole == HttpStatusCode.OK);
		}
		/// <summary>
		/// Метод удаляет роль.
		/// </summary>
		/// <param name="id">Id роли для метода пути</param>
		/// <returns></returns>
		public bool TryDeleteRole(int id)
		{
			var response = DeleteRequest<RoleModel>($"acl/role/{id}/");
			return response == HttpStatusCode.NoContent;
		}
		/// <summary>
		/// Метод возвращает список всех контроллеров
		/// </summary>
		/// <returns></returns>
		public List<Controller> GetControllers()
		{
			var controllers = GetRequest<List<Controller>>("controllers/");
			return controllers;

		}
		/// <summary>
		/// Метод создает новый контроллер.
		/// </summary>
		/// <param name="controllers">новый контроллер для создания</param>
		/// <returns></returns>
		public bool TryPostControllers(Controller controllers)
		{
			var responseControllers= PostRequest("controllers/", controllers);

			return responseControllers == HttpStatusCode.Created;
		}
		/// <summary>
		/// Метод возвращает контроллер
		/// </summary>
		/// <returns></returns>
		public Controller GetControllers(int id)
		{
			var controllers = GetRequest<Controller>($"controllers/{id}/");

			return controllers;

		}
		/// <summary>
		/// Метод для обновления контроллера
		/// </summary>
		/// <returns></returns>
		public bool TryPutControllers(int id, Controller controller)
		{
			var responseControllers = PutRequest($"controllers/{id}/", controller);

			return (responseControllers == HttpStatusCode.OK);

		}
		/// <summary>
		/// Метод для частичного обновления контроллера
		/// </summary>
		/// <returns></returns>
		public bool TryPatchControllers(int id, Controller controller)
		{

			var responseControllers = PatchRequest($"controllers/{id}/", controller);

			return (responseControllers == HttpStatusCode.OK);

		}
		/// <summary>
		/// Метод для удаленния контроллера
		/// </summary>
		/// <returns></returns>
		public bool TryDeleteControllers(int id)
		{
			var response = DeleteRequest<Employee>($"controllers/{id}/");
			return (response == HttpStatusCode.NoContent);
		}
		/// <summary>
		/// Метод возвращает перечень моделей устройств
		/// </summary>
		/// <returns></returns>
		public List<ControllerModel> GetControllersModel()
		{
			var controllers = GetRequest<List<ControllerModel>>("controllers/model/");

			return controllers;

		}
		/// <summary>
		/// Метод возвращает модель устройства
		/// </summary>
		/// <returns></returns>
		public ControllerModel GetControllersModel(int id)
		{
			var controllers = GetRequest<ControllerModel>($"controllers/model/{id}/");

			return controllers;

		}
		/// <summary>
		/// Метод возвращает перечень видов устройств
		/// </summary>
		/// <returns></returns>
		public List<ControllerType> GetControllersType()
		{
			var controllers = GetRequest<List<ControllerType>>("controllers/type/");

			return controllers;

		}
		/// <summary>
		/// Метод возвращает вид устройства
		/// </summary>
		/// <returns></returns>
		public ControllerType GetControllersType(int id)
		{
			var controllers = GetRequest<ControllerType>($"controllers/type/{id}/");

			return controllers;

		}
		/// <summary>
		/// Метод отзывает лицензию у устройства
		/// </summary>
		/// <param name="conrollerId">Id контроллера</param>
		/// <returns></returns>
		public Controller FreeLicense(int conrollerId)
		{
			var controller = PostRequestBody<Controller>($"controllers/free_license/{conrollerId}/", null);
			return controller;
		}
		/// <summary>
		/// Метод возвращает все записи всех дилеров на сервере
		/// </summary>
		/// <returns></returns>
		public List<Company> GetCompany()
		{
			var dealers = GetRequest<List<Company>>("org_auth/dealer/");

			return dealers;
		}
		/// <summary>
		/// Метод возвращает список всех разрешений
		/// </summary>
		/// <returns></returns>
		public List<OrgAccess> GetOrgAccess()
		{
			var orgAccess = GetRequest<List<OrgAccess>>("org_auth/org_access/");

			return orgAccess;
		}
		/// <summary>
		/// Метод создает новое разрешение.
		/// </summary>
		/// <param name="orgAccess">новое разрешение для создания</param>
		/// <returns></returns>
		public bool TryPostOrgAccess(OrgAccess orgAccess)
		{
			var responseOrgAccess = PostRequest("org_auth/org_access/", orgAccess);

			return responseOrgAccess == HttpStatusCode.Created;
		}
		/// <summary>
		/// Метод возвращает разрешение
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public OrgAccess GetOrgAccess(int id)
		{
			var orgAccess = GetRequest<OrgAccess>($"org_auth/org_access/{id}/");

			return orgAccess;
		}
		/// <summary>
		/// Метод обновляет позаписно разрешение
		/// </summary>
		/// <param name="id"></param>
		/// <param name="orgAccess"></param>
		/// <returns></returns>
		public bool TryPutOrgAccess(int id, OrgAccess orgAccess)
		{
			var responseOrgAccess = PutRequest($"org_auth/org_access/{id}/", orgAccess);
			if (responseOrgAccess == HttpStatusCode.OK)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// Метод обновляет выборочно разрешение
		/// </summary>
		/// <param name="id"></param>
		/// <param name="orgAccess"></param>
		/// <returns></returns>
		public bool TryPatchOrgAccess(int id, OrgAccess orgAccess)
		{
			var allOrgAccess = this.GetOrgAccess();
			// Throws before the PATCH when no existing access entry has the body's Id.
			var firstOrgAccess = allOrgAccess.First(x => x.Id.ToString().Equals(orgAccess.Id.ToString()));

			var patchOrgAccess = PatchRequest($"org_auth/org_access/{id}/", orgAccess);
			if (patchOrgAccess == HttpStatusCode.OK)
			{
				return true;
			}
			else
			{
				return false;
			}
			
		}
		/// <summary>
		/// Метод удаляет разрешение
		/// </summary>
		/// <param name="id">id разрешения</param>
		/// <returns></returns>
		public bool TryDeleteOrgAccess(int id)
		{
			var response = DeleteRequest<Employee>($"org_auth/org_access/{id}/");
			// Success here is 200, whereas the employee, face, role and controller deletions
			// expect 204 NoContent.
			return response == HttpStatusCode.OK;
		}
		/// <summary>
		/// Метод возвращает все записи всех организаций на сервере
		/// </summary>
		/// <returns></returns>
		public List<Organization> GetOrganization()
		{
			var organization = GetRequest<List<Organization>>("org_auth/organization/");

			return organization;
		}
		/// <summary>
		/// Метод создает новую запись об организации.
		/// Для создания организации обязательны только поля Name &amp; Inn.
		/// Остальные поля являются опциональными и могут быть обновлены позднее
		/// </summary>
		/// <param name="Organization">Организация для записи на сервер</param>
		/// <returns></returns>
		public Organization PostOrganizationBody(Organization Organization)
		{
			var responseOrganization = PostRequestBody("org_auth/organization/", Organization);

			return responseOrganization;
		}
		/// <summary>
		/// Метод создает новую запись об организации.
		/// Для создания организации обязательны только поля Name &amp; Inn.
		/// Остальные поля являются опциональными и могут быть обновлены позднее
		/// </summary>
		/// <param name="Organization">Организация для записи на сервер</param>
		/// <returns></returns>
		public bool TryPostOrganization(Organization Organization)
		{
			var responseOrganization = PostRequest("org_auth/organization/", Organization);
			if (responseOrganization == HttpStatusCode.OK)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// Метод возвращает конкретную организацию по ID
		/// </summary>
		/// <param name="id">Id организации</param>
		/// <returns></returns>
		public Organization GetOrganization(int id)
		{
			var organization = GetRequest<Organization>($"org_auth/organization/{id}/");

			return organization;
		}
		/// <summary>
		/// Метод позаписного обновления записи о организации.
		/// </summary>
		/// <param name="id">Id организации, которую нужно обновить</param>
		/// <param name="organization">Модель организации с заполненными полями Name &amp; Inn</param>
		/// <returns></returns>
		public bool TryPutOrganization(int id, Organization organization)
		{
			var responseOrganization = PutRequest($"org_auth/organization/{id}/", organization);
			if (responseOrganization == HttpStatusCode.OK)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// Метод частичного обновления организации (ExtId).
		/// </summary>
		/// <param name="id">Id организации</param>
		/// <param name="organization">Поля организации для обновления</param>
		/// <returns></returns>
		public bool TryPatchOrganization(int id, PatchOrg organization)
		{
			var response = PatchRequest($"org_auth/organization/{id}/", organization);
			return response == HttpStatusCode.OK;
		}
		/// <summary>
		/// Метод удаляет запись об организации
		/// </summary>
		/// <param name="id">Id организации, которая удаляется</param>
		/// <returns></returns>
		public bool TryDeleteOrganization(int id)
		{
			var response = DeleteRequest<Employee>($"org_auth/organization/{id}/");
			return response == HttpStatusCode.OK;
		}
		/// <summary>
		/// После привязки нового устройства к организации пользователя, необходимо обновить лицензии в действии организации. 
		/// </summary>
		/// <param name="orgId">Id организации</param>
		/// <returns></returns>
		public bool TryUpdateLicenses(int orgId)
		{
			// An empty object serializes to "{}", so a JSON body is always sent.
			var response = PostRequest($"org_auth/organization/{orgId}/update_licenses/", new object());
			return response == HttpStatusCode.OK;
		}
		/// <summary>
		/// Метод возвращает данные сервера
		/// </summary>
		/// <returns></returns>
		public List<Server> GetServer()
		{
			var server = GetRequest<List<Server>>("org_auth/server/");

			return server;
		}
		/// <summary>
		/// Метод создает новый сервер.
		/// </summary>
		/// <param name="server">сервер для создания</param>
		/// <returns></returns>
		public bool TryPostServer(Server server)
		{
			var responseServer = PostRequest("org_auth/server/", server);

			return responseServer == HttpStatusCode.Created;
		}
		/// <summary>
		/// Метод возвращает сервер
		/// </summary>
		/// <param name="id">id сервера</param>
		/// <returns></returns>
		public Server GetServer(int id)
		{
			var server = GetRequest<Server>($"org_auth/server/{id}/");

			return server;
		}
		/// <summary>
		/// Метод обновляет позаписно сервер
		/// </summary>
		/// <param name="id">id сервера</param>
		/// <param name="server"></param>
		/// <returns></returns>
		public bool TryPutServer(int id, Server server)
		{
			var allServer = this.GetServer();
			// Throws before the PUT when the server's Id is not among existing servers.
			var firstServer = allServer.First(x => x.Id.ToString().Equals(server.Id.ToString()));

			var responseServer = PutRequest($"org_auth/server/{id}/", server);
			if (responseServer == HttpStatusCode.OK)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// Метод обновляет выборочно сервер
		/// </summary>
		/// <param name="id"></param>
		/// <param name="server"></param>
		/// <returns></returns>
		public bool TryPatchServer(int id, Server server)
		{
			var allServer= this.GetServer();
			// Throws before the PATCH when the server's Id is not among existing servers.
			var firstServer = allServer.First(x => x.Id.ToString().Equals(server.Id.ToString()));

			var patchServer = PatchRequest($"org_auth/server/{id}/", server);
			if (patchServer == HttpStatusCode.OK)
			{
				return true;
			}
			else
			{
				return false;
			}

		}
		/// <summary>
		/// Метод удаляет сервер
		/// </summary>
		/// <param name="id">id сервера</param>
		/// <returns></returns>
		public bool TryDeleteServer(int id)
		{
			var response = DeleteRequest<Employee>($"org_auth/server/{id}/");
			return response == HttpStatusCode.OK;
		}
		/// <summary>
		/// Метод возвращает все юниты организационной структуры
		/// </summary>
		/// <returns></returns>
		public List<OrgUnit> GetOrgUnit()
		{
			var orgUnit = GetRequest<List<OrgUnit>>("org_structure/org_unit/");

			return orgUnit;
		}
		/// <summary>
		/// Метод создает новый юнит.
		/// </summary>
		/// <param name="orgUnit">юнит для создания</param>
		/// <returns></returns>
		public bool TryPostOrgUnit(OrgUnit orgUnit)
		{
			var responseOrgUnit = PostRequest("org_structure/org_unit/", orgUnit);
			if (responseOrgUnit == HttpStatusCode.OK)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// Метод для получении записи юнита со всеми её дочерними записями
		/// </summary>
		/// <param name="id">id юнита</param>
		/// <returns></returns>
		public OrgUnit GetOrgUnit(int id)
		{
			var orgUnit = GetRequest<OrgUnit>($"org_structure/org_unit/{id}/");

			return orgUnit;

		}
		/// <summary>
		/// Метод обновляет позаписно юнит.
		/// </summary>
		/// <param name="id">id юнита</param>
		/// <param name="orgUnit">юнит для изменения</param>
		/// <returns></returns>
		public bool TryPutOrgUnit(int id, OrgUnit orgUnit)
		{
			var listOrgUnit = this.GetOrgUnit();
			// Throws before the PUT when the unit's Id is not among existing units.
			var firstId = listOrgUnit.First(x => x.Id.ToString().Equals(orgUnit.Id.ToString()));
			var patchOrgUnit = PutRequest($"org_structure/org_unit/{id}/", orgUnit);
			if (patchOrgUnit == HttpStatusCode.OK)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// Метод обновляет выборочно юнит
		/// </summary>
		/// <param name="id"></param>
		/// <param name="orgUnit"></param>
		/// <returns></returns>
		public bool TryPatchOrgUnit(int id, OrgUnit orgUnit)
		{
			var listOrgUnit = this.GetOrgUnit();
			// Throws before the PATCH when the unit's Id is not among existing units.
			var firstId = listOrgUnit.First(x => x.Id.ToString().Equals(orgUnit.Id.ToString()));
			var patchOrgUnit = PatchRequest($"org_structure/org_unit/{id}/", orgUnit);
			if(patchOrgUnit == HttpStatusCode.OK)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// Метод удаляет юнит
		/// </summary>
		/// <param name="id">id юнита</param>
		/// <returns></returns>
		public bool TryDeleteOrgUnit(int id)
		{
			var response = DeleteRequest<Employee>($"org_structure/org_unit/{id}/");
			return response == HttpStatusCode.OK;
		}
		/// <summary>
		/// Метод возвращает все зоны
		/// </summary>
		/// <returns></returns>
		public List<Zone> GetZone()
		{
			var zone = GetRequest<List<Zone>>("org_structure/zone/");

			return zone;
		}
		/// <summary>
		/// Метод создает новую зону.
		/// </summary>
		/// <param name="zone">зона для создания</param>
		/// <returns></returns>
		public bool TryPostZone(Zone zone)
		{
			var responseZone = PostRequest("org_structure/zone/", zone);
			if (responseZone == HttpStatusCode.OK)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// Метод получении зоны
		/// </summary>
		/// <param name="id">id зоны</param>
		/// <returns></returns>
		public Zone GetZone(int id)
		{
			var zone = GetRequest<Zone>($"org_structure/zone/{id}/");

			return zone;

		}
		/// <summary>
		/// Метод получении токена
		/// </summary>
		/// <param name="user">Пользователь для авторизации</param>
		/// <returns>Токен в формате JWT (JSON Web Token)</returns>
		public Token Token(TokenUser user)
		{
			// Built by string concatenation onto ServerAddress, which must end with a slash for
			// the path to land at the right place.
			var request = (HttpWebRequest)WebRequest.Create(new Uri(ServerAddress + "token/"));
			request.Method = "POST";
			request.ContentType = "application/json";
			// Token requests use their own fixed timeouts and add no Authorization header, since
			// these calls are how a token is obtained.
			request.Timeout = 20000;

			var postData = JsonConvert.SerializeObject(new { username = user.Login, password = user.Password });

			var bytes = Encoding.UTF8.GetBytes(postData);
			using (var stream = request.GetRequestStream())
			{
				stream.Write(bytes, 0, bytes.Length);
			}

			// HTTP error statuses are not caught here and surface as WebException; nothing is sent
			// to MessageNotify for token calls.
			using var httpResponse = (HttpWebResponse)(request.GetResponse());
			var result = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
			var token = JsonConvert.DeserializeObject<Token>(result);
			return token;
		}
		/// <summary>
		/// Метод обновление токена
		/// </summary>
		/// <param name="token">Токен в формате JWT (JSON Web Token)</param>
		/// <returns></returns>
		public TokenRefresh TokenRefresh(string token)
		{
			var request = (HttpWebRequest)WebRequest.Create(new Uri(ServerAddress + "token/refresh/"));
			request.Method = "POST";
			request.ContentType = "application/json";
			request.Timeout = 10000;

			var postData = JsonConvert.SerializeObject(new { token = token });

			var bytes = Encoding.UTF8.GetBytes(postData);
			using (var stream = request.GetRequestStream())
			{
				stream.Write(bytes, 0, bytes.Length);
			}

			using var httpResponse = (HttpWebResponse)(request.GetResponse());
			var result = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
			var tokenRefresh = JsonConvert.DeserializeObject<TokenRefresh>(result);
			return tokenRefresh;
		}
		/// <summary>
		/// Метод получения токена через лицензию
		/// </summary>
		/// <param name="tokenLicense">IP адрес, порт платформы и коды лицензии</param>
		/// <returns></returns>
		public TokenLicenseResponse TokenByLicense(TokenLicense tokenLicense)
		{
			var request = (HttpWebRequest)WebRequest.Create(new Uri(ServerAddress + "token_by_license/"));
			request.Method = "POST";
			request.ContentType = "application/json";
			request.Timeout = 20000;

			// The property names are sent capitalized as written, unlike the lower-case names in
			// the login token request.
			var postData = JsonConvert.SerializeObject(new { Address = tokenLicense.Address, Port = tokenLicense.Port, Codes = tokenLicense.Codes });

			var bytes = Encoding.UTF8.GetBytes(postData);
			using (var stream = request.GetRequestStream())
			{
				stream.Write(bytes, 0, bytes.Length);
			}

			using var httpResponse = (HttpWebResponse)(request.GetResponse());
			var result = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
			var tokenLicenseResponse = JsonConvert.DeserializeObject<TokenLicenseResponse>(result);
			return tokenLicenseResponse;
		}

		/// <summary>
		/// Метод возвращает все записи из таблицы TimeSheetRecord вне зависимости организации
		/// </summary>
		/// <returns></returns>
		public List<TimeSheetRecord> GetAccessLogtimeSheetRecord()
		{
			var timeSheetRecord = GetRequest<List<TimeSheetRecord>>("access_log/time_sheet_record/");
			
			return timeSheetRecord;
		}
		/// <summary>
		/// Метод возвращает конкретную запись по ID из таблицы TimeSheetRecord
		/// </summary>
		/// <param name="id">Id таймшита</param>
		/// <returns></returns>
		public TimeSheetRecord GetAccessLogtimeSheetRecord(int id)
		{
			var timeSheetRecord = GetRequest<TimeSheetRecord>($"access_log/time_sheet_record/{id}/");
			
			return timeSheetRecord;
		}
		/// <summary>
		/// конечная точка создает записи для пользователей в действии организации клиента.
		/// </summary>
		/// <param name="time">Нет описания</param>
		/// <returns></returns>
		public bool TryPostAccessLogtimeSheetRecord(TimeSheetRecord time)
		{
			var responsetimeSheetRecord  = PostRequest("access_log/time_sheet_record/", time);
			if (responsetimeSheetRecord == HttpStatusCode.OK)
			{
				return true;
			}
			else
			{
				return false;
			}		
		}
		/// <summary>
		/// конечная точка завершает запись в журнале приближения/присутствия
		/// </summary>
		/// <param name="id">Id таймшита</param>
		/// <param name="time">Нет описания</param>
		/// <returns></returns>
		public bool TryPostAccessLogtimeSheetRecord(int id, TimeSheetRecord time)
		{
			// The same TimeSheetRecord body is posted to the close endpoint of the record with
			// this id.
			var responsetimeSheetRecord = PostRequest($"access_log/time_sheet_record/{id}/close/", time);
			if (responsetimeSheetRecord == HttpStatusCode.OK)
			{
				return true;
			}
			else
			{
				return false;
			}
		}		
		public UserResponse GetUserId(string user)
		{
			// The user string goes into the path unescaped, so characters such as '/' or '?'
			// change the requested URI.
			var userResponse = GetRequest<UserResponse>("org_auth/user/" + user + "/");
			return userResponse;
		}
		public bool TryDeleteUser(int id)
		{
			var response = DeleteRequest<UserResponse>($"org_auth/user/{id}/");
			return response == HttpStatusCode.OK;
		}
		
		public CreateUser PostСreateUser(CreateUser user, string token)
		{
			var logMessage = new StringBuilder("\n");
			var logMessageType = LogMessageType.Info;

			// Built by concatenating strings rather than resolving a relative Uri as the helpers
			// do, so ServerAddress needs its trailing slash here too.
			var requestUri = new Uri(ServerAddress.ToString() + "create_user/");
			var request = WebRequest.CreateHttp(requestUri);
			request.Method = "POST";
			request.Timeout = 10000;
			request.ContentType = "application/json";

			// The token is sent as given with no "Bearer " prefix, so the caller must supply the
			// full header value; null sends an empty header.
			request.Headers.Add("Authorization", token ?? "");
			var data = JsonConvert.SerializeObject(user);
			var bodyBytes = Encoding.UTF8.GetBytes(data);
			using (var requestStream = request.GetRequestStream())
			{
				requestStream.Write(bodyBytes, 0, bodyBytes.Length);
			}
			logMessage.AppendLine("---------------------------------------");

			logMessage.AppendLine("            ****REQUEST****");
			logMessage.AppendLine("Request method: " + request.Method);
			logMessage.AppendLine($"Request uri: {request.RequestUri}");
			logMessage.AppendLine("Request body: " + data);

			logMessage.AppendLine($"Request timeout: {request.Timeout}");
			try
			{
				logMessage.AppendLine("          ****RESPONSE****");
				var response = (HttpWebResponse)request.GetResponse();
				var getResponseData = new StreamReader(response.GetResponseStream()).ReadToEnd();
				logMessage.AppendLine($"response: \n" + getResponseData);

				var createUser = JsonConvert.DeserializeObject<CreateUser>(getResponseData);
				response.Close();
				return createUser;
			}
			catch (WebException e)
			{
				logMessage.AppendLine($"RESPONSE ERROR: \n{e?.Response}");
				logMessage.AppendLine($"response body: \n" + (e?.Response != null ? new StreamReader(e.Response.GetResponseStream()).ReadToEnd() : ""));
				logMessage.AppendLine($"response status code: \n{((HttpWebResponse)e?.Response)?.StatusCode}");
				logMessageType = LogMessageType.Error;
				// Any WebException, whether an HTTP error status or a transport failure, becomes a
				// null result here instead of an exception.
				return null;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				logMessage.AppendLine("---------------------------------------");

				// Subscribers are told once per call, including when null is returned for a failed
				// call.
				MessageNotify?.Invoke(logMessage.ToString(), logMessageType);
				
			}
		}
		/// <summary>
		/// Методы запросов
		/// </summary>
		public T GetRequest<T>(string methodPath)
		{
			var logMessage = new StringBuilder("\n");
			var logMessageType = LogMessageType.Info;

			// The relative path is resolved against ServerAddress, so ServerAddress needs a
			// trailing slash; without one, its last path segment is replaced by methodPath.
			var requestUri = new Uri(ServerAddress, methodPath);
			var request = WebRequest.CreateHttp(requestUri);
			request.Method = "GET";
			request.ContentType = "application/json";

			// GET always uses a fixed 10 second timeout, not the timeout passed to the
			// constructor, unlike the other request helpers.
			request.Timeout = 10000;
			// A token is fetched for every request from TokenStorage with this client's login and
			// password; these helpers never call Token, TokenRefresh or TokenByLicense themselves.
			request.Headers.Add("Authorization", "Bearer " + TokenStorage.GetToken(this, _login, _pas));
			logMessage.AppendLine("---------------------------------------");

			logMessage.AppendLine("            ****REQUEST****");
			logMessage.AppendLine("Request method: " + request.Method);
			logMessage.AppendLine($"Request uri: {request.RequestUri}");
			logMessage.AppendLine($"Request timeout: {request.Timeout}");

			try
			{
				logMessage.AppendLine("          ****RESPONSE****");
				using var response = (HttpWebResponse)request.GetResponse();
				var responseData = new StreamReader(response.GetResponseStream()).ReadToEnd();
				var objResponse = JsonConvert.DeserializeObject<T>(responseData);
				return objResponse;
			}
			catch (WebException ex)
			{
				logMessage.AppendLine($"RESPONSE ERROR: \n{ex?.Response}");
				logMessage.AppendLine("Response body: " + (ex?.Response != null ? new StreamReader(ex.Response.GetResponseStream()).ReadToEnd() : ""));

				logMessageType = LogMessageType.Error;
				// Unlike the other helpers, GET rethrows every WebException, including 4xx and 5xx
				// replies, so callers of GetRequest get an exception and never null for an error
				// status.
				throw ex;
			}
			finally
			{
				logMessage.AppendLine("---------------------------------------");
				// Runs on success and failure alike, so subscribers receive exactly one message
				// per request; the level is Error only when a WebException was caught.
				MessageNotify?.Invoke(logMessage.ToString(), logMessageType);
			}
		}
		private HttpStatusCode DeleteRequest<T>(string methodPath)
		{
			var logMessage = new StringBuilder("\n");
			var logMessageType = LogMessageType.Info;

			var requestUri = new Uri(ServerAddress, methodPath);
			var request = WebRequest.CreateHttp(requestUri);
			request.Method = "DELETE";
			request.Timeout = _timeout;
			request.ContentType = "application/json";
			request.Headers.Add("Authorization", "Bearer " + TokenStorage.GetToken(this, _login, _pas));

			logMessage.AppendLine("---------------------------------------");

			logMessage.AppendLine("            ****REQUEST****");
			logMessage.AppendLine("Request method: " + request.Method);
			logMessage.AppendLine($"Request uri: {request.RequestUri}");
			logMessage.AppendLine($"Request timeout: {request.Timeout}");

			try
			{
				logMessage.AppendLine("          ****RESPONSE****");
				var response = (HttpWebResponse)request.GetResponse();
				var responseData = new StreamReader(response.GetResponseStream()).ReadToEnd();
				response.Close();
				logMessage.AppendLine($"response: \n" + responseData);

				return response.StatusCode;
			}
			catch (WebException ex)
			{
				logMessage.AppendLine($"RESPONSE ERROR: \n{ex?.Response}");
				logMessage.AppendLine("Response body: " + (ex?.Response != null ? new StreamReader(ex.Response.GetResponseStream()).ReadToEnd() : ""));
				logMessageType = LogMessageType.Error;
				// An HTTP error status such as 404 or 400 comes back as a status code, not an
				// exception, so callers' "Try" methods just see false. Timeouts, DNS and
				// connection failures have no HTTP status and are rethrown.
				if (ex.Status == WebExceptionStatus.ProtocolError) return ((HttpWebResponse)ex.Response).StatusCode;
				throw ex;
			}
			finally
			{
				logMessage.AppendLine("---------------------------------------");

				MessageNotify?.Invoke(logMessage.ToString(), logMessageType);
			}
		}
		/// <summary>
		/// POST request method without response status code
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="methodPath"></param>
		/// <param name="body"></param>
		/// <returns></returns>
		public T PostRequestBody<T>(string methodPath, T body)
		{
			var logMessage = new StringBuilder("\n");
			var logMessageType = LogMessageType.Info;

			var requestUri = new Uri(ServerAddress, methodPath);
			var request = WebRequest.CreateHttp(requestUri);
			request.Method = "POST";
			request.Timeout = _timeout; 
			request.ContentType = "application/json";

			request.Headers.Add("Authorization", "Bearer " + TokenStorage.GetToken(this, _login, _pas));

			logMessage.AppendLine("---------------------------------------");

			logMessage.AppendLine("            ****REQUEST****");
			logMessage.AppendLine("Request method: " + request.Method);
			logMessage.AppendLine($"Request uri: {request.RequestUri}");
			logMessage.AppendLine($"Request timeout: {request.Timeout}");

			// A null body sends a POST with no content, which FreeLicense relies on; the result
			// type is then the same type as the null body.
			if (body != null)
			{
				var data = JsonConvert.SerializeObject(body);
				var bodyBytes = Encoding.UTF8.GetBytes(data);
				using (var requestStream = request.GetRequestStream())
				{
					requestStream.Write(bodyBytes, 0, bodyBytes.Length);
				}
				logMessage.AppendLine("Request body: " + data);
			}

			try
			{
				logMessage.AppendLine("          ****RESPONSE****");
				var response = (HttpWebResponse)request.GetResponse();
				var responseData = new StreamReader(response.GetResponseStream()).ReadToEnd();
				// Returns default(T) when the reply body is empty, so PostEmployee and similar
				// methods can return null on success.
				var objResponse = JsonConvert.DeserializeObject<T>(responseData);
				response.Close();
				logMessage.AppendLine($"response: \n" + responseData);

				return objResponse;
			}
			catch (WebException ex)
			{
				logMessage.AppendLine($"RESPONSE ERROR: \n{ex?.Response}");
				logMessage.AppendLine("Response body: " + (ex?.Response != null ? new StreamReader(ex.Response.GetResponseStream()).ReadToEnd() : ""));

				logMessageType = LogMessageType.Error;
				throw ex;
			}
			finally
			{
				logMessage.AppendLine("---------------------------------------");
				MessageNotify?.Invoke(logMessage.ToString(), logMessageType);
			}
		}
		public HttpStatusCode PostRequest<T>(string methodPath, T body)
		{
			var logMessage = new StringBuilder("\n");
			var logMessageType = LogMessageType.Info;

			var requestUri = new Uri(ServerAddress, methodPath);
			var request = WebRequest.CreateHttp(requestUri);
			request.Method = "POST";
			request.Timeout = _timeout;
			request.ContentType = "application/json";
			request.Headers.Add("Authorization", "Bearer " + TokenStorage.GetToken(this, _login, _pas));

			var data = JsonConvert.SerializeObject(body);
			var bodyBytes = Encoding.UTF8.GetBytes(data);
			using (var requestStream = request.GetRequestStream())
			{
				requestStream.Write(bodyBytes, 0, bodyBytes.Length);
			}

			logMessage.AppendLine("---------------------------------------");

			logMessage.AppendLine("            ****REQUEST****");
			logMessage.AppendLine("Request method: " + request.Method);
			logMessage.AppendLine($"Request uri: {request.RequestUri}");
			logMessage.AppendLine($"Request timeout: {request.Timeout}");

			logMessage.AppendLine("Request body: " + data);
			try
			{
				logMessage.AppendLine("          ****RESPONSE****");
				var response = (HttpWebResponse)request.GetResponse();
				var responseData = new StreamReader(response.GetResponseStream()).ReadToEnd();
				// The reply is parsed as the request body's type, so a reply that does not fit
				// that type throws a JsonException, which is not caught here and escapes even when
				// the status was a success.
				var objResponse = JsonConvert.DeserializeObject<T>(responseData);
				response.Close();
				logMessage.AppendLine($"response: \n" + responseData);
				return response.StatusCode;
			}
			catch (WebException ex)
			{
				logMessage.AppendLine($"RESPONSE ERROR: \n{ex?.Response}");
				logMessageType = LogMessageType.Error;
				// As in DeleteRequest, an error status is returned as a code and only
				// transport-level failures are rethrown. Unlike the other helpers, the error body
				// is not written to the log here.
				if (ex.Status == WebExceptionStatus.ProtocolError) return ((HttpWebResponse)ex.Response).StatusCode;
				throw ex;
			}
			finally
			{
				logMessage.AppendLine("---------------------------------------");
				MessageNotify?.Invoke(logMessage.ToString(), logMessageType);
			}
		}
		private HttpStatusCode PutRequest<T>(string methodPath, T body)
		{
			var logMessage = new StringBuilder("\n");
			var logMessageType = LogMessageType.Info;

			var requestUri = new Uri(ServerAddress, methodPath);
			var request = WebRequest.CreateHttp(requestUri);
			request.Method = "PUT";
			request.Timeout = _timeout;
			request.ContentType = "application/json";

			request.Headers.Add("Authorization", "Bearer " + TokenStorage.GetToken(this, _login, _pas));
			var data = JsonConvert.SerializeObject(body);
			var bodyBytes = Encoding.UTF8.GetBytes(data);
			using (var requestStream = request.GetRequestStream())
			{
				requestStream.Write(bodyBytes, 0, bodyBytes.Length);
			}

			logMessage.AppendLine("---------------------------------------");

			logMessage.AppendLine("            ****REQUEST****");
			logMessage.AppendLine("Request method: " + request.Method);
			logMessage.AppendLine($"Request uri: {request.RequestUri}");
			logMessage.AppendLine($"Request timeout: {request.Timeout}");

			logMessage.AppendLine("Request body: " + data);
			try
			{
				logMessage.AppendLine("          ****RESPONSE****");
				var response = (HttpWebResponse)request.GetResponse();
				var responseData = new StreamReader(response.GetResponseStream()).ReadToEnd();
				// The reply is parsed as the body's type; a reply that does not fit throws a
				// JsonException past the status check.
				var objResponse = JsonConvert.DeserializeObject<T>(responseData);
				response.Close();
				logMessage.AppendLine($"response: \n" + responseData);
				return response.StatusCode;
			}
			catch (WebException webEx)
			{
				logMessage.AppendLine($"RESPONSE ERROR: \n{webEx?.Response}");
				logMessageType = LogMessageType.Error;
				// Error statuses are returned for the caller to compare; failures with no HTTP
				// response are rethrown.
				if (webEx.Status == WebExceptionStatus.ProtocolError) return ((HttpWebResponse)webEx.Response).StatusCode;
				throw webEx;
			}
			finally
			{
				logMessage.AppendLine("---------------------------------------");
				MessageNotify?.Invoke(logMessage.ToString(), logMessageType);
			}
		}
		private HttpStatusCode PatchRequest<T>(string methodPath, T body)
		{
			var logMessage = new StringBuilder("\n");
			var logMessageType = LogMessageType.Info;

			var requestUri = new Uri(ServerAddress, methodPath);
			var request = WebRequest.CreateHttp(requestUri);
			request.Method = "PATCH";
			request.Timeout = _timeout;
			request.ContentType = "application/json";

			request.Headers.Add("Authorization", "Bearer " + TokenStorage.GetToken(this, _login, _pas));
			var data = JsonConvert.SerializeObject(body);
			var bodyBytes = Encoding.UTF8.GetBytes(data);
			using (var requestStream = request.GetRequestStream())
			{
				requestStream.Write(bodyBytes, 0, bodyBytes.Length);
			}

			logMessage.AppendLine("---------------------------------------");

			logMessage.AppendLine("            ****REQUEST****");
			logMessage.AppendLine("Request method: " + request.Method);
			logMessage.AppendLine($"Request uri: {request.RequestUri}");
			logMessage.AppendLine($"Request timeout: {request.Timeout}");

			logMessage.AppendLine("Request body: " + data);
			try
			{
				logMessage.AppendLine("          ****RESPONSE****");
				// Unlike the other helpers, the reply body is not deserialized, so any successful
				// reply, empty or not, yields its status.
				var response = request.GetResponse() as HttpWebResponse;
				var responseData = new StreamReader(response.GetResponseStream()).ReadToEnd();
				response.Close();
				logMessage.AppendLine($"response: \n" + responseData);
				
				return response.StatusCode;
			}
			catch (WebException ex)
			{
				logMessage.AppendLine($"RESPONSE ERROR: \n{ex?.Response}");
				logMessageType = LogMessageType.Error;
				// Error statuses are returned for the caller to compare; failures with no HTTP
				// response are rethrown.
				if (ex.Status == WebExceptionStatus.ProtocolError) return ((HttpWebResponse)ex.Response).StatusCode;
				throw ex;
			}
			finally
			{
				logMessage.AppendLine("---------------------------------------");
				MessageNotify?.Invoke(logMessage.ToString(), logMessageType);
			}
		}
		/// <summary>
		/// Tries three card formats in order: hex, decimal, then "facility,number". Returns false
		/// with result possibly left at 0 when none fits; a negative value from either numeric
		/// parse is rejected.
		/// </summary>
		private bool TryParseCard(string card, out long result)
		{
			// Hex parsing is tried first, so a string of plain decimal digits such as "1000" is
			// read as hex (4096) and the decimal branch below only runs when the hex parse fails
			// or the value is negative.
			if (long.TryParse(card, System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.CurrentInfo, out result) && result >= 0)
				return true;

			// Only reached for strings that are not valid hex; a decimal string of digits alone
			// never gets this far, because hex accepts it first.
			if (long.TryParse(card, out result) && result >= 0)
				return true;

			// Accepts exactly three digits, a comma and five digits; the anchors make any other
			// text, spaces included, fail to match, so at most one match exists.
			var fc = Regex.Matches(card, "^(\\d{3}),(\\d{5})$");
			if (fc.Count == 1 && fc[0].Groups.Count == 3)
			{
				var keyCode = int.Parse(fc[0].Groups[1].Value);
				var cardNumber = int.Parse(fc[0].Groups[2].Value);
				if (keyCode >= 0 && keyCode <= 255 && cardNumber >= 0 && cardNumber <= 65535)
				{
					// Packs a facility code of 0..255 into bits 16..23 above a 16-bit card number;
					// e.g. "123,45678" gives 123 * 65536 + 45678 = 8106366. The range checks keep
					// both parts inside their bit fields, so the sum never overlaps or overflows.
					result = (keyCode << 16) + cardNumber;
					return true;
				}
			}

			return false;
		}
	}
}
