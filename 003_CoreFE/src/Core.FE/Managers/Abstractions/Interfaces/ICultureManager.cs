/*
 * Defines the culture state shared through the front end: supported, default and current
 * languages, countries and cultures, plus a settable current culture and a change event. Instances
 * change culture through SetCulture or ResolveCultureFromUserSetValue, and OnCultureChanged sits
 * beside the CultureChanged event. Two static helpers need no instance. TryGetCulture turns an
 * optional language code and an optional country code into a CultureInfo.
 * FixCultureDecimalSeparators forces invariant number separators onto a culture.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Core.Enums;

namespace Core.FE.Managers.Abstractions.Interfaces
{
    public interface ICultureManager
    {
        event EventHandler CultureChanged;

        Language[] SupportedLanguages
        {
            [return: NotNull]
            get;
        }

        string[] SupportedLanguagesIso2
        {
            [return: NotNull]
            get;
        }

        string[] SupportedLanguagesIso3
        {
            [return: NotNull]
            get;
        }

        string[] SupportedCountriesIso2
        {
            [return: NotNull]
            get;
        }

        string[] SupportedCountriesIso3
        {
            [return: NotNull]
            get;
        }

        CultureInfo[] SupportedCultures
        {
            [return: NotNull]
            get;
        }

        Language DefaultLanguage { get; }

        string DefaultLanguageIso2
        {
            [return: NotNull]
            get;
        }

        string DefaultLanguageIso3
        {
            [return: NotNull]
            get;
        }

        string DefaultCountryIso2
        {
            [return: NotNull]
            get;
        }

        string DefaultCountryIso3
        {
            [return: NotNull]
            get;
        }

        Language CurrentLanguage { get; }

        string CurrentCountryIso2
        {
            [return: NotNull]
            get;
        }

        string CurrentCountryIso3
        {
            [return: NotNull]
            get;
        }

        CultureInfo DeviceCulture
        {
            [return: NotNull]
            get;
        }

        /// <summary>
        /// The getter is declared never to return null, and the setter is declared to reject null.
        /// </summary>
        CultureInfo CurrentCulture
        {
            [return: NotNull]
            get;

            [param: DisallowNull]
            set;
        }

        RegionInfo RegionInfo
        {
            [return: NotNull]
            get;
        }

        void SetCulture
        (
            [AllowNull]
            string languageIso2,

            [AllowNull]
            string countryIso2
        );

        void ResolveCultureFromUserSetValue();

        void OnCultureChanged();

        /// <summary>
        /// Callers must use the returned culture. A read-only culture comes back as a new clone,
        /// while a writable one is changed in place and returned as the same object. For example, a
        /// writable de-DE culture formats 1234.5 as "1,234.5" afterwards, not as "1.234,5".
        /// </summary>
        public static CultureInfo FixCultureDecimalSeparators
        (
            [DisallowNull]
            [NotNull]
            CultureInfo culture
        )
        {
            if (culture is null)
                throw new ArgumentNullException(nameof(culture));

            var invariant = NumberFormatInfo.InvariantInfo;
            var format = culture.NumberFormat;

            // Setting properties on a read-only NumberFormatInfo throws. This branch therefore
            // clones the culture and replaces its whole number format with the invariant one,
            // which resets every number setting, not only the separators.
            if (format.IsReadOnly)
            {
                culture = (CultureInfo)culture.Clone();
                culture.NumberFormat = invariant;
            }
            else
            {
                var decimalSeparator = invariant.NumberDecimalSeparator;
                var groupSeparator = invariant.NumberGroupSeparator;

                format.CurrencyDecimalSeparator = decimalSeparator;
                format.CurrencyGroupSeparator = groupSeparator;
                format.NumberDecimalSeparator = decimalSeparator;
                format.NumberGroupSeparator = groupSeparator;
                format.PercentDecimalSeparator = decimalSeparator;
                format.PercentGroupSeparator = groupSeparator;
            }

            return culture;
        }

        public static bool TryGetCulture
        (
            [AllowNull]
            [NotNullWhen(true)]
            string languageIso2,

            [AllowNull]
            string countryIso2,

            [NotNullWhen(true)]
            out CultureInfo result
        )
        {
            // Each code is trimmed and kept only when at least two characters remain. For example,
            // " en " becomes "en", while "e" or whitespace becomes null.
            languageIso2 = languageIso2?.Trim() is string lang && lang.Length >= 2 ? lang : null;
            countryIso2 = countryIso2?.Trim() is string country && country.Length >= 2 ? country : null;

            if (languageIso2 is null)
            {
                result = default;
                return false;
            }

            // If the country is dropped, the language alone is used, so ("en", "US") gives "en-US"
            // and ("en", "x") gives "en".
            var cultureKey = countryIso2 is null
                           ? languageIso2
                           : $"{languageIso2}-{countryIso2}";

            // Unknown names yield false through CultureNotFoundException, but any other exception
            // thrown by the CultureInfo constructor propagates.
            try
            {
                result = new CultureInfo(cultureKey);
                return true;
            }
            catch (CultureNotFoundException)
            {
                result = default;
                return false;
            }
        }
    }
}
