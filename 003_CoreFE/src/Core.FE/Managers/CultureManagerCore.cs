using Core.Enums;
using Core.Extensions;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.Utilities.Comparers;
using EnumsNET;
using JetBrains.Annotations;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using System.Linq;
using NotNullAttribute = System.Diagnostics.CodeAnalysis.NotNullAttribute;

namespace Core.FE.Managers
{
    /// <summary>
    /// The culture-manager implementation for multi-language and multi-country support within .Net Core.
    /// </summary>
    /// <remarks>
    /// The ISO-codes used by the API are the <b>three</b> character ones, but cultures use the
    /// <b>two</b> characters which can produce inconsistencies - and an unpleasant debugging experience
    /// - hence keep backward compatibility by continuing to rely on the <b>two</b> characters where
    /// possible, also because database data already uses those.
    /// </remarks>
    public sealed class CultureManagerCore : ICultureManager
    {
        #region private methods

        /// <summary>
        /// Converts the <paramref name="lang"/> to its two-letter description as per the enumeration.
        /// </summary>
        /// <param name="lang">The <see cref="Language"/> to convert.</param>
        /// <returns>The ISO-code <b>Language.en = "en"</b> and <b>Language.ar = "ar"</b>.</returns>
        [MustUseReturnValue("The value returned from conversion is irrelevant on its own.")]
        [return: NotNull]
        private static string LanguageToLanguageIso2(Language lang)
        {
            return lang.AsString(EnumFormat.Description);
        }

        /// <summary>
        /// Converts the <paramref name="lang"/> to its three-letter description as per the enumeration.
        /// </summary>
        /// <param name="lang">The <see cref="Language"/> to convert.</param>
        /// <returns>The ISO-code <b>Language.en = "eng"</b> and <b>Language.ar = "ara"</b>.</returns>
        /// <exception cref="InvalidEnumArgumentException">
        /// The enumeration <paramref name="lang"/> is unrecognized.
        /// </exception>
        [MustUseReturnValue("The value returned from conversion is irrelevant on its own.")]
        [return: NotNull]
        private static string LanguageToLanguageIso3(Language lang)
        {
            return lang switch
            {
                Language.Default => "eng",
                Language.Arabic  => "ara",
                _                => throw new InvalidEnumArgumentException(nameof(lang), (int)lang, typeof(Language))
            };
        }

        /// <summary>
        /// Converts <paramref name="countryIso2"/> to its three-letter ISO 3166-1
        /// alpha-3 code.
        /// </summary>
        /// <param name="countryIso2">The two-letter ISO 3166-1 alpha-2, e.g. <b>eg</b>.</param>
        /// <returns>The three-letter code, e.g. <b>egy</b>.</returns>
        /// <remarks>
        /// Only <c>eg</c> (<b>egy</b>) is mapped explicitly, matching
        /// <see cref="SupportedCountriesIso2"/> and <see cref="DefaultCountryIso2"/>.
        /// Any other value is returned as-is.
        /// </remarks>
        [MustUseReturnValue("The value returned from conversion is irrelevant on its own.")]
        [return: NotNull]
        private static string CountryIso2ToCountryIso3([DisallowNull] string countryIso2)
        {
            return countryIso2 switch
            {
                "eg" => "egy",
                _    => countryIso2
            };
        }

        #endregion private methods

        #region public properties

        /// <summary>
        /// Gets an <see langword="array"/> of supported <see cref="Language"/> values.
        /// </summary>
        public Language[] SupportedLanguages
        {
            [return: NotNull]
            get => EnumsNET.Enums.GetValues<Language>().ToArray();
        }

        /// <summary>
        /// Gets an <see langword="array"/> of supported <b>two-letter ISO-code language cultures</b>
        /// matching the <see cref="Language"/> enumeration.
        /// </summary>
        public string[] SupportedLanguagesIso2
        {
            [return: NotNull]
            get => SupportedLanguages.Select(LanguageToLanguageIso2).ToArray();
        }

        /// <summary>
        /// Gets an <see langword="array"/> of supported <b>three-letter ISO-code language cultures</b>
        /// matching the <see cref="Language"/> enumeration.
        /// </summary>
        public string[] SupportedLanguagesIso3
        {
            [return: NotNull]
            get => SupportedLanguages.Select(LanguageToLanguageIso3).ToArray();
        }

        /// <summary>
        /// Gets an <see langword="array"/> of supported <b>two-letter ISO-code country cultures</b>.
        /// </summary>
        /// <remarks>Egypt is the only supported country.</remarks>
        public string[] SupportedCountriesIso2
        {
            get => new[]
            {
                "eg"
            };
        }

        /// <summary>
        /// Gets an <see langword="array"/> of supported <b>three-letter ISO-code country cultures</b>.
        /// </summary>
        public string[] SupportedCountriesIso3
        {
            get => SupportedCountriesIso2.Select(CountryIso2ToCountryIso3).ToArray();
        }

        /// <summary>
        /// Equality comparer for <see cref="CultureInfo"/>, used to cut down duplicates in
        /// <see cref="SupportedCultures"/>: same reference is equal, otherwise equal
        /// when the culture names match.
        /// </summary>
        [NotNull]
        private readonly GenericEqualityComparer<CultureInfo> _cultureEqualityComparer = new(
            (first, second) => ReferenceEquals(first, second) || (first is not null && second is not null && string.Equals(first.Name, second.Name, StringComparison.Ordinal)),
            culture => culture is not null ? culture.Name.GetHashCode() : 0
        );

        /// <summary>
        /// Gets an <see langword="array"/> of supported <see cref="CultureInfo"/> combinations
        /// matching both <see cref="SupportedLanguagesIso2"/> and <see cref="SupportedCountriesIso2"/>.
        /// </summary>
        public CultureInfo[] SupportedCultures
        {
            get
            {
                var supportedLanguagesIso2 = SupportedLanguagesIso2;
                var supportedCountriesIso2 = SupportedCountriesIso2;

                var cultures = supportedLanguagesIso2
                    .SelectMany(supportedLanguageIso2 => supportedCountriesIso2
                        .SelectMany(supportedCountryIso2 => new[]
                        {
                            // Try to get culture with country code first,
                            // then fallback to without country, just in case.
                            new {Language = supportedLanguageIso2, Country = supportedCountryIso2},
                            new {Language = supportedLanguageIso2, Country = (string?)null}
                        })
                    )
                    .Select(v => new
                    {
                        v.Language,
                        v.Country,
                        Culture = ICultureManager.TryGetCulture(v.Language, v.Country, out var culture) ? culture : default
                    })
                    .GroupBy(v => v.Language)
                    .Select(group => group.FirstOrDefault(v => v.Culture is not null)?.Culture)
                    .OfType<CultureInfo>()
                    .Distinct(_cultureEqualityComparer)
                    .ToArray();

                if (cultures.Length > 0)
                    return cultures;

                return ICultureManager.TryGetCulture(DefaultLanguageIso2, DefaultCountryIso2, out var cultureDefault)
                    ? new[] {cultureDefault}
                    : ICultureManager.TryGetCulture(DefaultLanguageIso2, null, out var cultureDefaultForAnyCountry)
                        ? new[] {cultureDefaultForAnyCountry}
                        : new[] {CultureInfo.InvariantCulture};
            }
        }

        /// <summary>
        /// Gets the default <see cref="Language"/> - <b>Language.Default</b>.
        /// </summary>
        public Language DefaultLanguage => Language.Default;

        /// <summary>
        /// Gets the default <b>two-letter ISO-code language culture</b> - <b>"en"</b>.
        /// </summary>
        public string DefaultLanguageIso2
        {
            get => LanguageToLanguageIso2(DefaultLanguage);
        }

        /// <summary>
        /// Gets the default <b>three-letter ISO-code language culture</b> - <b>"eng"</b>.
        /// </summary>
        public string DefaultLanguageIso3
        {
            get => LanguageToLanguageIso3(DefaultLanguage);
        }

        /// <summary>
        /// Gets the default <b>two-letter ISO-code country culture</b> - <b>"eg"</b>.
        /// </summary>
        public string DefaultCountryIso2 => "eg"; // Egypt-only.

        /// <summary>
        /// Gets the default <b>three-letter ISO-code country culture</b> - <b>"egy"</b>.
        /// </summary>
        public string DefaultCountryIso3
        {
            get => CountryIso2ToCountryIso3(DefaultCountryIso2);
        }

        /// <summary>
        /// Gets the <see cref="Language"/> used for the current <see cref="CultureInfo"/>.
        /// </summary>
        public Language CurrentLanguage
        {
            [return: NotNull]
            get
            {
                var results = SupportedLanguages
                    .Select(languageEnum => new
                    {
                        EnumValue = languageEnum,
                        DescriptionValue = languageEnum.AsString(EnumFormat.Description)
                    })
                    .Where(anon => CurrentCulture.TwoLetterISOLanguageName.Equals(anon.DescriptionValue, StringComparison.Ordinal))
                    .ToArray();

                return results.Length >= 1 ? results[0].EnumValue : DefaultLanguage;
            }
        }

        /// <summary>
        /// Gets the <b>two-letter ISO-code country culture</b> of the current <see cref="CultureInfo"/>.
        /// </summary>
        public string CurrentCountryIso2
        {
            [return: NotNull]
            get => _currentCountryIso2;

            [param: DisallowNull]
            private set => _currentCountryIso2 = value;
        }

        [NotNull, DisallowNull]
        private string _currentCountryIso2;

        /// <summary>
        /// Gets the <b>three-letter ISO-code country culture</b> of the current <see cref="CultureInfo"/>
        /// e.g. <b>egy</b>.
        /// </summary>
        public string CurrentCountryIso3
        {
            [return: NotNull]
            get => string.IsNullOrWhiteSpace(CurrentCountryIso2)
                ? SupportedCountriesIso3[Math.Max(Array.IndexOf(SupportedCountriesIso2, CurrentCountryIso2), 0)]
                : SupportedCountriesIso3.First(); // Handle well-known unset-value scenarios.
        }

        /// <summary>
        /// Gets the <see cref="CultureInfo"/> corresponding to the device/machine language used.
        /// </summary>
        /// <example><b>Windows</b> is commonly based on the registry setting at:<br/>
        /// <b>HKCU/Control Panel/International/LocaleName</b> - e.g. "en-US".</example>
        /// <remarks>
        /// The underlying location is platform-specific, e.g. for Windows it would be:<br/>
        /// <b>HKCU/Control Panel/International/LocaleName</b> - which is different to
        /// <b>CultureInfo.CurrentCulture</b>.
        /// </remarks>
        /// <seealso href="https://learn.microsoft.com/en-us/windows/win32/intl/user-interface-language-management" />
        /// <seealso href="https://learn.microsoft.com/en-us/dotnet/api/system.globalization.cultureinfo.installeduiculture"/>
        public CultureInfo DeviceCulture
        {
            [return: NotNull]
            get => CultureInfo.InstalledUICulture;
        }

        /// <summary>
        /// Gets or sets the <see cref="CultureInfo"/> used while displaying culture-specific resources.
        /// </summary>
        /// <remarks>
        /// Setting this value applies the same culture to the default-thread, current and
        /// current-thread cultures and UI cultures alike.
        /// </remarks>
        public CultureInfo CurrentCulture
        {
            [return: NotNull]
            get =>
                CultureInfo.DefaultThreadCurrentUICulture ??
                Thread.CurrentThread.CurrentUICulture ??
                CultureInfo.CurrentUICulture ??
                CultureInfo.DefaultThreadCurrentCulture ??
                Thread.CurrentThread.CurrentCulture ??
                CultureInfo.CurrentCulture ??
                (ICultureManager.TryGetCulture(DefaultLanguageIso2, DefaultCountryIso2, out var cultureDefault)
                    ? cultureDefault
                    : ICultureManager.TryGetCulture(DefaultLanguageIso2, null, out var cultureDefaultForAnyCountry)
                        ? cultureDefaultForAnyCountry
                        : CultureInfo.InvariantCulture);

            [param: DisallowNull]
            set
            {
                CultureInfo.DefaultThreadCurrentCulture = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;

                CultureInfo.CurrentCulture = value;
                CultureInfo.CurrentUICulture = value;

                Thread.CurrentThread.CurrentCulture = value;
                Thread.CurrentThread.CurrentUICulture = value;
            }
        }

        /// <summary>
        /// Gets the <b>RegionInfo</b> used e.g. for <b>TimeZone</b>.
        /// </summary>
        /// <remarks><b>RegionInfo.CurrentRegion</b> doesn't work out on other platforms e.g. Android</remarks>
        public RegionInfo RegionInfo
        {
            [return: NotNull]
            get => _regionInfo ?? new RegionInfo(DefaultCountryIso2.ToLowerInvariant());

            [param: DisallowNull]
            private set => _regionInfo = value;
        }

        [DisallowNull, MaybeNull]
        private RegionInfo _regionInfo;

        #endregion public properties

        #region public methods

        /// <summary>
        /// Sets the current <b>UI</b> culture used for localization by adjusting both culture and
        /// country.
        /// </summary>
        /// <param name="languageIso2">
        /// The <b>two-letter ISO-code language</b> corresponding to a value in the enumeration
        /// <see cref="Language"/> to set the actual culture language e.g. "en" or "ar".
        /// </param>
        /// <param name="countryIso2">
        /// The <b>two-letter ISO-code country</b> corresponding to a value in
        /// <see cref="SupportedCountriesIso2"/> to set the actual culture country e.g. "eg".
        /// </param>
        /// <remarks>
        /// <b>CultureInfo.DefaultThreadCurrentCulture</b> is used to set the culture globally
        /// which could be done on a per-request basis instead.<br/>
        /// <b>CultureInfo.CurrentCulture</b> is used to set the culture on the current thread.
        /// </remarks>
        [MemberNotNull(nameof(CurrentCountryIso2))]
        public void SetCulture([AllowNull] string languageIso2, [AllowNull] string countryIso2)
        {
            languageIso2 = languageIso2?.Trim().ToLowerInvariant();
            countryIso2 = countryIso2?.Trim().ToLowerInvariant();

            // Set the allowed culture language or default if no match.
            var language = SupportedLanguagesIso2.Contains(languageIso2)
                ? languageIso2
                : DefaultLanguageIso2;

            // Set the allowed culture country or default if no match.
            var country = SupportedCountriesIso2.Contains(countryIso2)
                ? countryIso2
                : DefaultCountryIso2;

            // Try to find and apply the culture first.
            if (ICultureManager.TryGetCulture(language, country, out var culture))
            {
                CurrentCulture = culture;
            }
            else
            {
                if (ICultureManager.TryGetCulture(languageIso2, null, out var anyCulture))
                {
                    CurrentCulture = anyCulture;
                }
                else
                {
                    CurrentCulture = CultureInfo.InvariantCulture;
                }
            }

            // Finally, set the supporting culture properties.
            CurrentCountryIso2 = country;
            RegionInfo = new RegionInfo(country);
        }
        
        /// <summary>
        /// Resolves the culture from a user-set value; this implementation does nothing.
        /// </summary>
        public void ResolveCultureFromUserSetValue()
        {
        }
        
        /// <summary>
        /// Raises the <see cref="CultureManagerCore.CultureChanged"/> event.
        /// </summary>
        public void OnCultureChanged()
        {
            // Notify the subscriptions about the event.
            CultureChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when <see cref="CurrentCulture"/> value changes.
        /// </summary>
        public event EventHandler CultureChanged;

        #endregion public methods
    }
}
