/*
 * A governorate record that carries only the code and name it hands to MinimalIdentifiableDto.
 * Copying, equality and hashing are all delegated to the base. The overrides here add a check that
 * the other object is exactly a GovernorateDto. Two governorates with the same base fields are
 * therefore equal, but a governorate never equals a city or region built from the same values.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace PrinoTec.Shared.Models.OnlineStore;

[DebuggerDisplay("{ToInitializedObjectPropertiesString(),nq}")]
public sealed partial class GovernorateDto : MinimalIdentifiableDto, IEquatable<GovernorateDto>, ICloneable
{
    /// <summary>
    /// Deserialization enters here: Newtonsoft reads "Code" then "Name" and forwards both to the
    /// base constructor.
    /// </summary>
    [JsonConstructor]
    public GovernorateDto(
        [JsonProperty("Code", Required = Required.Always, NullValueHandling=NullValueHandling.Include, DefaultValueHandling=DefaultValueHandling.Populate, Order = 0)] string code,
        [JsonProperty("Name", Required = Required.Always, NullValueHandling=NullValueHandling.Include, DefaultValueHandling=DefaultValueHandling.Populate, Order = 1)]
        string name
    ) : base(code, name)
    {
    }

    /// <summary>
    /// Returns Code, the key used for governorates.
    /// </summary>
    public static readonly Func<GovernorateDto, string> KeyGetter = x => x.Code;

    public GovernorateDto(in GovernorateDto governorateDto) : base(governorateDto) {
    }

    /// <summary>
    /// Clone and ICloneable.Clone both reach the base copy constructor through the in-parameter
    /// overload.
    /// </summary>
    public GovernorateDto Clone() {
        return new( this);
    }

    bool EqualsInner([NotNull] GovernorateDto other) {
        return base.EqualsInner(other);
    }

    /// <summary>
    /// The type pattern rejects null and every other type before the base comparison runs.
    /// </summary>
    public override bool Equals(object? other) {
        return ReferenceEquals(this, other) || other is GovernorateDto t && EqualsInner(t);
    }

    public override int GetHashCode() {
        return base.GetHashCode();
    }

    /// <summary>
    /// Delegate form of ==, for code that takes a comparison function.
    /// </summary>
    public static readonly Func<GovernorateDto, GovernorateDto, bool> EqualityComparer = (left, right) => left == right;
    /// <summary>
    /// Uses static object.Equals, so null on either side is handled before the override is called.
    /// </summary>
    public static bool operator ==(GovernorateDto? left, GovernorateDto? right) {
        return Equals(left, right);
    }

    public static bool operator !=(GovernorateDto? left, GovernorateDto? right) {
        return !Equals(left, right);
    }

    object ICloneable.Clone() {
        return this.Clone();
    }

    /// <summary>
    /// The null test calls the overloaded operator. ReferenceEquals then skips the base comparison
    /// when both sides are the same instance.
    /// </summary>
    public bool Equals(GovernorateDto? other) {
        return other != null && (ReferenceEquals(this, other) || EqualsInner(other));
    }
}
