namespace LormeDor.iiko.Front.Biometric.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        /// <summary>
        /// Created on first use by the ResourceManager property and reused after that.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, используемый этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // There is no lock here. Two threads arriving together may each build a manager,
                // and the last assignment is kept.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must match the embedded resource name of this assembly, or
                    // every lookup below returns null.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LormeDor.iiko.Front.Biometric.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                // Null by default, which makes lookups follow the current thread's UI culture.
                return resourceCulture;
            }
            set {
                // Setting this changes the language of every string below for all threads, because
                // the field is static.
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Смена закрыта!.
        /// </summary>
        public static string AttendanceAlreadyClose {
            get {
                // GetString returns null when the key is absent from both the culture's resources
                // and the neutral resources.
                return ResourceManager.GetString("AttendanceAlreadyClose", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Смена уже открыта!.
        /// </summary>
        public static string AttendanceAlreadyOpen {
            get {
                return ResourceManager.GetString("AttendanceAlreadyOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Смена закрыта!.
        /// </summary>
        public static string AttendanceClose {
            get {
                return ResourceManager.GetString("AttendanceClose", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Смена открыта!.
        /// </summary>
        public static string AttendanceOpen {
            get {
                return ResourceManager.GetString("AttendanceOpen", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Открыть.
        /// </summary>
        public static string AttendanceOpenWithScanner {
            get {
                return ResourceManager.GetString("AttendanceOpenWithScanner", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Отправка запроса для работы с таймконтролем.
        /// </summary>
        public static string AttendanceSend {
            get {
                return ResourceManager.GetString("AttendanceSend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отмена.
        /// </summary>
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Приложите карту.
        /// </summary>
        public static string CardText {
            get {
                return ResourceManager.GetString("CardText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Закрыть.
        /// </summary>
        public static string CloseBtnTitle {
            get {
                return ResourceManager.GetString("CloseBtnTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Зайдите в таймконтроль закрыв текущую смену.
        /// </summary>
        public static string CloseOpenAttendance {
            get {
                return ResourceManager.GetString("CloseOpenAttendance", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет соединения со сканером!.
        /// </summary>
        public static string CouldNotConnectPipe {
            get {
                return ResourceManager.GetString("CouldNotConnectPipe", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Пользователь не найден в системе!.
        /// </summary>
        public static string CouldNotFindUser {
            get {
                return ResourceManager.GetString("CouldNotFindUser", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Couldn&apos;t send attendence. 
        ///Check server for response.
        ///.
        /// </summary>
        public static string CouldnotSendAttendence {
            // The value spans several lines, so line breaks are part of the shown message.
            get {
                return ResourceManager.GetString("CouldnotSendAttendence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Начало смены.
        /// </summary>
        public static string DateTitle {
            get {
                return ResourceManager.GetString("DateTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Удалить.
        /// </summary>
        public static string DeleteText {
            get {
                return ResourceManager.GetString("DeleteText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подключено.
        /// </summary>
        public static string DeviceConnected {
            get {
                return ResourceManager.GetString("DeviceConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет соединения.
        /// </summary>
        public static string DeviceNo {
            get {
                return ResourceManager.GetString("DeviceNo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Уже сохранен.
        /// </summary>
        public static string Enrolled {
            get {
                return ResourceManager.GetString("Enrolled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отпечаток успешно сохранен.
        /// </summary>
        public static string EnrollSuc {
            get {
                return ResourceManager.GetString("EnrollSuc", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на У пользователя нет роли ACS!.
        /// </summary>
        public static string ErrorRole {
            get {
                return ResourceManager.GetString("ErrorRole", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невалидный отпечаток.
        /// </summary>
        public static string FailedFPInit {
            get {
                return ResourceManager.GetString("FailedFPInit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Добавить отпечаток.
        /// </summary>
        public static string Fingerprint {
            get {
                return ResourceManager.GetString("Fingerprint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Приложите палец.
        /// </summary>
        public static string FingersText {
            get {
                return ResourceManager.GetString("FingersText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на FrontAdmin.
        /// </summary>
        public static string FrontAdmin {
            get {
                return ResourceManager.GetString("FrontAdmin", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Инициализация.
        /// </summary>
        public static string Init {
            get {
                return ResourceManager.GetString("Init", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запущен.
        /// </summary>
        public static string Launched {
            get {
                return ResourceManager.GetString("Launched", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Загрузка настроек подключения.
        /// </summary>
        public static string LoadingSettings {
            get {
                return ResourceManager.GetString("LoadingSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Имя.
        /// </summary>
        public static string NameTitle {
            get {
                return ResourceManager.GetString("NameTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет связи с сервером.
        /// </summary>
        public static string NoConection {
            get {
                return ResourceManager.GetString("NoConection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет в базе.
        /// </summary>
        public static string NotRecognized {
            get {
                return ResourceManager.GetString("NotRecognized", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Смена для сотрудника уже открыта.
        /// </summary>
        public static string OpenedAttendanceTitle {
            get {
                return ResourceManager.GetString("OpenedAttendanceTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Версия плагина: .
        /// </summary>
        public static string PluginVers {
            get {
                // The text ends with a separator, so the version number is appended directly after
                // it.
                return ResourceManager.GetString("PluginVers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 1. Проверьте загрузку всех необходимых библиотек.
        /// </summary>
        public static string Press1 {
            get {
                // The Press1 to Press3 texts carry their own numbering, so they must be shown in
                // key order.
                return ResourceManager.GetString("Press1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 2. Возможность сохранения карты зависит от возможности сканера ее прочитать.
        ///.
        /// </summary>
        public static string Press2 {
            get {
                return ResourceManager.GetString("Press2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 3. Проверьте наличие интернет соединения.
        /// </summary>
        public static string Press3 {
            get {
                return ResourceManager.GetString("Press3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Приложите палец.
        /// </summary>
        public static string PutFingerTitle {
            get {
                return ResourceManager.GetString("PutFingerTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Регистрация.
        /// </summary>
        public static string RegEmp {
            get {
                return ResourceManager.GetString("RegEmp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сканировать.
        /// </summary>
        public static string Scan {
            get {
                return ResourceManager.GetString("Scan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сканер не в сети.
        /// </summary>
        public static string ScannerOffline {
            get {
                return ResourceManager.GetString("ScannerOffline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отправка запроса.
        /// </summary>
        public static string SendReqest {
            get {
                return ResourceManager.GetString("SendReqest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Started.
        /// </summary>
        public static string Started {
            get {
                return ResourceManager.GetString("Started", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Синхронизация данных с устройствами.
        /// </summary>
        public static string SyncDevices {
            get {
                return ResourceManager.GetString("SyncDevices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Биометрическая система iiko.
        /// </summary>
        public static string TitleWpf {
            get {
                return ResourceManager.GetString("TitleWpf", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Пробуйте еще раз!.
        /// </summary>
        public static string TryAgain {
            get {
                return ResourceManager.GetString("TryAgain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на что-то пошло не так....
        /// </summary>
        public static string WentWrong {
            get {
                return ResourceManager.GetString("WentWrong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неверный плагин! Требуется полная инсталяция.
        /// </summary>
        public static string WrongPlugin {
            get {
                return ResourceManager.GetString("WrongPlugin", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Неверный плагин! Проверьте установленные библиотеки ZK SDK.
        /// </summary>
        public static string WrongPluginFp {
            get {
                return ResourceManager.GetString("WrongPluginFp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Инструкция.
        /// </summary>
        public static string ZkInst {
            get {
                return ResourceManager.GetString("ZkInst", resourceCulture);
            }
        }
    }
}
