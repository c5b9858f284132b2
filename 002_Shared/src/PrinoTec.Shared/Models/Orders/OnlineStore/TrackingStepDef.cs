using Newtonsoft.Json;

namespace PrinoTec.Shared.Models.Orders.OnlineStore;

#nullable enable

/// <summary>Represents a tracking step definition.</summary>
public sealed class TrackingStepDef
{
    /// <summary>
    /// Bound to the JSON key "TabID" rather than the property name.
    /// </summary>
    [JsonProperty("TabID")]
    public int TabId { get; set; }

    /// <summary>
    /// Bound by property name and null when the key is missing.
    /// </summary>
    public string? TabName { get; set; }

    /// <summary>
    /// Indicates a creation order and a simplicity for checking tracking stpes.
    /// </summary>
    [JsonProperty("DisplayedOrderID")]
    public int DisplayedOrderId { get; set; }
}
