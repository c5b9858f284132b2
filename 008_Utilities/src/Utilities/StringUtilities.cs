/*
 * Joins the non-blank inputs, each trimmed, with a separator; blank parts are dropped, so no
 * doubled separators appear.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Core.Utilities
{
    public static class StringUtilities
    {
        /// <summary>
        /// Join multiple strings with a separator.
        /// <para>Whitespaces are removed.</para>
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        [return: NotNull] public static string Join([DisallowNull] string separator, [DisallowNull] params string[] toJoin)
        {
            if (toJoin is null)
                throw new ArgumentNullException(nameof(toJoin));

            // For example, Join(", ", " a ", "  ", "b") drops the blank part and trims the rest,
            // giving "a, b".
            return string.Join(separator, toJoin.Where(part => !string.IsNullOrWhiteSpace(part)).Select(part => part.Trim()));
        }
    }
}
