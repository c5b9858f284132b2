/*
 * Holds the account fields shared by UserInfo and CommercialUserInfo, serialized under their own
 * names except the request status.
 */
using Newtonsoft.Json;

namespace PrinoTec.Shared.Models.Profile.OnlineStore
{
  public class BaseUserInfo
  {
    public long Id { set; get; }
    public string Email { set; get; }
    public string PhoneNumber { set; get; }
    public string Password { set; get; }
    public string CountryCode { set; get; }
    public bool IsOrderStopped { set; get; }
    public string CommercialCustomerId { set; get; }
    [JsonProperty("CommCustomerRequestStatus")]
    public int? CommercialCustomerRequestStatus { set; get; }
    public CommercialCustomerInfo CommercialCustomerInfo { set; get; }
  }
}
