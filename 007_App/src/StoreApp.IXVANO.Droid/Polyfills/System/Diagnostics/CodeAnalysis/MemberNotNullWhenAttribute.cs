/*
 * Defines the nullable-analysis attribute naming members that are non-null when the annotated
 * method or property returns the value in ReturnValue. Both constructors store that flag; the
 * single-member form wraps its name in a one-element array, and the params form keeps the given
 * array.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace System.Diagnostics.CodeAnalysis;

[AttributeUsage(
    AttributeTargets.Method | AttributeTargets.Property, Inherited = false, AllowMultiple = true
)]
[ExcludeFromCodeCoverage]
[DebuggerNonUserCode]
internal sealed class MemberNotNullWhenAttribute : Attribute
{
    public MemberNotNullWhenAttribute(bool returnValue, string member)
    {
        this.ReturnValue = returnValue;
        this.Members = new[] { member };
    }
    public MemberNotNullWhenAttribute(bool returnValue, params string[] members)
    {
        this.ReturnValue = returnValue;
        Members = members;
    }

    public bool ReturnValue { get; }

    public string[] Members { get; }
}
