using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Core.Extensions
{
    public static class ValueTypeExtensions
    {
        /// <summary>
        /// Gets the value as <typeparamref name="T"/>: a <typeparamref name="T"/> as it is, a string parsed invariantly;
        /// otherwise fails with no value.
        /// </summary>
        public static (bool Succeeded, T? Value) TryGetValueType<T>([AllowNull] this object value) where T : struct
        {
            if (value is T typed)
                return (true, typed);
            if (value is string text && !string.IsNullOrWhiteSpace(text))
            {
                try
                {
                    var type = typeof(T);
                    return (true, (T)(type == typeof(DateTime)
                        ? DateTime.Parse(text, CultureInfo.InvariantCulture)
                        : Convert.ChangeType(text, type, CultureInfo.InvariantCulture)));
                }
                catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException)
                {
                }
            }
            return (false, null);
        }
    }
}
