/*
 * Finds the Xamarin.Forms page that is actually showing, lists a page's chain of parents, and
 * gathers the pages reachable from a page, each with its INavigation. GetCurrentPage first jumps
 * to the topmost Rg popup or, failing that, to the page's topmost modal, then descends through
 * flyout, tabbed, navigation and content-page stacks. GetAllINavigationInstancesDictionary
 * recursively walks container children and navigation stacks into one shared dictionary, which
 * also serves as the visited set, and visits modals and popups only from the outermost call.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Core.FE.XAM.Prism.Shared.Helpers;

public static class PageTreeWalker
{
    /// <summary>
    /// Sets how far GetAllINavigationInstancesDictionary descends into containers: Current follows
    /// only the visible child (detail, current tab, top of navigation page), and Full follows every
    /// child page.
    /// </summary>
    public enum NavigationWalkingMode
    {
        Current,
        Full,
    }

    public static Page? GetCurrentPage(
        [AllowNull] this Page? page,
        bool skipModal = false,
        bool skipPopUp = false
    )
    {
        // Each pass either swaps page for the topmost popup or modal and repeats, or breaks. A
        // swap sets both skip flags, so the next pass breaks, and at most one popup or modal jump
        // is taken.
        for (; ; )
        {
            if (page is null)
            {
                return null;
            }

            // Popups come from the global Rg popup stack rather than from page, and they are
            // checked before modals, so an open popup wins over any modal page.
            if (skipPopUp is false && PopupNavigation.Instance.PopupStack is not null)
            {
                var popUpCount = PopupNavigation.Instance.PopupStack.Count;

                if (popUpCount >= 1)
                {
                    var popUpVersion = PopupNavigation.Instance.PopupStack[popUpCount - 1];

                    if (popUpVersion is not null)
                    {
                        // When the top popup is the page passed in, it is returned as is, without
                        // going through the container switch below.
                        if (ReferenceEquals(popUpVersion, page))
                        {
                            return page;
                        }

                        page = popUpVersion;

                        skipModal = true;
                        skipPopUp = true;
                        continue;
                    }
                }
            }

            if (skipModal)
            {
                break;
            }

            var modalStack = page.Navigation.ModalStack;

            if (modalStack is not null)
            {
                var count = modalStack.Count;

                // An empty modal stack leaves page unchanged, and control goes on to the container
                // switch.
                if (count < 1)
                {
                    break;
                }

                var current = modalStack[count - 1];

                if (current is null)
                {
                    break;
                }

                if (ReferenceEquals(current, page))
                {
                    return page;
                }

                page = current;

                skipModal = true;
                skipPopUp = true;
                continue;
            }

            break;
        }

        // Descends into the visible child of container pages, and every recursive call sets both
        // skip flags, so popups and modals are checked only at the outermost level. For example, a
        // NavigationPage root with no popup or modal recurses into its CurrentPage, and if that is
        // a ContentPage whose navigation stack top is another page, the walk continues into that
        // page.
        return page switch
        {
            MasterDetailPage masterDetailPage
                => GetCurrentPage(masterDetailPage.Detail, skipModal: true, skipPopUp: true),
            FlyoutPage flyoutPage
                => GetCurrentPage(flyoutPage.Detail, skipModal: true, skipPopUp: true),
            ContentPage contentPage
                => contentPage.Navigation.NavigationStack is not null
                    && contentPage.Navigation.NavigationStack.Count >= 1
                    && contentPage.Navigation.NavigationStack[
                        contentPage.Navigation.NavigationStack.Count - 1
                    ] is not null
                    and var current
                    && !ReferenceEquals(current, contentPage)
                        ? GetCurrentPage(current, skipModal: true, skipPopUp: true)
                        : contentPage,
            MultiPage<Page> multiPage
                => GetCurrentPage(multiPage.CurrentPage, skipModal: true, skipPopUp: true),
            NavigationPage navigationPage
                => GetCurrentPage(navigationPage.CurrentPage, skipModal: true, skipPopUp: true),
            not null
                => page,
            _
                => null
        };
    }

    /// <summary>
    /// Lazily yields the page itself (when returnSelf is true) and then each Parent in turn. It
    /// stops at the first parent that is not a Page, and a null page yields nothing.
    /// </summary>
    public static IEnumerable<Page> GetAllPageParents(
        [AllowNull] this Page? page,
        bool returnSelf = true
    )
    {
        if (page is null)
        {
            yield break;
        }

        if (returnSelf)
        {
            yield return page;
        }

        var currentPage = page;

        while (currentPage.Parent is Page currentParent)
        {
            yield return currentParent;
            currentPage = currentParent;
        }
    }

    public static Dictionary<Page, INavigation> GetAllINavigationInstancesDictionary(
        [AllowNull] this Page? page,
        [AllowNull] Dictionary<Page, INavigation>? navigationInstances = default,
        NavigationWalkingMode navigationWalkingMode = NavigationWalkingMode.Full,
        bool includeModal = true,
        bool includePopUp = true
    )
    {
        // The dictionary is both the result and the visited set, and a dictionary supplied by the
        // caller is filled in place and returned.
        navigationInstances ??= [];

        if (page is null)
        {
            return navigationInstances;
        }

        // A page that is already present stops the recursion, so a page reachable along several
        // paths, or through a cycle, is walked only once.
        if (navigationInstances.TryAdd(page, page.Navigation) is false)
        {
            return navigationInstances;
        }

        // Picks the container children to visit by walking mode. A page that is not a flyout,
        // multi-page or navigation page contributes none, and so does an enum value other than
        // Current or Full.
        IEnumerable<Page> instances =
            page switch
            {
                FlyoutPage flyoutPage
                    => navigationWalkingMode switch
                    {
                        NavigationWalkingMode.Current
                            => [flyoutPage.Detail],
                        NavigationWalkingMode.Full
                            => [flyoutPage.Flyout, flyoutPage.Detail],
                        _
                            => []
                    },
                MultiPage<Page> multiPage
                    => navigationWalkingMode switch
                    {
                        NavigationWalkingMode.Current
                            => [multiPage.CurrentPage],
                        NavigationWalkingMode.Full
                            => multiPage.Children,
                        _
                            => []
                    },
                NavigationPage navigationPage
                    => navigationWalkingMode switch
                    {
                        NavigationWalkingMode.Current
                            => [navigationPage.CurrentPage],
                        NavigationWalkingMode.Full
                            => navigationPage.Pages,
                        _
                            => []
                    },
                _
                    => []
            };

        // Children are recursed with modal and popup walking turned off, so only the outermost
        // call visits the modal stack and the global popup stack.
        navigationInstances = instances.Aggregate(
            navigationInstances,
            (current, internalPage)
                => internalPage.GetAllINavigationInstancesDictionary(
                    current,
                    navigationWalkingMode: navigationWalkingMode,
                    includeModal: false,
                    includePopUp: false
                )
        );

        navigationInstances = page.Navigation.NavigationStack.Aggregate(
            navigationInstances,
            (current, internalPage)
                => internalPage.GetAllINavigationInstancesDictionary(
                    current,
                    navigationWalkingMode: navigationWalkingMode,
                    includeModal: false,
                    includePopUp: false
                )
        );

        if (includeModal)
        {
            navigationInstances = page.Navigation.ModalStack.Aggregate(
                navigationInstances,
                (current, internalPage)
                    => internalPage.GetAllINavigationInstancesDictionary(
                        current,
                        navigationWalkingMode: navigationWalkingMode,
                        includeModal: false,
                        includePopUp: false
                    )
            );
        }

        if (includePopUp)
        {
            // Popup pages are added last, and because the stack is global it is walked whatever
            // page the outermost call was given.
            navigationInstances = PopupNavigation.Instance.PopupStack.Aggregate(
                navigationInstances,
                (current, internalPage)
                    => internalPage.GetAllINavigationInstancesDictionary(
                        current,
                        navigationWalkingMode: navigationWalkingMode,
                        includeModal: false,
                        includePopUp: false
                    )
            );
        }

        return navigationInstances;
    }
}
