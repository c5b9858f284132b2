/*
 * A login response: an integer status plus account info read from the JSON key "accountInfoDTO".
 */
using PrinoTec.Shared.Models.Profile.OnlineStore;
using Newtonsoft.Json;

namespace PrinoTec.Shared.Models.OnlineStore;

public sealed class LoginInfo {
    public int Status { get; set; }

    [JsonProperty("accountInfoDTO")]
    public UserInfo? AccountInfo { get; set; }
}
