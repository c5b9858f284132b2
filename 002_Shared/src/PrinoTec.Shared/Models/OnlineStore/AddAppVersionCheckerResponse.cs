using Newtonsoft.Json;

namespace PrinoTec.Shared.Models.OnlineStore;

#nullable enable

/// <summary>
/// AddAppVersionCheckerResponse class definition
/// </summary>
public sealed class AddAppVersionCheckerResponse
{
    /// <summary>
    /// Id/TransactionId of the request
    /// </summary>
    [JsonProperty("ID")]
    public int Id { get; set; }

    /// <summary>
    /// Platform
    /// </summary>
    [JsonProperty("AppOSType")]
    public int Platform { get; set; }

    /// <summary>
    /// App version
    /// </summary>
    [JsonProperty("AppVersionNumber")]
    public string Version { get; set; } = null!;

    /// <summary>
    /// Required updates or not
    /// </summary>
    public bool IsRequired { get; set; }
}
