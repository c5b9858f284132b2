/*
 * Derives culture-dependent display values from an ICultureManager. The first is a currency symbol
 * that falls back to the ISO code when the current language is not found among the cultures of the
 * current region. The second is the text flow direction, given in both the Prism and the
 * Xamarin.Forms enum. The currency lookup keeps a process-wide cache of the specific cultures
 * found per region, filled on the first request for each region. Both flow direction methods go
 * through GetIsLeftToRight, which reads the current culture's right-to-left flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

using EnumsNET;

using Prism.AppModel;

using Xamarin.Forms;

using Core.Enums;
using Core.FE.Managers.Abstractions.Interfaces;

namespace Core.FE.XAM.Prism.Extensions
{
    public static class CultureManagerExtensions
    {
        /// <summary>
        /// On some platforms, <see cref="CultureInfo.CurrentCulture"/>.<see cref="RegionInfo.CurrencySymbol"/>
        /// is aligned with <see cref="CultureInfo.CurrentUICulture"/>.<see cref="CultureInfo.TwoLetterISOLanguageName"/>
        /// This function corrects this problem to properly return the symbol of the currency of the Region that
        /// matches the <see cref="CultureInfo.CurrentCulture"/>.<see cref="RegionInfo.CurrencySymbol"/>.
        /// </summary>
        public static string GetCurrencySymbol([DisallowNull] this ICultureManager cultureManager)
        {
            if (cultureManager == null)
            {
                throw new ArgumentNullException(nameof(cultureManager));
            }

            var currentLanguage = cultureManager.CurrentLanguage;
            var regionInfo = cultureManager.RegionInfo;

            var regionInfoTwoLetterIsoRegionName = regionInfo.TwoLetterISORegionName;
            var regionInfoThreeLetterIsoRegionName = regionInfo.ThreeLetterISORegionName;
            // The cache key pairs both region codes; for example FR and FRA give FR-FRA.
            var dictionaryKey = regionInfoTwoLetterIsoRegionName + "-" + regionInfoThreeLetterIsoRegionName;

            CultureInfo[] cultureInfos;

            if (_culturesForLangDict.TryGetValue(dictionaryKey, out var culturesInfos))
            {
                cultureInfos = culturesInfos;
            }
            else
            {
                // On a cache miss, scans all specific cultures for names ending in either region
                // code, using a case-sensitive ordinal match; for region CH this keeps names such
                // as fr-CH and de-CH. The result, even an empty array, is stored, so the scan runs
                // once per key.
                cultureInfos = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                                          .Where(
                                              x => x.Name.EndsWith(
                                                       regionInfoTwoLetterIsoRegionName,
                                                       StringComparison.Ordinal
                                                   )
                                                || x.Name.EndsWith(
                                                       regionInfoThreeLetterIsoRegionName,
                                                       StringComparison.Ordinal
                                                   )
                                          )
                                          .ToArray();

                _culturesForLangDict.Add(dictionaryKey, cultureInfos);
            }

            // The language enum's Description text must equal one of the matched cultures'
            // two-letter language names exactly, because the comparison is ordinal and
            // case-sensitive; with an empty array the check is false.
            var isRegionSpecificLanguage = cultureInfos.Select(x => x.TwoLetterISOLanguageName)
                                                       .ToArray()
                                                       .Contains(
                                                            currentLanguage.AsString(EnumFormat.Description),
                                                            StringComparer.Ordinal
                                                        );
            // Example: region CH with matched cultures fr-CH and de-CH; a description of de is
            // found and the regional CurrencySymbol is returned, while a description missing from
            // that list returns ISOCurrencySymbol, the three-letter code such as CHF.
            if (!isRegionSpecificLanguage)
            {
                return regionInfo.ISOCurrencySymbol;
            }

            return regionInfo.CurrencySymbol;
        }

        public static global::Prism.AppModel.FlowDirection GetPrismFlowDirection([DisallowNull] this ICultureManager cultureManager)
        {
            if (cultureManager == null)
            {
                throw new ArgumentNullException(nameof(cultureManager));
            }

            // Right-to-left cultures map to RightToLeft; every other culture maps to LeftToRight.
            var isLeftToRight = cultureManager.GetIsLeftToRight();

            if (!isLeftToRight)
            {
                return global::Prism.AppModel.FlowDirection.RightToLeft;
            }

            return global::Prism.AppModel.FlowDirection.LeftToRight;
        }

        public static Xamarin.Forms.FlowDirection GetXamarinFormsFlowDirection([DisallowNull] this ICultureManager cultureManager)
        {
            if (cultureManager == null)
            {
                throw new ArgumentNullException(nameof(cultureManager));
            }

            var isLeftToRight = cultureManager.GetIsLeftToRight();

            if (!isLeftToRight)
            {
                return Xamarin.Forms.FlowDirection.RightToLeft;
            }

            return Xamarin.Forms.FlowDirection.LeftToRight;
        }

        /// <summary>
        /// The null check guards callers at run time; DisallowNull is only a compiler hint and does
        /// not stop a null argument.
        /// </summary>
        public static bool GetIsLeftToRight([DisallowNull] this ICultureManager cultureManager)
        {
            if (cultureManager == null)
            {
                throw new ArgumentNullException(nameof(cultureManager));
            }

            return GetIsLeftToRightInternal(cultureManager);
        }

        private static bool GetIsLeftToRightInternal(ICultureManager cultureManager)
        {
            return !cultureManager.CurrentCulture.TextInfo.IsRightToLeft;
        }

        /// <summary>
        /// Shared by all calls for the life of the process and never pruned, so it grows by one
        /// entry per distinct region pair requested.
        /// </summary>
        private static readonly Dictionary<string, CultureInfo[]> _culturesForLangDict = new(StringComparer.Ordinal);
    }
}
