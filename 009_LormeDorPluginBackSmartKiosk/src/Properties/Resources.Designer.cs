namespace LormeDor.Plugin.Back.SmartKiosk.Properties {
    using System;
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LormeDor.Plugin.Back.SmartKiosk.Properties.Resources", typeof(Resources).Assembly);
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
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Добавить.
        /// </summary>
        public static string Add {
            get {
                return ResourceManager.GetString("Add", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Блюдо для добавления поумолчанию.
        /// </summary>
        public static string AddPromoDish {
            get {
                return ResourceManager.GetString("AddPromoDish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Установить количество.
        /// </summary>
        public static string Amount {
            get {
                return ResourceManager.GetString("Amount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Количество не указано.
        /// </summary>
        public static string AmountNotSpecified {
            get {
                return ResourceManager.GetString("AmountNotSpecified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Акционные блюда.
        /// </summary>
        public static string AutoAddingDishes {
            get {
                return ResourceManager.GetString("AutoAddingDishes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Удаление конфигурации.
        /// </summary>
        public static string CaptionOnDeleteConfig {
            get {
                return ResourceManager.GetString("CaptionOnDeleteConfig", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбрать.
        /// </summary>
        public static string Change {
            get {
                return ResourceManager.GetString("Change", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на close.png.
        /// </summary>
        public static System.Drawing.Bitmap close {
            get {
                object obj = ResourceManager.GetObject("close", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Код.
        /// </summary>
        public static string Code {
            get {
                return ResourceManager.GetString("Code", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Конфигурация будет удалена.
        /// </summary>
        public static string ConfigDeleted {
            get {
                return ResourceManager.GetString("ConfigDeleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Удалить.
        /// </summary>
        public static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки будут удалены.
        /// </summary>
        public static string Deleted {
            get {
                return ResourceManager.GetString("Deleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Блюдо.
        /// </summary>
        public static string Dish {
            get {
                return ResourceManager.GetString("Dish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Блюдо не указано.
        /// </summary>
        public static string DishNotSpecified {
            get {
                return ResourceManager.GetString("DishNotSpecified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Добавляемое блюдо.
        /// </summary>
        public static string DishToAdd {
            get {
                return ResourceManager.GetString("DishToAdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Down.png.
        /// </summary>
        public static System.Drawing.Bitmap Down {
            get {
                object obj = ResourceManager.GetObject("Down", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка удаления настроек.
        /// </summary>
        public static string ErrorDeletingSettings {
            get {
                return ResourceManager.GetString("ErrorDeletingSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при загрузке настроек.
        /// </summary>
        public static string ErrorLoadingSettings {
            get {
                return ResourceManager.GetString("ErrorLoadingSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при сохранении настроек.
        /// </summary>
        public static string ErrorSavingSettings {
            get {
                return ResourceManager.GetString("ErrorSavingSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Почти все несохраненные данные будут утеряны, продолжить?.
        /// </summary>
        public static string ExternalHierarchyAllUnsavedDataWillBeDisposed {
            get {
                return ResourceManager.GetString("ExternalHierarchyAllUnsavedDataWillBeDisposed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Удаление будет применено сразу вне зависимости от состояния документа.
        ///Продолжить?.
        /// </summary>
        public static string ExternalHierarchyDeleteItem {
            get {
                return ResourceManager.GetString("ExternalHierarchyDeleteItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Внимание! Есть несохранённые изменения.
        ///Сохранить?.
        /// </summary>
        public static string ExternalHierarchySaveDataBeforeClose {
            get {
                return ResourceManager.GetString("ExternalHierarchySaveDataBeforeClose", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для блюда.
        /// </summary>
        public static string ForDish {
            get {
                return ResourceManager.GetString("ForDish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для каждого блюда.
        /// </summary>
        public static string ForEveryDish {
            get {
                return ResourceManager.GetString("ForEveryDish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для всего заказа.
        /// </summary>
        public static string ForTheWholeOrder {
            get {
                return ResourceManager.GetString("ForTheWholeOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Общие настройки.
        /// </summary>
        public static string GeneralSettings {
            get {
                return ResourceManager.GetString("GeneralSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Если есть блюдо.
        /// </summary>
        public static string IfThereIsADish {
            get {
                return ResourceManager.GetString("IfThereIsADish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки блюд.
        /// </summary>
        public static string KioskMenu {
            get {
                return ResourceManager.GetString("KioskMenu", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Автоматическое обновление блюд на терминалах.
        /// </summary>
        public static string MenuRefreshSettings {
            get {
                return ResourceManager.GetString("MenuRefreshSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки блюд терминалов.
        /// </summary>
        public static string MenuSettings {
            get {
                return ResourceManager.GetString("MenuSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Удалить конфигурацию {0}?.
        /// </summary>
        public static string MessageOnDeleteConfig {
            get {
                return ResourceManager.GetString("MessageOnDeleteConfig", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Наименование.
        /// </summary>
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на N.
        /// </summary>
        public static string Num {
            get {
                return ResourceManager.GetString("Num", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип заказа.
        /// </summary>
        public static string OrderType {
            get {
                return ResourceManager.GetString("OrderType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Доп. поля блюдо.
        /// </summary>
        public static string Other {
            get {
                return ResourceManager.GetString("Other", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Акция.
        /// </summary>
        public static string Promo {
            get {
                return ResourceManager.GetString("Promo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обновить.
        /// </summary>
        public static string Refresh {
            get {
                return ResourceManager.GetString("Refresh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Интервал обновления (сек).
        /// </summary>
        public static string RefreshTime {
            get {
                return ResourceManager.GetString("RefreshTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Регистрация.
        /// </summary>
        public static string Registration {
            get {
                return ResourceManager.GetString("Registration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сохранить.
        /// </summary>
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Settings saved!.
        /// </summary>
        public static string SettingsSaved {
            get {
                return ResourceManager.GetString("SettingsSaved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Размер.
        /// </summary>
        public static string Size {
            get {
                return ResourceManager.GetString("Size", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Хотите удалить настройки смарт - кассы для экрана {0}?.
        /// </summary>
        public static string TerminalDeleteSett {
            get {
                return ResourceManager.GetString("TerminalDeleteSett", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Очистить.
        /// </summary>
        public static string TerminalsClear {
            get {
                return ResourceManager.GetString("TerminalsClear", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Код смарт-кассы.
        /// </summary>
        public static string TerminalsCode {
            get {
                return ResourceManager.GetString("TerminalsCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип валюты.
        /// </summary>
        public static string TerminalsCurrency {
            get {
                return ResourceManager.GetString("TerminalsCurrency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Полное название валюты.
        /// </summary>
        public static string TerminalsCurrencyFull {
            get {
                return ResourceManager.GetString("TerminalsCurrencyFull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Символ валюты.
        /// </summary>
        public static string TerminalsCurrencySymbol {
            get {
                return ResourceManager.GetString("TerminalsCurrencySymbol", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на id стола по умолчанию.
        /// </summary>
        public static string TerminalsDefaultTable {
            get {
                return ResourceManager.GetString("TerminalsDefaultTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Внешний код смарт-кассы.
        /// </summary>
        public static string TerminalsExternalCode {
            get {
                return ResourceManager.GetString("TerminalsExternalCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Общие настройки.
        /// </summary>
        public static string TerminalsGeneralSettings {
            get {
                return ResourceManager.GetString("TerminalsGeneralSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Код группы смарт-кассы.
        /// </summary>
        public static string TerminalsGroup {
            get {
                return ResourceManager.GetString("TerminalsGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Оборудование.
        /// </summary>
        public static string TerminalsHardware {
            get {
                return ResourceManager.GetString("TerminalsHardware", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Имя устройства.
        /// </summary>
        public static string TerminalsHostName {
            get {
                return ResourceManager.GetString("TerminalsHostName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Количество копеек.
        /// </summary>
        public static string TerminalsKopeck {
            get {
                return ResourceManager.GetString("TerminalsKopeck", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Mac адрес устройства.
        /// </summary>
        public static string TerminalsMacAddress {
            get {
                return ResourceManager.GetString("TerminalsMacAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Id типа заказа.
        /// </summary>
        public static string TerminalsOrderType {
            get {
                return ResourceManager.GetString("TerminalsOrderType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печать отчета.
        /// </summary>
        public static string TerminalsPrintReport {
            get {
                return ResourceManager.GetString("TerminalsPrintReport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Код смарт-кассы.
        /// </summary>
        public static string TerminalsRestaurantGroup {
            get {
                return ResourceManager.GetString("TerminalsRestaurantGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поворот экрана.
        /// </summary>
        public static string TerminalsRotation {
            get {
                return ResourceManager.GetString("TerminalsRotation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сохранить.
        /// </summary>
        public static string TerminalsSaveSett {
            get {
                return ResourceManager.GetString("TerminalsSaveSett", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбрать макет.
        /// </summary>
        public static string TerminalsSelectLayout {
            get {
                return ResourceManager.GetString("TerminalsSelectLayout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Задать темную.
        /// </summary>
        public static string TerminalsSetDark {
            get {
                return ResourceManager.GetString("TerminalsSetDark", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Задезать светлую.
        /// </summary>
        public static string TerminalsSetLight {
            get {
                return ResourceManager.GetString("TerminalsSetLight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки смарт-касс.
        /// </summary>
        public static string TerminalsSettings {
            get {
                return ResourceManager.GetString("TerminalsSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Id стола экспресс.
        /// </summary>
        public static string TerminalsTakeawayTable {
            get {
                return ResourceManager.GetString("TerminalsTakeawayTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки темы.
        /// </summary>
        public static string TerminalsThemeSettings {
            get {
                return ResourceManager.GetString("TerminalsThemeSettings", resourceCulture);
            }
        }
        
        public static string TerminalsTitle {
            get {
                return ResourceManager.GetString("TerminalsTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки оформления.
        /// </summary>
        public static string TerminalsVisualConfig {
            get {
                return ResourceManager.GetString("TerminalsVisualConfig", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Режим работы.
        /// </summary>
        public static string TerminalsWorkMode {
            get {
                return ResourceManager.GetString("TerminalsWorkMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип.
        /// </summary>
        public static string Type {
            get {
                return ResourceManager.GetString("Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип не указан.
        /// </summary>
        public static string TypeNotSpecified {
            get {
                return ResourceManager.GetString("TypeNotSpecified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Видимость.
        /// </summary>
        public static string Visible {
            get {
                return ResourceManager.GetString("Visible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Up.png.
        /// </summary>
        public static System.Drawing.Bitmap Up {
            get {
                object obj = ResourceManager.GetObject("Up", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
