/*
 * Multi-value converters that turn a set of bound values into one string. A string converter
 * parameter is used as a composite format whose arguments are the values in order. Without a
 * format, each value is rendered on its own and the results are joined with commas. The culture
 * comes from the binding, or else from the container's culture manager. Converting back is not
 * supported.
 */
using System.Globalization;

using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Utilities;

using Prism.Ioc;

namespace Core.FE.XAM.Prism.Converters;
public sealed class MultiValueFormatterConverter : IMultiValueConverter
{
    [NotNull]
    private static readonly Lazy<ICultureManager?> _cultureManager = new(() => ContainerLocator.Container.Resolve<ICultureManager>());

    [return: MaybeNull]
    public object Convert(
        [AllowNull]
        object?[] values,
        [DisallowNull]
        Type targetType,
        [AllowNull]
        object? parameter,
        [AllowNull]
        CultureInfo? culture)
    {
        if (values is null)
        {
            // A null values array yields null rather than an empty string.
            return default!;
        }

        CultureInfo? currentCulture = default;

        // Formattable values use the "G" format and others use ToString. A null value becomes an
        // empty slot, so ("a", null, 3) joins to "a,,3". With a format, the array supplies the
        // positional arguments, so "{0} of {1}" over (2, 5) gives "2 of 5".
        return
            parameter is not string format
                ? String.Join(",", values.Select(value => value is IFormattable formattable ? formattable.ToString("G", getCurrentCulture()).ConvertToCulture(getCurrentCulture()) : value?.ToString()))
                : String.Format(getCurrentCulture(), format, values).ConvertToCulture(getCurrentCulture());

        CultureInfo getCurrentCulture()
        {
            // Lazily caches the culture for this call so the fallback manager is consulted once at
            // most.
            return currentCulture ??= culture ?? _cultureManager.Value!.CurrentCulture;
        }
    }

    [DoesNotReturn]
    public object[] ConvertBack(
        [AllowNull]
        object? value,
        [DisallowNull]
        Type[] targetTypes,
        [AllowNull]
        object? parameter,
        [AllowNull]
        CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Like the converter above, but with a settable Format property. A string converter parameter
/// still wins over Format. The comma-joined fallback is used only when both the parameter and
/// Format are absent.
/// </summary>
public sealed class MultiValueFormatterConverterWithFormat : IMultiValueConverter
{
    [MaybeNull, AllowNull]
    public string Format { get; set; }

    [NotNull]
    private static readonly Lazy<ICultureManager?> _cultureManager = new(() => ContainerLocator.Container.Resolve<ICultureManager>());

    [return: MaybeNull]
    public object Convert(
        [AllowNull]
        object?[] values,
        [DisallowNull]
        Type targetType,
        [AllowNull]
        object? parameter,
        [AllowNull]
        CultureInfo? culture)
    {
        if (values is null)
        {
            return default!;
        }

        CultureInfo? currentCulture = default;

        // Format is captured into formatProperty so the branch and the String.Format call use the
        // same non-null value.
        return
            parameter is not string format
                ? Format is not { } formatProperty
                    ? String.Join(",", values.Select(value => value is IFormattable formattable ? formattable.ToString("G", getCurrentCulture()).ConvertToCulture(getCurrentCulture()) : value?.ToString()))
                    : String.Format(getCurrentCulture(), formatProperty, values).ConvertToCulture(getCurrentCulture())
                : String.Format(getCurrentCulture(), format, values).ConvertToCulture(getCurrentCulture());

        CultureInfo getCurrentCulture()
        {
            return currentCulture ??= culture ?? _cultureManager.Value!.CurrentCulture;
        }
    }

    [DoesNotReturn]
    public object[] ConvertBack(
        [AllowNull]
        object? value,
        [DisallowNull]
        Type[] targetTypes,
        [AllowNull]
        object? parameter,
        [AllowNull]
        CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}
