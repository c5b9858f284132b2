/*
 * Formats a bound DateTime as display text. The culture comes from the binding when given,
 * otherwise from the culture manager resolved from the Prism container. Converting back throws
 * NotSupportedException.
 */
using System.Globalization;

using Core.Extensions;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Utilities;

using Prism.Ioc;

namespace Core.FE.XAM.Prism.Converters;
public sealed class DateTimeFormatterConverter : IValueConverter
{
    [NotNull]
    private static readonly Lazy<ICultureManager?> _cultureManager = new(() => ContainerLocator.Container.Resolve<ICultureManager>());

    [return: NotNull]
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
        CultureInfo? currentCulture = default;

        // Any value that cannot be read as a DateTime produces an empty string. A string parameter
        // acts as a composite format with the date as argument zero, for example "Due {0:d}".
        var (succeeded, tempDateTime) = value.TryGetValueType<DateTime>();

        return
            !succeeded
                ? String.Empty
                : parameter is not string format
                    ? tempDateTime!.Value.ToString(getCurrentCulture()).ConvertToCulture(getCurrentCulture())
                    : String.Format(getCurrentCulture(), format, tempDateTime).ConvertToCulture(getCurrentCulture());

        CultureInfo getCurrentCulture()
        {
            // The culture is resolved at most once per call and reused by every later format step
            // in it.
            return currentCulture ??= culture ?? _cultureManager.Value!.CurrentCulture;
        }
    }

    [DoesNotReturn]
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
        throw new NotSupportedException();
    }
}
