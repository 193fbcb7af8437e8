/*
 * Client info returned by the server and bound to the floating panel; the JSON names
 * TypeProductList and ClientGUID map to OrderType and Id, and Id with OrderFlag forms the string
 * sent on refresh.
 */
using System;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugins.Brilenor.WebApiClient.Dto;

public class InfoResponse
{
    public int Points { get; set; }

    [JsonProperty("TypeProductList")]
    public ApiOrderType OrderType { get; set; }

    public ApiProduct[] Products { get; set; }

    public decimal? PaidCart { get; set; }

    public int? PaidPoints { get; set; }

    [JsonProperty("ClientGUID")]
    public string Id { get; set; }

    public string Name { get; set; }

    public DateTime? DateOfBirth { get; set; }

    public long Phone { get; set; }

    public string EMail { get; set; }

    public int? OrderFlag { get; set; }
}
