/*
 * A state record built entirely on MinimalIdentifiableDto, which receives its code and name.
 * Construction, copying, GetHashCode and field comparison all call into the base. Equals(object)
 * first requires the other object to be a StateDto, so a state never equals another subclass with
 * matching base fields.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace PrinoTec.Shared.Models.OnlineStore;

[DebuggerDisplay("{ToInitializedObjectPropertiesString(),nq}")]
public sealed partial class StateDto : MinimalIdentifiableDto, IEquatable<StateDto>, ICloneable
{
    /// <summary>
    /// Newtonsoft reads the "Code" and "Name" keys into these parameters and hands them to the
    /// base.
    /// </summary>
    [JsonConstructor]
    public StateDto(
        [JsonProperty("Code", Required = Required.Always, NullValueHandling=NullValueHandling.Include, DefaultValueHandling=DefaultValueHandling.Populate, Order = 0)] string code,
        [JsonProperty("Name", Required = Required.Always, NullValueHandling=NullValueHandling.Include, DefaultValueHandling=DefaultValueHandling.Populate, Order = 1)]
        string name
    ) : base(code, name)
    {
    }

    /// <summary>
    /// The key of a state is its Code.
    /// </summary>
    public static readonly Func<StateDto, string> KeyGetter = x => x.Code;

    public StateDto(in StateDto stateDto) : base(stateDto) {
    }

    /// <summary>
    /// Copies through the base copy constructor, via the in-parameter overload.
    /// </summary>
    public StateDto Clone() {
        return new( this);
    }

    bool EqualsInner([NotNull] StateDto other) {
        return base.EqualsInner(other);
    }

    /// <summary>
    /// Both null and foreign types fail the pattern, so only a StateDto reaches the base
    /// comparison.
    /// </summary>
    public override bool Equals(object? other) {
        return ReferenceEquals(this, other) || other is StateDto t && EqualsInner(t);
    }

    public override int GetHashCode() {
        return base.GetHashCode();
    }

    /// <summary>
    /// The == operator wrapped as a delegate.
    /// </summary>
    public static readonly Func<StateDto, StateDto, bool> EqualityComparer = (left, right) => left == right;
    /// <summary>
    /// Goes through static object.Equals, which handles nulls before calling the override.
    /// </summary>
    public static bool operator ==(StateDto? left, StateDto? right) {
        return Equals(left, right);
    }

    public static bool operator !=(StateDto? left, StateDto? right) {
        return !Equals(left, right);
    }

    object ICloneable.Clone() {
        return this.Clone();
    }

    /// <summary>
    /// The operator-based null check cannot recurse. Identical references return true without
    /// comparing fields.
    /// </summary>
    public bool Equals(StateDto? other) {
        return other != null && (ReferenceEquals(this, other) || EqualsInner(other));
    }
}
