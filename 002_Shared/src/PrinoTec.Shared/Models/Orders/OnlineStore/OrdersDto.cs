/*
 * Shapes JSON returned for online-store orders: a bare count, per-line item details, and per-order
 * master records. OrdersDto carries details and masters as two separate flat arrays. Detail rows
 * carry an OrderId, while masters carry MasterId, LocalId and OnlineId, and nothing here links the
 * two arrays. Nested address and customer objects are built by Newtonsoft through their own JSON
 * constructors.
 */
using Newtonsoft.Json;
using System;

namespace PrinoTec.Shared.Models.Orders.OnlineStore
{
  public sealed class OrderCountDto
  {
    /// <summary>
    /// Reads and writes the lowercase key "count".
    /// </summary>
    [JsonProperty("count")]
    public int Count { get; set; }
  }

  public sealed class OrderDetailDto
  {
    public long OrderId { get; set; }
    [JsonProperty("Barcode")]
    public string BarCode { get; set; }
    public string ItemCode { get; set; }
    public string ItemName { get; set; }
    public int SizeCode { get; set; }
    public string SizeName { get; set; }
    /// <summary>
    /// The keys "ColoreCode" and "ColoreName" must match the incoming JSON as written, or the
    /// values stay at their defaults.
    /// </summary>
    [JsonProperty("ColoreCode")]
    public int ColorCode { get; set; }
    [JsonProperty("ColoreName")]
    public string ColorName { get; set; }
    [JsonProperty("UnitNo")]
    public int UnitNumber { get; set; }
    public string UnitName { get; set; }
    /// <summary>
    /// Quantity, price and discount are doubles, so fractional quantities are kept as sent.
    /// </summary>
    public double Quantity { get; set; }
    public double Price { get; set; }
    public double ItemDiscount { get; set; }
    /// <summary>
    /// The "ImageURL" value must be a JSON array of strings to bind here.
    /// </summary>
    [JsonProperty("ImageURL")]
    public string[] ImageUrls { get; set; }
  }

  public class OrderMasterDto
  {
    public long MasterId { get; set; }
    public long LocalId { get; set; }
    public long OnlineId { get; set; }
    public DateTime Date { get; set; }
    public long CustomerId { get; set; }
    public string CustomerName { get; set; }
    public OrderStatus Status { get; set; }
    public int Step { get; set; }
    public string StepName { get; set; }
    public long SerialNo { get; set; }
    public double Paid { get; set; }
    public int PaymentType { get; set; }
    public string PaymentTypeName { get; set; }
    public double TotalTax { get; set; }
    public double TotalDiscount { get; set; }
    public double ShippingValue { get; set; }
    public double TotalValue { get; set; }
    public string Area { get; set; }
    public string State { get; set; }
    public CanceledStatus CanceledStatus { get; set; }
    public Models.Profile.OnlineStore.Address Address { get; set; }
    public Models.Profile.OnlineStore.CustomerAddress CustomerAddress { get; set; }
    public Models.Profile.OnlineStore.UserInfo CustomerDetail { get; set; }
    public string StatusComment { get; set; }
    public long UserId { get; set; }
    /// <summary>
    /// StartStepTime is nullable, so a missing value stays null, whereas the non-nullable SendDate
    /// below falls back to DateTime.MinValue.
    /// </summary>
    public DateTime? StartStepTime { get; set; }
    public int MaximumPeriodDays { get; set; }
    public int MaximumPeriodHours { get; set; }
    public bool IsStepTimeOut { get; set; }
    public DateTime SendDate { get; set; }
  }

  public sealed class OrdersDto
  {
    /// <summary>
    /// Newtonsoft matches keys case-insensitively when reading, so "onlineOrderMasters" still binds
    /// if the payload capitalises it differently.
    /// </summary>
    [JsonProperty("OnlineOrderDetail")]
    public OrderDetailDto[] Details { get; set; }
    [JsonProperty("onlineOrderMasters")]
    public OrderMasterDto[] Masters { get; set; }
  }

}
