/*
 * Builds the cart page's validation banner from the visibility of its warning and condition views
 * and the view model's validation messages, and keeps three warning stacks, the brand-count
 * warning text and the main button's command in step with the view model. Every subscription here
 * goes into the tracking disposable, so all are torn down together when that disposable is
 * disposed. The banner pipeline reads the warning stacks' IsVisible, which the later subscriptions
 * set, so their updates re-run the banner logic.
 */
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages
{
    using System;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;

    using Core.FE.XAM.Prism.Pages.Reactive;

    using ReactiveUI;

    using StoreApp.Forms.ViewModels.Pages;

    using Xamarin.Forms;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class CartPage : ReactiveTabbedContentPage<CartPageViewModel>
    {
        /// <summary>
        /// Each subscription pairs a view model property with the ViewModel itself, so a null
        /// ViewModel yields a hidden or cleared control rather than a stale value.
        /// </summary>
        protected override void InitializeChangeTrackingSubscriptions(CompositeDisposable disposeAllTrackingSubscriptions)
        {
            // here we put all subscriptions which need to be disposed on page VM change
            // those are e.g. notification or binding subscriptions solely related to the page and its content (lifecycle "ViewFor")

            _ = this.WhenAnyValue(
                    x => x.ValidationView.IsVisible,
                    x => x.ConditionsStack.IsVisible,
                    x => x.MinimumOrderValueWarningStack.IsVisible,
                    x => x.MaximumOrderValueWarningStack.IsVisible,
                    x => x.MinimumBrandCountWarningStack.IsVisible,
                    x => x.CartConditionsValidationView.IsVisible,
                    x => x.CartConditionsValidationLabel.IsVisible,
                    x => x.ViewModel.CartConditionsValidationMessages).Select(changed =>
                {
                    // Declared per emission, so the cached colors are reused only within one
                    // evaluation of the lambda.
                    Color? successColor = null;
                    Color? failureColor = null;

                    if (!changed.Item1 && !changed.Item2 && !changed.Item3 && !changed.Item4 && changed.Item8 is null or { Count: 0 })
                    {
                        return (Color.Transparent, false);
                    }

                    // Whatever ValidationView's own visibility, the banner is hidden and
                    // transparent when the conditions stack and all three warning stacks are
                    // hidden and there are no messages. Since the result never depends on
                    // ValidationView.IsVisible past this point, writing it in the subscriber
                    // re-runs the pipeline with the same output and settles.
                    if (!changed.Item2 && !changed.Item3 && !changed.Item4 && changed.Item8 is null or { Count: 0 })
                    {
                        return (Color.Transparent, false);
                    }

                    // Green only when the validation view, the conditions validation view and its
                    // label are all visible and there are no messages; for example one message, or
                    // a hidden label, gives red.
                    return changed.Item5 && changed.Item6 && changed.Item7 && changed.Item8 is null or { Count: <= 0 }
                        ? (GetSuccessLabelColor(), true)
                        : (GetFailureLabelColor(), true);

                    // The ??= assigns the parsed color on first use and returns the stored one
                    // after that.
                    Color GetSuccessLabelColor()
                    {
                        return successColor ??= Color.FromHex("#1ABF2A"); // material green
                    }

                    Color GetFailureLabelColor()
                    {
                        return failureColor ??= Color.FromHex("#E91A0D"); // material red
                    }
                }).Subscribe(s => { this.ValidationView.BackgroundColor = s.Item1; this.ValidationView.IsVisible = s.Item2; })
                .DisposeWith(disposeAllTrackingSubscriptions);
            // With no ViewModel the warning is hidden even if the previous flag was true.
            _ = this.WhenAnyValue(x => x.ViewModel.ShouldMinimumOrderValueWarningBeShown, x => x.ViewModel).Select(x => x.Item2 is not null && x.Item1).Subscribe(s => this.MinimumOrderValueWarningStack.IsVisible = s)
                .DisposeWith(disposeAllTrackingSubscriptions);
            _ = this.WhenAnyValue(x => x.ViewModel.ShouldMaximumOrderValueWarningBeShown, x => x.ViewModel).Select(x => x.Item2 is not null && x.Item1).Subscribe(s => this.MaximumOrderValueWarningStack.IsVisible = s)
                .DisposeWith(disposeAllTrackingSubscriptions);
            _ = this.WhenAnyValue(x => x.ViewModel.ShouldMinimumBrandCountWarningBeShown, x => x.ViewModel).Select(x => x.Item2 is not null && x.Item1).Subscribe(s => this.MinimumBrandCountWarningStack.IsVisible = s)
                .DisposeWith(disposeAllTrackingSubscriptions);
            // A null count, including the null passed on when there is no ViewModel, falls back to
            // the StoreSettings value before formatting. The text is the frame warning and the
            // formatted count on two lines.
            _ = this.WhenAnyValue(x => x.ViewModel.MinimumBrandCount, x => x.ViewModel).Select(x => x.Item2 is not null ? x.Item1 : null).Subscribe(
                    s => this.MinimumBrandCountWarningLabel.Text = this.ViewModel.Translations[MultilingualTextConstants.FRAME_WARNING] + Environment.NewLine + string.Format(this.ViewModel.Translations[MultilingualTextConstants.MINIMUM_ORDER_BRANDCOUNT], s.GetValueOrDefault(StoreSettings.MinimumOrderBrandsCountOfDistinctBrands)))
                .DisposeWith(disposeAllTrackingSubscriptions);
            // Passing null when the ViewModel is absent clears the button's command.
            _ = this.WhenAnyValue(x => x.ViewModel.ContinueCommand, x => x.ViewModel).Select(x => x.Item2 is not null ? x.Item1 : null).Subscribe(s => this.MainCartButton.Command = s).DisposeWith(disposeAllTrackingSubscriptions);
        }

        protected override void InitializeBindings(CompositeDisposable disposeWhenPageIsNotVisible)
        {
            // here we put all subscriptions which need to be disposed when the page is no longer visible
            // those are static bindings and observable view actions
        }

        /// <summary>
        /// The parameter is the ViewModel present when this runs; unlike the command, no
        /// subscription updates it later.
        /// </summary>
        protected override void AttachControls()
        {
            // here we attach any controls which need attachment

            this.MainCartButton.CommandParameter = this.ViewModel;
        }
    }
}
