/*
 * Adapts a caller-supplied delegate into a Comparer<T>, so sorting and ordered collections use
 * that delegate for every Compare call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Core.Utilities.Comparers
{
    /// <summary>
    /// Compare two objects.
    /// </summary>
    public class GenericComparer<T> : Comparer<T>
    {
        [NotNull] private readonly Func<T, T, int> _compareFunc;

        // Comparer<T> members

        /// <inheritdoc cref="Comparer{T}.Compare(T, T)"/>
        public override int Compare(T x, T y)
            => _compareFunc.Invoke(x, y);

        // Constructors

        public GenericComparer([DisallowNull] Func<T, T, int> compareFunc)
        {
            // Rejecting null here keeps Compare from later calling a null delegate.
            _compareFunc = compareFunc ?? throw new ArgumentNullException(nameof(compareFunc));
        }
    }
}
