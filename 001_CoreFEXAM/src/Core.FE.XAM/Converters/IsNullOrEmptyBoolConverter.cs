/*
 * Reports as a boxed bool whether a bound value counts as empty; converting back produces either
 * null or a fresh instance of the target type.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Core.FE.XAM.Converters
{
    public sealed class IsNullOrEmptyBoolConverter : IValueConverter
    {
        [return: NotNull]
        public object Convert([AllowNull] object value, [DisallowNull] Type targetType, [AllowNull] object parameter, [AllowNull] CultureInfo culture)
        {
            // Order matters: string is tested before IEnumerable because a string is also
            // enumerable, and here whitespace-only text counts as empty.
            switch (value)
            {
                case null:
                    return true;

                case string textValue:
                    return string.IsNullOrWhiteSpace(textValue);

                case IEnumerable collection:
                    // The sequence is copied only to count it; any non-empty collection, even one
                    // holding only nulls, gives false.
                    return collection.Cast<object>().ToArray().Length == 0;

                case ImageSource imageSourceValue:
                    return imageSourceValue.IsEmpty;
                default:
                    // Any other object, including value types such as 0, counts as non-empty.
                    return false;
            }
        }

        [return: MaybeNull]
        public object ConvertBack([DisallowNull] object value, [DisallowNull] Type targetType, [AllowNull] object parameter, [AllowNull] CultureInfo culture)
        {
            if (value is bool boolResult)
            {
                // True means empty, so null is returned; false builds targetType through its
                // parameterless constructor, which throws for types lacking one, such as string.
                return boolResult ? default : Activator.CreateInstance(targetType);
            }

            throw new InvalidOperationException("The target must be a boolean");
        }
    }
}
