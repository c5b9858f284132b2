using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Core.Extensions;
using Core.Utilities.Comparers;
using JetBrains.Annotations;

namespace Core.FE.Models
{
    /// <summary>Represents all data needed to push notification messages.</summary>
    public sealed class PushNotification : IEquatable<PushNotification>, ICloneable
    {
        /// <summary>The type of request.</summary>
        [AllowNull, MaybeNull]
        public string Code { get; set; }

        /// <summary>Message title.</summary>
        [AllowNull, MaybeNull]
        public string Title { get; set; }

        /// <summary>Message body.</summary>
        [AllowNull, MaybeNull]
        public string Body { get; set; }

        /// <summary>Message type.</summary>
        [AllowNull, MaybeNull]
        public string Type { get; set; }

        /// <summary>Whether to sound alert and show message alert (UI).</summary>
        public bool Alert { get; set; }

        /// <summary>Whether it is a silent notification and message alert is not shown; only respond by background tasks</summary>
        public bool Silent { get; set; }

        /// <summary>Timestamp of the received message.</summary>
        public DateTime ReceivedTime { get; set; }

        /// <summary>Extra parameters.</summary>
        [AllowNull, MaybeNull]
        public IReadOnlyDictionary<string, string>? ExtraParams { get; set; }

        /// <summary>Initializes a new instance of the <see cref="PushNotification" /> class.</summary>
        public PushNotification()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="PushNotification" /> class containing the values of the specified <see cref="PushNotification" />.</summary>
        /// <param name="pushNotification">The notification whose values are copied.</param>
        /// <exception cref="ArgumentNullException"><paramref name="pushNotification"/> is <see langword="null"/>.</exception>
        public PushNotification(PushNotification pushNotification)
        {
            if (pushNotification is null) throw new ArgumentNullException(nameof(pushNotification));

            this.Code = pushNotification.Code;
            this.Title = pushNotification.Title;
            this.Body = pushNotification.Body;
            this.Type = pushNotification.Type;
            this.Alert = pushNotification.Alert;
            this.Silent = pushNotification.Silent;
            this.ReceivedTime = pushNotification.ReceivedTime;
            this.ExtraParams = pushNotification.ExtraParams?.ToDictionary(static kvp => (string)kvp.Key.Clone(), static kvp => (string)kvp.Value.Clone());
        }

        /// <inheritdoc />
        public PushNotification Clone() => new PushNotification(this);

        #region Comparison functions
        /// <summary>Compares another <see cref="PushNotification"/> for equality with this instance based on their properties by value.</summary>
        /// <param name="other">The other push notification to compare to this one.</param>
        /// <returns><see langword="true"/> if the specified push notification compares as equal to this instance; otherwise <see langword="false"/>.</returns>
        private bool EqualsInner(PushNotification other) =>
            string.Equals(this.Code, other.Code, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(this.Title, other.Title, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(this.Body, other.Body, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(this.Type, other.Type, StringComparison.OrdinalIgnoreCase) &&
            this.Alert == other.Alert &&
            this.Silent == other.Silent &&
            this.ReceivedTime == other.ReceivedTime &&
            (ReferenceEquals(this.ExtraParams, other.ExtraParams) || this.ExtraParams is { } && this.ExtraParams.IsOrderIndependentEqualTo(other.ExtraParams, _extraParamsEqualityComparer));

        /// <summary>Determines whether the specified object is equal to the current object.</summary>
        /// <param name="other">The object to compare with the current object.</param>
        /// <returns><see langword="true"/> if the specified object is equal to the current object; otherwise, <see langword="false"/>.</returns>
        public override bool Equals(object other) => ReferenceEquals(this, other) || other is PushNotification n && this.EqualsInner(n);

        /// <summary>Serves as a hash function for a particular type.</summary>
        /// <returns>A hash code for the current <see cref="T:System.Object" />.</returns>
        public override int GetHashCode()
        {
            HashCode hashCode = default;
            hashCode.Add(this.Code is null ? default : StringComparer.OrdinalIgnoreCase.GetHashCode(this.Code));
            hashCode.Add(this.Title is null ? default : StringComparer.OrdinalIgnoreCase.GetHashCode(this.Title));
            hashCode.Add(this.Body is null ? default : StringComparer.OrdinalIgnoreCase.GetHashCode(this.Body));
            hashCode.Add(this.Type is null ? default : StringComparer.OrdinalIgnoreCase.GetHashCode(this.Type));
            hashCode.Add(this.Alert);
            hashCode.Add(this.Silent);
            hashCode.Add(this.ReceivedTime);
            hashCode.Add(this.ExtraParams!.GetOrderIndependentHashCode(_extraParamsEqualityComparer));
            return hashCode.ToHashCode();
        }

        /// <summary>Determines whether an object is equal to an other.</summary>
        /// <param name="left">The left object to compare.</param>
        /// <param name="right">The right object to compare.</param>
        /// <returns><see langword="true"/> if <paramref name="left"/> and <paramref name="right"/> are equal; otherwise, <see langword="false"/>.</returns>
        public static bool operator ==(PushNotification? left, PushNotification? right) => Equals(left, right);

        /// <summary>Determines whether an object is not equal to an other.</summary>
        /// <param name="left">The left object to compare.</param>
        /// <param name="right">The right object to compare.</param>
        /// <returns><see langword="true"/> if <paramref name="left"/> and <paramref name="right"/> are not equal; otherwise, <see langword="false"/>.</returns>
        public static bool operator !=(PushNotification? left, PushNotification? right) => !Equals(left, right);

        /// <summary>The <see cref="GenericEqualityComparer{T}"/> used to compare extra parameters.</summary>
        private static readonly GenericEqualityComparer<KeyValuePair<string, string>> _extraParamsEqualityComparer = new GenericEqualityComparer<KeyValuePair<string, string>>(static (f, s) => string.Equals(f.Key, s.Key, StringComparison.OrdinalIgnoreCase) && string.Equals(f.Value, s.Value, StringComparison.OrdinalIgnoreCase), static kvp => (StringComparer.OrdinalIgnoreCase.GetHashCode(kvp.Key), StringComparer.OrdinalIgnoreCase.GetHashCode(kvp.Value)).GetHashCode());
        #endregion

        #region Explicit interface implementations
        /// <inheritdoc/>
        /// <exclude/>

        object ICloneable.Clone() => this.Clone();
        /// <inheritdoc/>
        /// <exclude/>
        public bool Equals(PushNotification other) => other is { } && (ReferenceEquals(this, other) || this.EqualsInner(other));
        #endregion
    }
}
