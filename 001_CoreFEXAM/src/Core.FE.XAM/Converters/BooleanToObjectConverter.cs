/*
 * Maps a bound boolean to one of two configurable objects and maps those objects back to a
 * boolean. ConvertBack compares its input against TrueObject and FalseObject. It throws when the
 * input cannot be told apart, and it returns Binding.DoNothing when the input matches neither.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace Core.FE.XAM.Converters
{
    public sealed class BooleanToObjectConverter : IValueConverter
    {
        /// <summary>
        /// Either object may be null; ConvertBack then treats a null input as matching whichever of
        /// the two is null.
        /// </summary>
        [AllowNull] public object FalseObject { [return: MaybeNull] get; [param: AllowNull] set; }
        [AllowNull] public object TrueObject { [return: MaybeNull] get; [param: AllowNull] set; }

        [return: MaybeNull]
        public object Convert([DisallowNull] object value, [DisallowNull] Type targetType, [AllowNull] object parameter, [AllowNull] CultureInfo culture)
        {
            // The input must be a boxed bool: a null or non-bool value throws on the unboxing cast
            // rather than falling back to FalseObject.
            return (bool)value ? TrueObject : FalseObject;
        }

        [return: NotNull]
        public object ConvertBack([DisallowNull] object value, [DisallowNull] Type targetType, [AllowNull] object parameter, [AllowNull] CultureInfo culture)
        {
            object trueObject = TrueObject;
            object falseObject = FalseObject;
            // A null input cannot call Equals, so it is matched by nullness; TrueObject is checked
            // first, so whenever TrueObject is non-null a null input gives false.
            if (value == null)
            {
                if (trueObject == null)
                {
                    if (falseObject == null)
                    {
                        throw new InvalidOperationException("Both the TrueObject and FalseObject are null and back conversion couldn't be performed.");
                    }

                    return true;
                }

                return false;
            }
            else
            {
                // If both objects equal the input, for example both set to the same string,
                // neither answer can be chosen.
                if (value.Equals(trueObject) && value.Equals(falseObject))
                {
                    throw new InvalidOperationException("Both the TrueObject and FalseObject are equal to the input value and back conversion couldn't be performed.");
                }

                if (value.Equals(trueObject))
                {
                    return true;
                }

                if (value.Equals(falseObject))
                {
                    return false;
                }
            }

            // Binding.DoNothing leaves the bound source unchanged when the input matches neither
            // object.
            return Binding.DoNothing;
        }
    }
}
