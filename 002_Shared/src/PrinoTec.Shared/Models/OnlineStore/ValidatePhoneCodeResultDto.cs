/*
 * Maps the JSON key "result" to an integer Result, and carries nothing else.
 */
using Newtonsoft.Json;

namespace PrinoTec.Shared.Models.OnlineStore;

public sealed class ValidatePhoneCodeResultDto {
    [JsonProperty("result")]
    public int Result { get; set; }
}
