/*
 * Extends the base user fields with first and last names, account status, and ids read from keys
 * OnlineID and AlmohtrafID.
 */
using Newtonsoft.Json;

namespace PrinoTec.Shared.Models.Profile.OnlineStore
{
  public sealed class UserInfo : BaseUserInfo
  {
    public string FirstName { get; set; }
    public string LastName { get; set; }
    [JsonProperty("OnlineID")]
    public long OnlineId { get; set; }
    [JsonProperty("AlmohtrafID")]
    public long AlMohtarefId { get; set; }
    public int AccountStatus { set; get; }
  }
}
