/*
 * Wires the cart page's view to its view model: after the XAML loads, the constructor turns
 * view-model properties into observables and subscribes them. These subscriptions drive the page
 * title and title view, the main button text, the validation banner and the cart-condition labels.
 * Some outputs use CombineLatest, so a change in any input recomputes them. A merged set of
 * streams triggers a delayed re-measure of the warning labels and stacks once their content
 * changes. Every subscription sends errors to the injected exception handler and is added to
 * ViewBindings, so all of them are disposed together.
 */
using PrinoTec.Shared.Resources;
using Core.FE.XAM.Prism.Pages.Reactive;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Core.Utilities.Abstractions.Interfaces;
using ReactiveUI;
using ReactiveUI.Validation.Collections;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using StoreApp.Forms.ViewModels.Pages;
using System.Collections.Generic;

namespace StoreApp.Forms.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class CartPage : ReactiveTabbedContentPage<CartPageViewModel>
    {
        /// <summary>
        /// Backing field for the title view; it stays null until the cart first leaves edit mode.
        /// </summary>
        private Grid _nonEditingCartTitleView;
        /// <summary>
        /// Built once through ??= and reused, so switching edit mode back and forth reattaches the
        /// same Grid. The image sits in the auto-width middle column. The star columns split the
        /// remaining width 1.2 to 0.8, that is 60% left and 40% right, so the image sits slightly
        /// right of centre.
        /// </summary>
        private Grid NonEditingCartTitleView => _nonEditingCartTitleView ??= new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            RowSpacing = 0,
            ColumnSpacing = 0,
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(1d, GridUnitType.Star) },
            },
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) },
            },
            Children =
            {
                {
                    new Image {
                        // 160 / 4 gives a height of 40 units; AspectFit derives the width from the
                        // image's proportions.
                        HeightRequest = (double)160/4d,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Aspect = Aspect.AspectFit,
                        Source = ImageSource.FromFile("logo.png"),
                    },
                    1, 0
                }
            },
        };

        public CartPage(IExceptionHandler exceptionHandler) : base()
        {
            // Checked first so no subscription below is created with a null handler.
            if (exceptionHandler == null) throw new ArgumentNullException(nameof(exceptionHandler));

            // Must run before the subscriptions, which use XAML-named elements such as
            // MainCartButton and ValidationView that are only assigned here.
            InitializeComponent();

            #region Disposables

            // WhenAnyValue emits again whenever ViewModel or the named property changes. Each of
            // these observables is subscribed several times below, and each subscription is
            // independent.
            var isEditingCartObservable = this.WhenAnyValue(v => v.ViewModel.IsEditingCart);
            var isLoggedInObservable = this.WhenAnyValue(v => v.ViewModel.IsLoggedIn);
            var currencyObservable = this.WhenAnyValue(v => v.ViewModel.Currency);

            var cartHasItemsObservable = this.WhenAnyValue(v => v.ViewModel.CartHasItems);
            var shouldMinimumOrderValueWarningBeShownObservable = this.WhenAnyValue(v => v.ViewModel.ShouldMinimumOrderValueWarningBeShown);
            var shouldMaximumOrderValueWarningBeShownObservable = this.WhenAnyValue(v => v.ViewModel.ShouldMaximumOrderValueWarningBeShown);
            var shouldMinimumBrandCountWarningBeShownObservable = this.WhenAnyValue(v => v.ViewModel.ShouldMinimumBrandCountWarningBeShown);
            var isMinimumOrderValueFollowedObservable = this.WhenAnyValue(v => v.ViewModel.IsMinimumOrderValueFollowed);
            var isMaximumOrderValueFollowedObservable = this.WhenAnyValue(v => v.ViewModel.IsMaximumOrderValueFollowed);
            var isMinimumBrandCountFollowedObservable = this.WhenAnyValue(v => v.ViewModel.IsMinimumBrandCountFollowed);
            var minimumOrderValueObservable = this.WhenAnyValue(v => v.ViewModel.MinimumOrderValue);
            var maximumOrderValueObservable = this.WhenAnyValue(v => v.ViewModel.MaximumOrderValue);
            var minimumBrandCountObservable = this.WhenAnyValue(v => v.ViewModel.MinimumBrandCount);
            var violatedConditionsErrorMessages = this.WhenAnyValue(v => v.ViewModel.ViolatedConditionsErrorMessages);

            isEditingCartObservable
                .Subscribe(isEditingCart =>
                {
                    // IsEditingCart is nullable; null leaves the title and title view unchanged.
                    // False shows one resource title with the logo grid, and true clears the title
                    // view and shows another title.
                    if (isEditingCart != null)
                    {
                        if (!isEditingCart.Value)
                        {
                            Title = AppResources._42;

                            NavigationPage.SetTitleView(this, NonEditingCartTitleView);
                        }
                        else
                        {
                            NavigationPage.SetTitleView(this, null);

                            Title = AppResources._244;
                        }
                    }
                }, exceptionHandler.Handle)
                .DisposeWith(ViewBindings);

            // CombineLatest only emits after both sources have produced a value.
            isLoggedInObservable
                .CombineLatest(isEditingCartObservable)
                .Subscribe(changed =>
                {
                    // Edit mode (Item2 == true) always gives _244. Otherwise a logged-in user gets
                    // _41 and a logged-out one gets _9. For example, (true, false) gives _41, and
                    // (false, null) gives _9 because null == true is false.
                    MainCartButton.Text = changed.Item1 ? changed.Item2 == true ? AppResources._244 : AppResources._41 : changed.Item2 == true ? AppResources._244 : AppResources._9;
                }, exceptionHandler.Handle)
                .DisposeWith(ViewBindings);

            // The banner is shown and pink if any of the seven booleans is true or the message
            // list is non-empty; otherwise it is hidden and green. A null list counts as empty
            // because ?. yields null and null > 0 is false. For example, all false with an empty
            // list gives (LightGreen, false), which hides ValidationView.
            cartHasItemsObservable
                .CombineLatest(
                    shouldMinimumOrderValueWarningBeShownObservable,
                    shouldMaximumOrderValueWarningBeShownObservable,
                    shouldMinimumBrandCountWarningBeShownObservable,
                    isMinimumOrderValueFollowedObservable,
                    isMaximumOrderValueFollowedObservable,
                    isMinimumBrandCountFollowedObservable,
                    violatedConditionsErrorMessages)
                .Select(result => (result.Item1 || result.Item2 || result.Item3 || result.Item4 || result.Item5 || result.Item6 || result.Item7 || result.Item8?.Count > 0 ? Color.LightPink : Color.LightGreen, result.Item1 || result.Item2 || result.Item3 || result.Item4 || result.Item5 || result.Item6 || result.Item7 || result.Item8?.Count > 0))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(values =>
                {
                    // Set on the main thread because of the ObserveOn above.
                    ValidationView.IsVisible = values.Item2;
                    ValidationView.BackgroundColor = values.Item1;
                }, exceptionHandler.Handle)
                .DisposeWith(ViewBindings);

            // Each source begins with Unit, so the merged stream fires as soon as it is
            // subscribed; eleven sources mean eleven initial triggers, each of which reruns the
            // block. Delay without a scheduler completes off the UI thread, which is why ObserveOn
            // moves back to the main thread before the UI is touched.
            Observable.Merge(
                    currencyObservable.Select(_ => Unit.Default).StartWith(Unit.Default),
                    minimumOrderValueObservable.Select(_ => Unit.Default).StartWith(Unit.Default),
                    maximumOrderValueObservable.Select(_ => Unit.Default).StartWith(Unit.Default),
                    minimumBrandCountObservable.Select(_ => Unit.Default).StartWith(Unit.Default),
                    shouldMinimumOrderValueWarningBeShownObservable.Select(_ => Unit.Default).StartWith(Unit.Default),
                    isMinimumOrderValueFollowedObservable.Select(_ => Unit.Default).StartWith(Unit.Default),
                    shouldMaximumOrderValueWarningBeShownObservable.Select(_ => Unit.Default).StartWith(Unit.Default),
                    isMaximumOrderValueFollowedObservable.Select(_ => Unit.Default).StartWith(Unit.Default),
                    shouldMinimumBrandCountWarningBeShownObservable.Select(_ => Unit.Default).StartWith(Unit.Default),
                    isMinimumBrandCountFollowedObservable.Select(_ => Unit.Default).StartWith(Unit.Default),
                    violatedConditionsErrorMessages.Select(_ => Unit.Default).StartWith(Unit.Default))
                .Delay(TimeSpan.FromSeconds(0.25))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    // Makes each element re-measure after its text or visibility changed. Each
                    // label goes before its matching stack, and ConditionsStack goes last.
                    MinimumBrandCountWarningLabel.NativeSizeChanged();
                    MinimumBrandCountWarningStack.NativeSizeChanged();
                    MaximumOrderValueWarningLabel.NativeSizeChanged();
                    MaximumOrderValueWarningStack.NativeSizeChanged();
                    MinimumOrderValueWarningLabel.NativeSizeChanged();
                    MinimumOrderValueWarningStack.NativeSizeChanged();
                    CartConditionsValidationLabel.NativeSizeChanged();
                    CartConditionsValidationView.NativeSizeChanged();
                    ConditionsStack.NativeSizeChanged();
                }, exceptionHandler.Handle)
                .DisposeWith(ViewBindings);

            // StartWith(null) runs the block once at subscription, so the label state is set right
            // away rather than waiting for the view model's first value.
            violatedConditionsErrorMessages
                .StartWith((IReadOnlyCollection<string>)null)
                .Subscribe(cartConditionsValidationLabelText =>
                {
                    // The message list is formatted into a single bullet-point string for the
                    // label.
                    var text = BulletPointValidationTextFormatter.Instance.Format(ValidationText.Create(cartConditionsValidationLabelText));
                    // Empty or whitespace-only text clears the label and hides both it and its
                    // container; any other text shows both.
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        CartConditionsValidationLabel.Text = null;
                        CartConditionsValidationLabel.IsVisible = false;
                        CartConditionsValidationView.IsVisible = false;
                    }
                    else
                    {
                        CartConditionsValidationView.IsVisible = true;
                        CartConditionsValidationLabel.IsVisible = true;
                        CartConditionsValidationLabel.Text = text;
                    }
                }, exceptionHandler.Handle)
                .DisposeWith(ViewBindings);

            // On each CartTotalPrice change, the page is focused and unfocused in an order that
            // depends on MainCartButton's focus, then the same pair runs again after 10 ms. If the
            // button had focus, Focus is called last; otherwise Unfocus is.
            this.WhenAnyValue(v => v.ViewModel.CartTotalPrice)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(async _ =>
                {
                    // Read once before the delay and reused, so both passes use the same order
                    // even if focus moves during the wait.
                    var hasFocus = MainCartButton.IsFocused;
                    if (hasFocus)
                    {
                        Unfocus();
                        Focus();
                    }
                    else
                    {
                        Focus();
                        Unfocus();
                    }

                    // ConfigureAwait(true) resumes on the captured context, so the second pair
                    // runs on the same UI context as the first.
                    await Task.Delay(10).ConfigureAwait(true);

                    if (hasFocus)
                    {
                        Unfocus();
                        Focus();
                    }
                    else
                    {
                        Focus();
                        Unfocus();
                    }
                }, exceptionHandler.Handle)
                .DisposeWith(ViewBindings);

            #endregion
        }
    }
}
