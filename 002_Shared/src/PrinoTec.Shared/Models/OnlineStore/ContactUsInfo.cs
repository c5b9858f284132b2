/*
 * Holds four nullable contact strings, each mapped to a lower-camel JSON key through Newtonsoft
 * attributes.
 */
using Newtonsoft.Json;

namespace PrinoTec.Shared.Models.OnlineStore;

public sealed class ContactUsInfo {
    [JsonProperty("complaint")]
    public string? Complaint { get; set; }

    [JsonProperty("mail")]
    public string? Mail { get; set; }

    [JsonProperty("phone")]
    public string? Phone { get; set; }

    [JsonProperty("whatsApp")]
    public string? WhatsApp { get; set; }
}
