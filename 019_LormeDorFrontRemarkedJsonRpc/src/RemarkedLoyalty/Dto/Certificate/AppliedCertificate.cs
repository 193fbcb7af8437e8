using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Dto.Certificate
{
    /// <summary>
    /// Информация о примененном ранее сертификате.
    /// </summary>
    public class AppliedCertificate
    {
        /// <summary>
        /// Marks this constructor as the one for deserialization, so the parameterized overloads
        /// are not picked. Properties with private setters are then filled through their
        /// JsonProperty attributes.
        /// </summary>
        [JsonConstructor]
        public AppliedCertificate()
        { }
        
        /// <summary>
        /// Dishes stays an empty list, which means the certificate applies to the whole order.
        /// </summary>
        public AppliedCertificate(int id)
        {
            Id = id;
        }

        /// <summary>
        /// The list is stored by reference. Passing null replaces the empty default, and "dishes"
        /// is then serialized as null.
        /// </summary>
        public AppliedCertificate(int id, List<Guid> dishes)
        {
            Id = id;
            Dishes = dishes;
        }

        /// <summary>
        ///  Идентификатор предложения.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; private set; }

        /// <summary>
        /// Список идентификаторов блюд, к которым он применяется. Если пустой, значит скидка применяется ко всему заказу.
        /// </summary>
        [JsonProperty("dishes")]
        public List<Guid> Dishes { get; private set; } = new List<Guid>();
    }
}
