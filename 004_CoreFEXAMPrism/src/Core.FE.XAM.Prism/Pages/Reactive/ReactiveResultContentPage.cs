using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

using Prism.Navigation;

using Core.FE.XAM.Pages.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;

namespace Core.FE.XAM.Prism.Pages.Reactive
{
    public class ReactiveResultContentPage<TViewModel, TResult> : ReactiveContentPage<TViewModel>, INavigatedAware, IConfirmNavigationAsync
        where TViewModel : BaseReactiveViewModel, IResultPageViewModel<TResult>
    {
        #region  Fields

        [NotNull]
        private readonly IPopUpService _popUpService;

        #endregion


        #region  Constructors

        public ReactiveResultContentPage([DisallowNull] IPopUpService popUpService)
        {
            _popUpService = popUpService ?? throw new ArgumentNullException(nameof(popUpService));
        }

        #endregion


        #region  Private Methods

        /// <summary>
        /// Compares types, not instances, so another page of the same type on top also counts as
        /// this page.
        /// </summary>
        private bool IsThisPageOnTopOfTheStack()
        {
            if (Navigation.NavigationStack.Count > 0)
            {
                var topmostPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 1];
                return topmostPage.GetType() == GetType();
            }

            return false;
        }

        #endregion


        #region  IDestructible

        /// <summary>
        /// Closes any pending result with the default value; a dismiss is only requested when
        /// another page covers this one. The returned task is not awaited.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            var shouldRequestDismiss = !IsThisPageOnTopOfTheStack();
            _popUpService.Dismiss(ViewModel?.DismissToken, (TResult) default!, shouldRequestDismiss);
        }

        #endregion


        #region Public Method

        /// <summary>
        /// A Back navigation is refused after resolving the result with the default value, so
        /// closing happens through the pop-up service rather than the Back itself.
        /// </summary>
        [return: NotNull]
        public virtual async Task<bool> CanNavigateAsync([DisallowNull] INavigationParameters parameters)
        {
            // Nous autorisons toute navigation non "Back". L'utilisateur a peut être appuyé sur la touche "Home" de son smartphone.
            // Comme nous ne pouvons pas le discriminer avec le mode de navigation, nous autorisons ce mode atypique.
            if (parameters.GetNavigationMode() is not NavigationMode.Back)
            {
                return true;
            }

            // Si la boîte de dialogue est en train de se fermer car l'utilisateur a arraché la boîte de dialogue d'écran, nous devons autoriser cela.
            if (_popUpService.IsDismissing(parameters))
            {
                return true;
            }

            // Resumes on the captured context because navigation state is read and changed
            // afterwards.
            await _popUpService.Dismiss(ViewModel?.DismissToken, (TResult) default!, false)
                               .ConfigureAwait(true);

            return false;
        }

        #endregion

        #region  INavigation

        /// <summary>
        /// Only Back navigations resolve the pending result; other modes leave it open.
        /// </summary>
        public void OnNavigatedFrom([DisallowNull] INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() is not NavigationMode.Back)
            {
                return;
            }

            var shouldRequestDismiss = !IsThisPageOnTopOfTheStack();
            _popUpService.Dismiss(ViewModel?.DismissToken, (TResult) default!, shouldRequestDismiss);
        }

        public void OnNavigatedTo([DisallowNull] INavigationParameters parameters)
        {
        }

        #endregion

    }
}
