/*
 * Turns a collection of validation errors into the text of its first entry, so a single message
 * can be bound; converting back is not supported.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace Core.FE.XAM.Converters
{
    public sealed class FirstValidationErrorConverter : IValueConverter
    {
        [return: MaybeNull]
        public object Convert([AllowNull] object value, [DisallowNull] Type targetType, [AllowNull] object parameter, [AllowNull] CultureInfo culture)
        {
            // Null or non-enumerable input yields null; a string also passes this test, so its
            // first character becomes the result.
            if (!(value is IEnumerable errors))
            {
                return default;
            }

            var errorsEnumerator = errors.GetEnumerator();
            // Non-generic enumerators need not be disposable; the as-cast then gives null, and the
            // using does nothing.
            using var _ = errorsEnumerator as IDisposable;
            // Only the first item is read; an empty collection or a null first item gives null.
            return errorsEnumerator.MoveNext() ? errorsEnumerator.Current?.ToString() : default;
        }

        [DoesNotReturn]
        public object ConvertBack([AllowNull] object value, [DisallowNull] Type targetType, [AllowNull] object parameter, [AllowNull] CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
