/*
 * Holds a commercial customer's name, id, request status, activity type and addresses. Newtonsoft
 * builds it through the annotated constructor, and Clone returns a copy whose address array is
 * cloned element by element.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

namespace PrinoTec.Shared.Models.Profile.OnlineStore
{
  public sealed class CommercialCustomerInfo : ICloneable
  {
    public string Name { set; get; }
    public string CommercialCustomerId { set; get; }
    [JsonProperty("CommCustomerRequestStatus")]
    public int? CommercialCustomerRequestStatus { set; get; }
    public CustomerAddress[] CustomerAddress { set; get; }
    public string ActivityType { set; get; }

    /// <summary>
    /// Parameters bind to JSON keys by name, ignoring case, so "name" matches "Name". Only the
    /// status needs an explicit key, CommCustomerRequestStatus.
    /// </summary>
    [JsonConstructor]
    public CommercialCustomerInfo(string name
          , string commercialCustomerId
          , [JsonProperty("CommCustomerRequestStatus")] int? commercialCustomerRequestStatus
          , CustomerAddress[] customerAddress
          , string activityType
        )
    {
      Name = name;
      CommercialCustomerId = commercialCustomerId;
      CommercialCustomerRequestStatus = commercialCustomerRequestStatus;
      CustomerAddress = customerAddress;
      ActivityType = activityType;
    }

    public CommercialCustomerInfo(CommercialCustomerInfo commercialCustomerInfo)
    {
      Name = commercialCustomerInfo.Name;
      CommercialCustomerId = commercialCustomerInfo.CommercialCustomerId;
      CommercialCustomerRequestStatus = commercialCustomerInfo.CommercialCustomerRequestStatus;
      // Each address is cloned, so editing an address on the copy leaves the original's unchanged.
      // A null array stays null through the ?. operator, but a null element inside it would throw
      // when Clone is called.
      CustomerAddress = commercialCustomerInfo
        .CustomerAddress?
        .Select(x=> x.Clone())
        .ToArray();
      ActivityType = commercialCustomerInfo.ActivityType;

    }

    public CommercialCustomerInfo Clone() => new CommercialCustomerInfo(this);
    object ICloneable.Clone() => Clone();
  }
}
