/*
 * Holds one online-store item definition as an immutable value that is read from and written to
 * JSON through Newtonsoft attributes. The JSON constructor normalizes incoming values: it trims
 * text and turns blank text, empty collections and non-positive prices into null. The copy
 * constructor behind Clone rebuilds the URIs, dictionary and units, so a copy owns its own
 * collections. Equality, hashing and the debugger and ToString text are all built by hand over the
 * properties, with prices and balance compared within a tolerance and collections compared
 * regardless of order. Only IsFavorite can change, and only on a clone made by WithIsFavorite.
 */
using PrinoTec.Shared.Enums;
using Core.Extensions;
using Core.Utilities;
using Core.Utilities.Comparers;
using EnumsNET;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PrinoTec.Shared.Models.Inventory.OnlineStore
{
    [DebuggerDisplay("{ToInitializedObjectPropertiesString(),nq}")]
    public sealed partial class ItemDefDtoBare: IEquatable<ItemDefDtoBare>, ICloneable
    {

        /// <summary>
        /// Used by Newtonsoft to deserialize. Each parameter's JsonProperty maps a JSON key.
        /// Required.Always keys must be present and non-null, AllowNull keys must be present but
        /// may be null, and Default keys may be absent. Order only affects the sequence in which
        /// keys are written.
        /// </summary>
        [JsonConstructorAttribute]
        public ItemDefDtoBare([JsonProperty(PropertyName = "Code", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 0)] string code, [JsonProperty(PropertyName = "CategoryType", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 1)] CategoryType categoryType, [JsonProperty(PropertyName = "BrandId", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 2)] string brandId, [JsonProperty(PropertyName = "SecondClassificationId", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 3)] string secondClassificationId, [JsonProperty(PropertyName = "Name", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 4)] string name, [JsonProperty(PropertyName = "EName", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 5)] string englishName, [JsonProperty(PropertyName = "Price", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 7)] double? priceForMainUnit, [JsonProperty(PropertyName = "PriceBeforeDiscount", Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 8)] double? priceForMainUnitBeforeDiscount, [JsonProperty(PropertyName = "Balance", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 6)] double balanceForMainUnit, [JsonProperty(PropertyName = "ImageURL", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 14)] Uri[] imageUrls, [JsonProperty(PropertyName = "DfImageURL", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 15)] Uri defaultImageUrl, [JsonProperty(PropertyName = "Detail", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 10)] string? detail, [JsonProperty(PropertyName = "FilterValues", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 13)] Dictionary<CategoryType, string?>? filterValues, [JsonProperty(PropertyName = "IsFavorite", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 11)] bool isFavorite, [JsonProperty(PropertyName = "UnitName", Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 9)] string unitName, [JsonProperty(PropertyName = "Units", Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 12)] UnitDefDtoBare[]? units)
        {
            // A null, empty or whitespace code throws ArgumentNullException. A valid code is kept
            // untrimmed, unlike the optional texts below.
            Code = string.IsNullOrWhiteSpace(code) ? throw new ArgumentNullException(nameof(code)) : code;
            CategoryType = categoryType;
            // Optional texts become null when blank and are trimmed otherwise, so "  ", "" and
            // null all give the same stored value.
            BrandId = string.IsNullOrWhiteSpace(brandId) ? null : brandId.Trim();
            SecondClassificationId = string.IsNullOrWhiteSpace(secondClassificationId) ? null : secondClassificationId.Trim();
            Name = string.IsNullOrWhiteSpace(name) ? null : name.Trim();
            EnglishName = string.IsNullOrWhiteSpace(englishName) ? null : englishName.Trim();
            // Zero, negative, NaN and null prices all fail the > 0 test and are stored as null.
            // For example 0 becomes null, while 12.5 stays 12.5.
            PriceForMainUnit = priceForMainUnit > 0 ? priceForMainUnit : null;
            PriceForMainUnitBeforeDiscount = priceForMainUnitBeforeDiscount > 0 ? priceForMainUnitBeforeDiscount : null;
            // A negative balance is clamped to 0 rather than nulled. NaN also fails >= 0 and
            // becomes 0.
            BalanceForMainUnit = balanceForMainUnit >= 0 ? balanceForMainUnit : 0;
            // Null entries and entries whose OriginalString is blank are dropped. If the input is
            // null or empty, or no usable entries are left, ImageUrls is null, so it is never an
            // empty collection. For example, [null, "a.png"] keeps only the second entry.
            ImageUrls = imageUrls == null || imageUrls.Length == 0 ? null : imageUrls.Where(imageUrl => imageUrl == null ? false : string.IsNullOrWhiteSpace(imageUrl.OriginalString) == false).ToArray() is var validImageUrls && validImageUrls?.Length > 0 ? validImageUrls : null;
            // A URI whose OriginalString is blank counts as absent.
            DefaultImageUrl = defaultImageUrl==null || string.IsNullOrWhiteSpace(defaultImageUrl.OriginalString) ? null : defaultImageUrl;
            Detail = string.IsNullOrWhiteSpace(detail) ? null : detail.Trim();
            // An empty dictionary is stored as null. A non-empty one is kept as the same instance
            // the caller passed, not a copy.
            FilterValues = filterValues == null || filterValues.Count == 0 ? null : filterValues;
            IsFavorite = isFavorite;
            // UnitName and Units are stored exactly as given, with no trimming, filtering or
            // copying.
            UnitName = unitName;
            Units = units;
        }

        /// <summary>
        /// Deep-copy constructor used by Clone. It takes the source values as already normalized
        /// and does not re-run the JSON constructor's checks.
        /// </summary>
        public ItemDefDtoBare(in ItemDefDtoBare itemDef)
        {
            if (itemDef == null) throw new ArgumentNullException(nameof(itemDef));
            Code = itemDef.Code;
            CategoryType = itemDef.CategoryType;
            BrandId = itemDef.BrandId;
            SecondClassificationId = itemDef.SecondClassificationId;
            Name = itemDef.Name;
            EnglishName = itemDef.EnglishName;
            PriceForMainUnit = itemDef.PriceForMainUnit;
            PriceForMainUnitBeforeDiscount = itemDef.PriceForMainUnitBeforeDiscount;
            BalanceForMainUnit = itemDef.BalanceForMainUnit;
            // New Uri instances are built from OriginalString with RelativeOrAbsolute, so relative
            // paths held by the source still parse and the copy shares no Uri objects with it.
            ImageUrls = itemDef.ImageUrls?.Select(iu => new Uri(iu.OriginalString, UriKind.RelativeOrAbsolute)).ToArray();
            DefaultImageUrl = itemDef.DefaultImageUrl?.OriginalString is string url ? new Uri(url, UriKind.RelativeOrAbsolute) : null;
            Detail = itemDef.Detail;
            // Copies the dictionary so that edits to one object's FilterValues do not show in the
            // other. The string values are immutable and shared.
            FilterValues = itemDef.FilterValues?.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            IsFavorite = itemDef.IsFavorite;
            UnitName = itemDef.UnitName;
            // Each unit is cloned through UnitDefDtoBare.Clone, giving the copy its own array of
            // units.
            Units = itemDef.Units?.Select(u => u.Clone())?.ToArray();
        }

        /// <summary>
        /// The property attributes repeat the constructor parameter mappings, so serialization
        /// writes the same keys that deserialization reads.
        /// </summary>
        [JsonProperty("Code", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 0)]
        public string Code { get; }

        [JsonProperty("CategoryType", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 1)]
        public CategoryType CategoryType { get; }

        [JsonProperty("BrandId", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 2)]
        public string? BrandId { get; }

        [JsonProperty("SecondClassificationId", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 3)]
        public string? SecondClassificationId { get; }

        [JsonProperty("Name", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 4)]
        public string? Name { get; }

        [JsonProperty("EName", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 5)]
        public string? EnglishName { get; }

        [JsonProperty("Price", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 7)]
        public double? PriceForMainUnit { get; }

        [JsonProperty("PriceBeforeDiscount", Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 8)]
        public double? PriceForMainUnitBeforeDiscount { get; }

        /// <summary>
        /// Never negative once built through the JSON constructor.
        /// </summary>
        [JsonProperty("Balance", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 6)]
        public double BalanceForMainUnit { get; }

        /// <summary>
        /// Either null or non-empty when built through the JSON constructor.
        /// </summary>
        [JsonProperty("ImageURL", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 14)]
        public IReadOnlyCollection<Uri>? ImageUrls { get; }

        [JsonProperty("DfImageURL", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 15)]
        public Uri? DefaultImageUrl { get; }

        [JsonProperty("Detail", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 10)]
        public string? Detail { get; }

        [JsonProperty("FilterValues", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 13)]
        public Dictionary<CategoryType, string?>? FilterValues { get; }

        /// <summary>
        /// The only property with a setter. The setter is private and is written only by
        /// WithIsFavorite on a fresh clone, so existing instances never change.
        /// </summary>
        [JsonProperty("IsFavorite", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 11)]
        public bool IsFavorite { get; private set; }

        [JsonProperty("UnitName", Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 9)]
        public string? UnitName { get; }

        [JsonProperty("Units", Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 12)]
        public IReadOnlyCollection<UnitDefDtoBare>? Units { get; }
        
        /// <summary>
        /// Joins the entries of GetToStringProperties with commas. Used by the DebuggerDisplay
        /// attribute and by ToObjectInitializerString.
        /// </summary>
        public string ToInitializedObjectPropertiesString()
            => string.Join(", ", GetToStringProperties());
        
        public string ToObjectInitializerString() => "{ " + ToInitializedObjectPropertiesString() + " }";

        /// <summary>
        /// Requires an exact runtime type match before comparing fields. Equals(object) calls
        /// EqualsInner directly without this check.
        /// </summary>
        bool EqualsInnerWithTypeCheck(ItemDefDtoBare other)
        {
            return other.GetType() == this.GetType() && this.EqualsInner(other);
        }

        /// <summary>
        /// Compares field by field and stops at the first mismatch. Texts are compared ordinally,
        /// prices within 0.01 and the balance within 0.001 through
        /// MathUtilities.EqualWithTolerance. Image URLs, filter values and units are compared
        /// without regard to order. SecondClassificationId and UnitName are not compared, so two
        /// items that differ only there are equal.
        /// </summary>
        bool EqualsInner(ItemDefDtoBare other)
            => string.Equals(this.Code, other.Code, StringComparison.Ordinal)
            && this.CategoryType == other.CategoryType
            && string.Equals(this.BrandId, other.BrandId, StringComparison.Ordinal)
            && string.Equals(this.Name, other.Name, StringComparison.Ordinal)
            && string.Equals(this.EnglishName, other.EnglishName, StringComparison.Ordinal)
            && MathUtilities.EqualWithTolerance(this.PriceForMainUnit, other.PriceForMainUnit, 0.01)
            && MathUtilities.EqualWithTolerance(this.PriceForMainUnitBeforeDiscount, other.PriceForMainUnitBeforeDiscount, 0.01)
            && MathUtilities.EqualWithTolerance(this.BalanceForMainUnit, other.BalanceForMainUnit, 0.001)
            && this.ImageUrls.IsOrderIndependentEqualTo(other.ImageUrls, _uriEqualityComparer)
            && _uriEqualityComparer.Equals(this.DefaultImageUrl, other.DefaultImageUrl)
            && string.Equals(this.Detail, other.Detail, StringComparison.Ordinal)
            && this.FilterValues.IsOrderIndependentEqualTo(other.FilterValues, _filterValuesEqualityComparer)
            && this.IsFavorite == other.IsFavorite
            && this.Units.IsOrderIndependentEqualTo(other.Units);

        /// <summary>
        /// Returns a changed copy; the receiver keeps its old IsFavorite value.
        /// </summary>
        public ItemDefDtoBare WithIsFavorite(bool isFavorite)
        {
            var result = (ItemDefDtoBare)this.Clone();
            result.IsFavorite = isFavorite;
            return result;
        }

        /// <summary>
        /// Produces one "Name = value" entry per property in C# initializer style. Strings are
        /// quoted, null is written as the word null, and numbers use the invariant culture. URIs
        /// become new System.Uri("...") expressions, enums are written by name, and units use their
        /// own ToObjectInitializerString. Text is inserted as is, FilterValues values are written
        /// unquoted, and UnitName is not listed.
        /// </summary>
        public string[] GetToStringProperties()
            =>
            [
                     "Code = \"" + this.Code + "\"",
                     "CategoryType = " + this.CategoryType.AsString(EnumFormat.Name),
                     "BrandId = " + (this.BrandId == null ? "null" : "\"" + this.BrandId + "\""),
                     "SecondClassificationId = " + (this.SecondClassificationId == null ? "null" : "\"" + this.SecondClassificationId + "\""),
                     "Name = " + (this.Name == null ? "null" : "\"" + this.Name + "\""),
                     "EnglishName = " + (this.EnglishName == null ? "null" : "\"" + this.EnglishName + "\""),
                     "PriceForMainUnit = " + (this.PriceForMainUnit?.ToString(CultureInfo.InvariantCulture) ?? "null"),
                     "PriceForMainUnitBeforeDiscount = " + (this.PriceForMainUnitBeforeDiscount?.ToString(CultureInfo.InvariantCulture) ?? "null"),
                     "BalanceForMainUnit = " + (this.BalanceForMainUnit.ToString(CultureInfo.InvariantCulture)),
                     "ImageUrls = " + (this.ImageUrls == null ? "null" : "new []{ " + string.Join(", ", this.ImageUrls.Select(x => "new " + typeof(Uri).FullName + "(\"" + x.OriginalString + "\")")) + " }"),
                     "DefaultImageUrl = " + (this.DefaultImageUrl == null ? "null" : "new " + typeof(Uri).FullName + "(\"" + this.DefaultImageUrl.OriginalString + "\")"),
                     "Detail = " + (this.Detail == null ? "null" : "\"" + this.Detail + "\""),
                     "FilterValues = " + (this.FilterValues == null ? "null" : "{ " + string.Join(", ", this.FilterValues.Select(kvp => "{ " + kvp.Key.AsString(EnumFormat.Name) + ", " + kvp.Value + " }")) + " }"),
                     "IsFavorite = " + (this.IsFavorite.ToString(CultureInfo.InvariantCulture)),
                     "Units = " + (this.Units == null ? "null" : "{ " + string.Join(", ", this.Units.Select(u => u.ToObjectInitializerString())) + " }")
            ];

        /// <summary>
        /// Gives text such as new
        /// global::PrinoTec.Shared.Models.Inventory.OnlineStore.ItemDefDtoBare { Code = "A1",
        /// CategoryType = ..., ... }.
        /// </summary>
        public override string ToString()
            => "new global::" + typeof(ItemDefDtoBare).FullName + " " + this.ToObjectInitializerString();

        /// <summary>
        /// Reference equality returns true at once. A null argument or any other type gives false.
        /// </summary>
        public override bool Equals(object? other) => ReferenceEquals(this, other) ? true : (other is ItemDefDtoBare _other ? this.EqualsInner(_other) : false);

        /// <summary>
        /// Hashes the fields that EqualsInner compares, using the same ordinal string hashing and
        /// order-independent collection hashing, so equal objects hash alike. The prices contribute
        /// only whether they have a value, and the balance is left out. Values treated as equal
        /// within the tolerance could otherwise produce different hashes.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(StringComparer.Ordinal.GetHashCode(this.Code));
            hashCode.Add(this.CategoryType);
            hashCode.Add(this.BrandId is var brandId && brandId is not null ? StringComparer.Ordinal.GetHashCode(brandId) : 0);
            hashCode.Add(this.Name is var name && name is not null ? StringComparer.Ordinal.GetHashCode(name) : 0);
            hashCode.Add(this.EnglishName is var englishName && englishName is not null ? StringComparer.Ordinal.GetHashCode(englishName) : 0);
            hashCode.Add(this.PriceForMainUnit.HasValue);
            hashCode.Add(this.PriceForMainUnitBeforeDiscount.HasValue);
            hashCode.Add(this.ImageUrls.GetOrderIndependentHashCode(_uriEqualityComparer));
            // Uses Uri.GetHashCode directly, the same hash that _uriEqualityComparer gives a
            // non-null URI.
            hashCode.Add(this.DefaultImageUrl is var defaultImageUrl && defaultImageUrl is not null ? defaultImageUrl.GetHashCode() : 0);
            hashCode.Add(this.Detail is var detail && detail is not null ? StringComparer.Ordinal.GetHashCode(detail) : 0);
            hashCode.Add(this.FilterValues.GetOrderIndependentHashCode(_filterValuesEqualityComparer));
            hashCode.Add(this.IsFavorite);
            hashCode.Add(this.Units.GetOrderIndependentHashCode());
            return hashCode.ToHashCode();
        }

        /// <summary>
        /// object.Equals settles the null cases first: both null gives true and one null gives
        /// false. Otherwise it calls the Equals(object) override.
        /// </summary>
        public static Boolean operator ==(ItemDefDtoBare left, ItemDefDtoBare right) => object.Equals(left, right);

        public static Boolean operator !=(ItemDefDtoBare left, ItemDefDtoBare right) => !object.Equals(left, right);

        /// <summary>
        /// Delegates to the copy constructor, so the clone shares no collections or Uri objects
        /// with this instance.
        /// </summary>
        public ItemDefDtoBare Clone() => new(this);

        object ICloneable.Clone() => this.Clone();

        /// <summary>
        /// The null test goes through operator !=, which calls object.Equals(other, null) and
        /// returns before reaching this method again.
        /// </summary>
        public bool Equals(ItemDefDtoBare? other)
            => other != null
            && (ReferenceEquals(this, other) || EqualsInnerWithTypeCheck(other));

        /// <summary>
        /// A key selector that returns Code, and below it an equality delegate that wraps operator
        /// ==. Together they serve callers that match items by key and then compare them.
        /// </summary>
        public readonly static Func<ItemDefDtoBare, string> KeyGetter = (ItemDefDtoBare itemDef) => itemDef.Code;
        public readonly static Func<ItemDefDtoBare, ItemDefDtoBare, bool> EqualityComparer = (left, right) => left == right;

        /// <summary>
        /// Two pairs match when their keys are equal and their values are ordinally equal, and two
        /// null values count as equal. The hash combines the key with an ordinal hash of the value,
        /// or 0 for null.
        /// </summary>
        private readonly static GenericEqualityComparer<KeyValuePair<CategoryType, string?>> _filterValuesEqualityComparer = new GenericEqualityComparer<KeyValuePair<CategoryType, string?>>(
            (f, s) => f.Key == s.Key && string.Equals(f.Value, s.Value, StringComparison.Ordinal),
            kvp => HashCode.Combine(kvp.Key.GetHashCode(), kvp.Value is null ? 0 : StringComparer.Ordinal.GetHashCode(kvp.Value))
        );

        /// <summary>
        /// Two nulls match, a null never matches a non-null URI, and two non-null URIs match when
        /// Uri's == operator says so.
        /// </summary>
        private readonly static GenericEqualityComparer<Uri?> _uriEqualityComparer = new GenericEqualityComparer<Uri?>(
            (f, s) => f == null && s == null ? true : f != null ? f != null && f == s : false,
            x => x == null ? 0 : x.GetHashCode()
        );

        /// <summary>
        /// Builds a one-line comparison message. For example, ("Code", false, "A1", "B2") gives
        /// this.Code=A1 != other.Code=B2.
        /// </summary>
        internal static string FormatPropertyComparison<T>(string propertyName, bool isEqual, T thisValue, T otherValue)
            => string.Format("this.{0}={1} {2} {3}.{4}={5}", propertyName, thisValue, GetEqualityOperatorText(isEqual), "other", propertyName, otherValue);

        /// <summary>
        /// Maps the equality result to the operator text used in that message.
        /// </summary>
        internal static string GetEqualityOperatorText(bool isEqual) => isEqual ? "==" : "!=";
    }

}
