/*
 * Holds a classification entry as a ReactiveUI view model that Newtonsoft.Json builds through its
 * annotated constructor. That constructor rejects blank names, turns a blank English name into
 * null and drops null image URLs. Both constructors end by calling SetUpCalculatedProperties,
 * which derives DefaultImageUrl from whichever ImageUrls collection is currently assigned and from
 * that collection's contents. Equality, hashing and ToString all work from the same four values:
 * Id, Name, EnglishName and the image URLs, which are compared without regard to order. Clone goes
 * through the copy constructor, which builds new Uri objects and a new collection, so the copy
 * shares no collection with its source.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Core.Extensions;
using Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;
using Core.Utilities.Comparers;
using DynamicData;
using DynamicData.Binding;
using JetBrains.Annotations;
using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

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
    public sealed partial class Classification : BaseReactiveViewModel, IEquatable<Classification>, ICloneable
    {
        /// <summary>
        /// Passed to ToProperty as deferSubscription, so the DefaultImageUrl pipeline is only
        /// subscribed the first time its value is read.
        /// </summary>
        private const bool DeferReactiveSubs = true;
        /// <summary>
        /// Backs DefaultImageUrl; it is created by SetUpCalculatedProperties in both constructors
        /// and disposed through the view model's Disposal.
        /// </summary>
        private ObservableAsPropertyHelper<Uri?>? _defaultImageUrlOaph;

        /// <summary>
        /// Get-only, so Id can change only through a constructor; JSON key "ID" is required.
        /// </summary>
        [JsonProperty("ID", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 0)]
        public string Id { get; }

        /// <summary>
        /// Derived from ImageUrls, so it is left out of serialization.
        /// </summary>
        [JsonIgnore]
        public Uri? DefaultImageUrl => _defaultImageUrlOaph.Value;

        /// <summary>
        /// Reactive raises change notifications on every set, which lets bindings follow renames.
        /// </summary>
        [Reactive]
        [JsonProperty("Name", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 1)]
        public string Name { get; set; }

        // ReSharper disable once InconsistentNaming
        [Reactive]
        [JsonProperty("EName", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 2)]
        public string? EnglishName { get; set; }

        /// <summary>
        /// Reassigning this property restarts the DefaultImageUrl pipeline; adding or removing
        /// items in the assigned collection also updates it.
        /// </summary>
        [Reactive]
        [JsonProperty("ImageURL", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 3)]
        public ObservableCollectionExtended<Uri>? ImageUrls { get; set; }

        /// <summary>
        /// Newtonsoft.Json calls this constructor and matches each parameter by its JsonProperty
        /// name.
        /// </summary>
        [JsonConstructor]
        // ReSharper disable once SuggestBaseTypeForParameter
        [SuppressMessage("Usage", "CA1062:Validate arguments of public methods", Justification = "The ArgumentNullExceptions being thrown are explicit.")]
        public Classification(
            [JetBrains.Annotations.NotNull] [JsonProperty("ID", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 0)] string id,
            [JetBrains.Annotations.NotNull] [JsonProperty("Name", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 1)] string name,
            // This parameter shouldn't be nullable, however the API is messed up with this.
            [JsonProperty("EName", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 2)] string? englishName,
            [JsonProperty("ImageURL", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 3)] Uri[]? imageUrls)
        {
            // Whitespace-only input such as "  " throws ArgumentNullException just like null.
            Id = !string.IsNullOrWhiteSpace(id) ? id : throw new ArgumentNullException(nameof(id));
            Name = !string.IsNullOrWhiteSpace(name) ? name : throw new ArgumentNullException(nameof(name));
            // A blank English name is stored as null, so later code only has to test for null.
            EnglishName = !string.IsNullOrWhiteSpace(englishName) ? englishName : null;
            // Null entries are filtered out, and an empty result becomes null: [a, null, b] gives
            // a collection of a and b, while [null] or an empty array gives null.
            ImageUrls = (imageUrls is { Length: > 0 } ? imageUrls.Where(imageUrl => imageUrl is not null).ToArray() : null) is { Length: > 0 } imageUris ? new ObservableCollectionExtended<Uri>(imageUris) : null;
            // Must come after ImageUrls is set so the pipeline starts from the current collection.
            SetUpCalculatedProperties();
        }

        [MemberNotNull(nameof(_defaultImageUrlOaph))]
        private void SetUpCalculatedProperties()
        {
            // Each ImageUrls value becomes a stream of snapshots, starting with an empty one.
            // Switch drops the previous collection's stream whenever the property is reassigned,
            // and the first URL becomes DefaultImageUrl, which is null for a null or empty
            // collection.
            _defaultImageUrlOaph = this
                .WhenAnyValue(vm => vm.ImageUrls)
                .Select(imageUrls => imageUrls is null
                    ? Observable.Return((IReadOnlyCollection<Uri>?)null)
                    : imageUrls
                        .ToObservableChangeSet()
                        .ToCollection()
                        .StartWithEmpty())
                .Switch()
                .Select(imageUrls => imageUrls?.FirstOrDefault())
                .ToProperty(this, nameof(DefaultImageUrl), scheduler: RxApp.MainThreadScheduler, deferSubscription: DeferReactiveSubs, initialValue: null)
                .DisposeWith(Disposal);
        }

        /// <summary>
        /// Copies the values into a new instance; each URL is rebuilt from its OriginalString so
        /// the copy owns separate Uri objects and its own collection.
        /// </summary>
        public Classification(in Classification classification)
        {
            if (classification is null)
                throw new ArgumentNullException(nameof(classification));

            Id = classification.Id;
            Name = classification.Name;
            EnglishName = classification.EnglishName;
            ImageUrls = classification.ImageUrls is not null
                ? new ObservableCollectionExtended<Uri>(classification.ImageUrls.Select(x => new Uri(x.OriginalString, UriKind.RelativeOrAbsolute)))
                : null;
            // Gives the copy its own DefaultImageUrl pipeline rather than sharing the source's
            // helper.
            SetUpCalculatedProperties();
        }

        /// <summary>
        /// Joins the property fragments with ", " and is also used as the debugger display text.
        /// </summary>
        public string ToInitializedObjectPropertiesString() => string.Join(", ", GetToStringProperties());

        public string ToObjectInitializerString()
        {
            return "{ " + ToInitializedObjectPropertiesString() + " }";
        }

        /// <summary>
        /// Renders each property as a C# initializer fragment, for example Id = "7" or EnglishName
        /// = null.
        /// </summary>
        private string[] GetToStringProperties() => new[]
        {
            $"Id = \"{Id.ToString(CultureInfo.InvariantCulture)}\"",
            $"Name = \"{Name.ToString(CultureInfo.InvariantCulture)}\"",
            $"EnglishName = {(EnglishName is not null ? $"\"{EnglishName.ToString(CultureInfo.InvariantCulture)}\"" : "null")}",
            $"ImageUrls = {(ImageUrls is not null ? $"new {typeof(ObservableCollectionExtended<Uri>).FullName}{{ {string.Join(", ", ImageUrls.Select(x => $"new {typeof(Uri).FullName}(\"{x.OriginalString}\")"))} }}" : "null")}",
        };

        /// <summary>
        /// Strings are compared ordinally, so "Wood" and "wood" differ; the URL collections are
        /// compared without regard to order using _uriEqualityComparer.
        /// </summary>
        bool EqualsInner(Classification other) =>
            string.Equals(Id, other.Id, StringComparison.Ordinal) &&
            string.Equals(Name, other.Name, StringComparison.Ordinal) &&
            string.Equals(EnglishName, other.EnglishName, StringComparison.Ordinal) &&
            ImageUrls.IsOrderIndependentEqualTo(other.ImageUrls, _uriEqualityComparer);

        /// <summary>
        /// Yields a C#-like expression such as new global::PrinoTec.Shared.Models.Classification {
        /// Id = "7", Name = "A", EnglishName = null, ImageUrls = null }.
        /// </summary>
        public override string ToString() => "new global::" + typeof(Classification).FullName + " " + this.ToObjectInitializerString();

        public override bool Equals(object? other) => ReferenceEquals(this, other) || (other is Classification otherAsInstanceType && EqualsInner(otherAsInstanceType));

        /// <summary>
        /// Combines the same four values as EqualsInner with matching comparers, so equal instances
        /// hash alike; a null EnglishName contributes 0. Because Name, EnglishName and ImageUrls
        /// are settable, the hash follows their current values.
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
        public static readonly Func<Classification, string> KeyGetter = x => x.Id;

        /// <summary>
        /// Wraps operator == as a delegate for callers that need a comparison function.
        /// </summary>
        public static readonly Func<Classification, Classification, bool> EqualityComparer = (left, right) => left == right;

        /// <summary>
        /// Compares URLs with Uri's own == operator and hashes a null URL as 0.
        /// </summary>
        private static readonly GenericEqualityComparer<Uri?> _uriEqualityComparer = new GenericEqualityComparer<Uri?>(
            (f, s) => f == s,
            x => x?.GetHashCode() ?? 0);

        /// <summary>
        /// The static object.Equals returns true for the same reference or two nulls, false when
        /// only one side is null, and otherwise calls left.Equals.
        /// </summary>
        public static bool operator ==(Classification left, Classification right) => Equals(left, right);

        public static bool operator !=(Classification left, Classification right) => !Equals(left, right);

        public Classification Clone() => new(this);

        object ICloneable.Clone() => Clone();

        /// <summary>
        /// A null argument gives false; a same-reference check skips the field comparison.
        /// </summary>
        public bool Equals(Classification? other) => other is not null && (ReferenceEquals(this, other) || EqualsInner(other));
    }
}
