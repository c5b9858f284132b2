using Newtonsoft.Json;
using System;

namespace PrinoTec.Shared.Models.Orders.OnlineStore
{
  public sealed partial class Order
  {
    /// <summary>
    /// The delivery time the customer asks for; it is sent as the order's <see cref="SendDate"/>.
    /// </summary>
    [JsonIgnore]
    public DateTime? WantedDeliveryTime
    {
      get => SendDate;
      set => SendDate = value;
    }

    /// <summary>
    /// The chosen payment option; the server reads it as <see cref="PaymentType"/>.
    /// </summary>
    [JsonIgnore]
    public PaymentOptionDto PaymentOption
    {
      get => _paymentOption;
      set
      {
        _paymentOption = value;
        PaymentType = value?.Id ?? 0;
      }
    }
    private PaymentOptionDto _paymentOption;

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string Outlet { set; get; }
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public long? WaiterID { set; get; }
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public int? PaymentMethodID { set; get; }
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string PaymentMethodName { set; get; }
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public int PaymentMethodKind { set; get; }
  }
}
