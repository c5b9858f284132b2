namespace PrinoTec.Shared.Models.OnlineStore;

/// <summary>
/// Has no JsonProperty names, so renaming a property changes its serialized key.
/// </summary>
public sealed class DeviceInfoDto {
    public string? Token { get; set; }

    /// <summary>
    /// Registered customer identifier.
    /// </summary>
    public long CustomerId { get; set; }

    /// <summary>
    /// Unique device identifier.
    /// </summary>
    public string? DeviceId { get; set; }
}
