/*
 * One cart line for an order. Attributes map the properties to the JSON keys AccId, ItembarCode
 * and Quntity.
 */
using Newtonsoft.Json;

namespace PrinoTec.Shared.Models.OnlineStore;

public sealed class OrderCartItem {
    [JsonProperty("AccId")]
    public long AccountId { get; set; }

    [JsonProperty("ItembarCode")]
    public string? ItemBarCode { get; set; }

    [JsonProperty("Quntity")]
    public double Quantity { get; set; }

    public int UnitCode { get; set; }
}
