// Stand-in for Prism.Forms (Prism.Navigation): the navigation service contract, its extensions, options and errors,
// the registry of navigation names and the page/view-model callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Ioc;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// Prism.Forms declares GoBackToRootAsync and the overloads taking useModalNavigation and
    /// animated on IPlatformNavigationService, and its INavigationService extensions cast to that
    /// interface. This stub declares all of them on INavigationService, so the extensions below
    /// call them directly.
    /// </summary>
    public interface INavigationService
    {
        Task<INavigationResult> GoBackAsync();
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters, bool? useModalNavigation, bool animated);
        Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters);
        Task<INavigationResult> NavigateAsync(Uri uri);
        Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters);
        Task<INavigationResult> NavigateAsync(string name);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated);
        Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters, bool? useModalNavigation, bool animated);
    }

    public interface IInitializeAsync
    {
        Task InitializeAsync(INavigationParameters parameters);
    }

    /// <summary>On a FlyoutPage (or its view model, or the new detail's page): whether the flyout stays open after navigating.</summary>
    public interface IFlyoutPageOptions
    {
        bool IsPresentedAfterNavigation { get; }
    }

    /// <summary>On a NavigationPage: whether navigating it to another page clears its stack (true when not implemented).</summary>
    public interface INavigationPageOptions
    {
        bool ClearNavigationStackOnNavigation { get; }
    }

    public static class KnownNavigationParameters
    {
        public const string CreateTab = "createTab";
        public const string SelectedTab = "selectedTab";
        public const string UseModalNavigation = "useModalNavigation";
    }

    public class NavigationException : Exception
    {
        public const string CannotPopApplicationMainPage = "Cannot Pop Application MainPage";
        public const string CannotGoBackFromRoot = "Cannot GoBack from NavigationPage Root.";
        public const string IConfirmNavigationReturnedFalse = "IConfirmNavigation returned false";
        public const string NoPageIsRegistered = "No Page has been registered with the provided key";
        public const string RelativeNavigationRequiresNavigationPage = "Removing views using the relative '../' syntax while navigating is only supported within a NavigationPage";
        public const string NoParentTabbedPage = "No parent TabbedPage could be found";

        public NavigationException(string message, Page view) : this(message, view, null)
        {
        }

        public NavigationException(string message, Page view, Exception innerException) : base(message, innerException) => Page = view;

        public Page Page { get; }
    }

    public static class INavigationServiceExtensions
    {
        public static Task<INavigationResult> NavigateAsync(this INavigationService navigationService, string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true) =>
            navigationService.NavigateAsync(name, parameters, useModalNavigation, animated);

        public static Task<INavigationResult> GoBackToRootAsync(this INavigationService navigationService, INavigationParameters parameters = null) =>
            navigationService.GoBackToRootAsync(parameters);

        /// <summary>The absolute path of registered names from the main page to the service's page, e.g. "/NavigationPage/Page_Main/Page_Cart".</summary>
        public static string GetNavigationUriPath(this INavigationService navigationService)
        {
            var segments = new Stack<string>();
            var page = ((IPageAware)navigationService).Page;
            while (page != null)
            {
                if (page.Parent is NavigationPage navigationPage)
                {
                    var stack = navigationPage.Navigation.NavigationStack;
                    for (var i = stack.ToList().IndexOf(page); i >= 0; i--)
                        segments.Push(PageNavigationRegistry.GetName(stack[i]));
                    page = navigationPage;
                }
                var modalStack = Application.Current?.NavigationProxy.ModalStack ?? Array.Empty<Page>();
                var modalIndex = modalStack.ToList().IndexOf(page);
                segments.Push(PageNavigationRegistry.GetName(page) + (modalIndex >= 0 ? $"?{KnownNavigationParameters.UseModalNavigation}=true" : ""));
                page = modalIndex >= 0
                    ? PageUtilities.GetCurrentPage(modalIndex > 0 ? modalStack[modalIndex - 1] : Application.Current.MainPage)
                    : page.Parent as Page;
            }
            var path = new StringBuilder();
            while (segments.Count > 0)
                path.Append('/').Append(segments.Pop());
            return path.ToString();
        }
    }

    /// <summary>Navigation names: name to view type, view type to view-model type.</summary>
    public static class PageNavigationRegistry
    {
        private static readonly Dictionary<string, Type> Pages = new Dictionary<string, Type>();
        private static readonly Dictionary<Type, Type> ViewModels = new Dictionary<Type, Type>();

        public static void Register(string name, Type viewType, Type viewModelType)
        {
            lock (Pages)
            {
                Pages[name] = viewType;
                if (viewModelType != null)
                    ViewModels[viewType] = viewModelType;
            }
        }

        public static Type GetPageType(string name)
        {
            lock (Pages)
                return Pages.TryGetValue(name, out var type) ? type : null;
        }

        public static string GetName(Page page)
        {
            lock (Pages)
                return Pages.FirstOrDefault(p => p.Value == page.GetType()).Key ?? page.GetType().Name;
        }

        /// <summary>The registered view model, else Prism's convention: ".Views." becomes ".ViewModels." and "ViewModel" is appended.</summary>
        public static Type GetViewModelType(Type viewType)
        {
            lock (Pages)
                if (ViewModels.TryGetValue(viewType, out var registered))
                    return registered;
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            var suffix = name.EndsWith("View", StringComparison.Ordinal) ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(name + suffix);
        }
    }
}

namespace Prism.Navigation.TabbedPages
{
    public static class INavigationServiceExtensions
    {
        /// <summary>Selects the tab of the nearest TabbedPage (above the service's page, or below it) whose page (or NavigationPage root) is the last name of <paramref name="name"/>.</summary>
        public static async Task<INavigationResult> SelectTabAsync(this INavigationService navigationService, string name, INavigationParameters parameters = null)
        {
            try
            {
                // Prism uses only the service's page here. This stub falls back to the
                // application's main page when the service has no page.
                var currentPage = ((IPageAware)navigationService).Page ?? Application.Current.MainPage;
                var segments = UriParsingHelper.GetUriSegments(new Uri(name, UriKind.Relative)).ToArray();
                var tabType = PageNavigationRegistry.GetPageType(UriParsingHelper.GetSegmentName(segments.Last()));
                var tabbedPage = FindTabbedPage(currentPage) ?? throw new NavigationException(NavigationException.NoParentTabbedPage, currentPage);
                // Prism matches a NavigationPage tab by the page on top of its stack. This stub
                // matches it by the NavigationPage's root page.
                var target = tabbedPage.Children.FirstOrDefault(child => child.GetType() == tabType
                                                                        || child is NavigationPage navigationPage && navigationPage.RootPage?.GetType() == tabType)
                             ?? throw new NavigationException($"No tab of {tabbedPage.GetType().Name} shows {name}", currentPage);
                var tabParameters = UriParsingHelper.GetSegmentParameters(segments.Last(), parameters);
                ((INavigationParametersInternal)tabParameters).Add(KnownInternalParameters.NavigationMode, NavigationMode.New);
                if (!await PageUtilities.CanNavigateAsync(currentPage, tabParameters).ConfigureAwait(true))
                    throw new NavigationException(NavigationException.IConfirmNavigationReturnedFalse, currentPage);
                var previous = PageUtilities.GetCurrentPage(tabbedPage.CurrentPage);
                tabbedPage.CurrentPage = target;
                PageUtilities.OnNavigatedFrom(previous, tabParameters);
                PageUtilities.OnNavigatedTo(PageUtilities.GetCurrentPage(target), tabParameters);
                return new NavigationResult { Success = true };
            }
            catch (Exception exception)
            {
                return new NavigationResult { Exception = exception };
            }
        }

        /// <summary>
        /// Prism's SelectTabAsync accepts a TabbedPage only as the page's parent, or as the parent
        /// of a parent NavigationPage, and fails otherwise. This stub walks every ancestor first,
        /// then goes down through the current pages of page containers.
        /// </summary>
        private static TabbedPage FindTabbedPage(Page page)
        {
            for (Element element = page; element != null; element = element.Parent)
                if (element is TabbedPage ancestor)
                    return ancestor;
            for (var child = page; child != null; child = (child as IPageContainer<Page>)?.CurrentPage)
                if (child is TabbedPage descendant)
                    return descendant;
            return null;
        }
    }
}

namespace Prism.Navigation.Xaml
{
    public static class Navigation
    {
        public static readonly BindableProperty NavigationServiceProperty = BindableProperty.CreateAttached("NavigationService", typeof(INavigationService), typeof(Navigation), null);
        internal static readonly BindableProperty NavigationScopeProperty = BindableProperty.CreateAttached("NavigationScope", typeof(IScopedProvider), typeof(Navigation), null);

        /// <summary>The page's own navigation service (made on first request for pages not created by navigation).</summary>
        public static INavigationService GetNavigationService(Page page)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (page.GetValue(NavigationServiceProperty) is INavigationService navigationService)
                return navigationService;
            navigationService = ContainerLocator.Container.Resolve<INavigationService>(PrismApplicationBase.NavigationServiceName);
            if (navigationService is IPageAware pageAware)
                pageAware.Page = page;
            page.SetValue(NavigationServiceProperty, navigationService);
            return navigationService;
        }
    }
}
