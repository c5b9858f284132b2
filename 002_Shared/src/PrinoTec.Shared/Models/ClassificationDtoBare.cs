/*
 * Holds the same classification data as an immutable plain object that Newtonsoft.Json builds
 * through its annotated constructor, with no reactive behaviour. The constructor rejects blank
 * names, turns a blank English name into null and stores image URLs as an array without nulls.
 * Equality, hashing and ToString use Id, Name, EnglishName and the image URLs, with the URLs
 * compared without regard to order. Clone runs the copy constructor, which rebuilds each Uri into
 * a new array.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Core.Extensions;
using Core.Utilities.Comparers;
using DynamicData.Binding;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace PrinoTec.Shared.Models
{
#pragma warning disable SA1600 // Elements should be documented
#pragma warning disable SA1402 // FileMayOnlyContainASingleClass

    [SuppressMessage("Usage", "CA2252:This API requires opting into preview features", Justification = "We like it that much, that we accept the risk")]
    [SuppressMessage("Major Code Smell", "S1699:Constructors should only call non-overridable methods", Justification = "UI code, where the risk is negligible")]
    [SuppressMessage("Minor Code Smell", "S4487:Unread \"private\" fields should be removed", Justification = "THIS ONE IS COMPLETE BOLLOCKS, DON'T KNOW HOW THAT TWAT WAS EVEN CREATED; THIS PIECE OF ROTTEN CRAP ISN'T EVEN PROPERLY SUPPORTING `in` PARAMETERS, BUT HEY, STILL THIS PIECE OF CRAP'S THE TOP DOGGO.")]
    [SuppressMessage("Major Code Smell", "S3459:Unassigned members should be removed", Justification = "User of this class is doing the job")]
    [SuppressMessage("Usage", "CA1861:Avoid constant arrays as arguments", Justification = "Way to many constants throughout this class, where a readonly field would mess up serialization.")]
    [SuppressMessage("Major Code Smell", "S2626:\"Math.Min\" should be used instead of a ternary operator", Justification = "Not what we are looking for here.")]
    [DebuggerDisplay("{ToInitializedObjectPropertiesString(),nq}")]
    public sealed partial class ClassificationDtoBare : IEquatable<ClassificationDtoBare>, ICloneable
    {
        /// <summary>
        /// Get-only, set once by a constructor; JSON key "ID" is required.
        /// </summary>
        [JsonProperty("ID", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 0)]
        public string Id { get; }

        /// <summary>
        /// Never blank after construction, because the constructor throws on a blank name.
        /// </summary>
        [JsonProperty("Name", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 1)]
        public string Name { get; }

        // ReSharper disable once InconsistentNaming
        [JsonProperty("EName", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 2)]
        public string? EnglishName { get; }

        /// <summary>
        /// Either null or an array without null entries when built from JSON.
        /// </summary>
        [JsonProperty("ImageURL", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 3)]
        public IReadOnlyCollection<Uri>? ImageUrls { get; }

        /// <summary>
        /// Newtonsoft.Json calls this constructor and binds parameters by their JsonProperty names.
        /// </summary>
        [JsonConstructor]
        // ReSharper disable once SuggestBaseTypeForParameter
        [SuppressMessage("Usage", "CA1062:Validate arguments of public methods", Justification = "The ArgumentNullExceptions being thrown are explicit.")]
        public ClassificationDtoBare(
            [JetBrains.Annotations.NotNull] [JsonProperty("ID", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 0)] string id,
            [JetBrains.Annotations.NotNull] [JsonProperty("Name", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 1)] string name,
            // This parameter shouldn't be nullable, however the API is messed up with this.
            [JsonProperty("EName", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 2)] string? englishName,
            [JsonProperty("ImageURL", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 3)] Uri[]? imageUrls)
        {
            // Null, empty and whitespace-only ids all throw ArgumentNullException.
            Id = !string.IsNullOrWhiteSpace(id) ? id : throw new ArgumentNullException(nameof(id));
            Name = !string.IsNullOrWhiteSpace(name) ? name : throw new ArgumentNullException(nameof(name));
            // A blank English name is normalised to null.
            EnglishName = !string.IsNullOrWhiteSpace(englishName) ? englishName : null;
            // Null entries are removed, and an array that ends up empty is stored as null: [a,
            // null] gives [a], while [null] or [] gives null.
            ImageUrls = imageUrls is { Length: > 0 } ? imageUrls.Where(imageUrl => imageUrl is not null).ToArray() is { Length: > 0 } asArray ? asArray : null : null;
        }

        /// <summary>
        /// Copies values into a new instance; strings are immutable and are shared, while each URL
        /// is rebuilt from its OriginalString into a new array.
        /// </summary>
        public ClassificationDtoBare(in ClassificationDtoBare classification)
        {
            if (classification is null)
                throw new ArgumentNullException(nameof(classification));

            Id = classification.Id;
            Name = classification.Name;
            EnglishName = classification.EnglishName;
            // A null source collection stays null.
            ImageUrls = classification.ImageUrls?.Select(x => new Uri(x.OriginalString, UriKind.RelativeOrAbsolute)).ToArray();
        }

        /// <summary>
        /// Used both by ToObjectInitializerString and as the debugger display text.
        /// </summary>
        public string ToInitializedObjectPropertiesString() => string.Join(", ", GetToStringProperties());

        public string ToObjectInitializerString()
        {
            return "{ " + ToInitializedObjectPropertiesString() + " }";
        }

        /// <summary>
        /// Emits one C# initializer fragment per property, with null values written as the literal
        /// null.
        /// </summary>
        private string[] GetToStringProperties() => new[]
        {
            $"Id = \"{Id.ToString(CultureInfo.InvariantCulture)}\"",
            $"Name = \"{Name.ToString(CultureInfo.InvariantCulture)}\"",
            $"EnglishName = {(EnglishName is not null ? $"\"{EnglishName.ToString(CultureInfo.InvariantCulture)}\"" : "null")}",
            $"ImageUrls = {(ImageUrls is not null ? $"new {typeof(ObservableCollectionExtended<Uri>).FullName}{{ {string.Join(", ", ImageUrls.Select(x => $"new {typeof(Uri).FullName}(\"{x.OriginalString}\")"))} }}" : "null")}",
        };

        /// <summary>
        /// Ordinal string comparison makes case significant; URL order is ignored.
        /// </summary>
        bool EqualsInner(ClassificationDtoBare other) =>
            string.Equals(Id, other.Id, StringComparison.Ordinal) &&
            string.Equals(Name, other.Name, StringComparison.Ordinal) &&
            string.Equals(EnglishName, other.EnglishName, StringComparison.Ordinal) &&
            ImageUrls.IsOrderIndependentEqualTo(other.ImageUrls, _uriEqualityComparer);

        /// <summary>
        /// Produces a C#-like object initializer expression prefixed with "new global::" and the
        /// full type name.
        /// </summary>
        public override string ToString() => "new global::" + typeof(ClassificationDtoBare).FullName + " " + this.ToObjectInitializerString();

        /// <summary>
        /// Works through EqualsInner after the reference and type checks.
        /// </summary>
        public override bool Equals(object? other) => ReferenceEquals(this, other) || (other is ClassificationDtoBare otherAsInstanceType && EqualsInner(otherAsInstanceType));

        /// <summary>
        /// Mirrors EqualsInner with the same comparers, so equal instances hash alike; a null
        /// EnglishName adds 0.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(StringComparer.Ordinal.GetHashCode(Id));
            hashCode.Add(StringComparer.Ordinal.GetHashCode(Name));
            hashCode.Add(EnglishName is not null ? StringComparer.Ordinal.GetHashCode(EnglishName) : 0);
            hashCode.Add(ImageUrls.GetOrderIndependentHashCode(_uriEqualityComparer));
            return hashCode.ToHashCode();
        }

        /// <summary>
        /// Selects Id as the key for callers that key instances by identity.
        /// </summary>
        public static readonly Func<ClassificationDtoBare, string> KeyGetter = x => x.Id;

        /// <summary>
        /// Delegate form of operator == for callers that need a comparison function.
        /// </summary>
        public static readonly Func<ClassificationDtoBare, ClassificationDtoBare, bool> EqualityComparer = (left, right) => left == right;

        /// <summary>
        /// Uses Uri's == operator for equality and hashes a null URL to 0.
        /// </summary>
        private static readonly GenericEqualityComparer<Uri?> _uriEqualityComparer = new GenericEqualityComparer<Uri?>(
            (f, s) => f == s,
            x => x?.GetHashCode() ?? 0);

        /// <summary>
        /// The static object.Equals handles the null cases, then calls left.Equals.
        /// </summary>
        [SuppressMessage("Naming", "CA1708:Identifiers should differ by more than case", Justification = "Auto Generated.")]
        [SuppressMessage("ReSharper", "SuggestBaseTypeForParameter", Justification = "Auto Generated.")]
        public static bool operator ==(ClassificationDtoBare left, ClassificationDtoBare right) => Equals(left, right);

        /// <summary>
        /// Negation of operator ==.
        /// </summary>
        [SuppressMessage("Naming", "CA1708:Identifiers should differ by more than case", Justification = "Auto Generated.")]
        [SuppressMessage("ReSharper", "SuggestBaseTypeForParameter", Justification = "Auto Generated.")]
        public static bool operator !=(ClassificationDtoBare left, ClassificationDtoBare right) => !Equals(left, right);

        /// <summary>
        /// Returns a new instance through the copy constructor, so the copy shares no URL array
        /// with its source.
        /// </summary>
        [SuppressMessage("Major Code Smell", "S3256:\"string.Format\" should not be called with no replaceable parameters", Justification = "Intended.")]
        public ClassificationDtoBare Clone() => new(this);

        object ICloneable.Clone() => Clone();

        /// <summary>
        /// Returns false for null and short-circuits on the same reference before comparing fields.
        /// </summary>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Auto Generated.")]
        public bool Equals(ClassificationDtoBare? other) => other is not null && (ReferenceEquals(this, other) || EqualsInner(other));
    }
}
