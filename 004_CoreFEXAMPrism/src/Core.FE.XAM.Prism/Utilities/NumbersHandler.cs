/*
 * Converts the digits in a string, and optionally AM/PM markers, between the number and time
 * conventions of different cultures. The three public extension methods handle blank input and
 * pick a source and target culture, then all of them call ConvertByCulture. ConvertByCulture swaps
 * native digits by position and, unless told to do numbers only, swaps AM/PM designators through
 * ReplaceDesignator. The culture manager is shared, resolved lazily, and used only by the
 * current-culture and invariant-culture conversions.
 */
namespace Core.FE.XAM.Prism.Utilities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using AbstractionCultureManager = Core.FE.Managers.Abstractions.Interfaces.ICultureManager;

    /// <summary>Provides helper methods to handle numbers.</summary>
    public static class NumbersHandler
    {
        /// <summary>
        /// Resolved from the container on the first read of Value, so ConvertToCulture never needs
        /// the container.
        /// </summary>
        [NotNull]
        private static readonly Lazy<AbstractionCultureManager> _cultureManager
            = new(() => XamarinKit.FrontEnd.Base.Prism.XamarinPrismKit.Container.Resolve<AbstractionCultureManager>());

        /// <summary>Converts a string to a specific culture </summary>
        /// <param name="input">The input to be converted.</param>
        /// <param name="targetCulture">The target culture.</param>
        /// <returns>The converted string.</returns>
        /// <exception cref="ArgumentNullException">targetCulture</exception>
        [return: NotNullIfNotNull("input")]
        public static string ConvertToCulture([AllowNull] this string input, [DisallowNull] CultureInfo targetCulture)
        {
            // Blank input returns before the culture check, so a null targetCulture with null or
            // whitespace input does not throw.
            if (string.IsNullOrWhiteSpace(input))
            {
                return input;
            }

            if (targetCulture is null)
            {
                throw new ArgumentNullException(nameof(targetCulture));
            }

            CultureInfo baseCulture = CultureInfo.InvariantCulture;
            return ConvertByCulture(input, baseCulture, targetCulture);
        }

        /// <summary>Converts a string to current culture </summary>
        /// <param name="input">The input to be converted.</param>
        /// <returns>The converted string.</returns>
        [return: NotNullIfNotNull("input")]
        public static string ConvertToCurrentCulture([AllowNull] this string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return input;
            }

            CultureInfo baseCulture = CultureInfo.InvariantCulture;
            CultureInfo targetCulture = _cultureManager.Value.CurrentCulture;
            return ConvertByCulture(input, baseCulture, targetCulture);
        }

        /// <summary>Converts a string to its invariant culture equivalent.</summary>
        /// <param name="input">The input to be converted.</param>
        /// <returns>The converted string.</returns>
        [return: NotNullIfNotNull("input")]
        public static string ConvertToInvariantCulture([AllowNull] this string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return input;
            }

            CultureInfo targetCulture = CultureInfo.InvariantCulture;

            // The input is chained through every supported culture in turn, so digits written in
            // any of them become invariant digits.
            foreach (CultureInfo sourceCulture in _cultureManager.Value.SupportedCultures)
            {
                // numbersOnly is true here, so AM/PM markers are left in their original language.
                input = ConvertByCulture(input, sourceCulture, targetCulture, true);
            }

            return input;
        }

        private static string ConvertByCulture([DisallowNull] string input,
                                               [DisallowNull] CultureInfo baseCulture,
                                               [DisallowNull] CultureInfo targetCulture,
                                               bool numbersOnly = false)
        {
            // NativeDigits are matched by index, so position i in the source array maps to
            // position i in the target array.
            string[] sourceDigits = baseCulture.NumberFormat.NativeDigits;
            string[] targetDigits = targetCulture.NumberFormat.NativeDigits;

            int targetDigitsLenght = targetDigits.Length;

            #region Numbers

            for (int i = 0; i < targetDigitsLenght; i++)
            {
                string targetDigit = targetDigits[i];
                // Ordinal replacement is applied across the whole string once for each digit, in
                // the order 0 to 9.
                input = input.Replace(sourceDigits[i], targetDigit, StringComparison.Ordinal);
            }

            #endregion

            if (numbersOnly)
            {
                return input;
            }

            #region Dates

            DateTimeFormatInfo baseCultureDateFormats = baseCulture.DateTimeFormat;
            DateTimeFormatInfo targetCultureDateFormats = targetCulture.DateTimeFormat;

            // A blank designator is skipped because an empty escaped pattern would match at every
            // position between non-letters.
            if (!string.IsNullOrWhiteSpace(baseCultureDateFormats.AMDesignator))
            {
                input = ReplaceDesignator(input, baseCultureDateFormats.AMDesignator, targetCultureDateFormats.AMDesignator);
            }

            if (!string.IsNullOrWhiteSpace(baseCultureDateFormats.PMDesignator))
            {
                input = ReplaceDesignator(input, baseCultureDateFormats.PMDesignator, targetCultureDateFormats.PMDesignator);
            }

            #endregion

            return input;
        }

        /// <summary>
        /// Replaces a designator only when it stands apart from letters. For example, with source
        /// "AM" and target "X", "10:30 am" becomes "10:30 X" because of IgnoreCase, but "AMOUNT"
        /// stays unchanged because a letter follows.
        /// </summary>
        private static string ReplaceDesignator(string input, string source, string target)
        {
            // Regex.Escape makes any dots or spaces in the designator match literally.
            string pattern = @"(?<!\p{L})" + Regex.Escape(source) + @"(?!\p{L})";
            // A null target becomes empty, which deletes the designator, and "$" is doubled so it
            // is not read as a substitution token.
            return Regex.Replace(input, pattern, (target ?? string.Empty).Replace("$", "$$"),
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }
    }
}
