/*
 * Negates IsNullOrEmptyBoolConverter, so the binding is true when the value has content.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace Core.FE.XAM.Converters
{
    public sealed class IsNotNullOrEmptyBoolConverter : IValueConverter
    {
        private readonly IsNullOrEmptyBoolConverter _isNullOrEmptyBoolConverter = new IsNullOrEmptyBoolConverter();

        [return: NotNull]
        public object Convert([AllowNull] object value, [DisallowNull] Type targetType, [AllowNull] object parameter, [AllowNull] CultureInfo culture)
        {
            // Delegating keeps the string, collection and image-source rules identical in both
            // converters; that converter always returns a bool, so the cast holds.
            return !(bool)_isNullOrEmptyBoolConverter.Convert(value, targetType, parameter, culture);
        }

        [return: MaybeNull]
        public object ConvertBack([DisallowNull] object value, [DisallowNull] Type targetType, [AllowNull] object parameter, [AllowNull] CultureInfo culture)
        {
            if (value is bool boolResult)
            {
                // Only emptiness can be restored: true gives a placeholder new object, false gives
                // null, never the original value.
                return boolResult ? new object() : null;
            }

            throw new InvalidOperationException("The target must be a boolean");
        }
    }
}
