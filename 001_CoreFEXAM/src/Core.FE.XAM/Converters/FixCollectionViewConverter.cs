/*
 * Computes a height for a Xamarin.Forms element from a bound collection and a double array
 * parameter. The parameter picks the layout: two values describe a single column (item height and
 * spacing), and four describe a grid (item height, horizontal spacing, vertical spacing and span
 * count). Convert counts the items and then applies the formula for that layout. An unexpected
 * value or parameter returns zero, and ConvertBack throws.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Core.FE.XAM.Converters
{
    public sealed class FixCollectionViewConverter : IValueConverter
    {
        /// <summary>
        /// Slot 1 means list spacing or horizontal spacing depending on the parameter's length, so
        /// ItemSpacingIndex and HorizontalItemSpacingIndex share it.
        /// </summary>
        private const int ItemHeightIndex = 0;

        private const int ItemSpacingIndex = 1;

        private const int HorizontalItemSpacingIndex = 1;

        private const int VerticalItemSpacingIndex = 2;

        private const int NumberOfSpansIndex = 3;

        [return: NotNull]
        public object Convert(
            [AllowNull] object value,
            [DisallowNull] Type targetType,
            [AllowNull] object parameter,
            [AllowNull] CultureInfo culture)
        {
            // Any other value or parameter type yields zero instead of throwing.
            if (!(value is IEnumerable source) || !(parameter is double[] parameterArguments))
            {
                return 0;
            }

            // Counting by enumeration accepts any IEnumerable, not only collections with a Count.
            int itemsCount = source
                .Cast<object>()
                .Select(x => x)
                .Count();

            switch (parameterArguments.Length)
            {
                case 2:
                    double itemHeight = parameterArguments[ItemHeightIndex];
                    double itemSpacing = parameterArguments[ItemSpacingIndex];
                    checked
                    {
                        // For example, 3 items with height 40 and spacing 10 give 120 + 20 = 140.
                        // Math.Max gives an empty list no spacing, and double.Epsilon keeps the
                        // result above zero.
                        return itemsCount * itemHeight +
                            Math.Max(itemsCount - 1, 0) * itemSpacing +
                            double.Epsilon;
                    }

                case 4:
                    itemHeight = parameterArguments[ItemHeightIndex];
                    double horizontalItemSpacing = parameterArguments[HorizontalItemSpacingIndex];
                    double verticalItemSpacing = parameterArguments[VerticalItemSpacingIndex];
                    double maxItemSpacing = Math.Max(horizontalItemSpacing, verticalItemSpacing);
                    double numberOfSpans = parameterArguments[NumberOfSpansIndex];
                    // For example, 5 items over 2 spans give Ceiling(2.5) = 3 rows, so the height
                    // is 3 item heights plus 2 gaps of the larger spacing.
                    double rowCount = Math.Ceiling(itemsCount / numberOfSpans);
                    checked
                    {
                        return rowCount * itemHeight +
                            Math.Max(rowCount - 1, 0) * maxItemSpacing +
                            double.Epsilon;
                    }

                default:
                    return 0;
            }
        }

        [DoesNotReturn]
        public object ConvertBack(
            [DisallowNull] object value,
            [DisallowNull] Type targetType,
            [AllowNull] object parameter,
            [AllowNull] CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
