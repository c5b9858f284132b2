// Stand-in for Prism.Plugin.Popups: a page navigation service that pushes PopupPages on the popup stack,
// navigates from the top popup while one is shown and pops it on GoBack; and its registration.
using System;
using System.Linq;
using System.Threading.Tasks;
using Prism.Behaviors;
using Prism.Common;
using Prism.Ioc;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prism.Plugin.Popups
{
    public class PopupPageNavigationService : PageNavigationService
    {
        protected readonly IPopupNavigation _popupNavigation;

        public PopupPageNavigationService(IPopupNavigation popupNavigation, IContainerProvider container, IApplicationProvider applicationProvider, IPageBehaviorFactory pageBehaviorFactory)
            : base(container, applicationProvider, pageBehaviorFactory) => _popupNavigation = popupNavigation;

        protected override Page GetCurrentPage() => _popupNavigation.PopupStack.LastOrDefault() ?? base.GetCurrentPage();

        /// <summary>The page shown under the popups: the top modal page or the main page, down to its current page.</summary>
        private Page GetTopPageUnderPopups() =>
            PageUtilities.GetCurrentPage(Application.Current.NavigationProxy.ModalStack.LastOrDefault() ?? _applicationProvider.MainPage);

        protected override async Task<INavigationResult> GoBackInternal(INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            if (!(GetCurrentPage() is PopupPage popupPage))
                return await base.GoBackInternal(parameters, useModalNavigation, animated).ConfigureAwait(true);
            try
            {
                var segmentParameters = UriParsingHelper.GetSegmentParameters(null, parameters);
                ((INavigationParametersInternal)segmentParameters).Add(KnownInternalParameters.NavigationMode, NavigationMode.Back);
                if (!await PageUtilities.CanNavigateAsync(popupPage, segmentParameters).ConfigureAwait(true))
                    throw new NavigationException(NavigationException.IConfirmNavigationReturnedFalse, popupPage);
                var stack = _popupNavigation.PopupStack;
                var previousPage = stack.Count > 1 ? stack[stack.Count - 2] : GetTopPageUnderPopups();
                await _popupNavigation.RemovePageAsync(popupPage, animated).ConfigureAwait(true);
                PageUtilities.OnNavigatedFrom(popupPage, segmentParameters);
                PageUtilities.OnNavigatedTo(previousPage, segmentParameters);
                PageUtilities.DestroyPage(popupPage);
                return new NavigationResult { Success = true };
            }
            catch (Exception exception)
            {
                return new NavigationResult { Exception = exception };
            }
        }

        protected override Task DoPush(Page currentPage, Page page, bool? useModalNavigation, bool animated)
        {
            if (page is PopupPage popupPage)
                return _popupNavigation.PushAsync(popupPage, animated);
            return base.DoPush(currentPage is PopupPage ? GetTopPageUnderPopups() : currentPage, page, useModalNavigation, animated);
        }

        /// <summary>A popup opened from a flyout page goes on the popup stack; it does not become the flyout's detail.</summary>
        protected override Task ProcessNavigationForFlyoutPage(FlyoutPage currentPage, string nextSegment, System.Collections.Generic.Queue<string> segments, INavigationParameters parameters, bool? useModalNavigation, bool animated) =>
            PageUtilities.IsSameOrSubclassOf<PopupPage>(PageNavigationRegistry.GetPageType(UriParsingHelper.GetSegmentName(nextSegment)))
                ? ProcessNavigationForContentPage(currentPage, nextSegment, segments, parameters, useModalNavigation, animated)
                : base.ProcessNavigationForFlyoutPage(currentPage, nextSegment, segments, parameters, useModalNavigation, animated);

        /// <summary>Absolute navigation starts afresh: the popups are removed and destroyed first.</summary>
        protected override async Task ProcessNavigationForAbsoluteUri(System.Collections.Generic.Queue<string> segments, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            foreach (var popup in _popupNavigation.PopupStack.Reverse())
            {
                await _popupNavigation.RemovePageAsync(popup, false).ConfigureAwait(true);
                PageUtilities.DestroyPage(popup);
            }
            await base.ProcessNavigationForAbsoluteUri(segments, parameters, useModalNavigation, animated).ConfigureAwait(true);
        }
    }

    public static class PopupRegistrationExtensions
    {
        /// <summary>The popup stack, and <typeparamref name="TService"/> as every page's navigation service (scoped and by Prism's name).</summary>
        public static IContainerRegistry RegisterPopupNavigationService<TService>(this IContainerRegistry containerRegistry) where TService : PopupPageNavigationService
        {
            containerRegistry.RegisterInstance(typeof(IPopupNavigation), PopupNavigation.Instance);
            containerRegistry.RegisterScoped<INavigationService, TService>();
            return containerRegistry.Register<INavigationService, TService>(PrismApplicationBase.NavigationServiceName);
        }
    }
}
