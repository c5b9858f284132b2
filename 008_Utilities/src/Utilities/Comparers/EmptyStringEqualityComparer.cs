/*
 * Treats null, empty and whitespace-only strings as one equal value, and compares all other
 * strings ordinally and case-sensitively.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Core.Utilities.Comparers
{
    public sealed class EmptyStringEqualityComparer : IEqualityComparer<string?>
    {
        [NotNull] public static readonly EmptyStringEqualityComparer Instance = new();

        // IEqualityComparer<T> members

        /// <inheritdoc cref="IEqualityComparer{string}.Equals(string?, string?)"/>
        public bool Equals([MaybeNull] string? x, [MaybeNull] string? y)
            => (string.IsNullOrWhiteSpace(x) && string.IsNullOrWhiteSpace(y)) || string.Equals(x, y, StringComparison.Ordinal);

        /// <inheritdoc cref="IEqualityComparer{string}.GetHashCode(string)"/>
        public int GetHashCode([MaybeNull] string? obj)
        {
            // Every blank value hashes to 0, so values that Equals calls equal, such as null and "
            // ", share a bucket.
            if (string.IsNullOrWhiteSpace(obj))
                return 0;

            // The ordinal hash matches the ordinal comparison in Equals, so "a" and " a" stay
            // distinct.
            return obj.GetHashCode(StringComparison.Ordinal);
        }

        // Constructors

        public EmptyStringEqualityComparer() { }
    }
}
