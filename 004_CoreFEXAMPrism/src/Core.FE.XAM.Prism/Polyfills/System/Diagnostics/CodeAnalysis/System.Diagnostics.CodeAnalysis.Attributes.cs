namespace System.Diagnostics.CodeAnalysis;

/// <summary> Specifies that the attributed constructor sets all required members. </summary>
[AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false, Inherited = false)]
[ExcludeFromCodeCoverage]
internal sealed class SetsRequiredMembersAttribute : Attribute
{
    /// <summary>
    /// The compiler finds this attribute by its full name, so the namespace and class name must
    /// stay exactly as they are.
    /// </summary>
    public SetsRequiredMembersAttribute() { }
}

/// <summary>
/// Used to indicate that a reference may escape the scope it is declared in.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
[ExcludeFromCodeCoverage]
internal sealed class UnscopedRefAttribute : Attribute
{
    /// <summary>
    /// Matched by full name like the attribute above; renaming or moving it stops the compiler from
    /// applying it.
    /// </summary>
    public UnscopedRefAttribute() { }
}
