/*
 * Models an area as a code and name pair. Both values live in MinimalIdentifiableDto; AreaDto adds
 * typed cloning and equality on top. Json.NET builds instances through the annotated constructor,
 * where Required.Always makes deserialization fail if the Code or Name key is missing or null.
 * Equals, GetHashCode and the == and != operators all defer to the base type's business
 * comparison, so two separate instances with the same base values count as equal. KeyGetter and
 * EqualityComparer expose the code key and that equality as reusable delegates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Core.Extensions;
using Newtonsoft.Json;

namespace PrinoTec.Shared.Models.OnlineStore;

#pragma warning disable CS0659, CS0661

/// <summary>Represents a area object.</summary>
[DebuggerDisplay($"{{{nameof(ToInitializedObjectPropertiesString)}(),nq}}")]
public sealed partial class AreaDto : MinimalIdentifiableDto, IEquatable<AreaDto>, ICloneable
{
    /// <summary>
    /// Creates a new instance of <see cref="T:PrinoTec.Shared.Models.OnlineStore.AreaDto" />.
    /// </summary>
    /// <param name="code">Area code.</param>
    /// <param name="name">Area name.</param>
    [JsonConstructor]
    public AreaDto([JsonProperty("Code", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 0)] string? code, [JsonProperty("Name", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 1)] string? name)
        : base(code, name)
    {
    }

    /// <summary>
    /// Create an exact clone of the given object instance
    /// </summary>
    /// <returns></returns>
    public new AreaDto Clone() => new AreaDto(this);

    /// <summary>
    /// Hands the whole source to the base copy constructor, so a clone carries exactly the state
    /// the base copies.
    /// </summary>
    public AreaDto(in AreaDto areaDto) : base(areaDto)
    {
    }
    
    /// <summary>
    /// Narrows to the base rule; callers pass an argument already known to be an AreaDto.
    /// </summary>
    private bool EqualsInner([System.Diagnostics.CodeAnalysis.NotNull] AreaDto? other)
    {
        return base.EqualsInner(other);
    }

#region InlineStaticDummyInstance

    /// <summary>
    /// Key selector that returns the area code, for lookups or grouping by code.
    /// </summary>
    public static readonly Func<AreaDto, string?> KeyGetter = x => x.Code;


    /// <summary>
    /// Goes through ==, so two nulls are equal, a single null is unequal, and otherwise the base
    /// comparison decides.
    /// </summary>
    public static readonly Func<AreaDto?, AreaDto?, bool> EqualityComparer = (left, right) => left == right;

#endregion
    
#region Object Overrides (Object initializer, ToString, Equality, HashCode)

    public sealed override bool Equals(object? other)
    {
        if (ReferenceEquals(this, other)) return true;
        // Non-AreaDto arguments, null included, fail the pattern match and return false.
        return other is AreaDto otherOrg && EqualsInner(otherOrg);
    }

    /// <summary>
    /// Base implementation of hashing functionality
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
        // Stays consistent with Equals because both rest on the base type's values.
        return base.GetHashCode();
    }

    #endregion
    
#region Equality operators

    /// <summary>
    /// Static object.Equals handles identity and nulls before calling the overridden Equals.
    /// </summary>
    public static bool operator ==(AreaDto? left, AreaDto? right) => Equals(left, right);

    public static bool operator !=(AreaDto? left, AreaDto? right) => !Equals(left, right);
    
#endregion

#region Implicit clone implementation (for those situations where cloning implements meaningful than just creating a new object instance)

    object ICloneable.Clone() => Clone();

    /// <summary>
    /// Null is never equal, and the same reference skips the field comparison.
    /// </summary>
    public bool Equals(AreaDto? other) => other != null && (ReferenceEquals(this, other) || EqualsInner(other));

#endregion
}
