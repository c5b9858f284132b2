/*
 * Popup-aware Prism navigation service with two additions. Navigation can start from an ancestor
 * of the current page chosen by an integer "ParentLevel" parameter. Failed back, back-to-root and
 * URI navigations are published as NavigationErrorEvent through the injected event aggregator.
 * ProcessNavigation resolves the starting page through GetParentAtLevel, which walks the parent
 * chain from GetAllElementParents while skipping NavigationPage wrappers. The three internal
 * overrides await the base call, publish when the result carries an exception, and return the
 * result unchanged so callers still see the failure.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Core.FE.XAM.Prism.Events;
using Core.FE.XAM.Prism.Events.Models;
using Prism.Behaviors;
using Prism.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Plugin.Popups;
using Rg.Plugins.Popup.Contracts;
using Xamarin.Forms;

namespace Core.FE.XAM.Prism.Services
{
    public sealed class ExtendedNavigationService : PopupPageNavigationService
    {
        [NotNull]
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// A null event aggregator throws ArgumentNullException at construction rather than failing
        /// on the first publish.
        /// </summary>
        public ExtendedNavigationService([DisallowNull] IPopupNavigation popupNavigation, [DisallowNull] IContainerProvider container, [DisallowNull] IApplicationProvider applicationProvider, [DisallowNull] IPageBehaviorFactory pageBehaviorFactory, [DisallowNull] IEventAggregator eventAggregator) : base(popupNavigation, container, applicationProvider, pageBehaviorFactory) => _eventAggregator = eventAggregator ?? throw new System.ArgumentNullException(nameof(eventAggregator));

        [return: NotNull]
        private static IEnumerable<Element> GetAllElementParents([AllowNull] Xamarin.Forms.Page page)
        {
            if (page is null)
            {
                yield break;
            }

            var currentElement = page as Element;

            while (!(currentElement is null)
                   && !(currentElement is Xamarin.Forms.Application))
            {
                yield return currentElement;
                currentElement = currentElement.Parent;
            }
        }

        [return: MaybeNull]
        private static Xamarin.Forms.Page GetParentAtLevel([AllowNull] Xamarin.Forms.Page page, int level)
        {
            if (level is 0
                || page is null)
            {
                return page;
            }

            var elements = GetAllElementParents(page).Where(element => !(element is NavigationPage)).ToArray();

            return elements.Length <= level
                ? null
                : elements[level] as Xamarin.Forms.Page;
        }

        [return: NotNull]
        protected override Task ProcessNavigation([AllowNull] Xamarin.Forms.Page currentPage, [DisallowNull] Queue<string> segments, [AllowNull] INavigationParameters parameters, [AllowNull] bool? useModalNavigation, bool animated)
        {
            // Missing parameters or a missing ParentLevel key leave parentLevel null, which counts
            // as level 0, so the current page is used.
            var parentLevel = !(parameters is null) && parameters.TryGetValue("ParentLevel", out int parentValue)
                ? parentValue
                : default(int?);

            // When there is no ancestor at that level, the current page is passed on instead of
            // null.
            return base.ProcessNavigation(GetParentAtLevel(currentPage, parentLevel ?? 0) ?? currentPage, segments, parameters, useModalNavigation, animated);
        }

        [return: NotNull]
        protected override async Task<INavigationResult> GoBackInternal([DisallowNull] INavigationParameters parameters, [AllowNull] bool? useModalNavigation, bool animated)
        {
            // ConfigureAwait(true) resumes on the captured context, so the event is published and
            // the result returned there.
            var result = await base.GoBackInternal(parameters, useModalNavigation, animated).ConfigureAwait(true);

            if (!(result.Exception is null))
            {
                // Back navigation has no target URI, so the method name fills NavigationUri.
                _eventAggregator.GetEvent<NavigationErrorEvent>().Publish(new NavigationError
                {
                    Exception = result.Exception,
                    Parameters = parameters,
                    NavigationUri = nameof(GoBackAsync)
                });
            }

            return result;
        }

        [return: NotNull]
        protected override async Task<INavigationResult> GoBackToRootInternal([DisallowNull] INavigationParameters parameters)
        {
            var result = await base.GoBackToRootInternal(parameters).ConfigureAwait(true);

            if (!(result.Exception is null))
            {
                // The method name stands in for the URI, as in GoBackInternal.
                _eventAggregator.GetEvent<NavigationErrorEvent>().Publish(new NavigationError
                {
                    Exception = result.Exception,
                    Parameters = parameters,
                    NavigationUri = nameof(GoBackToRootAsync)
                });
            }

            return result;
        }

        [return: NotNull]
        protected override async Task<INavigationResult> NavigateInternal([DisallowNull] System.Uri uri, [DisallowNull] INavigationParameters parameters, [AllowNull] bool? useModalNavigation, bool animated)
        {
            var result = await base.NavigateInternal(uri, parameters, useModalNavigation, animated).ConfigureAwait(true);

            if (!(result.Exception is null))
            {
                _eventAggregator.GetEvent<NavigationErrorEvent>().Publish(new NavigationError
                {
                    Exception = result.Exception,
                    Parameters = parameters,
                    NavigationUri = uri.ToString()
                });
            }

            return result;
        }
    }
}
