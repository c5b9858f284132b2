/*
 * Reflection checks: one recognizes compiler-generated anonymous types, and the other decides
 * whether a property lacks ignore attributes, reading each property's attributes once through a
 * cache the caller supplies.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Core.FE.Utilities;

internal static class TypeHelpers
{
    public static bool IsAnonymousType([DisallowNull] Type type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        // A type counts only if it has CompilerGeneratedAttribute, is generic, its name contains
        // AnonymousType and starts with <> (C#) or VB$ (Visual Basic), and it is not public.
        return Attribute.IsDefined(type, typeof(CompilerGeneratedAttribute), inherit: false)
               && type.IsGenericType && type.Name.Contains("AnonymousType",
                   StringComparison.Ordinal) && (type.Name.StartsWith(value: "<>",
                   StringComparison.Ordinal)
                                                          || type.Name.StartsWith(value: "VB$",
                                                              StringComparison.Ordinal))
               && (type.Attributes & TypeAttributes.VisibilityMask) == TypeAttributes.NotPublic;
    }

    internal static bool IsNonIgnoredProperty(
        [DisallowNull] ConcurrentDictionary<PropertyInfo, Attribute[]> propertyAttributesCache,
        [DisallowNull] PropertyInfo propertyInfo)
    {
        // The first call per property stores its attributes, and later calls reuse them. A
        // property passes unless it has IgnoreDataMember or JsonIgnore; one with no attributes
        // passes, since All over an empty array is true.
        return propertyAttributesCache.GetOrAdd(propertyInfo,
                key => key.GetCustomAttributes().ToArray())
            .All(customAttribute =>
                !(customAttribute is IgnoreDataMemberAttribute or JsonIgnoreAttribute));
    }
}
