/*
 * Returns the current local tick count plus a random 1–99999 offset, as an invariant-culture digit
 * string.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Core.Utilities
{
    public sealed class RandomNumber
    {
        [return: NotNull] public static string Generate()
            => checked(DateTime.Now.Ticks + new Random().Next(1, 100000)).ToString(CultureInfo.InvariantCulture);
    }
}
