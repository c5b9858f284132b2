using System.Collections.Generic;
using PrinoTec.Shared.Enums;
using Newtonsoft.Json;

namespace PrinoTec.Shared.Models.OnlineStore;

#nullable enable

/// <summary>
/// AttachmentImageDto class definition
/// </summary>
public sealed class AttachmentImageDto
{
    public string? Code { get; set; }
    
    public string? ImageName { get; set; }
    
    public ImageType ImageTypeId { get; set; }
    
    /// <summary>
    /// Bound to the JSON key "ImageURL" even though it holds a list; it stays null when that key is
    /// absent.
    /// </summary>
    [JsonProperty("ImageURL")]
    public List<string>? ImageUrls { get; set; }
    
    /// <summary>
    /// Gets or sets image as byte array
    /// </summary>
    public byte[]? ImageData { get; set; }
}
