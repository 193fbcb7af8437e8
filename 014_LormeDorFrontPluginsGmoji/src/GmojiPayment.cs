using System;
using LormeDor.Front.Plugins.Gmoji.ApiClient;

namespace LormeDor.Front.Plugins.Gmoji
{
    /// <summary>
    /// Класс, описывающий одну оплату Gmoji
    /// </summary>
    internal class GmojiPayment
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="orderId">Id заказа</param>
        /// <param name="jipon">Джипон, привязанный к заказу</param>
        /// <param name="pin">Пин-код</param>
        /// <exception cref="ArgumentNullException">Значения аргументов не могут быть равны null</exception>
        public GmojiPayment(Guid orderId, Jipon jipon, string pin)
        {
            // The order id is a value type and needs no check; only the jipon and the PIN can be
            // null.
            if (jipon == null)
                throw new ArgumentNullException("jipon");
            if (pin == null)
                throw new ArgumentNullException("pin");
            OrderId = orderId;
            Jipon = jipon;
            Pin = pin;
        }

        /// <summary>
        /// OrderId - Id заказа в котором произошла процедура привязки Gmoji к заказу 
        /// </summary>
        public Guid OrderId { get; private set; }

        /// <summary>
        /// Просканированный Gmoji
        /// </summary>
        public Jipon Jipon { get; private set; }

        /// <summary>
        /// Введенный пин-код Gmoji
        /// </summary>
        public string Pin { get; private set; }
    }
}
