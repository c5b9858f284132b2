namespace System.Runtime.CompilerServices;

/// <summary>
/// Specifies which parameter of an invoked method should provide the <see cref="CallerArgumentExpressionAttribute"/>.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
[Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal sealed class CallerArgumentExpressionAttribute : Attribute
{
    /// <summary>
    /// Initializes the <see cref="CallerArgumentExpressionAttribute"/> class.
    /// </summary>
    /// <param name="parameterName">The name of the parameter to capture as a string.</param>
    public CallerArgumentExpressionAttribute(string parameterName)
    {
        // The name should match another parameter of the same method. If it matches none, the
        // compiler warns and passes the default value instead of the caller's expression text.
        ParameterName = parameterName;
    }

    /// <summary>
    /// Get the supplied parameter name.
    /// </summary>
    public string ParameterName { get; }
}

/// <summary>
/// Indicates the attributed type is to be used as an interpolated string handler.
/// </summary>
[Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
internal sealed class InterpolatedStringHandlerAttribute : Attribute
{
}

/// <summary>
/// Used to indicate to the compiler that a method should be called
/// in its containing module's initializer.
/// </summary>
[AttributeUsage(AttributeTargets.Method, Inherited = false)]
[Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal sealed class ModuleInitializerAttribute : Attribute
{
}

/// <summary>
/// Specifies that a type has required members or that a member is required.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
[Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal sealed class RequiredMemberAttribute : Attribute
{
    /// <summary>
    /// The compiler emits this on types and members declared with the required keyword. It is not
    /// meant to be written by hand.
    /// </summary>
    public RequiredMemberAttribute() { }
}

/// <summary>
/// Reserved for use by a compiler for tracking metadata.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
[Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class RequiresLocationAttribute : Attribute
{
    /// <summary>
    /// The compiler places this on ref readonly parameters. Code should not apply it directly.
    /// </summary>
    public RequiresLocationAttribute() { }
}

/// <summary> Used to indicate that a declaration has localsinit skipped. </summary>
[Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Constructor | AttributeTargets.Event | AttributeTargets.Method | AttributeTargets.Module | AttributeTargets.Property, Inherited = false)]
internal sealed class SkipLocalsInitAttribute : Attribute
{
    /// <summary>
    /// Locals under this attribute are not zeroed, so each one must be written before it is read.
    /// The project must allow unsafe code for the compiler to accept it.
    /// </summary>
    public SkipLocalsInitAttribute() { }
}
