using System;
using Core.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PrinoTec.Shared.Models.OnlineStore;

#nullable enable
#pragma warning disable CS0659, CS0661

/// <summary>
/// A activity type with ID and name (aka definition)
/// </summary>
public sealed partial class ActivityType : IEquatable<ActivityType>, ICloneable
{
    /// <summary>
    /// The unique identifier of the activity type
    /// </summary>
    public string? ActivityId { get; }
    
    /// <summary>
    /// The name of the activity type.
    /// </summary>
    public string? ActivityName { get; }

    /// <summary>
    /// Initializes an activity type.
    /// </summary>
    public ActivityType(string? activityId)
    {
        // This constructor leaves ActivityName null. Because equality also compares names, the
        // result equals another instance with the same ID only if that instance's name is null
        // too.
        this.ActivityId = activityId;
        this.ActivityName = null;
    }

    /// <summary>
    /// Both properties are get-only, so Json.NET must use this constructor. It binds the
    /// "ActivityId" and "ActivityName" JSON values by the parameter attributes.
    /// </summary>
    [JsonConstructor]
    public ActivityType([JsonProperty("ActivityId")] string? activityId, [JsonProperty("ActivityName")] string? activityName)
    {
        this.ActivityId = activityId;
        this.ActivityName = activityName;
    }

    /// <summary>
    /// Initializes an activity type.
    /// </summary>
    public ActivityType(in ActivityType activityType)
    {
        // The == here is the overloaded operator. It returns true for a null argument, so the
        // check still works.
        if (activityType == null) throw new ArgumentNullException(nameof(activityType)); 
        this.ActivityId = activityType.ActivityId;
        this.ActivityName = activityType.ActivityName;
    }

    /// <summary>
    /// Checks only for business equality, not implementation equality and not referential equality. Assumes that actual type is the expected one.
    /// </summary>
    private bool EqualsInner(ActivityType other)
    {
        // Ordinal comparison is case-sensitive: "a" and "A" differ. GetHashCode uses the same
        // comparer, and the two must stay in step.
        return
            // Equality check of identifiable properties
            string.Equals(ActivityId, other.ActivityId, StringComparison.Ordinal) &&
            // Equality check of other business properties
            string.Equals(ActivityName, other.ActivityName, StringComparison.Ordinal);
    }

    /// <summary>
    /// Checks only for business equality, not implementation equality and not referential equality. 
    /// </summary>
    public override bool Equals(object? other)
    {
        if (ReferenceEquals(this, other)) return true;
        return other is ActivityType otherOrg && EqualsInner(otherOrg);
    }

    /// <summary>
    /// This must hash exactly the fields EqualsInner compares, with the same ordinal comparer. A
    /// null string hashes as 0.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        // Hashing identifiable properties
        hash.Add(ActivityId == null ? 0 : StringComparer.Ordinal.GetHashCode(ActivityId));
        // Hashing other business properties
        hash.Add(ActivityName == null ? 0 : StringComparer.Ordinal.GetHashCode(ActivityName));
        // Finalize
        return hash.ToHashCode();
    }

    #region Equality operators

    /// <summary>
    /// object.Equals returns true when both sides are null and false when only one is null.
    /// Otherwise it calls the Equals(object) override.
    /// </summary>
    public static bool operator ==(ActivityType? left, ActivityType? right) => Equals(left, right);

    public static bool operator !=(ActivityType? left, ActivityType? right) => !Equals(left, right);

    #endregion

    #region Implicit clone implementation (for those situations where cloning implements meaningful than just creating a new object instance)

    public ActivityType Clone() => new(this);

    object ICloneable.Clone() => Clone();

    /// <summary>
    /// other != null goes through the overloaded operator. A null argument yields false.
    /// </summary>
    public bool Equals(ActivityType? other) => other != null && (ReferenceEquals(this, other) || EqualsInner(other));

    #endregion
}
