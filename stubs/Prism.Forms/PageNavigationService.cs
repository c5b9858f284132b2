// Stand-in for Prism.Forms (Prism.Navigation.PageNavigationService): navigation by registered names and URIs.
// A URI is a queue of segments; ProcessNavigation takes one segment at a time from the current page, builds the
// rest of the queue into the new page first, then shows it, calling the pages' and view models' callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Behaviors;
using Prism.Common;
using Prism.Ioc;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public class PageNavigationService : INavigationService, IPageAware
    {
        /// <summary>
        /// Prism's PageNavigationService calls this segment "__RemovePage", and its URI parsing
        /// turns each "../" into it. This stub compares segments with the literal "..".
        /// </summary>
        protected const string RemovePageSegment = "..";

        protected readonly IContainerProvider _container;
        protected readonly IApplicationProvider _applicationProvider;
        protected readonly IPageBehaviorFactory _pageBehaviorFactory;

        public PageNavigationService(IContainerProvider container, IApplicationProvider applicationProvider, IPageBehaviorFactory pageBehaviorFactory)
        {
            _container = container;
            _applicationProvider = applicationProvider;
            _pageBehaviorFactory = pageBehaviorFactory;
        }

        /// <summary>The page this service navigates from; null for the application's service (it starts at the main page).</summary>
        public Page Page { get; set; }

        public virtual Task<INavigationResult> GoBackAsync() => GoBackAsync(null);
        public virtual Task<INavigationResult> GoBackAsync(INavigationParameters parameters) => GoBackInternal(parameters, null, true);
        public virtual Task<INavigationResult> GoBackAsync(INavigationParameters parameters, bool? useModalNavigation, bool animated) => GoBackInternal(parameters, useModalNavigation, animated);
        public virtual Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters) => GoBackToRootInternal(parameters);
        public virtual Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null);
        public virtual Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters) => NavigateAsync(name, parameters, null, true);
        public virtual Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated) => NavigateAsync(UriParsingHelper.Parse(name), parameters, useModalNavigation, animated);
        public virtual Task<INavigationResult> NavigateAsync(Uri uri) => NavigateAsync(uri, null);
        public virtual Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters) => NavigateAsync(uri, parameters, null, true);
        public virtual Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters, bool? useModalNavigation, bool animated) => NavigateInternal(uri, parameters, useModalNavigation, animated);

        protected virtual Page GetCurrentPage() => Page ?? _applicationProvider.MainPage;

        protected virtual async Task<INavigationResult> GoBackInternal(INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            try
            {
                var page = GetCurrentPage();
                var segmentParameters = UriParsingHelper.GetSegmentParameters(null, parameters);
                ((INavigationParametersInternal)segmentParameters).Add(KnownInternalParameters.NavigationMode, NavigationMode.Back);
                if (!await PageUtilities.CanNavigateAsync(page, segmentParameters).ConfigureAwait(true))
                    throw new NavigationException(NavigationException.IConfirmNavigationReturnedFalse, page);
                var useModal = UseModalGoBack(page, useModalNavigation);
                var (poppedPage, previousPage) = useModal ? GetModalToPop(page) : (page, GetPreviousInStack(page));
                if (poppedPage == null || previousPage == null)
                    throw new NavigationException(useModal ? NavigationException.CannotPopApplicationMainPage : NavigationException.CannotGoBackFromRoot, page);
                await DoPop(page.Navigation, useModal, animated).ConfigureAwait(true);
                PageUtilities.OnNavigatedFrom(page, segmentParameters);
                PageUtilities.OnNavigatedTo(PageUtilities.GetCurrentPage(previousPage), segmentParameters);
                PageUtilities.DestroyPage(poppedPage);
                return new NavigationResult { Success = true };
            }
            catch (Exception exception)
            {
                return new NavigationResult { Exception = exception };
            }
        }

        protected virtual async Task<INavigationResult> GoBackToRootInternal(INavigationParameters parameters)
        {
            try
            {
                parameters ??= new NavigationParameters();
                ((INavigationParametersInternal)parameters).Add(KnownInternalParameters.NavigationMode, NavigationMode.Back);
                var page = GetCurrentPage();
                if (!await PageUtilities.CanNavigateAsync(page, parameters).ConfigureAwait(true))
                    throw new NavigationException(NavigationException.IConfirmNavigationReturnedFalse, page);
                var pagesToDestroy = page.Navigation.NavigationStack.Reverse().ToList();
                var root = pagesToDestroy.Last();
                pagesToDestroy.Remove(root);
                await page.Navigation.PopToRootAsync().ConfigureAwait(true);
                foreach (var destroyPage in pagesToDestroy)
                {
                    PageUtilities.OnNavigatedFrom(destroyPage, parameters);
                    PageUtilities.DestroyPage(destroyPage);
                }
                PageUtilities.OnNavigatedTo(root, parameters);
                return new NavigationResult { Success = true };
            }
            catch (Exception exception)
            {
                return new NavigationResult { Exception = exception };
            }
        }

        protected virtual async Task<INavigationResult> NavigateInternal(Uri uri, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            try
            {
                var segments = UriParsingHelper.GetUriSegments(uri);
                if (uri.IsAbsoluteUri)
                    await ProcessNavigationForAbsoluteUri(segments, parameters, useModalNavigation, animated).ConfigureAwait(true);
                else
                    await ProcessNavigation(GetCurrentPage(), segments, parameters, useModalNavigation, animated).ConfigureAwait(true);
                return new NavigationResult { Success = true };
            }
            catch (Exception exception)
            {
                return new NavigationResult { Exception = exception };
            }
        }

        protected virtual Task ProcessNavigationForAbsoluteUri(Queue<string> segments, INavigationParameters parameters, bool? useModalNavigation, bool animated) =>
            ProcessNavigation(null, segments, parameters, useModalNavigation, animated);

        protected virtual async Task ProcessNavigation(Page currentPage, Queue<string> segments, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            if (segments.Count == 0)
                return;
            var nextSegment = segments.Dequeue();
            if (currentPage == null)
                await ProcessNavigationForRootPage(nextSegment, segments, parameters, useModalNavigation, animated).ConfigureAwait(true);
            else if (nextSegment == RemovePageSegment)
                await ProcessNavigationForRemovePageSegments(currentPage, segments, parameters, useModalNavigation, animated).ConfigureAwait(true);
            else if (currentPage is NavigationPage navigationPage)
                await ProcessNavigationForNavigationPage(navigationPage, nextSegment, segments, parameters, useModalNavigation, animated).ConfigureAwait(true);
            else if (currentPage is FlyoutPage flyoutPage)
                await ProcessNavigationForFlyoutPage(flyoutPage, nextSegment, segments, parameters, useModalNavigation, animated).ConfigureAwait(true);
            else
                await ProcessNavigationForContentPage(currentPage, nextSegment, segments, parameters, useModalNavigation, animated).ConfigureAwait(true);
        }

        /// <summary>The new page replaces the main page; the old one, its modal pages and its popups are destroyed.</summary>
        protected virtual async Task ProcessNavigationForRootPage(string nextSegment, Queue<string> segments, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            // Prism passes the service's current page to DoNavigateAction as the page left, then
            // destroys the old main page together with its modal stack. This stub first pops every
            // application modal page without animation, topmost first. It then treats the first
            // page popped, or the old main page when there was none, as the page left.
            var nextPage = CreatePageFromSegment(nextSegment);
            await ProcessNavigation(nextPage, segments, parameters, useModalNavigation, animated).ConfigureAwait(true);
            var oldMainPage = _applicationProvider.MainPage;
            var oldModals = new List<Page>();
            var applicationNavigation = Application.Current.NavigationProxy;
            while (applicationNavigation.ModalStack.Count > 0)
                oldModals.Add(await applicationNavigation.PopModalAsync(false).ConfigureAwait(true));
            await DoNavigateAction(oldModals.FirstOrDefault() ?? oldMainPage, nextSegment, nextPage, parameters, () => DoPush(null, nextPage, useModalNavigation, animated)).ConfigureAwait(true);
            foreach (var page in oldModals)
                PageUtilities.DestroyPage(page);
            PageUtilities.DestroyPage(oldMainPage);
        }

        protected virtual async Task ProcessNavigationForContentPage(Page currentPage, string nextSegment, Queue<string> segments, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            var nextPageType = PageNavigationRegistry.GetPageType(UriParsingHelper.GetSegmentName(nextSegment));
            if (PageUtilities.GetNavigationPageParent(currentPage) != null && PageUtilities.IsSameOrSubclassOf<NavigationPage>(nextPageType) && useModalNavigation != true)
            {
                // "NavigationPage/X" from a page already in a NavigationPage: X goes on that stack.
                await PushIntoNavigationPage(currentPage, segments, parameters, animated).ConfigureAwait(true);
                return;
            }
            var nextPage = CreatePageFromSegment(nextSegment);
            await ProcessNavigation(nextPage, segments, parameters, useModalNavigation, animated).ConfigureAwait(true);
            await DoNavigateAction(currentPage, nextSegment, nextPage, parameters, () => DoPush(currentPage, nextPage, useModalNavigation, animated)).ConfigureAwait(true);
        }

        private async Task PushIntoNavigationPage(Page currentPage, Queue<string> segments, INavigationParameters parameters, bool animated)
        {
            var top = currentPage;
            while (segments.Count > 0)
            {
                var segment = segments.Peek();
                var type = PageNavigationRegistry.GetPageType(UriParsingHelper.GetSegmentName(segment));
                if (PageUtilities.IsSameOrSubclassOf<FlyoutPage>(type) || UriParsingHelper.GetSegmentParameters(segment, null).TryGetValue(KnownNavigationParameters.UseModalNavigation, out bool modal) && modal)
                {
                    await ProcessNavigation(top, segments, parameters, true, animated).ConfigureAwait(true);
                    return;
                }
                segments.Dequeue();
                var nextPage = CreatePageFromSegment(segment);
                var from = top;
                await DoNavigateAction(from, segment, nextPage, parameters, () => DoPush(from, nextPage, false, animated)).ConfigureAwait(true);
                top = nextPage;
            }
        }

        protected virtual async Task ProcessNavigationForNavigationPage(NavigationPage currentPage, string nextSegment, Queue<string> segments, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            var stack = currentPage.Navigation.NavigationStack;
            if (stack.Count == 0)
            {
                var newRoot = CreatePageFromSegment(nextSegment);
                await ProcessNavigation(newRoot, segments, parameters, false, animated).ConfigureAwait(true);
                await DoNavigateAction(null, nextSegment, newRoot, parameters, () => DoPush(currentPage, newRoot, false, animated)).ConfigureAwait(true);
                return;
            }
            var top = stack.Last();
            if (top.GetType() == PageNavigationRegistry.GetPageType(UriParsingHelper.GetSegmentName(nextSegment)))
            {
                await ProcessNavigation(top, segments, parameters, false, animated).ConfigureAwait(true);
                await DoNavigateAction(top, nextSegment, top, parameters).ConfigureAwait(true);
                return;
            }
            var clearStack = (currentPage as INavigationPageOptions)?.ClearNavigationStackOnNavigation ?? true;
            var oldPages = stack.ToList();
            var nextPage = CreatePageFromSegment(nextSegment);
            await ProcessNavigation(nextPage, segments, parameters, false, animated).ConfigureAwait(true);
            await DoNavigateAction(top, nextSegment, nextPage, parameters, async () =>
            {
                await DoPush(currentPage, nextPage, false, animated).ConfigureAwait(true);
                if (!clearStack)
                    return;
                foreach (var page in oldPages)
                {
                    currentPage.Navigation.RemovePage(page);
                    PageUtilities.DestroyPage(page);
                }
            }).ConfigureAwait(true);
        }

        protected virtual async Task ProcessNavigationForFlyoutPage(FlyoutPage currentPage, string nextSegment, Queue<string> segments, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            var detail = currentPage.Detail;
            var nextType = PageNavigationRegistry.GetPageType(UriParsingHelper.GetSegmentName(nextSegment));
            if (detail != null && useModalNavigation == true)
            {
                await ProcessNavigationForContentPage(currentPage, nextSegment, segments, parameters, true, animated).ConfigureAwait(true);
                return;
            }
            var reuse = detail != null
                        && (detail is NavigationPage navigationPage
                            ? PageUtilities.IsSameOrSubclassOf<NavigationPage>(nextType)
                              && (!((navigationPage as INavigationPageOptions)?.ClearNavigationStackOnNavigation ?? true)
                                  || segments.Count > 0 && navigationPage.CurrentPage?.GetType() == PageNavigationRegistry.GetPageType(UriParsingHelper.GetSegmentName(segments.Peek())))
                            : detail.GetType() == nextType);
            if (reuse)
            {
                await ProcessNavigation(detail, segments, parameters, useModalNavigation, animated).ConfigureAwait(true);
                await DoNavigateAction(null, nextSegment, detail, parameters, onNavigationActionCompleted: _ => currentPage.IsPresented = IsPresentedAfterNavigation(currentPage, detail)).ConfigureAwait(true);
                return;
            }
            var newDetail = CreatePageFromSegment(nextSegment);
            await ProcessNavigation(newDetail, segments, parameters, !(newDetail is NavigationPage), animated).ConfigureAwait(true);
            await DoNavigateAction(detail == null ? null : PageUtilities.GetCurrentPage(detail), nextSegment, newDetail, parameters, onNavigationActionCompleted: _ =>
            {
                currentPage.IsPresented = IsPresentedAfterNavigation(currentPage, newDetail);
                currentPage.Detail = newDetail;
                PageUtilities.DestroyPage(detail);
            }).ConfigureAwait(true);
        }

        private static bool IsPresentedAfterNavigation(FlyoutPage flyoutPage, Page detail)
        {
            var options = flyoutPage as IFlyoutPageOptions ?? flyoutPage.BindingContext as IFlyoutPageOptions;
            var shown = PageUtilities.GetCurrentPage(detail);
            options ??= shown as IFlyoutPageOptions ?? shown?.BindingContext as IFlyoutPageOptions;
            return options?.IsPresentedAfterNavigation ?? false;
        }

        /// <summary>"../X" removes the current page (one more per further "..") and pushes X; "../" alone goes back.</summary>
        protected virtual async Task ProcessNavigationForRemovePageSegments(Page currentPage, Queue<string> segments, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            if (PageUtilities.GetNavigationPageParent(currentPage) == null)
                throw new NavigationException(NavigationException.RelativeNavigationRequiresNavigationPage, currentPage);
            var stack = currentPage.Navigation.NavigationStack;
            var index = stack.Count - 1;
            var pagesToRemove = new List<Page>();
            if (segments.All(segment => segment == RemovePageSegment))
            {
                while (segments.Count > 0)
                {
                    segments.Dequeue();
                    pagesToRemove.Add(stack[--index]);
                }
                RemovePagesFromNavigationPage(currentPage, pagesToRemove);
                var result = await GoBackAsync(parameters).ConfigureAwait(true);
                if (result.Exception != null)
                    throw result.Exception;
                return;
            }
            pagesToRemove.Add(currentPage);
            while (segments.Peek() == RemovePageSegment)
            {
                segments.Dequeue();
                pagesToRemove.Add(stack[--index]);
            }
            await ProcessNavigation(currentPage, segments, parameters, useModalNavigation, animated).ConfigureAwait(true);
            RemovePagesFromNavigationPage(currentPage, pagesToRemove);
        }

        private static void RemovePagesFromNavigationPage(Page currentPage, List<Page> pages)
        {
            var navigation = currentPage.Navigation;
            foreach (var page in pages)
            {
                navigation.RemovePage(page);
                PageUtilities.DestroyPage(page);
            }
        }

        /// <summary>Calls the callbacks around <paramref name="navigationAction"/>: CanNavigate on the page left, Initialize on the new page, then OnNavigatedFrom and OnNavigatedTo.</summary>
        protected virtual async Task DoNavigateAction(Page fromPage, string toSegment, Page toPage, INavigationParameters parameters, Func<Task> navigationAction = null, Action<INavigationParameters> onNavigationActionCompleted = null)
        {
            var segmentParameters = UriParsingHelper.GetSegmentParameters(toSegment, parameters);
            ((INavigationParametersInternal)segmentParameters).Add(KnownInternalParameters.NavigationMode, NavigationMode.New);
            if (!await PageUtilities.CanNavigateAsync(fromPage, segmentParameters).ConfigureAwait(true))
                throw new NavigationException(NavigationException.IConfirmNavigationReturnedFalse, toPage);
            await PageUtilities.OnInitializedAsync(toPage, segmentParameters).ConfigureAwait(true);
            if (navigationAction != null)
                await navigationAction().ConfigureAwait(true);
            PageUtilities.OnNavigatedFrom(fromPage, segmentParameters);
            onNavigationActionCompleted?.Invoke(segmentParameters);
            PageUtilities.OnNavigatedTo(toPage, segmentParameters);
        }

        protected virtual Task DoPush(Page currentPage, Page page, bool? useModalNavigation, bool animated)
        {
            if (currentPage == null)
            {
                _applicationProvider.MainPage = page;
                return Task.CompletedTask;
            }
            return UseModalNavigation(currentPage, useModalNavigation)
                ? currentPage.Navigation.PushModalAsync(page, animated)
                : currentPage.Navigation.PushAsync(page, animated);
        }

        protected virtual Task<Page> DoPop(INavigation navigation, bool useModalNavigation, bool animated) =>
            useModalNavigation ? navigation.PopModalAsync(animated) : navigation.PopAsync(animated);

        private static bool UseModalNavigation(Page currentPage, bool? useModalNavigation) =>
            useModalNavigation ?? !(currentPage is NavigationPage || currentPage.Parent is NavigationPage);

        /// <summary>Back pops the NavigationPage unless the page is its root; a root (or a page outside any NavigationPage) is popped modally.</summary>
        private static bool UseModalGoBack(Page page, bool? useModalNavigation)
        {
            if (useModalNavigation.HasValue)
                return useModalNavigation.Value;
            var navigationPage = page as NavigationPage ?? PageUtilities.GetNavigationPageParent(page);
            return navigationPage == null || ReferenceEquals(navigationPage.CurrentPage, navigationPage.RootPage);
        }

        private static Page GetPreviousInStack(Page page)
        {
            var stack = page.Navigation.NavigationStack.ToList();
            var index = stack.IndexOf(page is NavigationPage navigationPage ? navigationPage.CurrentPage : page);
            return index > 0 ? stack[index - 1] : null;
        }

        /// <summary>The modal page that holds <paramref name="page"/>, and the page under it.</summary>
        private (Page Popped, Page Previous) GetModalToPop(Page page)
        {
            var modalStack = Application.Current.NavigationProxy.ModalStack.ToList();
            for (Element element = page; element != null; element = element.Parent)
            {
                var index = modalStack.IndexOf(element as Page);
                if (index >= 0)
                    return (modalStack[index], index > 0 ? modalStack[index - 1] : _applicationProvider.MainPage);
            }
            return (null, null);
        }

        protected virtual Page CreatePageFromSegment(string segment)
        {
            var name = UriParsingHelper.GetSegmentName(segment);
            try
            {
                var page = CreatePage(name);
                if (page is TabbedPage tabbedPage)
                    ConfigureTabbedPage(tabbedPage, segment);
                return page;
            }
            catch (Exception exception) when (!(exception is NavigationException))
            {
                throw new NavigationException($"An error occurred while resolving the page '{name}'. {exception.GetBaseException().Message}", null, exception);
            }
        }

        /// <summary>The page is resolved in its own container scope, gets its own navigation service and its view model as BindingContext.</summary>
        protected virtual Page CreatePage(string name)
        {
            if (PageNavigationRegistry.GetPageType(name) == null)
                throw new NavigationException($"{NavigationException.NoPageIsRegistered}: {name}", null);
            var scope = _container.CreateScope();
            var navigationService = scope.Resolve<INavigationService>();
            var type = PageNavigationRegistry.GetPageType(name);
            // A NavigationPage gets its root from navigation, not from its Page constructor (which the container would fill with a blank page).
            var page = PageUtilities.IsSameOrSubclassOf<NavigationPage>(type) && type.GetConstructor(Type.EmptyTypes) != null
                ? (Page)Activator.CreateInstance(type)
                : (Page)scope.Resolve(typeof(object), name);
            if (navigationService is IPageAware pageAware)
                pageAware.Page = page;
            page.SetValue(Xaml.Navigation.NavigationScopeProperty, scope);
            page.SetValue(Xaml.Navigation.NavigationServiceProperty, navigationService);
            AutowireViewModel(page, scope, navigationService);
            _pageBehaviorFactory.ApplyPageBehaviors(page);
            return page;
        }

        private static void AutowireViewModel(Page page, IContainerProvider scope, INavigationService navigationService)
        {
            var viewModelType = PageNavigationRegistry.GetViewModelType(page.GetType());
            if (viewModelType != null)
                page.BindingContext = scope.Resolve(viewModelType, (typeof(INavigationService), navigationService));
        }

        /// <summary>Tabs from "createTab" parameters ("NavigationPage|Page_X" puts Page_X in a NavigationPage); "selectedTab" picks one.</summary>
        private void ConfigureTabbedPage(TabbedPage tabbedPage, string segment)
        {
            var parameters = UriParsingHelper.GetSegmentParameters(segment, null);
            foreach (var tab in parameters.Where(p => p.Key == KnownNavigationParameters.CreateTab).Select(p => p.Value?.ToString()))
            {
                var names = tab.Split('|');
                var page = CreatePage(names.Last());
                if (names.Length > 1)
                {
                    var navigationPage = (NavigationPage)CreatePage(names[0]);
                    navigationPage.PushAsync(page, false);
                    page = navigationPage;
                }
                tabbedPage.Children.Add(page);
            }
            if (parameters.TryGetValue(KnownNavigationParameters.SelectedTab, out string selected))
            {
                var type = PageNavigationRegistry.GetPageType(selected.Split('|').Last());
                tabbedPage.CurrentPage = tabbedPage.Children.FirstOrDefault(c => PageUtilities.GetCurrentPage(c).GetType() == type) ?? tabbedPage.CurrentPage;
            }
            foreach (var child in tabbedPage.Children)
                PageUtilities.SetActive(child, ReferenceEquals(child, tabbedPage.CurrentPage));
        }
    }
}
