/*
 * Builds an IEqualityComparer<T> from two caller-supplied delegates, one deciding equality and one
 * producing hash codes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Core.Utilities.Comparers
{
    public sealed class GenericEqualityComparer<T> : IEqualityComparer<T>
    {
        [NotNull] private readonly Func<T, T, bool> _equalityFunc;
        /// <summary>
        /// Must return equal hash codes for any two values the equality delegate calls equal, or
        /// hashed lookups miss matches.
        /// </summary>
        [NotNull] private readonly Func<T, int> _hashCodeFunc;

        // IEqualityComparer<T> members

        /// <inheritdoc cref="IEqualityComparer{T}.Equals(T, T)"/>
        public bool Equals(T x, T y)
            => _equalityFunc.Invoke(x, y);

        /// <inheritdoc cref="IEqualityComparer{T}.GetHashCode(T)"/>
        public int GetHashCode(T obj)
            => _hashCodeFunc.Invoke(obj);

        // Constructors

        public GenericEqualityComparer([DisallowNull] Func<T, T, bool> equalityFunc, [DisallowNull] Func<T, int> hashCodeFunc)
        {
            // Both delegates are checked at construction, so later calls never meet a null.
            _equalityFunc = equalityFunc ?? throw new ArgumentNullException(nameof(equalityFunc));
            _hashCodeFunc = hashCodeFunc ?? throw new ArgumentNullException(nameof(hashCodeFunc));
        }
    }
}
