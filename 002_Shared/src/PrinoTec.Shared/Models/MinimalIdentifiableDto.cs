using System;
using Newtonsoft.Json;
using ReactiveUI.Fody.Helpers;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace PrinoTec.Shared.Models
{
    [DebuggerDisplay("{" + nameof(ToInitializedObjectPropertiesString) + "(),nq}")]
    public partial class MinimalIdentifiableDto : IEquatable<MinimalIdentifiableDto>, ICloneable
    {
        /// <summary>
        /// Construct a deep-copy of the <paramref name="minimalIdentifiableDto"/>
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="minimalIdentifiableDto"/> is <see langword="null" /></exception>
        public MinimalIdentifiableDto(in MinimalIdentifiableDto minimalIdentifiableDto)
        {
            if (minimalIdentifiableDto == null)
            {
                throw new ArgumentNullException(nameof(minimalIdentifiableDto));
            }
            Code = minimalIdentifiableDto.Code;
            Name = minimalIdentifiableDto.Name;
        }

        /// <summary>
        /// Construct a new instance.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="name"></param>
        /// <exception cref="ArgumentNullException"><paramref name="code" /> or <paramref name="name" /> are null or white spaces only</exception>
        [JsonConstructor]
        public MinimalIdentifiableDto([JsonProperty("Code", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 0)] string code,
        [JsonProperty("Name", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 1)] string name)
        {
            Code = string.IsNullOrWhiteSpace(code) ? throw new ArgumentNullException(nameof(code)) : code.Trim();
            Name = string.IsNullOrWhiteSpace(name) ? throw new ArgumentNullException(nameof(name)) : name.Trim();
        }

        [JsonProperty("Code", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 0)]
        public string Code { get; }

        [JsonProperty("Name", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 1)]
        public string Name { get; }

        /// <summary>
        /// An equality comparer that can be used when comparing 2 instances of <see cref="MinimalIdentifiableDto"/>
        /// </summary>
        public static readonly Func<MinimalIdentifiableDto, MinimalIdentifiableDto, bool> EqualityComparer = delegate (MinimalIdentifiableDto left, MinimalIdentifiableDto right) { return left == right; };

        /// <summary>
        /// The key generator
        /// </summary>
        public static readonly Func<MinimalIdentifiableDto, string> KeyGetter = static (MinimalIdentifiableDto x) => x.Code;

        /// <summary>
        /// <inheritdoc cref="GetToStringProperties" path="//summary"/>
        /// </summary>
        public string[] GetToStringProperties() => new string[]
        {
            nameof(Code) + " = " + this.Code.ToString(CultureInfo.InvariantCulture),
            nameof(Name) + " = \"" + this.Name.ToString(CultureInfo.InvariantCulture) + "\""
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
        private bool EqualsInnerWithTypeCheck([NotNull] MinimalIdentifiableDto other)
        {
            return (other.GetType() == GetType() && EqualsInner(other));
        }

        /// <summary>
        /// The comparer of this object versus another object
        /// </summary>
        private protected bool EqualsInner([NotNull] MinimalIdentifiableDto other)
        {
            return string.Equals(this.Code, other.Code, StringComparison.Ordinal) && string.Equals(this.Name, other.Name, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns a string that represents an object-initializer statement (new MyType { A = x, B = ... })
        /// </summary>
        public override string ToString() => $"new global::{typeof(MinimalIdentifiableDto).FullName} " + ToObjectInitializerString();

        /// <summary>
        /// Verifies if another instance of type <see cref="MinimalIdentifiableDto"/> is duplicating this instance
        /// </summary>
        /// <param name="other">The instance to compare against</param>
        /// <see cref="object.Equals(object)"/>"/>
        public override bool Equals(object other) => ReferenceEquals(this, other) || (other is MinimalIdentifiableDto otherClass && otherClass.GetType() == typeof(MinimalIdentifiableDto) && EqualsInner(otherClass));

        /// <summary>
        /// Evaluates the hash code of this instance
        /// </summary>
        /// <see cref="object.GetHashCode"/>
        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(this.Code == null ? 0 : StringComparer.Ordinal.GetHashCode(this.Code));
            hashCode.Add(this.Name == null ? 0 : StringComparer.Ordinal.GetHashCode(this.Name));
            return hashCode.ToHashCode();
        }

        public static bool operator ==(MinimalIdentifiableDto left, MinimalIdentifiableDto right) => Equals(left, right);
        public static bool operator !=(MinimalIdentifiableDto left, MinimalIdentifiableDto right) => !Equals(left, right);

        /// <inheritdoc cref="Clone"/>
        public MinimalIdentifiableDto Clone() => new(this);

        object ICloneable.Clone() => Clone();

        /// <summary>
        /// <inheritdoc cref="IEquatable{T}.Equals(T?)" path="//summary"/>
        /// </summary>
        public bool Equals(MinimalIdentifiableDto other)
        {
            return other is not null && (ReferenceEquals(this, other) || EqualsInnerWithTypeCheck(other));
        }


    }
}
