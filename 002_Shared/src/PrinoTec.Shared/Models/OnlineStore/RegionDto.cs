/*
 * A region record whose code and name are stored by MinimalIdentifiableDto. Every copy, equality
 * and hash operation forwards to the base. The only local logic is the exact-type check in
 * Equals(object), so regions compare only with regions even when another subclass holds identical
 * base fields.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace PrinoTec.Shared.Models.OnlineStore;

[DebuggerDisplay("{ToInitializedObjectPropertiesString(),nq}")]
public sealed partial class RegionDto : MinimalIdentifiableDto, IEquatable<RegionDto>, ICloneable
{
    /// <summary>
    /// Newtonsoft maps the JSON keys "Code" and "Name" to these parameters and passes them to the
    /// base.
    /// </summary>
    [JsonConstructor]
    public RegionDto(
        [JsonProperty("Code", Required = Required.Always, NullValueHandling=NullValueHandling.Include, DefaultValueHandling=DefaultValueHandling.Populate, Order = 0)] string code,
        [JsonProperty("Name", Required = Required.Always, NullValueHandling=NullValueHandling.Include, DefaultValueHandling=DefaultValueHandling.Populate, Order = 1)]
        string name
    ) : base(code, name)
    {
    }

    /// <summary>
    /// Keys a region by its Code.
    /// </summary>
    public static readonly Func<RegionDto, string> KeyGetter = x => x.Code;

    public RegionDto(in RegionDto regionDto) : base(regionDto) {
    }

    /// <summary>
    /// Clone goes through the copy constructor, which defers to the base copy.
    /// </summary>
    public RegionDto Clone() {
        return new( this);
    }

    bool EqualsInner([NotNull] RegionDto other) {
        return base.EqualsInner(other);
    }

    /// <summary>
    /// A non-RegionDto argument, including null, returns false without reaching the base
    /// comparison.
    /// </summary>
    public override bool Equals(object? other) {
        return ReferenceEquals(this, other) || other is RegionDto t && EqualsInner(t);
    }

    public override int GetHashCode() {
        return base.GetHashCode();
    }

    /// <summary>
    /// Exposes == as a delegate with the same semantics.
    /// </summary>
    public static readonly Func<RegionDto, RegionDto, bool> EqualityComparer = (left, right) => left == right;
    /// <summary>
    /// Static object.Equals returns true for two nulls, false when one side is null, and otherwise
    /// calls the override.
    /// </summary>
    public static bool operator ==(RegionDto? left, RegionDto? right) {
        return Equals(left, right);
    }

    public static bool operator !=(RegionDto? left, RegionDto? right) {
        return !Equals(left, right);
    }

    object ICloneable.Clone() {
        return this.Clone();
    }

    /// <summary>
    /// Null is ruled out through the operator, and identical references return true before the base
    /// comparison.
    /// </summary>
    public bool Equals(RegionDto? other) {
        return other != null && (ReferenceEquals(this, other) || EqualsInner(other));
    }
}
