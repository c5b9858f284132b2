namespace System.Diagnostics.CodeAnalysis;

/// <summary>
///     Indicates that the specified constructor sets specific required members.
/// </summary>
[AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false, Inherited = false)]
[ExcludeFromCodeCoverage]
internal sealed class SetsRequiredMembersAttribute : Attribute
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="SetsRequiredMembersAttribute" /> class.
    /// </summary>
    public SetsRequiredMembersAttribute()
    {
    }
}

/// <summary>
///     Indicates that a parameter, method, or property may return or expose a reference that is not scoped.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Method,
    AllowMultiple = false, Inherited = false)]
[ExcludeFromCodeCoverage]
internal sealed class UnscopedRefAttribute : Attribute
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="UnscopedRefAttribute" /> class.
    /// </summary>
    public UnscopedRefAttribute()
    {
    }
}
