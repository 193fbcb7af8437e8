namespace LormeDor.Plugin.Front.SmartKiosk.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл ресурса .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LormeDor.Plugin.Front.SmartKiosk.Properties.Resources", typeof(Resources).Assembly);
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
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите киоск.
        /// </summary>
        internal static string ChooseTerminals {
            get {
                return ResourceManager.GetString("ChooseTerminals", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Кассовая смена закрыта. Откройте смену.
        /// </summary>
        internal static string ClosedCafeSession {
            get {
                return ResourceManager.GetString("ClosedCafeSession", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не загружен тип оплаты киоска по умолчанию. Обратитесь к технической поддержке.
        /// </summary>
        internal static string DefaultPaymentLoadErrorMessage {
            get {
                return ResourceManager.GetString("DefaultPaymentLoadErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка в заказе..
        /// </summary>
        internal static string ErrorInOrder {
            get {
                return ResourceManager.GetString("ErrorInOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на По чеку {0} возможен возврат.
        /// </summary>
        internal static string MessageCanRefund {
            get {
                return ResourceManager.GetString("MessageCanRefund", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при обновлении меню..
        /// </summary>
        internal static string MessageErrorOnRenewMenu {
            get {
                return ResourceManager.GetString("MessageErrorOnRenewMenu", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка kioskSST, обратитесь в поддержку.
        /// </summary>
        internal static string MessageErrorOnSST {
            get {
                return ResourceManager.GetString("MessageErrorOnSST", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет заказов для повторного возврата.
        /// </summary>
        internal static string NoOrdersToRefund {
            get {
                return ResourceManager.GetString("NoOrdersToRefund", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заказ.
        /// </summary>
        internal static string Order {
            get {
                return ResourceManager.GetString("Order", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Номер заказа.
        /// </summary>
        internal static string OrderLocatorNum {
            get {
                return ResourceManager.GetString("OrderLocatorNum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Плагин выключается.
        /// </summary>
        internal static string PluginShutdownServer {
            get {
                return ResourceManager.GetString("PluginShutdownServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Код возврата: {0}.
        /// </summary>
        internal static string RefundCode {
            get {
                return ResourceManager.GetString("RefundCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В ответ пришел пустой текст.
        /// </summary>
        internal static string RefundDataNull {
            get {
                return ResourceManager.GetString("RefundDataNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка создания запроса. Свяжитесь с поддержкой..
        /// </summary>
        internal static string RefundError {
            get {
                return ResourceManager.GetString("RefundError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Были получены некорректные данные.
        /// </summary>
        internal static string RefundErrorOnKiosk {
            get {
                return ResourceManager.GetString("RefundErrorOnKiosk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запрос отправлен...
        /// </summary>
        internal static string RefundMessageSent {
            get {
                return ResourceManager.GetString("RefundMessageSent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обновить картинки.
        /// </summary>
        internal static string RenewSSTImagesButton {
            get {
                return ResourceManager.GetString("RenewSSTImagesButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обновить меню.
        /// </summary>
        internal static string RenewSSTMenuButton {
            get {
                return ResourceManager.GetString("RenewSSTMenuButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перезагрузить настройки.
        /// </summary>
        internal static string RenewSSTSettingsButton {
            get {
                return ResourceManager.GetString("RenewSSTSettingsButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Повторить возврат.
        /// </summary>
        internal static string RepeatRefundSSTButton {
            get {
                return ResourceManager.GetString("RepeatRefundSSTButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Переоткрыть смену.
        /// </summary>
        internal static string RepoenSSTShiftButton {
            get {
                return ResourceManager.GetString("RepoenSSTShiftButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите один из ваших заказов для проведения транзакции.
        /// </summary>
        internal static string SelectOrder {
            get {
                return ResourceManager.GetString("SelectOrder", resourceCulture);
            }
        }
    }
}
