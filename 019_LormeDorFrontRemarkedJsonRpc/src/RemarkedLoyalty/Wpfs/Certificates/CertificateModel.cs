/*
 * Represents one certificate as stored in the order's JSON. A money certificate sets Nominal and
 * keeps an empty Dishes list; a dish certificate sets Dishes and the multiselect flag and leaves
 * Nominal null. Two models are equal when their Ids match.
 */
using System.Collections.Generic;
using Resto.Front.Api;

namespace LormeDor.Front.Remarked.JsonRpc.RemarkedLoyalty.Wpfs.Certificates
{
    public class CertificateModel
    {
        public List<GiftedProductItem> Dishes { get; set; } = new List<GiftedProductItem>();

        // Конструктор без параметров для десериализации
        [Newtonsoft.Json.JsonConstructor]
        public CertificateModel() { }

        public CertificateModel(int id, int? nominal, string title)
        {
            Id = id;
            Nominal = nominal;
            Title = title;
        }

        public CertificateModel(int id, string title, bool allowDishMultiSelect, List<GiftedProductItem> dishes)
        {
            Id = id;
            Title = title;
            AllowDishMultiSelect = allowDishMultiSelect;
            Dishes = dishes;
        }

        public int Id { get; set; }

        public int? Nominal { get; set; }

        public string Title { get; set; }

        public bool AllowDishMultiSelect { get; set; }

        /// <summary>
        /// A lifted comparison, so a null Nominal gives false, and so does a Nominal of 0.
        /// </summary>
        public bool IsMoneyCertificate => Nominal > 0;

        public override bool Equals(object obj)
        {
            if (!(obj is CertificateModel certificateModel))
                return false;
            
            return certificateModel.Id.Equals(Id);
        }

        public override string ToString()
        {
            // For Id 7, Title "Gift" and Nominal 500 this gives "7 : Gift (500 " followed by the
            // restaurant currency and ")". Without a Nominal, the text ends with "Gift " and a
            // trailing space.
            return $"{Id} : {Title} {(Nominal.HasValue ? $"({Nominal.Value} {RemarkedPlugin.RestaurantCurrency})" : "")}";
        }
    }
}
