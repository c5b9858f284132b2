/*
 * A city record whose code and name are passed straight to MinimalIdentifiableDto. Construction,
 * copying, equality and hashing are all forwarded to that base. This type only adds an exact type
 * check, so a CityDto never equals a different subclass that holds the same code and name.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace PrinoTec.Shared.Models.OnlineStore;

[DebuggerDisplay("{ToInitializedObjectPropertiesString(),nq}")]
public sealed partial class CityDto : MinimalIdentifiableDto, IEquatable<CityDto>, ICloneable
{
    /// <summary>
    /// Newtonsoft binds the JSON keys "Code" and "Name", in that order, to these parameters when
    /// deserializing.
    /// </summary>
    [JsonConstructor]
    public CityDto(
        [JsonProperty("Code", Required = Required.Always, NullValueHandling=NullValueHandling.Include, DefaultValueHandling=DefaultValueHandling.Populate, Order = 0)] string code,
        [JsonProperty("Name", Required = Required.Always, NullValueHandling=NullValueHandling.Include, DefaultValueHandling=DefaultValueHandling.Populate, Order = 1)]
        string name
    ) : base(code, name)
    {
    }

    /// <summary>
    /// Selects Code as the key of a city.
    /// </summary>
    public static readonly Func<CityDto, string> KeyGetter = x => x.Code;

    public CityDto(in CityDto cityDto) : base(cityDto) {
    }

    /// <summary>
    /// Copies through the base copy constructor, which gets the source by read-only reference.
    /// </summary>
    public CityDto Clone() {
        return new( this);
    }

    bool EqualsInner([NotNull] CityDto other) {
        return base.EqualsInner(other);
    }

    public override bool Equals(object? other) {
        return ReferenceEquals(this, other) || other is CityDto t && EqualsInner(t);
    }

    public override int GetHashCode() {
        return base.GetHashCode();
    }

    /// <summary>
    /// Wraps == as a delegate, so callers get the operator's null handling.
    /// </summary>
    public static readonly Func<CityDto, CityDto, bool> EqualityComparer = (left, right) => left == right;
    /// <summary>
    /// Resolves to static object.Equals: two nulls are equal, one null is not, otherwise the
    /// Equals(object) override runs.
    /// </summary>
    public static bool operator ==(CityDto? left, CityDto? right) {
        return Equals(left, right);
    }

    public static bool operator !=(CityDto? left, CityDto? right) {
        return !Equals(left, right);
    }

    object ICloneable.Clone() {
        return this.Clone();
    }

    /// <summary>
    /// other != null goes through the operator, which settles null without calling back into this
    /// method.
    /// </summary>
    public bool Equals(CityDto? other) {
        return other != null && (ReferenceEquals(this, other) || EqualsInner(other));
    }
}
