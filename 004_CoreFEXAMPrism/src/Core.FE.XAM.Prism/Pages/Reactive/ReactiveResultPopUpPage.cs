using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

using Prism.Navigation;

using Rg.Plugins.Popup.Contracts;

using Core.FE.XAM.Pages.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;

namespace Core.FE.XAM.Prism.Pages.Reactive
{
    public class ReactiveResultPopUpPage<TViewModel, TResult> : ReactivePopUpPage<TViewModel>, INavigationAware, INavigatedAware
        where TViewModel : BaseReactiveViewModel, IResultPageViewModel<TResult>
    {
        #region  Fields

        private IPopupNavigation _popupNavigation;

        [NotNull]
        private readonly IPopUpService _popUpService;

        #endregion


        #region  Constructors

        public ReactiveResultPopUpPage([DisallowNull] IPopUpService popUpService, IPopupNavigation popupNavigation)
        {
            _popupNavigation = popupNavigation;
            _popUpService = popUpService ?? throw new ArgumentNullException(nameof(popUpService));
        }


        /// <summary>
        /// Compares types, not instances, so another pop-up of the same type on top also counts as
        /// this one.
        /// </summary>
        private bool IsThisPageOnTopOfTheStack()
        {
            if (_popupNavigation.PopupStack.Count > 0)
            {
                var topmostPage = _popupNavigation.PopupStack[_popupNavigation.PopupStack.Count - 1];
                return topmostPage.GetType() == GetType();
            }

            return false;
        }

        #endregion


        #region  IDestructible

        public override void Destroy()
        {
            base.Destroy();
        }


        #endregion


        #region  PopupPage

        // ReSharper disable once RedundantOverriddenMember

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }


        protected override void OnAppearingAnimationBegin() => base.OnAppearingAnimationBegin();

        protected override async Task OnAppearingAnimationBeginAsync() => await base.OnAppearingAnimationBeginAsync();


        protected override void OnAppearingAnimationEnd() => base.OnAppearingAnimationEnd();

        [return: NotNull]
        protected override async Task OnAppearingAnimationEndAsync() => await base.OnAppearingAnimationEndAsync();


        // ReSharper disable once RedundantOverriddenMember

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }


        protected override void OnDisappearingAnimationBegin() => base.OnDisappearingAnimationBegin();

        [return: NotNull]
        protected override async Task OnDisappearingAnimationBeginAsync() => await base.OnDisappearingAnimationBeginAsync();


        protected override void OnDisappearingAnimationEnd() => base.OnDisappearingAnimationEnd();

        [return: NotNull]
        protected override async Task OnDisappearingAnimationEndAsync() => await base.OnDisappearingAnimationEndAsync();


        /// <inheritdoc />
        /// <summary>
        /// Ferme le pop up lorsque l'utilisateur clique en dehors.
        /// </summary>
        /// <returns>true to fermer la boîte de dialogue.</returns>
        protected override bool OnBackgroundClicked()
        {
            var baseShouldCaneBeDissmised = base.OnBackgroundClicked();
            if (!baseShouldCaneBeDissmised)
            {
                return false;
            }

            _popUpService.Dismiss(ViewModel?.DismissToken, (TResult) default!, false);
            return false;
        }


        /// <summary>
        /// Returning true marks the back press as handled, so the hardware back button is swallowed
        /// exactly when background taps do not close the pop-up.
        /// </summary>
        protected override bool OnBackButtonPressed() => !CloseWhenBackgroundIsClicked;

        #endregion

        #region  INavigation

        /// <summary>
        /// Only Back navigations resolve the pending result with the default value.
        /// </summary>
        public void OnNavigatedFrom([DisallowNull] INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() is not NavigationMode.Back)
            {
                return;
            }

            var isDismissing = _popUpService.IsDismissing(parameters);
            var isThisPageOnTopOfTheStack = IsThisPageOnTopOfTheStack();

            // The result is true in every case except when the pop-up is not already dismissing
            // and is still on top of the pop-up stack.
            var sholdRequestDismiss = isDismissing switch
            {
                // La popup se ferme déjà, si c'est au dessus de la pile, cela signifie que c'est précisément cette popup qui se ferme à la fin

                true when isThisPageOnTopOfTheStack => true,

                true when !isThisPageOnTopOfTheStack => true,

                // La popup ne se ferme pas, mais elle est bien au dessus de la pile, cela signifie donc que c'est précisément elle qui navigue vers une autre destination et
                // donc il faut lui demander de naviguer d'une telle manière que cela satisfasse la résolution de Dismiss.

                false when isThisPageOnTopOfTheStack => false,

                // La popup ne se ferme pas, donc sans aucun doute elle doit être fermée.

                _ => true
            };

            // The returned task is not awaited.
            _popUpService.Dismiss(ViewModel?.DismissToken, (TResult) default!, sholdRequestDismiss);
        }

        public void OnNavigatedTo([DisallowNull] INavigationParameters parameters)
        {
        }
        #endregion
    }
}
