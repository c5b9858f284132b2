namespace System.Runtime.Versioning;

/// <summary>
/// Indicates that an API is in preview.
/// </summary>
[System.AttributeUsage (
    AttributeTargets.Class |
    AttributeTargets.Struct |
    AttributeTargets.Enum |
    AttributeTargets.Assembly |
    AttributeTargets.Interface |
    AttributeTargets.Constructor |
    AttributeTargets.Module |
    AttributeTargets.Method |
    AttributeTargets.Property |
    AttributeTargets.Field |
    AttributeTargets.Event |
    AttributeTargets.Delegate,
    Inherited = false
)]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal sealed class RequiresPreviewFeaturesAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RequiresPreviewFeaturesAttribute"/> class
    /// with default values.
    /// </summary>
    public RequiresPreviewFeaturesAttribute() {}

    /// <summary>
    /// Initializes a new instance of the <see cref="RequiresPreviewFeaturesAttribute"/> class
    /// with the specified message.
    /// </summary>
    /// <param name="message">An optional error message.</param>
    public RequiresPreviewFeaturesAttribute(string? message)
    {
        // A null message leaves Message null, the same as the parameterless constructor. Url can
        // be set only through a named argument.
        Message = message;
    }

    /// <summary>
    /// Gets the optional error message.
    /// </summary>
    public string? Message { get; }

    /// <summary>
    /// Gets or sets the optional URL for feature documentation.
    /// </summary>
    public string? Url { get; set; }
}
