// Stand-in for Prism.Forms (Prism.Common): parsing of navigation URIs and the calls into pages and their view models.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Common
{
    /// <summary>
    /// Parse given a null string throws NullReferenceException in this stub, unlike Prism, which
    /// throws ArgumentNullException.
    /// </summary>
    public static class UriParsingHelper
    {
        /// <summary>"/X" is absolute (the main page is replaced), anything else relative to the current page.</summary>
        public static Uri Parse(string uri) =>
            uri.StartsWith("/", StringComparison.Ordinal) ? new Uri("http://localhost" + uri, UriKind.Absolute) : new Uri(uri, UriKind.Relative);

        /// <summary>The segments in order, each with its own query string; ".." stays a segment.</summary>
        public static Queue<string> GetUriSegments(Uri uri)
        {
            var path = uri.IsAbsoluteUri ? uri.PathAndQuery : uri.OriginalString;
            return new Queue<string>(path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString));
        }

        public static string GetSegmentName(string segment) => segment.Split('?')[0];

        /// <summary>The segment's query parameters followed by the caller's parameters.</summary>
        public static INavigationParameters GetSegmentParameters(string segment, INavigationParameters parameters)
        {
            var index = segment?.IndexOf('?') ?? -1;
            var segmentParameters = new NavigationParameters(index >= 0 ? segment.Substring(index + 1) : null);
            if (parameters != null)
                foreach (var parameter in parameters)
                    segmentParameters.Add(parameter.Key, parameter.Value);
            return segmentParameters;
        }
    }
}

namespace Prism.Navigation
{
    using Prism.Common;

    /// <summary>Used by the popup plugin as well (public, as in Prism).</summary>
    public static class PageUtilities
    {
        public static void InvokeViewAndViewModelAction<T>(object view, Action<T> action) where T : class
        {
            if (view is T viewAsT)
                action(viewAsT);
            if (view is BindableObject bindable && bindable.BindingContext is T viewModel && !ReferenceEquals(viewModel, view))
                action(viewModel);
        }

        public static async Task InvokeViewAndViewModelActionAsync<T>(object view, Func<T, Task> action) where T : class
        {
            if (view is T viewAsT)
                await action(viewAsT).ConfigureAwait(true);
            if (view is BindableObject bindable && bindable.BindingContext is T viewModel && !ReferenceEquals(viewModel, view))
                await action(viewModel).ConfigureAwait(true);
        }

        /// <summary>IConfirmNavigationAsync and IConfirmNavigation of the page and its view model; all must agree.</summary>
        public static async Task<bool> CanNavigateAsync(Page page, INavigationParameters parameters)
        {
            var canNavigate = true;
            await InvokeViewAndViewModelActionAsync<IConfirmNavigationAsync>(page, async v => canNavigate &= await v.CanNavigateAsync(parameters).ConfigureAwait(true)).ConfigureAwait(true);
            InvokeViewAndViewModelAction<IConfirmNavigation>(page, v => canNavigate &= v.CanNavigate(parameters));
            return canNavigate;
        }

        /// <summary>IInitialize then IInitializeAsync; a TabbedPage's tabs (made with it) are initialised too.</summary>
        public static async Task OnInitializedAsync(Page page, INavigationParameters parameters)
        {
            if (page == null)
                return;
            InvokeViewAndViewModelAction<IInitialize>(page, v => v.Initialize(parameters));
            await InvokeViewAndViewModelActionAsync<IInitializeAsync>(page, v => v.InitializeAsync(parameters)).ConfigureAwait(true);
            if (page is TabbedPage tabbedPage)
                foreach (var child in tabbedPage.Children)
                    await OnInitializedAsync(child is NavigationPage navigationPage ? navigationPage.CurrentPage : child, parameters).ConfigureAwait(true);
        }

        public static void OnNavigatedFrom(Page page, INavigationParameters parameters)
        {
            if (page != null)
                InvokeViewAndViewModelAction<INavigatedAware>(page, v => v.OnNavigatedFrom(parameters));
        }

        /// <summary>The page and, for a TabbedPage, the page shown in its selected tab.</summary>
        public static void OnNavigatedTo(Page page, INavigationParameters parameters)
        {
            if (page == null)
                return;
            InvokeViewAndViewModelAction<INavigatedAware>(page, v => v.OnNavigatedTo(parameters));
            if (page is TabbedPage tabbedPage && tabbedPage.CurrentPage != null)
                OnNavigatedTo(GetCurrentPage(tabbedPage.CurrentPage), parameters);
        }

        /// <summary>Destroys the children first, then the page and its view model; the page's container scope ends.</summary>
        public static void DestroyPage(Page page)
        {
            if (page == null)
                return;
            IEnumerable<Page> children = page switch
            {
                NavigationPage navigationPage => navigationPage.Pages.Reverse(),
                TabbedPage tabbedPage => tabbedPage.Children,
                FlyoutPage flyoutPage => new[] { flyoutPage.Detail, flyoutPage.Flyout },
                _ => Enumerable.Empty<Page>(),
            };
            foreach (var child in children.ToArray())
                DestroyPage(child);
            InvokeViewAndViewModelAction<IDestructible>(page, v => v.Destroy());
            page.Behaviors.Clear();
            page.BindingContext = null;
            (page.GetValue(Xaml.Navigation.NavigationScopeProperty) as IScopedProvider)?.Dispose();
        }

        public static void SetActive(Page page, bool isActive)
        {
            if (page == null)
                return;
            InvokeViewAndViewModelAction<IActiveAware>(page, v => v.IsActive = isActive);
            if (page is NavigationPage navigationPage)
                SetActive(navigationPage.CurrentPage, isActive);
        }

        /// <summary>The page shown inside <paramref name="page"/>: down through NavigationPage, TabbedPage and FlyoutPage.</summary>
        public static Page GetCurrentPage(Page page)
        {
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
                page = container.CurrentPage;
            return page;
        }

        public static NavigationPage GetNavigationPageParent(Page page) => page?.Parent as NavigationPage;

        public static bool IsSameOrSubclassOf<T>(Type type) => type != null && typeof(T).IsAssignableFrom(type);
    }
}
