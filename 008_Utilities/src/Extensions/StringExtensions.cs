using System.Diagnostics.CodeAnalysis;
using Humanizer;

namespace Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>"some_title" -> "SomeTitle".</summary>
        [return: NotNull]
        public static string Pascalize([DisallowNull] this string input) => InflectorExtensions.Pascalize(input);

        /// <summary>"SomeTitle" -> "someTitle".</summary>
        [return: NotNull]
        public static string Camelize([DisallowNull] this string input) => InflectorExtensions.Camelize(input);

        /// <summary>"SomeTitle" -> "some_title".</summary>
        [return: NotNull]
        public static string Underscore([DisallowNull] this string input) => InflectorExtensions.Underscore(input);

        /// <summary>"SomeTitle" -> "some-title".</summary>
        [return: NotNull]
        public static string Kebaberize([DisallowNull] this string input) => InflectorExtensions.Kebaberize(input);

        /// <summary>
        /// A hash of the characters that stays the same across processes and runs,
        /// unlike <see cref="string.GetHashCode()"/>, so it can be part of a stored key.
        /// </summary>
        public static int GetDeterministicHashCode([DisallowNull] this string str)
        {
            unchecked
            {
                var hash1 = (5381 << 16) + 5381;
                var hash2 = hash1;

                for (var i = 0; i < str.Length; i += 2)
                {
                    hash1 = ((hash1 << 5) + hash1) ^ str[i];
                    if (i == str.Length - 1)
                        break;
                    hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
                }

                return hash1 + hash2 * 1566083941;
            }
        }
    }
}
