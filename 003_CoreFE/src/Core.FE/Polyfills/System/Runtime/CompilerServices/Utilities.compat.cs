using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace System.Runtime.CompilerServices;

/// <summary>
///     Indicates that an argument to a method that has a string parameter is an expression.
///     When the corresponding argument is a constant, the value of that constant is the expression as string.
///     When the corresponding argument is not a constant, a runtime generated expression is generated.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
[ExcludeFromCodeCoverage]
internal sealed class CallerArgumentExpressionAttribute : Attribute
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="CallerArgumentExpressionAttribute" /> class.
    /// </summary>
    /// <param name="parameterName">The name of the parameter that should capture the expression.</param>
    public CallerArgumentExpressionAttribute(string parameterName)
    {
        // The compiler reads this name to find which parameter of the same method receives the
        // caller's expression text. A name that matches no parameter makes the compiler ignore the
        // attribute rather than fail the build.
        ParameterName = parameterName;
    }

    /// <summary>
    ///     Gets the name of the parameter that should capture the expression.
    /// </summary>
    public string ParameterName { get; }
}

/// <summary>
///     Indicates the attributed type is to be used as an interpolated string handler.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
[ExcludeFromCodeCoverage]
internal sealed class InterpolatedStringHandlerAttribute : Attribute
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="InterpolatedStringHandlerAttribute" /> class.
    /// </summary>
    public InterpolatedStringHandlerAttribute()
    {
    }
}

/// <summary>
///     Used to indicate to the compiler that a method should be called in its containing module's initializer.
/// </summary>
/// <remarks>
///     <para>
///         When one or more valid methods with this attribute are found in a compilation,
///         the compiler will emit a module initializer which calls each of the attributed methods.
///     </para>
///     <para>
///         A method is valid if it meets all of the following requirements:
///         <list type="bullet">
///             <item>It must be <see langword='static' />.</item>
///             <item>It must be an ordinary method, not a constructor or a local function.</item>
///             <item>It must be parameterless.</item>
///             <item>It must return <see langword='void' />.</item>
///             <item>It must not be a generic method.</item>
///             <item>It must be accessible from the containing module.</item>
///         </list>
///     </para>
///     <para>
///         If a module has multiple valid initializer methods, they will be called in a non-deterministic order.
///         If a module has initializer methods in multiple languages,
///         there is no guarantee as to which initializer will execute first.
///     </para>
///     <para>
///         Initializer methods should not be referenced by other code in the assembly.
///     </para>
///     <para>
///         It is invalid to use <see cref="ModuleInitializerAttribute" /> in an assembly
///         that does not contain a C# 9.0 compiler in its compilation cone.
///     </para>
/// </remarks>
[AttributeUsage(AttributeTargets.Method, Inherited = false)]
[ExcludeFromCodeCoverage]
internal sealed class ModuleInitializerAttribute : Attribute
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="ModuleInitializerAttribute" /> class.
    /// </summary>
    public ModuleInitializerAttribute()
    {
    }
}

/// <summary>
///     Specifies that a type has required members or that a member is required.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field |
                AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
[ExcludeFromCodeCoverage]
internal sealed class RequiredMemberAttribute : Attribute
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="RequiredMemberAttribute" /> class.
    /// </summary>
    public RequiredMemberAttribute()
    {
    }
}

/// <summary>
///     Marks a parameter whose argument is expected to be passed by reference as a location.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
[EditorBrowsable(EditorBrowsableState.Never)]
[ExcludeFromCodeCoverage]
internal sealed class RequiresLocationAttribute : Attribute
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="RequiresLocationAttribute" /> class.
    /// </summary>
    public RequiresLocationAttribute()
    {
    }
}

/// <summary>
///     Used to indicate to the compiler that the .locals init flag should not be set in method headers.
/// </summary>
[AttributeUsage(AttributeTargets.Module | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface |
                AttributeTargets.Event | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property,
    Inherited = false)]
[ExcludeFromCodeCoverage]
internal sealed class SkipLocalsInitAttribute : Attribute
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="SkipLocalsInitAttribute" /> class.
    /// </summary>
    public SkipLocalsInitAttribute()
    {
    }
}
