using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Core.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// True when both hold the same elements the same number of times, in any order
        /// (both <see langword="null"/> are equal).
        /// </summary>
        public static bool IsOrderIndependentEqualTo<T>([AllowNull] this IEnumerable<T> first, [AllowNull] IEnumerable<T> second, [AllowNull] IEqualityComparer<T> comparer = null)
        {
            if (first is null || second is null)
                return first is null && second is null;

            comparer ??= EqualityComparer<T>.Default;
            var remaining = second.ToList();

            foreach (var item in first)
            {
                var index = remaining.FindIndex(other => comparer.Equals(item, other));
                if (index < 0)
                    return false;
                remaining.RemoveAt(index);
            }

            return remaining.Count == 0;
        }

        /// <summary>
        /// A hash that does not depend on the order of the elements; 0 for <see langword="null"/>.
        /// </summary>
        public static int GetOrderIndependentHashCode<T>([AllowNull] this IEnumerable<T> source, [AllowNull] IEqualityComparer<T> comparer = null)
        {
            if (source is null)
                return 0;

            comparer ??= EqualityComparer<T>.Default;
            var hash = 0;

            unchecked
            {
                foreach (var item in source)
                    hash += item is null ? 0 : comparer.GetHashCode(item);
            }

            return hash;
        }
    }
}
