using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Core.Extensions
{
    public static class NumberExtensions
    {
        /// <summary>True when the fractional part is smaller than <paramref name="tolerance"/>.</summary>
        public static bool IsInteger(this double value, double tolerance)
            => Math.Abs(value - Math.Truncate(value)) < tolerance;

        /// <summary>True when the fractional part is smaller than <paramref name="tolerance"/>.</summary>
        public static bool IsInteger(this decimal value, decimal tolerance)
            => Math.Abs(value - decimal.Truncate(value)) < tolerance;

        /// <summary>
        /// Gets the value as a number: numeric values as they are, strings parsed invariantly as <see cref="decimal"/>;
        /// otherwise fails and hands back the value unchanged.
        /// </summary>
        public static (bool Succeeded, object? Number) TryGetNumber([AllowNull] this object value)
            => value switch
            {
                byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal => (true, value),
                string text when decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var number) => (true, number),
                _ => (false, value)
            };
    }
}
