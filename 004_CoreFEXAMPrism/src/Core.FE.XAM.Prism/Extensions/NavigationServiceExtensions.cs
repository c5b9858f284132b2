/*
 * Navigates back to an earlier page on the current Prism navigation stack. It counts how many
 * "../" steps separate the current page from the target and optionally appends a page to push
 * afterwards. For a pure back move it marks the parameters with a Back navigation mode, preferring
 * Prism's internal parameter store reached through reflection. Failure to find the target page is
 * reported as a failed result, not an exception.
 */
using System.Reflection;

using Prism.Common;
using Prism.Navigation;

namespace Core.FE.XAM.Prism.Extensions;
public static class NavigationServiceExtensions
{
    [AllowNull, MaybeNull]
    #pragma warning disable CA1307
    private static MethodInfo _getNavigationParametersInternalMethodInfo;
    #pragma warning restore CA1307

    [return: NotNull]
    public static Task<INavigationResult> GoBackToRouteAsync(
        [DisallowNull]
        this INavigationService navigationService,
        [DisallowNull]
        string routeGoBackTo,
        [AllowNull]
        string routeToPushAfter = default,
        [AllowNull]
        INavigationParameters parameters = default,
        bool isAnimated = true)
    {
        // Splits the current path into page segments and drops empty or whitespace-only ones.
        var nav = navigationService.GetNavigationUriPath().Split("/", StringSplitOptions.RemoveEmptyEntries).Where(pageSegment => !String.IsNullOrWhiteSpace(pageSegment)).ToArray();

        var indexOfGoBackTo = nav.Select((value, i) => new
        {
            Index = i,
            Value = value
        }).FirstOrDefault(v => String.Equals(v.Value, routeGoBackTo, StringComparison.OrdinalIgnoreCase))?.Index ?? -1;

        if (indexOfGoBackTo is <= -1)
        {
            return FauxReturn();

            Task<INavigationResult> FauxReturn()
            {
                return Task.FromResult((INavigationResult)new NavigationResult
                {
                    Success = false,
                    Exception = new NavigationException($"Cannot find page \"{routeGoBackTo}\" on the stack.", (navigationService as IPageAware)?.Page)
                });
            }
        }

        // For path "/A/B/C/D" and target "B", the length is 4 and the index is 1, so this gives 2
        // and the URI becomes "../../". With routeToPushAfter "E" it becomes "../../E".
        var goBackToXTimes = nav.Length - 1 - indexOfGoBackTo;

        var fullNavUri = String.Concat(Enumerable.Repeat("../", goBackToXTimes));
        if (!String.IsNullOrWhiteSpace(routeToPushAfter))
        {
            fullNavUri += routeToPushAfter;
        }
        else
        {
            // Only a pure back move gets the NavigationMode marker. An existing marker in the
            // internal store is left untouched.
            parameters ??= new NavigationParameters();
            _getNavigationParametersInternalMethodInfo ??= typeof(NavigationParametersExtensions).GetMethod("GetNavigationParametersInternal", BindingFlags.NonPublic | BindingFlags.Static);

            var internalNavigationParameters =
                _getNavigationParametersInternalMethodInfo is { }
                    ? _getNavigationParametersInternalMethodInfo.Invoke(null, [parameters]) as INavigationParametersInternal
                    : default;

            if (internalNavigationParameters is { })
            {
                if (!internalNavigationParameters.ContainsKey(KnownInternalParameters.NavigationMode))
                {
                    internalNavigationParameters.Add(KnownInternalParameters.NavigationMode, NavigationMode.Back);
                }
            }
            else
            {
                // This fallback runs when reflection yields no internal store and adds the marker
                // through the public parameters instead.
                parameters.Add(KnownInternalParameters.NavigationMode, NavigationMode.Back);
            }
        }

        // Parameters can be null here only when a page to push was given and the caller passed
        // none.
        return parameters is { }
            ? navigationService.NavigateAsync(fullNavUri, parameters, null, isAnimated)
            : navigationService.NavigateAsync(fullNavUri, null, null, isAnimated);
    }
}
