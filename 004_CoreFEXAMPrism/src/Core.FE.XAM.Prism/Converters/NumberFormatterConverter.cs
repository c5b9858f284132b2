/*
 * Turns numbers into culture-formatted text for bindings and parses text back into a chosen
 * numeric type. Convert formats the value with the string parameter when the value is recognised
 * as a number and a parameter string is present; otherwise it uses the general "G" format, or
 * plain ToString for values that are not IFormattable. Both directions use the binding's culture
 * when one is given and otherwise fall back to the ICultureManager from the Prism container.
 * ConvertBack picks a parse routine by target type and yields null whenever parsing fails.
 */
using System.Globalization;

using Core.Extensions;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Utilities;

using Prism.Ioc;

namespace Core.FE.XAM.Prism.Converters;
public sealed class NumberFormatterConverter : IValueConverter
{
    /// <summary>
    /// Static and lazy, so every instance shares one manager, resolved from the container on first
    /// use. The container must therefore be ready before the first conversion that arrives without
    /// a culture.
    /// </summary>
    [NotNull]
    private static readonly Lazy<ICultureManager?> _cultureManager = new(() => ContainerLocator.Container.Resolve<ICultureManager>());

    [return: MaybeNull]
    public object Convert(
        [AllowNull]
        object? value,
        [DisallowNull]
        Type targetType,
        [AllowNull]
        object? parameter,
        [AllowNull]
        CultureInfo? culture)
    {
        // Filled at most once per call by getCurrentCulture. A value that is not IFormattable and
        // has no format never touches the culture manager.
        CultureInfo? currentCulture = default;

        var (succeeded, number) = value.TryGetNumber();

        // The parameter is a composite format passed to String.Format, so "{0:N2}" with 1234.5
        // under en-US gives "1,234.50". A bare "N2" has no placeholder and comes back as the
        // literal text "N2".
        return
            !succeeded || parameter is not string format
                ? number is not IFormattable formattable
                    ? number?.ToString()
                    : formattable.ToString("G", getCurrentCulture()).ConvertToCulture(getCurrentCulture())
                : String.Format(getCurrentCulture(), format, number).ConvertToCulture(getCurrentCulture());

        CultureInfo getCurrentCulture()
        {
            // The binding culture wins over the manager's current culture, and ??= stores the
            // choice for the rest of the call.
            return currentCulture ??= culture ?? _cultureManager.Value!.CurrentCulture;
        }
    }

    /// <summary>
    /// Returns a boxed value of the underlying numeric type, or null when the text does not parse
    /// or the target type is not one of the listed numeric types.
    /// </summary>
    [return: MaybeNull]
    public object ConvertBack(
        [AllowNull]
        object? value,
        [DisallowNull]
        Type targetType,
        [AllowNull]
        object? parameter,
        [AllowNull]
        CultureInfo? culture)
    {
        // Resolved eagerly here, unlike in Convert, so the manager is touched whenever no culture
        // is supplied.
        var parseCulture = culture ?? _cultureManager.Value!.CurrentCulture;

        // A nullable target and its plain type share one branch, and a failed parse returns null
        // even for a non-nullable target. Integer types use NumberStyles.Integer, so "1,000" for
        // int gives null, and out-of-range text such as "300" for byte also gives null. Float and
        // double also accept exponents and group separators. Decimal uses NumberStyles.Number,
        // which allows separators but not exponents.
        return
            targetType == typeof(byte) || targetType == typeof(byte?)
                ? byte.TryParse(value?.ToString(), NumberStyles.Integer, parseCulture, out var byteResult)
                    ? byteResult
                    : null
                : targetType == typeof(sbyte) || targetType == typeof(sbyte?)
                    ? sbyte.TryParse(value?.ToString(), NumberStyles.Integer, parseCulture, out var sbyteResult)
                        ? sbyteResult
                        : null
                    : targetType == typeof(ushort) || targetType == typeof(ushort?)
                        ? ushort.TryParse(value?.ToString(), NumberStyles.Integer, parseCulture, out var ushortResult)
                            ? ushortResult
                            : null
                        : targetType == typeof(short) || targetType == typeof(short?)
                            ? short.TryParse(value?.ToString(), NumberStyles.Integer, parseCulture, out var shortResult)
                                ? shortResult
                                : null
                            : targetType == typeof(uint) || targetType == typeof(uint?)
                                ? uint.TryParse(value?.ToString(), NumberStyles.Integer, parseCulture, out var uintResult)
                                    ? uintResult
                                    : null
                                : targetType == typeof(int) || targetType == typeof(int?)
                                    ? int.TryParse(value?.ToString(), NumberStyles.Integer, parseCulture, out var intResult)
                                        ? intResult
                                        : null
                                    : targetType == typeof(ulong) || targetType == typeof(ulong?)
                                        ? ulong.TryParse(value?.ToString(), NumberStyles.Integer, parseCulture, out var ulongResult)
                                            ? ulongResult
                                            : null
                                        : targetType == typeof(long) || targetType == typeof(long?)
                                            ? long.TryParse(value?.ToString(), NumberStyles.Integer, parseCulture, out var longResult)
                                                ? longResult
                                                : null
                                            : targetType == typeof(float) || targetType == typeof(float?)
                                                ? float.TryParse(value?.ToString(), NumberStyles.Float | NumberStyles.AllowThousands, parseCulture, out var floatResult)
                                                    ? floatResult
                                                    : null
                                                : targetType == typeof(double) || targetType == typeof(double?)
                                                    ? double.TryParse(value?.ToString(), NumberStyles.Float | NumberStyles.AllowThousands, parseCulture, out var doubleResult)
                                                        ? doubleResult
                                                        : null
                                                    : targetType == typeof(decimal) || targetType == typeof(decimal?)
                                                        ? decimal.TryParse(value?.ToString(), NumberStyles.Number, parseCulture, out var decimalResult)
                                                            ? decimalResult
                                                            : null
                                                        : null;
    }
}
