/*
 * Defines the nullable-analysis attribute naming members that a method or property leaves non-null
 * on return; both constructors fill Members, the single-string one by wrapping its argument in a
 * one-element array.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace System.Diagnostics.CodeAnalysis;

[AttributeUsage(
    AttributeTargets.Method | AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
[ExcludeFromCodeCoverage]
[DebuggerNonUserCode]
internal sealed class MemberNotNullAttribute : Attribute
{
    public MemberNotNullAttribute(string member)
    {
        this.Members = new[] { member };
    }
    public MemberNotNullAttribute(params string[] members)
    {
        this.Members = members;
    }

    public string[] Members { get; }
}
