/*
 * Picks the app's language and country and applies them to both .NET and Android.
 * ResolveCultureFromUserSetValue reads the stored "AppCulture" preference, or falls back to the
 * device language and country. It passes them to SetCulture, which clamps them to the supported
 * lists and sets every .NET culture property. It then pushes a matching Locale into the Android
 * resources and stores a RegionInfo. OnCultureChanged repeats that resolution and raises
 * CultureChanged. The device values are cached per instance, while the current country lives in a
 * static field shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.OS;
using Android.Telephony;
using Core.Enums;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Shared.Extensions;
using Core.Utilities.Comparers;
using EnumsNET;
using Java.Util;
using Xamarin.Essentials;

namespace Core.FE.XAM.Prism.Shared.Managers {
    public sealed class CultureManager : ICultureManager {
        #region Private fields

        /// <summary>
        /// Static, so every CultureManager instance sees the same country; it stays null until
        /// SetCulture first assigns it.
        /// </summary>
        [NotNull]
        [DisallowNull]
        private static string _currentCountryIso2;

        /// <summary>
        /// Lazily filled by GetDeviceLanguageIso2; a null or blank value means "not fetched yet".
        /// </summary>
        [MaybeNull]
        [AllowNull]
        private string _deviceLanguageIso2;

        /// <summary>
        /// Lazily filled by GetDeviceCountryIso2 under the same blank-means-unfetched rule.
        /// </summary>
        [MaybeNull]
        [AllowNull]
        private string _deviceCountryIso2;

        /// <summary>
        /// Assigned only by ResolveCultureFromUserSetValue; until then the RegionInfo getter builds
        /// a default region on every read.
        /// </summary>
        [MaybeNull]
        [AllowNull]
        private RegionInfo _regionInfo;

        /// <summary>
        /// Treats two cultures as equal when they are the same reference or have ordinally equal
        /// Name values, and hashes by Name (0 for null); SupportedCultures uses it to drop
        /// duplicate cultures.
        /// </summary>
        [DisallowNull]
        private readonly GenericEqualityComparer<CultureInfo> _cultureEqualityComparer = new GenericEqualityComparer<CultureInfo>(
            (first, second) => first == second || (first is not null && second is not null && string.Equals(first.Name, second.Name, StringComparison.Ordinal)),
            culture => culture is not null
                           ? culture.Name.GetHashCode()
                           : 0
        );

        #endregion

        #region Constructors

        /// <summary>
        /// SupportedLanguages is a snapshot of every Language member, so adding an enum member
        /// makes it supported here automatically; countries are fixed to "eg".
        /// </summary>
        public CultureManager() {
            SupportedLanguages = EnumsNET.Enums.GetValues<Language>(EnumMemberSelection.All)
                                         .ToArray();
            SupportedCountriesIso2 = new[] { "eg" };
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Gets the device language (lowercase 2 alpha ISO 639-1 code).
        /// </summary>
        /// <value>The device language.</value>
        private string GetDeviceLanguageIso2() {
            // Because the cache test is "not blank", a null or blank platform answer is not
            // remembered, and the next call queries the platform again.
            if (!string.IsNullOrWhiteSpace(_deviceLanguageIso2)) return _deviceLanguageIso2;

            var deviceLanguageIso2 = PlatformGetUserLanguage();
            _deviceLanguageIso2 = deviceLanguageIso2;

            return _deviceLanguageIso2;
        }

        /// <summary>
        /// Gets the device country (lowercase 2 alpha ISO 639-1 code).
        /// </summary>
        /// <value>The device country.</value>
        private string GetDeviceCountryIso2() {
            // Same caching rule as the language: a null result from PlatformGetUserCountry,
            // including one caused by an exception there, is retried on the next call.
            if (!string.IsNullOrWhiteSpace(_deviceCountryIso2)) return _deviceCountryIso2;

            var deviceCountryIso2 = PlatformGetUserCountry();
            _deviceCountryIso2 = deviceCountryIso2;

            return _deviceCountryIso2;
        }

        /// <summary>
        /// The ISO code is the enum member's Description attribute. Callers compare it ordinally
        /// with TwoLetterISOLanguageName and supported-code lists, so a description in another case
        /// or form never matches.
        /// </summary>
        [return: NotNull]
        private static string LanguageToLanguageIso2(Language lang) {
            return lang.AsString(EnumFormat.Description)!;
        }

        [return: NotNull]
        private static string LanguageToLanguageIso3(Language lang) {
            // Only English and Arabic are mapped. Since SupportedLanguages holds every Language
            // member, an added member without a case here makes SupportedLanguagesIso3 throw
            // InvalidEnumArgumentException.
            switch (lang) {
                case Language.English:
                    return "eng";
                case Language.Arabic:
                    return "ara";
                default:
                    throw new InvalidEnumArgumentException(nameof(lang), (int)lang, typeof(Language));
            }
        }

        [return: NotNull]
        private static string CountryIso2ToCountryIso3([DisallowNull] string countryIso2) {
            // Only "eg" is translated, to "egy"; any other code, including "EG" in upper case, is
            // returned unchanged.
            return countryIso2 == "eg"
                       ? "egy"
                       : countryIso2;
        }

        #endregion

        #region Public properties

        #region Supported

        /// <inheritdoc />
        [NotNull]
        public Language[] SupportedLanguages { get; }

        /// <inheritdoc />
        [NotNull]
        public string[] SupportedLanguagesIso2 => SupportedLanguages.Select(LanguageToLanguageIso2)
                                                                    .ToArray();

        /// <inheritdoc />
        [NotNull]
        public string[] SupportedLanguagesIso3 => SupportedLanguages.Select(LanguageToLanguageIso3)
                                                                    .ToArray();

        /// <inheritdoc />
        [NotNull]
        public string[] SupportedCountriesIso2 { get; }

        /// <inheritdoc />
        [NotNull]
        public string[] SupportedCountriesIso3 => SupportedCountriesIso2.Select(CountryIso2ToCountryIso3)
                                                                        .ToArray();

        /// <inheritdoc />
        [NotNull]
        public CultureInfo[] SupportedCultures {
            get {
                var supportedLanguagesIso2 = SupportedLanguagesIso2;
                var supportedCountriesIso2 = SupportedCountriesIso2;

                // Pairs each language with every supported country and also with no country. For
                // example, with two languages and "eg" this yields (lang1,eg), (lang1,null),
                // (lang2,eg), (lang2,null). Each pair goes through TryGetCulture, and grouping by
                // language keeps the first pair that resolved, so a specific culture wins over the
                // neutral one. Languages with no resolvable culture yield a null Culture, which
                // OfType removes before name-based Distinct.
                var result = supportedLanguagesIso2.SelectMany<string, (string Language, string? Country)>(
                                                        supportedLanguageIso2 => supportedCountriesIso2.SelectMany<string, (string Language, string? Country)>(
                                                                                                            supportedCountryIso2 => new[] {
                                                                                                                                              (supportedLanguageIso2, supportedCountryIso2),
                                                                                                                                              (supportedLanguageIso2, null),
                                                                                                                                          }
                                                                                                        )
                                                    )
                                                   .Select(v => (
                                                                    v.Language,
                                                                    v.Country,
                                                                    Culture: ICultureManager.TryGetCulture(v.Language, v.Country, out CultureInfo? cultureInfo)
                                                                                 ? cultureInfo
                                                                                 : null
                                                                ))
                                                   .GroupBy(v => v.Language)
                                                   .Select(group => group.FirstOrDefault(v => v.Culture is not null).Culture)
                                                   .OfType<CultureInfo>()
                                                   .Distinct(_cultureEqualityComparer)
                                                   .ToArray();

                // An empty list is never returned: if nothing resolved, the default language with
                // "eg", then the default neutral language, then the invariant culture is used.
                if (result.Length > 0) return result;

                return ICultureManager.TryGetCulture(DefaultLanguageIso2, DefaultCountryIso2, out var defaultCulture)
                           ? new[] { defaultCulture }
                           : ICultureManager.TryGetCulture(DefaultLanguageIso2, null, out var neutralDefaultCulture)
                               ? new[] { neutralDefaultCulture }
                               : new[] { CultureInfo.InvariantCulture };
            }
        }

        #endregion

        #region Default

        /// <inheritdoc />
        public Language DefaultLanguage => Language.Arabic;

        /// <inheritdoc />
        [NotNull]
        public string DefaultLanguageIso2 => LanguageToLanguageIso2(DefaultLanguage);

        /// <inheritdoc />
        [NotNull]
        public string DefaultLanguageIso3 => LanguageToLanguageIso3(DefaultLanguage);

        /// <inheritdoc />
        [NotNull]
        public string DefaultCountryIso2 => "eg";

        /// <inheritdoc />
        [NotNull]
        public string DefaultCountryIso3 => CountryIso2ToCountryIso3(DefaultCountryIso2);

        #endregion

        #region Current

        /// <summary>
        /// Returns the currently used language
        /// </summary>
        /// <value>The current language.</value>
        public Language CurrentLanguage => SupportedLanguages.Select(
                                                                  languageEnum => new {
                                                                                          EnumValue = languageEnum,
                                                                                          DescriptionValue = languageEnum.AsString(EnumFormat.Description),
                                                                                      }
                                                              )
                                                              .Where(anon => CurrentCulture.TwoLetterISOLanguageName.Equals(anon.DescriptionValue, StringComparison.Ordinal))
                                                              .ToArray() is { Length: >= 1 } found
                                   ? found[0].EnumValue
                                   : DefaultLanguage;

        /// <inheritdoc />
        [NotNull]
        public string CurrentCountryIso3 => !string.IsNullOrWhiteSpace(CurrentCountryIso2)
                                                ? SupportedCountriesIso3[Array.IndexOf(SupportedCountriesIso2, CurrentCountryIso2) is var idx and >= 0 ? idx : 0]
                                                : SupportedCountriesIso3.First();

        /// <inheritdoc />
        [NotNull]
        public CultureInfo DeviceCulture => CultureInfo.InstalledUICulture;

        /// <inheritdoc />
        [NotNull]
        public string CurrentCountryIso2 {
            // Returns the shared static field as is, so before SetCulture runs this is null
            // despite the NotNull attribute.
            get => _currentCountryIso2!;
            private set => _currentCountryIso2 = value;
        }

        /// <inheritdoc />
        [NotNull]
        public CultureInfo CurrentCulture {
            // The first non-null source wins: UI cultures are read before formatting cultures, and
            // process defaults before the current thread's. The default specific, default neutral
            // and invariant cultures are reached only when all six are null.
            get => CultureInfo.DefaultThreadCurrentUICulture
                ?? Thread.CurrentThread.CurrentUICulture
                ?? CultureInfo.CurrentUICulture
                ?? CultureInfo.DefaultThreadCurrentCulture
                ?? Thread.CurrentThread.CurrentCulture
                ?? CultureInfo.CurrentCulture
                ?? (ICultureManager.TryGetCulture(DefaultLanguageIso2, DefaultCountryIso2, out var defaultCulture)
                        ? defaultCulture
                        : null)
                ?? (ICultureManager.TryGetCulture(DefaultLanguageIso2, null, out var neutralDefaultCulture)
                        ? neutralDefaultCulture
                        : null)
                ?? CultureInfo.InvariantCulture;
            // The value first passes through FixCultureDecimalSeparators. The resulting object
            // then goes to the process defaults, which new threads pick up, and to the current
            // thread, for both formatting and UI. This makes the getter's first source return it.
            set {
                var fixedCultureInfo = ICultureManager.FixCultureDecimalSeparators(value);

                CultureInfo.DefaultThreadCurrentCulture = fixedCultureInfo;
                CultureInfo.DefaultThreadCurrentUICulture = fixedCultureInfo;
                CultureInfo.CurrentCulture = fixedCultureInfo;
                CultureInfo.CurrentUICulture = fixedCultureInfo;
                Thread.CurrentThread.CurrentCulture = fixedCultureInfo;
                Thread.CurrentThread.CurrentUICulture = fixedCultureInfo;
            }
        }

        /// <inheritdoc />
        [NotNull]
        public RegionInfo RegionInfo {
            // Until a region is resolved, each read constructs a fresh RegionInfo for the default
            // country.
            get => _regionInfo ?? new RegionInfo(DefaultCountryIso2.ToLowerInvariant());
            private set => _regionInfo = value;
        }

        #endregion

        #endregion

        #region Public methods

        /// <inheritdoc />
        [MemberNotNull(nameof(CurrentCountryIso2))]
        public void SetCulture([AllowNull] string languageIso2, [AllowNull] string countryIso2) {
            // Trimming and lowercasing lets input like " AR " match the lowercase supported codes;
            // null input stays null.
            languageIso2 = languageIso2?.Trim()
                                        .ToLowerInvariant();
            countryIso2 = countryIso2?.Trim()
                                      .ToLowerInvariant();

            // A null, blank or unsupported language falls back to the default language, and
            // likewise an unsupported country falls back to "eg". For example, ("fr", "us")
            // becomes the default language with "eg".
            var acceptedLanguage = SupportedLanguagesIso2.Contains(languageIso2)
                                       ? languageIso2!
                                       : DefaultLanguageIso2;
            var acceptedCountry = SupportedCountriesIso2.Contains(countryIso2)
                                      ? countryIso2!
                                      : DefaultCountryIso2;

            // The second attempt uses the trimmed input language, not acceptedLanguage, as a
            // neutral culture. If both lookups fail, the invariant culture is applied.
            if (ICultureManager.TryGetCulture(acceptedLanguage, acceptedCountry, out var newCulture) || ICultureManager.TryGetCulture(languageIso2, null, out newCulture))
                CurrentCulture = newCulture;
            else
                CurrentCulture = CultureInfo.InvariantCulture;

            // The accepted country is stored even when the culture fell back to invariant.
            // acceptedCountry is never null, which satisfies the MemberNotNull contract.
            CurrentCountryIso2 = acceptedCountry;
        }

        /// <summary>
        /// Resolves the culture from the stored preference, then makes Android resources and
        /// RegionInfo agree with it; SetCulture must run first because the later steps read
        /// CurrentLanguage and CurrentCountryIso2.
        /// </summary>
        public void ResolveCultureFromUserSetValue() {
            if (Preferences.ContainsKey("AppCulture")) {
                var appCulture = Preferences.Get(key: "AppCulture", defaultValue: DefaultLanguageIso2);

                // A value like "ar-eg" splits into language "ar" and country "eg". Only the first
                // two parts are used, and "ar-" gives an empty country, which SetCulture replaces
                // with the default.
                if (appCulture.Contains('-', StringComparison.Ordinal)) {
                    var splitValue = appCulture.Split(separator: '-');
                    SetCulture(splitValue[0], splitValue[1]);
                } else if (!string.IsNullOrWhiteSpace(appCulture)) {
                    // A language-only preference keeps the user's language but takes the country
                    // from the device.
                    SetCulture(appCulture, countryIso2: GetDeviceCountryIso2());
                } else {
                    // A stored but blank preference is handled as if no preference existed.
                    SetCulture(languageIso2: GetDeviceLanguageIso2(), countryIso2: GetDeviceCountryIso2());
                }
            } else {
                SetCulture(languageIso2: GetDeviceLanguageIso2(), countryIso2: GetDeviceCountryIso2());
            }

            // The locale is derived from CurrentLanguage, which is read back from the applied
            // culture. If that culture's two-letter name matches no language description, the
            // default language is pushed instead.
            var langStr = CurrentLanguage.AsString(EnumFormat.Description)!;
            var countryStr = CurrentCountryIso2;

            PlatformSetLocale(langStr, countryStr);

            // The region is built from the stored country, which SetCulture has already limited to
            // the supported list.
            RegionInfo = new RegionInfo(countryStr);
        }


        /// <inheritdoc />
        public void OnCultureChanged() {
            // Re-resolution happens before the event is raised, so handlers observe the new
            // culture.
            ResolveCultureFromUserSetValue();

            CultureChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Public events

        /// <inheritdoc />
        public event EventHandler? CultureChanged;

        #endregion

        /// <summary>
        /// On API 24 (N) and above it reads the first entry of the configuration's locale list;
        /// below that it uses the single Locale property. It returns null early when IsNull reports
        /// the configuration.
        /// </summary>
        internal static Locale? GetLocale() {
            var configuration = Android.App.Application.Context.Resources?.Configuration;
            if (configuration.IsNull()) return null;

            // Locales is dereferenced with the null-forgiving operator, so this path assumes the
            // list exists on API 24 and above.
            return Build.VERSION.SdkInt >= BuildVersionCodes.N ? configuration.Locales!.Get(0) : configuration.Locale;
        }

        /// <summary>
        /// Sets the process-wide Java default locale first, then writes the locale into the app
        /// resources configuration and applies it with the current display metrics.
        /// </summary>
        private static void SetLocale(Locale locale) {
            Locale.Default = locale;
            var resources = Android.App.Application.Context.Resources;
            var configuration = resources?.Configuration;

            if (configuration.IsNull()) return;

            // API 24 and above uses SetLocale, which updates the locale list; older levels assign
            // the single Locale property.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N) {
                configuration.SetLocale(locale);
            } else {
                configuration.Locale = locale;
            }

            resources?.UpdateConfiguration(configuration, resources.DisplayMetrics);
        }

        private static string? GetUserLanguageFromLocaleDeprecated(Android.Content.Res.Configuration? configuration)
            => configuration?.Locale?.Language;

        private static string? GetUserLanguageFromLocaleNew(Android.Content.Res.Configuration? configuration)
            => configuration?.Locales?.Get(0)?.Language;

        /// <summary>
        /// Picks the locale accessor by API level; the result may be null, and
        /// GetDeviceLanguageIso2 passes that through uncached.
        /// </summary>
        private static string? PlatformGetUserLanguage() {
            var currentConfiguration = Android.App.Application.Context.Resources?.Configuration;

            return Build.VERSION.SdkInt < BuildVersionCodes.N
                       ? GetUserLanguageFromLocaleDeprecated(currentConfiguration)
                       : GetUserLanguageFromLocaleNew(currentConfiguration);
        }

        internal static string? GetUserCountryFromLocaleDeprecated(Android.Content.Res.Configuration? configuration)
            => configuration?.Locale?.Country;

        internal static string? GetUserCountryFromLocaleNew(Android.Content.Res.Configuration? configuration)
            => configuration?.Locales?.Get(0)?.Country;

        /// <summary>
        /// Reads the country from the given context's configuration, using the same API-level split
        /// as the language lookup.
        /// </summary>
        internal static string? GetUserCountryFromLocale(Android.Content.Context innerContext) {
            var currentConfiguration = innerContext.Resources?.Configuration;

            return Build.VERSION.SdkInt < BuildVersionCodes.N
                       ? GetUserCountryFromLocaleDeprecated(currentConfiguration)
                       : GetUserCountryFromLocaleNew(currentConfiguration);
        }

        internal static string? GetUserCountryFromSimNetwork(TelephonyManager tm) {
            var simIso = tm.SimCountryIso;
            // Only a code of exactly two characters is accepted; null or any other length yields
            // null so the caller tries the next source.
            if (simIso?.Length != 2) return null;

            // Lowercased to match the supported country list, for example "EG" becomes "eg".
            return simIso.ToLowerInvariant();
        }

        internal static string? GetUserCountryFromNetwork(TelephonyManager tm) {
            //  For devices which are CDMA phones, using just the SimMcc and falling back to the context
            //    Locale to get the country
            //    http://developer.android.com/reference/android/telephony/TelephonyManager.html#getSimCountryIso%28%29
            if (tm.PhoneType == PhoneType.Cdma) return null;

            var networkIso = tm.NetworkCountryIso;
            // The same two-character rule as for the SIM code applies to the network-reported
            // country.
            if (networkIso?.Length != 2) return null;

            return networkIso.ToLowerInvariant();
        }

        /// <summary>
        /// Tries sources in order, using the first non-blank one: the SIM country, then the network
        /// country, then the locale country. When no telephony service is available it goes
        /// straight to the locale.
        /// </summary>
        private static string? PlatformGetUserCountry() {
            var currentCtx = Android.App.Application.Context;

            try {
                if (currentCtx.GetSystemService(Android.Content.Context.TelephonyService) is not TelephonyManager tm) return GetUserCountryFromLocale(currentCtx);

                // Try for the SIM country
                var simCountry = GetUserCountryFromSimNetwork(tm);
                if (!string.IsNullOrWhiteSpace(simCountry)) return simCountry;

                // If we can't get a country from the SIM, try to get the country from the tower
                var networkCountry = GetUserCountryFromNetwork(tm);
                if (!string.IsNullOrWhiteSpace(networkCountry)) return networkCountry;

                // Last resort, inspect the locale
                return GetUserCountryFromLocale(currentCtx);
            } catch (Exception) {
                // Any exception while querying telephony makes the device country unknown.
                // SetCulture then falls back to the default country, and the next call retries.
                return null;
            }
        }

        private void PlatformSetLocale(string? languageIso2, string? countryIso2) {
            // On API 26 (O) and above, Locale.Lookup matches a weighted range list against three
            // candidates. For "ar" and "eg" the list is "ar-eg;q=0.8,ar;q=0.1," followed by the
            // default language at 0.1, and the candidates are the exact, language-only and default
            // locales.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O) {
                var supportedLocales = Locale.LanguageRange.Parse($"{languageIso2}-{countryIso2};q=0.8,{languageIso2};q=0.1,{DefaultLanguageIso2};q=0.1");
                var availableLocales = new List<Locale>();
                availableLocales.Add(Locale.ForLanguageTag($"{languageIso2}-{countryIso2}")); // explicit culture-info

                availableLocales.Add(Locale.ForLanguageTag(languageIso2 ?? string.Empty)); // language-neutral culture-info
                availableLocales.Add(Locale.ForLanguageTag(DefaultLanguageIso2)); // default language
                SetLocale(Locale.Lookup(supportedLocales, availableLocales));


                return;
            }

            // Below API 26 the tag is chosen directly: language and country when both are present,
            // the language alone when only it is present, and otherwise the default language.
            var hasLang = !string.IsNullOrWhiteSpace(languageIso2);
            var hasCountry = !string.IsNullOrWhiteSpace(countryIso2);

            SetLocale(
                hasLang && hasCountry
                    ? Locale.ForLanguageTag($"{languageIso2}-{countryIso2}")
                    : hasLang
                        ? Locale.ForLanguageTag(languageIso2 ?? string.Empty)
                        : Locale.ForLanguageTag(DefaultLanguageIso2)
            );
        }
    }
}
