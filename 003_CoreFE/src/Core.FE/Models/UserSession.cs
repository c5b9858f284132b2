using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Core.Utilities.Comparers;
using JetBrains.Annotations;
using NotNullAttribute = System.Diagnostics.CodeAnalysis.NotNullAttribute;

namespace Core.FE.Models
{
    /// <summary>User session data.</summary>
    [PublicAPI]
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class UserSession : IEquatable<UserSession>, ICloneable
    {
        /// <summary>Initializes a new instance of the <see cref="UserSession"/> class.</summary>
        /// <param name="uid">The user unique identifier.</param>
        /// <param name="token">The user authentication token.</param>
        /// <param name="countryCode">The user country code.</param>
        public UserSession([AllowNull] string uid, [AllowNull] string token, [AllowNull] string countryCode) : base()
        {
            this.Uid = uid;
            this.Token = token;
            this.CountryCode = countryCode;
        }

        /// <summary>The <see cref="UserSession"/> data needed while the user is anonymous.</summary>
        [NotNull]
        public static readonly UserSession AnonymousUserSession = new UserSession(default, default, default);
        #region Properties

        /// <summary>Whether the user is anonymous.</summary>
        [MemberNotNullWhen(returnValue: false, nameof(Uid))]
        [MemberNotNullWhen(returnValue: false, nameof(Token))]
        public bool IsAnonymous => this.EqualsInner(AnonymousUserSession) || string.IsNullOrWhiteSpace(this.Uid) || string.IsNullOrWhiteSpace(this.Token);

        /// <summary>The user unique identifier.</summary>
        [AllowNull, MaybeNull]
        public string Uid { get; set; }
        /// <summary>The user authentication token.</summary>
        [AllowNull, MaybeNull]
        public string Token { get; set; }
        /// <summary>The user country code.</summary>
        [AllowNull, MaybeNull]
        public string CountryCode { get; set; }
        #endregion
        #region Comparison functions
        /// <summary>Compares another <see cref="UserSession"/> for equality with this instance based on their properties by value.</summary>
        /// <param name="other">The other user session to compare to this one.</param>
        /// <returns><see langword="true"/> if the specified user session compares as equal to this instance; otherwise <see langword="false"/>.</returns>
        private bool EqualsInner([DisallowNull] UserSession other) => EmptyStringEqualityComparer.Instance.Equals(this.Uid, other.Uid) && EmptyStringEqualityComparer.Instance.Equals(this.Token, other.Token) && EmptyStringEqualityComparer.Instance.Equals(this.CountryCode, other.CountryCode);
        /// <summary>Returns an object that may be used to recreate the state of the current instance.</summary>
        /// <returns>C#-language representation of the current state of this instance.</returns>

        [return: NotNull]
        public override string ToString()
        {
            List<string> argumentStrings = new List<string>(3)
            {
                $"uid: {(string.IsNullOrWhiteSpace(this.Uid) ? "null" : "\"" + this.Uid.ToString(CultureInfo.InvariantCulture) + "\"")}",
                $"token: {(string.IsNullOrWhiteSpace(this.Token) ? "null" : "\"" + this.Token.ToString(CultureInfo.InvariantCulture) + "\"")}",
                $"countryCode: {(string.IsNullOrWhiteSpace(this.CountryCode) ? "null" : "\"" + this.CountryCode.ToString(CultureInfo.InvariantCulture) + "\"")}",
            };

            return $"new global::{typeof(UserSession).FullName}({string.Join(", ", argumentStrings)})";
        }
        /// <inheritdoc/>

        public override bool Equals([AllowNull, NotNullWhen(true)] object other)
            => ReferenceEquals(this, other) || other is UserSession session && this.EqualsInner(session);
        /// <inheritdoc/>

        public override int GetHashCode()
        {
            HashCode hashCode = default;
            hashCode.Add(this.Uid, EmptyStringEqualityComparer.Instance);
            hashCode.Add(this.Token, EmptyStringEqualityComparer.Instance);
            hashCode.Add(this.CountryCode, EmptyStringEqualityComparer.Instance);
            return hashCode.ToHashCode();
        }
        /// <inheritdoc/>
        public static bool operator ==([AllowNull] UserSession left, [AllowNull] UserSession right)
            => Equals(left, right);
        /// <inheritdoc/>
        public static bool operator !=([AllowNull] UserSession left, [AllowNull] UserSession right)
            => !Equals(left, right);
        #endregion
        #region Explicit interface implementations

        /// <inheritdoc/>
        /// <exclude/>
        [return: NotNull]
        public object Clone()
        {
            string? uid = !string.IsNullOrWhiteSpace(this.Uid) ? string.Copy(this.Uid) : default;
            string? token = !string.IsNullOrWhiteSpace(this.Token) ? string.Copy(this.Token) : default;
            string? countryCode = !string.IsNullOrWhiteSpace(this.CountryCode) ? string.Copy(this.CountryCode) : default;
            return new UserSession(uid, token, countryCode);
        }

        /// <inheritdoc/>
        /// <exclude/>
        public bool Equals([AllowNull, NotNullWhen(true)] UserSession other)
            => other is not null && (ReferenceEquals(this, other) || this.EqualsInner(other));
        #endregion
    }
}
