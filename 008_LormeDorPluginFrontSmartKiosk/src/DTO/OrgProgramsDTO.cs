using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Plugin.Front.SmartKiosk.DTO
{
    /// <summary>
    /// Представление действия акции в формате DTO
    /// </summary>
    public class Action
    {
        /// <summary>
        /// Свойство id
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Свойство settings
        /// </summary>
        [JsonProperty("settings")]
        public string Settings { get; set; }

        /// <summary>
        /// Свойство typeName
        /// </summary>
        [JsonProperty("typeName")]
        public string TypeName { get; set; }

        /// <summary>
        /// Свойство checkSum
        /// </summary>
        [JsonProperty("checkSum")]
        public string CheckSum { get; set; }
    }

    /// <summary>
    /// Представление условия акции в формате DTO
    /// </summary>
    public class Condition
    {
        /// <summary>
        /// Свойство id
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Свойство settings
        /// </summary>
        [JsonProperty("settings")]
        public string Settings { get; set; }

        /// <summary>
        /// Свойство typeName
        /// </summary>
        [JsonProperty("typeName")]
        public string TypeName { get; set; }

        /// <summary>
        /// Свойство checkSum
        /// </summary>
        [JsonProperty("checkSum")]
        public string CheckSum { get; set; }
    }

    /// <summary>
    /// Представление акции в формате DTO
    /// </summary>
    public class MarketingCampaign
    {
        /// <summary>
        /// Свойство id
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Свойство programId
        /// </summary>
        [JsonProperty("programId")]
        public string ProgramId { get; set; }

        /// <summary>
        /// Свойство name
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Свойство description
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Свойство isActive
        /// </summary>
        [JsonProperty("isActive")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Свойство periodFrom
        /// </summary>
        [JsonProperty("periodFrom")]
        public string PeriodFrom { get; set; }

        /// <summary>
        /// Свойство periodTo
        /// </summary>
        [JsonProperty("periodTo")]
        public string PeriodTo { get; set; }

        /// <summary>
        /// Свойство orderActionConditionBindings
        /// </summary>
        [JsonProperty("orderActionConditionBindings")]
        public List<OrderActionConditionBinding> OrderActionConditionBindings { get; set; }

        /// <summary>
        /// Свойство periodicActionConditionBindings
        /// </summary>
        [JsonProperty("periodicActionConditionBindings")]
        public List<PeriodicActionConditionBinding> PeriodicActionConditionBindings { get; set; }

        /// <summary>
        /// Свойство overdraftActionConditionBindings
        /// </summary>
        [JsonProperty("overdraftActionConditionBindings")]
        public List<OverdraftActionConditionBinding> OverdraftActionConditionBindings { get; set; }
    }

    /// <summary>
    /// Представление правил действий и условий на заказ в формате DTO
    /// </summary>
    public class OrderActionConditionBinding
    {
        /// <summary>
        /// Свойство id
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Свойство stopFurtherExecution
        /// </summary>
        [JsonProperty("stopFurtherExecution")]
        public bool StopFurtherExecution { get; set; }

        /// <summary>
        /// Свойство actions
        /// </summary>
        [JsonProperty("actions")]
        public List<Action> Actions { get; set; }

        /// <summary>
        /// Свойство conditions
        /// </summary>
        [JsonProperty("conditions")]
        public List<Condition> Conditions { get; set; }
    }

    /// <summary>
    /// Представление правил действий и условий на просрочку в формате DTO
    /// </summary>
    public class OverdraftActionConditionBinding
    {
        /// <summary>
        /// Свойство id
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Свойство stopFurtherExecution
        /// </summary>
        [JsonProperty("stopFurtherExecution")]
        public bool StopFurtherExecution { get; set; }

        /// <summary>
        /// Свойство actions
        /// </summary>
        [JsonProperty("actions")]
        public List<Action> Actions { get; set; }

        /// <summary>
        /// Свойство conditions
        /// </summary>
        [JsonProperty("conditions")]
        public List<Condition> Conditions { get; set; }
    }

    /// <summary>
    /// Представление правил действий и условий на периодическое действие в формате DTO
    /// </summary>
    public class PeriodicActionConditionBinding
    {
        /// <summary>
        /// Свойство id
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Свойство stopFurtherExecution
        /// </summary>
        [JsonProperty("stopFurtherExecution")]
        public bool StopFurtherExecution { get; set; }

        /// <summary>
        /// Свойство actions
        /// </summary>
        [JsonProperty("actions")]
        public List<Action> Actions { get; set; }

        /// <summary>
        /// Свойство conditions
        /// </summary>
        [JsonProperty("conditions")]
        public List<Condition> Conditions { get; set; }
    }
}
