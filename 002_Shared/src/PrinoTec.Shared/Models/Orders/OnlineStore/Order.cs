/*
 * Describes an online-store order as JSON: account, address, phone, payment type, items and
 * optional send date, with some properties renamed to other JSON keys.
 */
using Newtonsoft.Json;
using System;

namespace PrinoTec.Shared.Models.Orders.OnlineStore
{
  public sealed class Order
  {
    /// <summary>
    /// OrderId is dropped from written JSON when it is zero.
    /// </summary>
    [JsonProperty(
        "OrderId",
        DefaultValueHandling = DefaultValueHandling.Ignore,
        NullValueHandling = NullValueHandling.Ignore,
        Required = Required.Default)]
    public long OrderId
    { set; get; }
    public long AccountId { set; get; }
    public long AddressId { set; get; }
    [JsonProperty("PhoneNo")]
    public string PhoneNumber { set; get; }
    [JsonProperty("PaymnetType")]
    public int PaymentType { get; set; }
    public OrderItem[] Items { set; get; }
    public DateTime? SendDate { set; get; }
  }
}
