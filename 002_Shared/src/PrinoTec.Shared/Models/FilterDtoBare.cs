using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using EnumsNET;
using Newtonsoft.Json;

namespace PrinoTec.Shared.Models
{
    /// <summary>
    /// A filter object that carries <inheritdoc cref="CategoryType" path="//summary"/> with its given <inheritdoc cref="Value" path="//summary"/>
    /// </summary>
    [DebuggerDisplay("{" + nameof(ToInitializedObjectPropertiesString) + "(),nq}")]
    public sealed partial class FilterDtoBare : IEquatable<FilterDtoBare>, ICloneable
    {
        /// <summary>
        /// Construct a deep-copy of the <paramref name="filter"/>
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="filter"/> is <see langword="null" /></exception>
        public FilterDtoBare(in FilterDtoBare filter)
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
        /// <param name="categoryType"><inheritdoc cref="CategoryType" path="//summary"/></param>
        /// <param name="value"><inheritdoc cref="Value" path="//summary"/></param>
        /// <param name="name"><inheritdoc cref="Name" path="//summary"/></param>
        /// <param name="imageUrl"><inheritdoc cref="ImageUrl" path="//summary"/></param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="categoryType" /> is out of range</exception>
        /// <exception cref="ArgumentNullException"><paramref name="value" /> or <paramref name="name" /> are null or white spaces only</exception>
        [JsonConstructor]
        public FilterDtoBare([JsonProperty("CategoryType", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 0)] Enums.CategoryType categoryType,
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
        /// A governing factor that regulates <inheritdoc cref="Value" path="//summary"/> for any searching, sorting and filtering operations.<br/>
        /// This property is required.
        /// </summary>
        [JsonProperty("CategoryType", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 0)]
        public Enums.CategoryType CategoryType { get; }

        /// <summary>
        /// <para>
        /// The value that relates to <inheritdoc cref="CategoryType" path="//summary"/>.<br/>
        /// For ex: If <inheritdoc cref="CategoryType"/> is <see cref="Enums.CategoryType.Brands"/> then this property would hold the brand name.
        /// </para>
        /// <para>
        /// This property is required.
        /// </para>
        /// </summary>
        [JsonProperty("Value", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 1)]
        public string Value { get; }

        /// <summary>
        /// The name of the filter.<br/>
        /// This property is required.
        /// </summary>
        [JsonProperty("Name", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 2)]
        public string Name { get; set; }

        /// <summary>
        /// The image URL
        /// </summary>
        /// <remarks>
        /// This property is optional.
        /// </remarks>
        [JsonProperty("ImgURL", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore, Order = 3)]
        public string ImageUrl { get; set; }

        /// <summary>
        /// An equality comparer that can be used when comparing 2 filters
        /// </summary>
        public static readonly Func<FilterDtoBare, FilterDtoBare, bool> EqualityComparer = delegate (FilterDtoBare left, FilterDtoBare right) { return left == right; };

        /// <summary>
        /// The key generator
        /// </summary>
        public static readonly Func<FilterDtoBare, string> KeyGetter = static (FilterDtoBare filter) => string.Format(CultureInfo.InvariantCulture, "{0}:{1}", filter.CategoryType.AsString(EnumFormat.UnderlyingValue) ?? string.Empty, filter.Value);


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
        private bool EqualsInner(FilterDtoBare other)
        {
            return this.CategoryType == other.CategoryType &&
                    string.Equals(this.Value, other.Value, StringComparison.Ordinal) &&
                    string.Equals(this.Name, other.Name, StringComparison.Ordinal) &&
                    string.Equals(this.ImageUrl, other.ImageUrl, StringComparison.Ordinal)
                    ;
        }

        /// <summary>
        /// Returns a string that represents an object-initializer statement (new MyType { A = x, B = ... })
        /// </summary>
        public override string ToString() => $"new global::{typeof(FilterDtoBare).FullName} " + ToObjectInitializerString();

        /// <summary>
        /// Verifies if another instance of type <see cref="FilterDtoBare"/> is duplicating this instance
        /// </summary>
        /// <param name="other">The instance to compare against</param>
        /// <see cref="object.Equals(object)"/>"/>
        public override bool Equals(object other) => ReferenceEquals(this, other) || (other is FilterDtoBare otherStruct && EqualsInner(otherStruct));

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

        public static bool operator ==(FilterDtoBare left, FilterDtoBare right) => Equals(left, right);
        public static bool operator !=(FilterDtoBare left, FilterDtoBare right) => !(left == right);

        /// <inheritdoc cref="Clone"/>
        public FilterDtoBare Clone() => new(this);

        object ICloneable.Clone() => Clone();

        /// <summary>
        /// <inheritdoc cref="IEquatable{T}.Equals(T?)" path="//summary"/>
        /// </summary>
        public bool Equals(FilterDtoBare other)
        {
            return other is not null && (ReferenceEquals(this, other) || EqualsInner(other));
        }
    }
}
