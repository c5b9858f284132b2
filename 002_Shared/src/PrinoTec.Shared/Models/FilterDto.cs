using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using EnumsNET;
using JetBrains.Annotations;
using ReactiveUI.Fody.Helpers;

namespace PrinoTec.Shared.Models
{
    /// <summary>
    /// A filter object with the same properties as <see cref="FilterDtoBare"/> but with the mayor difference of beeing a reactive view model capable of raising events when updating a property
    /// 
    /// NOTE: This object should be used only on mobile the device side.<br/>
    /// The server side should always use the minimal object <see cref="FilterDtoBare"/> to minimise the load when serializing and deserializing objects.
    /// </summary>
    [DebuggerDisplay("{" + nameof(ToInitializedObjectPropertiesString) + "(),nq}")]
    public sealed partial class FilterDto : Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive.BaseReactiveViewModel, IEquatable<FilterDto>, ICloneable
    {
        /// <summary>
        /// Construct a deep-copy of the <paramref name="filter"/>
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="filter"/> is <see langword="null" /></exception>
        public FilterDto(in FilterDto filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }
            CategoryType = filter.CategoryType;
            Value = filter.Value;
            Name = filter.Name;
            ImageUrl = filter.ImageUrl;
        }

        /// <summary>
        /// Construct a new instance.
        /// </summary>
        /// <param name="categoryType"><inheritdoc cref="FilterDtoBare.CategoryType" path="//summary"/></param>
        /// <param name="value"><inheritdoc cref="FilterDtoBare.Value" path="//summary"/></param>
        /// <param name="name"><inheritdoc cref="FilterDtoBare.Name" path="//summary"/></param>
        /// <param name="imageUrl"><inheritdoc cref="FilterDtoBare.ImageUrl" path="//summary"/></param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="categoryType" /> is out of range</exception>
        /// <exception cref="ArgumentNullException"><paramref name="value" /> or <paramref name="name" /> are null or white spaces only</exception>
        [JsonConstructor]
        public FilterDto([JsonProperty("CategoryType", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 0)] Enums.CategoryType categoryType,
        [JsonProperty("Value", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 1)] string value,
        [JsonProperty("Name", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 2)] string name,
        [JsonProperty("ImgURL", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore, Order = 3)] string imageUrl)
        {
            if (!EnumsNET.Enums.IsDefined(categoryType))
            {
                throw new ArgumentOutOfRangeException(nameof(categoryType));
            }
            CategoryType = categoryType;

            Value = string.IsNullOrWhiteSpace(value) ? throw new ArgumentNullException(nameof(value)) : value.Trim();

            Name = string.IsNullOrWhiteSpace(name) ? throw new ArgumentNullException(nameof(name)) : name.Trim();

            ImageUrl = string.IsNullOrWhiteSpace(imageUrl) ? null : imageUrl.Trim();
        }

        /// <summary>
        /// <inheritdoc cref="FilterDtoBare.CategoryType" path="//summary"/>
        /// </summary>
        [JsonProperty("CategoryType", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 0)]
        public Enums.CategoryType CategoryType { get; }

        /// <summary>
        /// <inheritdoc cref="FilterDtoBare.Value" path="//summary"/>
        /// </summary>
        [JsonProperty("Value", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 1)]
        public string Value { get; }

        /// <summary>
        /// <inheritdoc cref="FilterDtoBare.Name" path="//summary"/>
        /// </summary>
        [JsonProperty("Name", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 2)]
        [Reactive]
        public string Name { get; set; }

        /// <summary>
        /// <inheritdoc cref="FilterDtoBare.ImageUrl" path="//summary"/>
        /// </summary>
        [JsonProperty("ImgURL", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore, Order = 3)]
        [Reactive]
        public string ImageUrl { get; set; }

        /// <summary>
        /// Whether this filter is selected
        /// </summary>
        /// <remarks>This property is ignored by the serializer</remarks>
        [JsonIgnore]
        [Reactive]
        public bool IsSelected { get; set; }


        /// <summary>
        /// An equality comparer that can be used when comparing 2 filters
        /// </summary>
        public static readonly Func<FilterDto, FilterDto, bool> EqualityComparer = delegate (FilterDto left, FilterDto right) { return left == right; };

        /// <summary>
        /// The key generator
        /// </summary>
        public static readonly Func<FilterDto, string> KeyGetter = static (FilterDto filter) => string.Format(CultureInfo.InvariantCulture, "{0}:{1}", filter.CategoryType.AsString(EnumFormat.UnderlyingValue) ?? string.Empty, filter.Value);

        /// <summary>
        /// <inheritdoc cref="GetToStringProperties" path="//summary"/>
        /// </summary>
        public string[] GetToStringProperties() => new string[]
        {
            nameof(CategoryType) + " = " + this.CategoryType.AsString(),
            nameof(Value) + " = \"" + this.Value.ToString(CultureInfo.InvariantCulture) + "\"",
            nameof(Name) + " = \"" + this.Name.ToString(CultureInfo.InvariantCulture) + "\"",
            nameof(ImageUrl) + " = " + (this.ImageUrl != null ? "\"" + this.ImageUrl.ToString(CultureInfo.InvariantCulture) + "\"" : "null")
        };

        /// <summary>
        /// Produces a string with the properties of this object that have been initialized. If nothing has been initialized, the returned string is empty.
        /// </summary>
        public string ToInitializedObjectPropertiesString() => string.Join(", ", this.GetToStringProperties());

        /// <summary>
        /// Produces an object-initializer-style string (new MyType { A = x, B = ... })
        /// </summary>
        public string ToObjectInitializerString() => "{ " + this.ToInitializedObjectPropertiesString() + " }";

        /// <summary>
        /// The comparer of this object versus another object
        /// </summary>
        private bool EqualsInner(FilterDto other)
        {
            return this.CategoryType == other.CategoryType &&
                    string.Equals(this.Value, other.Value, StringComparison.Ordinal) &&
                    string.Equals(this.Name, other.Name, StringComparison.Ordinal) &&
                    string.Equals(this.ImageUrl, other.ImageUrl, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns a string that represents an object-initializer statement (new MyType { A = x, B = ... })
        /// </summary>
        public override string ToString() => $"new global::{typeof(FilterDto).FullName} " + ToObjectInitializerString();

        /// <summary>
        /// Verifies if another instance of type <see cref="FilterDto"/> is duplicating this instance
        /// </summary>
        /// <param name="other">The instance to compare against</param>
        /// <see cref="object.Equals(object)"/>"/>
        public override bool Equals(object other) => ReferenceEquals(this, other) || (other is FilterDto otherStruct && EqualsInner(otherStruct));

        /// <summary>
        /// Evaluates the hash code of this instance
        /// </summary>
        /// <see cref="object.GetHashCode"/>
        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(this.CategoryType);
            hashCode.Add(StringComparer.Ordinal.GetHashCode(this.Value));
            hashCode.Add(this.Name == null ? 0 : StringComparer.Ordinal.GetHashCode(this.Name));
            hashCode.Add(this.ImageUrl == null ? 0 : StringComparer.Ordinal.GetHashCode(this.ImageUrl));
            return hashCode.ToHashCode();
        }

        public static bool operator ==(FilterDto left, FilterDto right) => Equals(left, right);
        public static bool operator !=(FilterDto left, FilterDto right) => !(left == right);

        /// <inheritdoc cref="Clone"/>
        public FilterDto Clone() => new(this);

        object ICloneable.Clone() => Clone();


        /// <summary>
        /// <inheritdoc cref="IEquatable{T}.Equals(T?)" path="//summary"/>
        /// </summary>
        public bool Equals(FilterDto other)
        {
            return other is not null && (ReferenceEquals(this, other) || EqualsInner(other));
        }




    }
}
