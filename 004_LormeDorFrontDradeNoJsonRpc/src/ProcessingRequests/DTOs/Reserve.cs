using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Front.DradeNo.JsonRpc.ProcessingRequests.DTOs
{
    /// <summary>
    /// One entry of GetActiveTables. There the status is always "busy". Property names are
    /// lowercase because they are serialized as written.
    /// </summary>
    public class TableStatusInfo
    {
		public string guid { get; set; } // GUID стола

		public string status { get; set; } // Статус стола

		public string openTime { get; set; } // Время открытия заказа

		public string orderNumber { get; set; } // Номер заказа
    }
	/// <summary>
	/// Shared by incoming UpdateReserve calls and GetReserve answers. Duration is in minutes,
	/// IsRemind holds "1" or "0", and DepositSum is null when no prepayment amount is given.
	/// </summary>
	public class Reserve
    {
        /// <summary>
        /// GUID резерва
        /// </summary>
        [JsonProperty("guid")]
        public Guid? Guid { get; set; }

        /// <summary>
        /// Планируемое время резерва
        /// </summary>
        [JsonProperty("date")]
        public DateTime Date { get; set; }

        /// <summary>
        /// Гость (заказчик)
        /// </summary>
        [JsonProperty("guest")]
        public Guest Guest { get; set; }

        /// <summary>
        /// Продолжительность резерва
        /// </summary>
        [JsonProperty("duration")]
        public double Duration { get; set; }

        /// <summary>
        /// Номер резерва
        /// </summary>
        [JsonProperty("number")]
        public string Number { get; set; }

        /// <summary>
        /// Тип (банкетный или обычный) резерв
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Количество посетителей
        /// </summary>
        [JsonProperty("guestCount")]
        public int GuestCount { get; set; }

        /// <summary>
        /// Статус резерва
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Комментарий к резерву
        /// </summary>
        [JsonProperty("comment")]
        public string Comment { get; set; }

        /// <summary>
        /// Список GUID столиков резерва
        /// </summary>
        [JsonProperty("tablesGUIDs")]
        public List<string> TablesGUIDs { get; set; }

        /// <summary>
        /// Нужно ли оповещать
        /// </summary>
        [JsonProperty("isRemind")]
        public string IsRemind { get; set; }

        /// <summary>
        /// Причина отмены резерва
        /// </summary>
        [JsonProperty("cancelReason")]
        public string CancelReason { get; set; }

        /// <summary>
        /// Сумма предоплаты
        /// </summary>
        [JsonProperty("DepositSum")]
        public int? DepositSum { get; set; } = null;
    }

	/// <summary>
	/// Guest as sent by GetReserve. Gender is the lowercased enum name, Birthday is preformatted
	/// text and MiddleName is always null.
	/// </summary>
	public class Guest
    {
        /// <summary>
        /// GUID (UUID) гостя. Может отсутствовать при создании резерва
        /// </summary>
        [JsonProperty("guid")]
        public Guid? Guid { get; set; }

        /// <summary>
        /// Фамилия гостя
        /// </summary>
        [JsonProperty("surname")]
        public string Surname { get; set; }

        /// <summary>
        /// Имя гостя
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Отчество гостя
        /// </summary>
        [JsonProperty("middleName")]
        public string MiddleName { get; set; }

        /// <summary>
        /// Список телефонов
        /// </summary>
        [JsonProperty("phones")]
        public List<string> Phones { get; set; }

        /// <summary>
        /// Список email
        /// </summary>
        [JsonProperty("emails")]
        public List<string> Emails { get; set; }

        /// <summary>
        /// Дата рождения
        /// </summary>
        [JsonProperty("birthday")]
        public string Birthday { get; set; }

        /// <summary>
        /// Пол
        /// </summary>
        [JsonProperty("gender")]
        public string Gender { get; set; }

        /// <summary>
        /// Карты гостя, пока список из одного элемента
        /// </summary>
        [JsonProperty("cards")]
        public List<Card> Cards { get; set; }
    }

	/// <summary>
	/// Loyalty card entry. GetReserve fills only CardNumber.
	/// </summary>
	public class Card
	{
		[JsonProperty("cardNumber")]
		public string CardNumber { get; set; }

		[JsonProperty("cardTrack")]
		public string CardTrack { get; set; }
	}
    /// <summary>
    /// Serialized with property names exactly as written. name carries the table number and
    /// hallGuid the owning section id.
    /// </summary>
    internal class Tables
    {
        /// <summary>
        /// GUID стола
        /// </summary>
        public string guid { get; set; }
        /// <summary>
        /// Имя стола
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// GUID зала
        /// </summary>
        public string hallGuid { get; set; }
    }
    /// <summary>
    /// One restaurant section: its id and display name.
    /// </summary>
    internal class Halls
    {
        /// <summary>
        /// Имя зала
        /// </summary>
        public string name { get; set; }
        /// <summary>
        ///  GUID зала
        /// </summary>
        public string guid { get; set; }
    }
    /// <summary>
    /// reserveGUID is set only when status is "reserved" and is null for "busy" and "free".
    /// </summary>
    internal class TableStatus
    {
        /// <summary>
        /// GUID стола
        /// </summary>
        public string guid { get; set; }
        /// <summary>
        /// Статус стола (free/reserved/busy)
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// GUID активного резерва стола
        /// </summary>
        public string reserveGUID { get; set; }
    }
}
