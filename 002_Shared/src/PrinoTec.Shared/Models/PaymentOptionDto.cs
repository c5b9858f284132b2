using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace PrinoTec.Shared.Models
{
    [DebuggerDisplay("{" + nameof(ToInitializedObjectPropertiesString) + "(),nq}")]
    public sealed partial class PaymentOptionDto : IEquatable<PaymentOptionDto>, ICloneable
    {
        public PaymentOptionDto(int id, string name)
        {
            this.Id = id;
            this.Name = string.IsNullOrWhiteSpace(name) ? throw new ArgumentNullException(nameof(name)) : name.Trim();
        }

        public PaymentOptionDto(in PaymentOptionDto paymentOptionDto)
        {
            if (paymentOptionDto == null)
            {
                throw new ArgumentNullException(nameof(paymentOptionDto));
            }
            Id = paymentOptionDto.Id;
            Name = paymentOptionDto.Name;
        }


        public int Id { get; }

        public string Name { get; }

        /// <summary>
        /// The key generator
        /// </summary>
        public static readonly Func<PaymentOptionDto, int> KeyGetter = static (PaymentOptionDto x) => x.Id;

        /// <summary>
        /// An equality comparer that can be used when comparing 2 instances of <see cref="PaymentOptionDto"/>
        /// </summary>
        public static readonly Func<PaymentOptionDto, PaymentOptionDto, bool> EqualityComparer = delegate (PaymentOptionDto left, PaymentOptionDto right) { return left == right; };

        /// <summary>
        /// <inheritdoc cref="GetToStringProperties" path="//summary"/>
        /// </summary>
        public string[] GetToStringProperties() => new string[]
        {
            nameof(Id) + " = " + this.Id.ToString(CultureInfo.InvariantCulture),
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
        private bool EqualsInner(PaymentOptionDto other)
        {
            return this.Id == other.Id &&
                    string.Equals(this.Name, other.Name, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns a string that represents an object-initializer statement (new MyType { A = x, B = ... })
        /// </summary>
        public override string ToString() => $"new global::{typeof(PaymentOptionDto).FullName} " + ToObjectInitializerString();

        /// <summary>
        /// Verifies if another instance of type <see cref="PaymentOptionDto"/> is duplicating this instance
        /// </summary>
        /// <param name="other">The instance to compare against</param>
        /// <see cref="object.Equals(object)"/>"/>
        public override bool Equals(object other) => ReferenceEquals(this, other) || (other is PaymentOptionDto otherClass && EqualsInner(otherClass));

        /// <summary>
        /// Evaluates the hash code of this instance
        /// </summary>
        /// <see cref="object.GetHashCode"/>
        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(this.Id);
            hashCode.Add(this.Name == null ? 0 : StringComparer.Ordinal.GetHashCode(this.Name));
            return hashCode.ToHashCode();
        }

        public static bool operator ==(PaymentOptionDto left, PaymentOptionDto right) => Equals(left, right);
        public static bool operator !=(PaymentOptionDto left, PaymentOptionDto right) => !Equals(left, right);

        /// <inheritdoc cref="Clone"/>
        public PaymentOptionDto Clone() => new(this);

        object ICloneable.Clone() => Clone();

        /// <summary>
        /// <inheritdoc cref="IEquatable{T}.Equals(T?)" path="//summary"/>
        /// </summary>
        public bool Equals(PaymentOptionDto other)
        {
            return other is not null && (ReferenceEquals(this, other) || EqualsInner(other));
        }
    }
}
