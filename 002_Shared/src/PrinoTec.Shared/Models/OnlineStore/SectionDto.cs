/*
 * Section payloads in two shapes. SectionDto derives from BaseReactiveViewModel and holds ItemDef
 * and Classification arrays. SectionDtoBare is a plain object holding the Bare element types.
 * Newtonsoft builds both through their primary constructors. A copy constructor, shared by Clone
 * and ICloneable.Clone, rebuilds the arrays. Equals(object), the typed Equals and both operators
 * all end in EqualsInner, and GetHashCode hashes the same nine properties in the same way, so
 * equality and hashing stay consistent.
 */
using System;
using System.Linq;
using PrinoTec.Shared.Enums.OnlineStore;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using Core.Extensions;
using Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;
using Newtonsoft.Json;

namespace PrinoTec.Shared.Models.OnlineStore;

/// <summary>
/// The method target puts JsonConstructor on the primary constructor, and each parameter binds to
/// the JSON key in its attribute. The properties repeat those keys, so serializing writes the same
/// names back.
/// </summary>
[method: JsonConstructor]
public sealed class SectionDto(
    [JsonProperty("SectionId")] long sectionId,
    [JsonProperty("HeaderTitle")] string? headerTitle,
    [JsonProperty("ItemLimitCount")] int itemLimitCount,
    [JsonProperty("SlidingTime")] int slidingTime,
    [JsonProperty("Type")] SectionType type,
    [JsonProperty("Items")] ItemDef[]? items,
    [JsonProperty("DisplayOrder")] int displayOrder,
    [JsonProperty("SecondClassifications")]
    Classification[]? secondClassifications,
    [JsonProperty("IsSecondClassificationUseSubLevel")]
    bool isSecondClassificationUseSubLevel
) : BaseReactiveViewModel(), IEquatable<SectionDto>,
    ICloneable
{
    private const bool DeferReactiveSubs = true;

    /// <summary>
    /// SectionId has no setter, so it is fixed at construction and is the only property that stays
    /// stable for KeyGetter.
    /// </summary>
    [JsonProperty("SectionId")]
    public long SectionId { get; } = sectionId;

    [JsonProperty("HeaderTitle")]
    public string? HeaderTitle { get; set; } = headerTitle;

    [JsonProperty("ItemLimitCount")]
    public int ItemLimitCount { get; set; } = itemLimitCount;

    [JsonProperty("SlidingTime")]
    public int SlidingTime { get; set; } = slidingTime;

    [JsonProperty("Type")]
    public SectionType Type { get; set; } = type;

    [JsonProperty("Items")]
    public ItemDef[]? Items { get; set; } = items;

    /// <summary>
    /// A null source throws ArgumentNullException before any other field is read. Both arrays
    /// become new arrays of each element's Clone() result, so replacing or reordering entries in
    /// the copy leaves the source's arrays alone. A null array stays null.
    /// </summary>
    public SectionDto(SectionDto sectionDto) : this(
        sectionDto?.SectionId ?? throw new ArgumentNullException(nameof(sectionDto)),
        sectionDto.HeaderTitle,
        sectionDto.ItemLimitCount,
        sectionDto.SlidingTime,
        sectionDto.Type,
        sectionDto.Items?.Select(i => i.Clone()).ToArray(),
        sectionDto.DisplayOrder,
        sectionDto.SecondClassifications?.Select(sc => sc.Clone()).ToArray(),
        sectionDto.IsSecondClassificationUseSubLevel
    )
    {
    }

    [JsonProperty("DisplayOrder")]
    public int DisplayOrder { get; set; } = displayOrder;

    [JsonProperty("SecondClassifications")]
    public Classification[]? SecondClassifications { get; set; } = secondClassifications;

    [JsonProperty("IsSecondClassificationUseSubLevel")]
    public bool IsSecondClassificationUseSubLevel { get; set; } = isSecondClassificationUseSubLevel;

    public SectionDto Clone() {
        return new(this);
    }

    /// <summary>
    /// Scalars compare with ==, and HeaderTitle compares ordinally, so "Offers" and "offers" differ
    /// while two nulls match. Both arrays go through IsOrderIndependentEqualTo. The &amp;&amp;
    /// chain stops at the first mismatch.
    /// </summary>
    private bool EqualsInner(SectionDto other) {
        return
            SectionId == other.SectionId &&
            string.Equals(HeaderTitle, other.HeaderTitle, StringComparison.Ordinal) &&
            ItemLimitCount == other.ItemLimitCount &&
            SlidingTime == other.SlidingTime &&
            Type == other.Type &&
            Items.IsOrderIndependentEqualTo(other.Items) &&
            DisplayOrder == other.DisplayOrder &&
            SecondClassifications.IsOrderIndependentEqualTo(other.SecondClassifications) &&
            IsSecondClassificationUseSubLevel == other.IsSecondClassificationUseSubLevel;
    }

    /// <summary>
    /// The class is sealed, so only another SectionDto reaches EqualsInner; null or any other type
    /// gives false.
    /// </summary>
    public override bool Equals(object? other) {
        return ReferenceEquals(this, other) || other is SectionDto t && EqualsInner(t);
    }

    /// <summary>
    /// Hashes exactly the properties EqualsInner compares, so equal sections hash alike. Every one
    /// except SectionId has a setter, so editing a section changes its hash.
    /// </summary>
    public override int GetHashCode() {
        HashCode hash = new();
        hash.Add(SectionId);
        // Null maps to 0, and other titles use the ordinal comparer to agree with the ordinal
        // equality check.
        hash.Add(HeaderTitle == null ? 0 : StringComparer.Ordinal.GetHashCode(HeaderTitle));
        hash.Add(ItemLimitCount);
        hash.Add(SlidingTime);
        hash.Add(Type);
        // GetOrderIndependentHashCode is paired with IsOrderIndependentEqualTo. Changing one
        // without the other would let equal sections hash differently.
        hash.Add(Items.GetOrderIndependentHashCode());
        hash.Add(DisplayOrder);
        hash.Add(SecondClassifications.GetOrderIndependentHashCode());
        hash.Add(IsSecondClassificationUseSubLevel);
        return hash.ToHashCode();
    }

    /// <summary>
    /// Keys sections by the immutable SectionId.
    /// </summary>
    public static readonly Func<SectionDto, long> KeyGetter = section => section.SectionId;

    public static readonly Func<SectionDto, SectionDto, bool> EqualityComparer = (left, right) => left == right;

    /// <inheritdoc />
    public static bool operator ==(SectionDto? left, SectionDto? right) {
        // Static object.Equals: true for two nulls or the same instance, false if one side is
        // null, otherwise the Equals(object) override.
        return Equals(left, right);
    }

    /// <inheritdoc />
    public static bool operator !=(SectionDto? left, SectionDto? right) {
        return !Equals(left, right);
    }

    object ICloneable.Clone() {
        return Clone();
    }

    /// <summary>
    /// The null test runs through the operator, which settles null without calling back here.
    /// ReferenceEquals skips the field checks for the same instance.
    /// </summary>
    public bool Equals(SectionDto? other) {
        return other != null && (ReferenceEquals(this, other) || EqualsInner(other));
    }
}

/// <summary>
/// Has the same properties, JSON keys, copying, equality and hashing as SectionDto, but uses the
/// Bare element types and has no BaseReactiveViewModel base.
/// </summary>
[method: JsonConstructor]
public sealed class SectionDtoBare
(
    [JsonProperty("SectionId")] long sectionId,
    [JsonProperty("HeaderTitle")] string? headerTitle,
    [JsonProperty("ItemLimitCount")] int itemLimitCount,
    [JsonProperty("SlidingTime")] int slidingTime,
    [JsonProperty("Type")] SectionType type,
    [JsonProperty("Items")] ItemDefDtoBare[]? items,
    [JsonProperty("DisplayOrder")] int displayOrder,
    [JsonProperty("SecondClassifications")]
    ClassificationDtoBare[]? secondClassifications,
    [JsonProperty("IsSecondClassificationUseSubLevel")]
    bool isSecondClassificationUseSubLevel
) : IEquatable<SectionDtoBare>, ICloneable
{
    [JsonProperty("SectionId")]
    public long SectionId { get; } = sectionId;

    [JsonProperty("HeaderTitle")]
    public string? HeaderTitle { get; set; } = headerTitle;

    [JsonProperty("ItemLimitCount")]
    public int ItemLimitCount { get; set; } = itemLimitCount;

    [JsonProperty("SlidingTime")]
    public int SlidingTime { get; set; } = slidingTime;

    [JsonProperty("Type")]
    public SectionType Type { get; set; } = type;

    [JsonProperty("Items")]
    public ItemDefDtoBare[]? Items { get; set; } = items;

    /// <summary>
    /// A null source throws. Each array is rebuilt from element clones, and a null array stays
    /// null.
    /// </summary>
    public SectionDtoBare(SectionDtoBare sectionDto) : this(
        sectionDto?.SectionId ?? throw new ArgumentNullException(nameof(sectionDto)),
        sectionDto.HeaderTitle,
        sectionDto.ItemLimitCount,
        sectionDto.SlidingTime,
        sectionDto.Type,
        sectionDto.Items?.Select(i => i.Clone()).ToArray(),
        sectionDto.DisplayOrder,
        sectionDto.SecondClassifications?.Select(sc => sc.Clone()).ToArray(),
        sectionDto.IsSecondClassificationUseSubLevel
    )
    {
    }

    [JsonProperty("DisplayOrder")]
    public int DisplayOrder { get; set; } = displayOrder;

    [JsonProperty("SecondClassifications")]
    public ClassificationDtoBare[]? SecondClassifications { get; set; } = secondClassifications;

    [JsonProperty("IsSecondClassificationUseSubLevel")]
    public bool IsSecondClassificationUseSubLevel { get; set; } = isSecondClassificationUseSubLevel;

    public SectionDtoBare Clone() {
        return new(this);
    }

    /// <summary>
    /// Uses the same order and rules as SectionDto: an ordinal title check, order-independent
    /// arrays, and == for everything else.
    /// </summary>
    private bool EqualsInner(SectionDtoBare other) {
        return
            SectionId == other.SectionId &&
            string.Equals(HeaderTitle, other.HeaderTitle, StringComparison.Ordinal) &&
            ItemLimitCount == other.ItemLimitCount &&
            SlidingTime == other.SlidingTime &&
            Type == other.Type &&
            Items.IsOrderIndependentEqualTo(other.Items) &&
            DisplayOrder == other.DisplayOrder &&
            SecondClassifications.IsOrderIndependentEqualTo(other.SecondClassifications) &&
            IsSecondClassificationUseSubLevel == other.IsSecondClassificationUseSubLevel;
    }

    public override bool Equals(object? other) {
        return ReferenceEquals(this, other) || other is SectionDtoBare t && EqualsInner(t);
    }

    public override int GetHashCode() {
        HashCode hash = new();
        hash.Add(SectionId);
        // A null title hashes as 0 and any other title ordinally, matching the ordinal check in
        // EqualsInner.
        hash.Add(HeaderTitle == null ? 0 : StringComparer.Ordinal.GetHashCode(HeaderTitle));
        hash.Add(ItemLimitCount);
        hash.Add(SlidingTime);
        hash.Add(Type);
        hash.Add(Items.GetOrderIndependentHashCode());
        hash.Add(DisplayOrder);
        hash.Add(SecondClassifications.GetOrderIndependentHashCode());
        hash.Add(IsSecondClassificationUseSubLevel);
        return hash.ToHashCode();
    }

    public static readonly Func<SectionDtoBare, long> KeyGetter = section => section.SectionId;

    public static readonly Func<SectionDtoBare, SectionDtoBare, bool> EqualityComparer =
        (left, right) => left == right;

    /// <inheritdoc />
    public static bool operator ==(SectionDtoBare? left, SectionDtoBare? right) {
        return Equals(left, right);
    }

    /// <inheritdoc />
    public static bool operator !=(SectionDtoBare? left, SectionDtoBare? right) {
        return !Equals(left, right);
    }

    object ICloneable.Clone() {
        return Clone();
    }

    /// <summary>
    /// Null is handled by the operator, and the same instance short-circuits to true.
    /// </summary>
    public bool Equals(SectionDtoBare? other) {
        return other != null && (ReferenceEquals(this, other) || EqualsInner(other));
    }
}
