using System.Diagnostics.CodeAnalysis;

namespace System.Runtime.Versioning;

/// <summary>
///     Indicates that certain features aren't ready for general release,
///     and may change before they become stable.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class |
                AttributeTargets.Struct |
                AttributeTargets.Enum | AttributeTargets.Constructor |
                AttributeTargets.Method | AttributeTargets.Property |
                AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface |
                AttributeTargets.Delegate, Inherited = false)]
[ExcludeFromCodeCoverage]
internal sealed class RequiresPreviewFeaturesAttribute : Attribute
{
    #region Constructors

    /// <summary>
    /// With this constructor, Message stays null.
    /// </summary>
    public RequiresPreviewFeaturesAttribute()
    {
    }

    /// <summary>
    /// The message is stored as given and may be null. Url is set separately through the property
    /// initializer syntax.
    /// </summary>
    public RequiresPreviewFeaturesAttribute(string message)
    {
        Message = message;
    }

    #endregion

    #region Public Properties

    /// <summary>Gets a message that contains information about the preview feature.</summary>
    public string? Message { get; }

    /// <summary>Gets or sets a URL that contains more information about the preview feature.</summary>
    public string? Url { get; set; }

    #endregion
}
