/*
 * Mirrors a shopping cart into per-item view models and works out everything the cart page shows
 * and allows from them. Items come from the cart manager, or, when editing an existing order, from
 * the items passed in at initialization. They enter a keyed SourceCache through EditDiff, and a
 * DynamicData pipeline projects them into CartItemViewModel instances bound on the main thread.
 * Configuration, user session and user settings are held in BehaviorSubjects and reactive
 * properties. Rx pipelines combine these with the items into totals, limit flags, condition
 * messages and the enabled state of ContinueCommand. Every load goes through
 * UpdateCartItemsCommand, which runs from Initialize, on activation, on login changes and on
 * configuration updates.
 */
using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Enums.OnlineStore;
using PrinoTec.Shared.Events;
using PrinoTec.Shared.Events.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Models;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Models.Orders.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Models.Profile.OnlineStore;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Models;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using Prism;
using Prism.Navigation;
using Prism.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Contexts;
using StoreApp.Forms.Helpers;
using StoreApp.Forms.ViewModels.Abstractions.Interfaces;
using StoreApp.Forms.ViewModels.CollectionItems;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Core.FE.XAM.Prism.Extensions;
using Core.Extensions;
using ReactiveUI.Validation.States;
using Xamarin.CommunityToolkit.UI.Views;
using PrinoTec.Shared.Resources;
using Core.FE.XAM.Prism.Shared.Extensions;
using Core.Utilities.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Reactive;

namespace StoreApp.Forms.ViewModels.Pages
{
    /// <summary>
    /// Page view model whose Initialize must run before the loads and the Continue flow can pick a
    /// mode, because IsEditingCart stays null until then.
    /// </summary>
    public sealed class CartPageViewModel : ReactivePageViewModel, ICartTotalViewModel, INavigatedAware, IActiveAware, IValidatableViewModel
    {
        /// <summary>
        /// Values of _isNavigating, swapped atomically so only one item-details navigation runs at
        /// a time.
        /// </summary>
        private const int NotNavigatingFlag = 0;
        private const int NavigatingFlag = 1;

        private readonly IPageDialogService _pageDialogService;
        private readonly ISessionManager _sessionManager;
        private readonly IConfigurationsManager _configurationsManager;
        private readonly IOnlineOrderService _onlineOrderService;
        private readonly ICartManager _cartManager;

        /// <summary>
        /// Null only until the constructor first reads configuration; afterwards it holds Some of
        /// the configured policy, which each item view model receives as a nullable BalancePolicy.
        /// </summary>
        private readonly BehaviorSubject<Optional<BalancePolicy>?> _balancePolicyObs;
        /// <summary>
        /// Starts false and is replaced with the configured flag on each configuration read.
        /// </summary>
        private readonly BehaviorSubject<bool> _isOrderingStoppedObs;
        /// <summary>
        /// Null is a valid configured value too; IsCartViewBottom treats null as bottom.
        /// </summary>
        private readonly BehaviorSubject<TotalCartViewPosition?> _totalCartViewPositionObs;
        /// <summary>
        /// Null when configuration has no conditions, which the validation pipeline treats as
        /// nothing to check.
        /// </summary>
        private readonly BehaviorSubject<IReadOnlyCollection<CartCondition>> _cartConditionsObs;
        /// <summary>
        /// Null until UpdateUserSessionCommand first completes; ExecuteContinueCommand reads its
        /// current Value to fill AccountId.
        /// </summary>
        private readonly BehaviorSubject<UserSession> _userSessionObs;
        /// <summary>
        /// Fed by the user settings manager's observable; ExecuteContinueCommand reads its current
        /// Value for the phone number.
        /// </summary>
        private readonly BehaviorSubject<UserSettings> _userSettingsObs;
        /// <summary>
        /// Keyed by ItemTrans.KeyGetter, so an incoming item with an existing key updates that
        /// entry instead of adding a second one.
        /// </summary>
        private readonly SourceCache<ItemTrans, string> _cartItemsCache;

        /// <summary>
        /// Only read by the FromExternalCart and FromExternalCartAdjusted loads; Initialize sets it
        /// in edit mode.
        /// </summary>
        private IEnumerable<ItemTrans> _externalItems;
        /// <summary>
        /// The order being edited; ExecuteContinueCommand takes its OrderId and DeliveryDate,
        /// falling back to 0 and null when it is missing.
        /// </summary>
        private TrackedOrder _order;
        /// <summary>
        /// Holds NotNavigatingFlag or NavigatingFlag and is only changed through Interlocked calls.
        /// </summary>
        private int _isNavigating;

        /// <summary>
        /// Filled only by the cache pipeline in the constructor, so the UI and every derived stream
        /// see the same item view models.
        /// </summary>
        private readonly ReadOnlyObservableCollection<CartItemViewModel> _cartItems;
        public ReadOnlyObservableCollection<CartItemViewModel> CartItems => _cartItems;
        private readonly ObservableAsPropertyHelper<bool> _isLoggedInOaph;
        public bool IsLoggedIn => _isLoggedInOaph.Value;
        private readonly ObservableAsPropertyHelper<bool> _isWaitingOrRejectedOaph;
        public bool IsWaitingOrRejected => _isWaitingOrRejectedOaph.Value;
        private readonly ObservableAsPropertyHelper<bool> _isAccountOrderStoppedOaph;
        /// <summary>
        /// True when no user settings are known yet, because a missing IsOrderStopped is treated as
        /// stopped.
        /// </summary>
        public bool IsAccountOrderStopped => _isAccountOrderStoppedOaph.Value;
        private readonly ObservableAsPropertyHelper<string> _accountStatusInfoMessageOaph;
        public string AccountStatusInfoMessage => _accountStatusInfoMessageOaph.Value;
        private readonly ObservableAsPropertyHelper<bool> _isMinimumOrderValueFollowedOaph;
        /// <summary>
        /// True when the cart total reaches MinimumOrderValue, or always when no minimum is
        /// configured.
        /// </summary>
        public bool IsMinimumOrderValueFollowed => _isMinimumOrderValueFollowedOaph.Value;
        private readonly ObservableAsPropertyHelper<bool> _shouldMinimumOrderValueWarningBeShownOaph;
        /// <summary>
        /// True only when ordering is stopped in configuration and a minimum order value is set.
        /// </summary>
        public bool ShouldMinimumOrderValueWarningBeShown => _shouldMinimumOrderValueWarningBeShownOaph.Value;
        private readonly ObservableAsPropertyHelper<bool> _isMaximumOrderValueFollowedOaph;
        public bool IsMaximumOrderValueFollowed => _isMaximumOrderValueFollowedOaph.Value;
        private readonly ObservableAsPropertyHelper<bool> _shouldMaximumOrderValueWarningBeShownOaph;
        public bool ShouldMaximumOrderValueWarningBeShown => _shouldMaximumOrderValueWarningBeShownOaph.Value;
        private readonly ObservableAsPropertyHelper<bool> _isMinimumBrandCountFollowedOaph;
        public bool IsMinimumBrandCountFollowed => _isMinimumBrandCountFollowedOaph.Value;
        private readonly ObservableAsPropertyHelper<bool> _shouldMinimumBrandCountWarningBeShownOaph;
        public bool ShouldMinimumBrandCountWarningBeShown => _shouldMinimumBrandCountWarningBeShownOaph.Value;
        private readonly ObservableAsPropertyHelper<IReadOnlyCollection<string>> _violatedConditionsErrorMessagesOaph;
        public IReadOnlyCollection<string> ViolatedConditionsErrorMessages => _violatedConditionsErrorMessagesOaph.Value;
        private readonly ObservableAsPropertyHelper<LayoutState> _cartItemsStateOaph;
        /// <summary>
        /// Loading while UpdateCartItemsCommand runs, Success otherwise.
        /// </summary>
        public LayoutState CartItemsState => _cartItemsStateOaph.Value;
        private readonly ObservableAsPropertyHelper<bool> _cartHasItemsOaph;
        private readonly ObservableAsPropertyHelper<double> _cartTotalPriceOaph;
        private readonly ObservableAsPropertyHelper<bool> _isCartViewTopOaph;
        private readonly ObservableAsPropertyHelper<bool> _isCartViewBottomOaph;

        /// <summary>
        /// Null before Initialize, then true when editing an existing order and false for the
        /// normal cart; branches test "is true" or "is false", so null matches neither.
        /// </summary>
        [Reactive]
        public bool? IsEditingCart { get; private set; }
        /// <summary>
        /// Null means no minimum; the follow check then compares against double.MinValue.
        /// </summary>
        [Reactive]
        public double? MinimumOrderValue { get; private set; }
        /// <summary>
        /// Null means no maximum; the follow check then compares against double.MaxValue.
        /// </summary>
        [Reactive]
        public double? MaximumOrderValue { get; private set; }
        /// <summary>
        /// Null means no brand count requirement, which makes IsMinimumBrandCountFollowed true.
        /// </summary>
        [Reactive]
        public int? MinimumBrandCount { get; private set; }

        /// <summary>
        /// Fetches the current session; its results go straight into _userSessionObs.
        /// </summary>
        public ReactiveCommand<Unit, UserSession> UpdateUserSessionCommand { get; }
        /// <summary>
        /// Loads items by CartOperationLoadType and also returns per-item changes, which only the
        /// server-synced stored-cart load fills.
        /// </summary>
        public ReactiveCommand<CartOperationLoadType, (IEnumerable<ItemTrans> items, Dictionary<string, ItemPropertyChange> itemPropertyChanges)> UpdateCartItemsCommand { get; }
        public ReactiveCommand<CartItemViewModel, Unit> OpenCartItemDetailsCommand { get; }
        /// <summary>
        /// Removes a line locally in edit mode or through the cart manager otherwise.
        /// </summary>
        public ReactiveCommand<CartItemViewModel, Unit> DeleteCartItemCommand { get; }
        /// <summary>
        /// Enabled by canContinueObs; signs in, starts shipping for a new order or saves an edited
        /// order.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ContinueCommand { get; }

        public CartPageViewModel(
            IExceptionHandler exceptionHandler,
            ICultureManager cultureManager,
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            ISessionManager sessionManager,
            IConfigurationsManager configurationsManager,
            ICustomizationOptionsManager customizationOptionsManager,
            IOnlineOrderService onlineOrderService,
            ICartManager cartManager,
            ILoginManager loginManager,
            IUserSettingsManager userSettingsManager)
            : base(exceptionHandler, cultureManager, navigationService)
        {
            _pageDialogService = pageDialogService;
            _sessionManager = sessionManager;
            _configurationsManager = configurationsManager;
            _onlineOrderService = onlineOrderService;
            _cartManager = cartManager;

            // Every subject starts empty or default; the configuration read further down fills
            // most of them before any pipeline subscribes.
            _balancePolicyObs = new BehaviorSubject<Optional<BalancePolicy>?>(null);
            _isOrderingStoppedObs = new BehaviorSubject<bool>(default);
            _totalCartViewPositionObs = new BehaviorSubject<TotalCartViewPosition?>(null);
            _cartConditionsObs = new BehaviorSubject<IReadOnlyCollection<CartCondition>>(null);
            _userSessionObs = new BehaviorSubject<UserSession>(null);
            _userSettingsObs = new BehaviorSubject<UserSettings>(null);
            // KeyGetter decides which incoming items count as the same line when EditDiff compares
            // them.
            _cartItemsCache = new SourceCache<ItemTrans, string>(ItemTrans.KeyGetter);

            ValidationContext = new ValidationContext();
            // The region's currency symbol is fed into the condition messages through the Currency
            // property.
            Currency = CultureManager.RegionInfo.CurrencySymbol;

            UpdateUserSessionCommand = ReactiveCommand.CreateFromTask<UserSession>(ExecuteUpdateUserSessionCommand);
            // Each successful session fetch is pushed into the session subject, which drives
            // IsLoggedIn.
            UpdateUserSessionCommand.Subscribe(UpdateUserSessionFromResult);
            // Settings errors go to the exception handler instead of ending the page's pipelines
            // with an unhandled error.
            userSettingsManager.GetUserSettingsObservable().Subscribe(_userSettingsObs.OnNext, ExceptionHandler.Handle);
            UpdateCartItemsCommand = ReactiveCommand.CreateFromTask<CartOperationLoadType, (IEnumerable<ItemTrans> items, Dictionary<string, ItemPropertyChange> itemPropertyChanges)>(ExecuteUpdateCartItemsCommand);
            OpenCartItemDetailsCommand = ReactiveCommand.CreateFromTask<CartItemViewModel>(ExecuteOpenCartItemDetailsCommand);
            DeleteCartItemCommand = ReactiveCommand.CreateFromTask<CartItemViewModel>(ExecuteDeleteCartItemCommand);

            // Fires each time IsActive changes, because the subscription further down raises
            // IsActiveChanged on every IsActive value.
            var cartOperationJustFinishedObs = Observable.FromEventPattern(
                h => IsActiveChanged += h,
                h => IsActiveChanged -= h);
            // Cart change events from the cart manager are applied only in normal cart mode; in
            // edit mode and before Initialize they are dropped so the edited items are not
            // overwritten.
            var isCartUpdatedFromExternalChangesObs = Observable.FromEventPattern<CartItemsChangedEvent>(
                h => _cartManager.CartChanged += h,
                h => _cartManager.CartChanged -= h)
                .Where(_ => IsEditingCart is false);
            // Shared by two subscriptions below: one refreshes the session and one reloads the
            // items.
            var isAccountUpdatedObs = Observable.FromEventPattern<LoginStatusChangedEvent>(
                h => loginManager.LoginStatusChanged += h,
                h => loginManager.LoginStatusChanged -= h);
            var userSettingsUpdatedObs = Observable.FromEventPattern(
                h => _configurationsManager.ConfigurationsUpdated += h,
                h => _configurationsManager.ConfigurationsUpdated -= h);

            // WhenAnyValue also emits the current value at subscription, so the event is raised
            // once during construction while it still has no handlers; the null-conditional call
            // covers that.
            this.WhenAnyValue(x => x.IsActive)
                .Subscribe(_ => IsActiveChanged?.Invoke(this, EventArgs.Empty));

            // StartWith runs one configuration read now, so limits, position, conditions and
            // ordering-stopped have values before the pipelines below subscribe; later
            // ConfigurationsUpdated events repeat the read.
            userSettingsUpdatedObs
                .Select(_ => Unit.Default)
                .StartWith(Unit.Default)
                .Subscribe(UpdateConfigurationPropertiesFromConfigurationManager);

            // These property and subject streams are moved to the main thread because the flags
            // built from them raise UI property changes.
            var userSettingsObs = _userSettingsObs.ObserveOn(RxApp.MainThreadScheduler);
            var isEditingCartObs = this.WhenAnyValue(x => x.IsEditingCart)
                .ObserveOn(RxApp.MainThreadScheduler);
            var minimumOrderValueObs = this.WhenAnyValue(x => x.MinimumOrderValue)
                .ObserveOn(RxApp.MainThreadScheduler);
            var maximumOrderValueObs = this.WhenAnyValue(x => x.MaximumOrderValue)
                .ObserveOn(RxApp.MainThreadScheduler);
            var minimumBrandCountObs = this.WhenAnyValue(x => x.MinimumBrandCount)
                .ObserveOn(RxApp.MainThreadScheduler);
            var isOrderingStoppedObs = _isOrderingStoppedObs.ObserveOn(RxApp.MainThreadScheduler);
            var totalCartViewPositionObs = _totalCartViewPositionObs.ObserveOn(RxApp.MainThreadScheduler);

            // Maps the configured position to a flag: Up gives true; Down, None and null give
            // false; any other enum value throws inside the pipeline.
            _isCartViewTopOaph = totalCartViewPositionObs.Select(totalCartViewPosition => totalCartViewPosition switch
            {
                TotalCartViewPosition.Up => true,
                TotalCartViewPosition.Down => false,
                TotalCartViewPosition.None => false,
                null => false,
                _ => throw new ArgumentOutOfRangeException(nameof(totalCartViewPosition), totalCartViewPosition, null)
            }).ToProperty(this, x => x.IsCartViewTop);
            // Down and null give true, so an unset position still puts the total at the bottom; Up
            // and None give false.
            _isCartViewBottomOaph = totalCartViewPositionObs.Select(totalCartViewPosition => totalCartViewPosition switch
            {
                TotalCartViewPosition.Up => false,
                TotalCartViewPosition.Down => true,
                TotalCartViewPosition.None => false,
                null => true,
                _ => throw new ArgumentOutOfRangeException(nameof(totalCartViewPosition), totalCartViewPosition, null)
            }).ToProperty(this, x => x.IsCartViewBottom);

            // Built on the raw subjects, so it recalculates whenever either the session or the
            // settings change, starting with their initial nulls.
            _isLoggedInOaph = Observable.CombineLatest(
                _userSessionObs,
                _userSettingsObs,
                (userSession, userSettings) => LoginHelper.IsLoggedIn(userSession, userSettings))
                .ToProperty(this, x => x.IsLoggedIn);
            // Waiting and Rejected request statuses give true; Approved, any other status and
            // missing settings give false.
            _isWaitingOrRejectedOaph = userSettingsObs
                .Select(userSettings => userSettings?.CommercialCustomerRequestStatus switch
                {
                    CommercialCustomerRequestStatus.Waiting => true,
                    CommercialCustomerRequestStatus.Rejected => true,
                    CommercialCustomerRequestStatus.Approved => false,
                    _ => false
                })
                .ToProperty(this, x => x.IsWaitingOrRejected);
            // Missing settings give true, which keeps ContinueCommand disabled for a logged-in
            // user until settings arrive.
            _isAccountOrderStoppedOaph = userSettingsObs
                .Select(userSettings => userSettings?.IsOrderStopped ?? true)
                .ToProperty(this, x => x.IsAccountOrderStopped);
            // Only the Waiting and Rejected statuses produce a message; every other status, and
            // missing settings, give null.
            _accountStatusInfoMessageOaph = userSettingsObs
                .Select(userSettings => userSettings?.CommercialCustomerRequestStatus switch
                {
                    CommercialCustomerRequestStatus.Waiting => AppResources._225,
                    CommercialCustomerRequestStatus.Rejected => AppResources._226,
                    _ => null
                })
                .ToProperty(this, x => x.AccountStatusInfoMessage);

            // Each cached ItemTrans becomes a CartItemViewModel that gets the balance policy with
            // null and None mapped to a null policy, the fractions setting, the editing flag and
            // the cart conditions collapsed for its own code; DisposeMany disposes view models
            // removed from the cache, and errors go to the exception handler.
            _cartItemsCache.Connect()
                .Transform((cartItem) => new CartItemViewModel(
                    cartItem,
                    _balancePolicyObs.Select(x => x is { } balancePolicy && balancePolicy.HasValue ? balancePolicy.Value : default(BalancePolicy?)),
                    customizationOptionsManager.IsFractionsAllowedInUnitQuantity,
                    isEditingCartObs,
                    _cartConditionsObs.Select(conds => CartHelpers.CollapseCartConditionsForItem(conds, cartItem.Code))))
                .DisposeMany()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _cartItems)
                .Subscribe(
                    _ => { },
                    ExceptionHandler.Handle);

            // AutoRefresh re-emits the whole collection when any item's TotalPriceForSelectedUnit
            // changes, so totals update on quantity or unit edits as well as on adds and removes.
            var cartItemsObs = _cartItems.ToObservableChangeSet()
                .AutoRefresh(cartItem => cartItem.TotalPriceForSelectedUnit)
                .ToCollection();

            _cartHasItemsOaph = cartItemsObs
                    .Select(cartItems =>
                    {
                        // An empty cart gives false, which keeps ContinueCommand disabled for a
                        // logged-in user.
                        return cartItems.Count > 0;
                    })
                    .ToProperty(this, x => x.CartHasItems);
            // Sums line totals as doubles; for example lines of 12.5 and 7.5 give a CartTotalPrice
            // of 20.
            _cartTotalPriceOaph = cartItemsObs
                    .Select(cartItems => cartItems.Sum(static cartItem => (double)cartItem.TotalPriceForSelectedUnit))
                    .ToProperty(this, x => x.CartTotalPrice);

            // Listens to every item's ZeroedOut stream, which carries the quantity before it hit
            // zero, and asks the user whether to delete the line or restore that quantity.
            _cartItems.ToObservableChangeSet()
                .MergeMany(zeroedOutCartItemViewModel => zeroedOutCartItemViewModel.ZeroedOut
                    .Select((oldValue) => (zeroedOutCartItemViewModel.Code, zeroedOutCartItemViewModel.SelectedUnitCode, oldValue)))
                .Subscribe(async (zeroedOutItem) =>
                {
                    async Task DeleteZeroedOutItem()
                    {
                        // Deletes by code and selected unit, the same pair the cart manager uses
                        // in the quantity updates below.
                        await _cartManager.DeleteItem(zeroedOutItem.Code, zeroedOutItem.SelectedUnitCode).ConfigureAwait(false);
                    }

                    async Task RestoreZeroedOutItem()
                    {
                        // Writes the pre-zero quantity back through the cart manager, so the line
                        // returns to what it was.
                        await _cartManager.UpdateItemQuantity(zeroedOutItem.Code, zeroedOutItem.SelectedUnitCode, zeroedOutItem.oldValue).ConfigureAwait(false);
                    }

                    // Only the Text of these two buttons reaches the dialog below; its boolean
                    // result picks the action.
                    var confirmationActionSheetButton = ActionSheetButton.CreateDestroyButton(
                        AppResources._76,
                        () => DeleteZeroedOutItem().Forget());
                    var cancellationActionSheetButton = ActionSheetButton.CreateCancelButton(
                        AppResources._93,
                        () => RestoreZeroedOutItem().Forget());
                    // ConfigureAwait(true) keeps the continuation on the UI context after the
                    // dialog closes.
                    var userChoice = await _pageDialogService.DisplayAlertAsync(
                        null, AppResources._273, confirmationActionSheetButton.Text, cancellationActionSheetButton.Text, CultureManager.GetPrismFlowDirection()).ConfigureAwait(true);
                    // Accepting the dialog deletes the line; dismissing it restores the old
                    // quantity; neither task is awaited.
                    if (userChoice)
                    {
                        DeleteZeroedOutItem().Forget();
                    }
                    else
                    {
                        RestoreZeroedOutItem().Forget();
                    }
                });

            // Outside edit mode each SelectedQuantity change is written to the cart manager at
            // once; initial values are not reported, and in edit mode quantities stay in the view
            // models until ContinueCommand builds the order.
            _cartItems.ToObservableChangeSet()
                .WhenPropertyChanged(cartItem => cartItem.SelectedQuantity, false)
                .Where(_ => IsEditingCart is false)
                .Subscribe((x) => _cartManager.UpdateItemQuantity(x.Sender.Code, x.Sender.SelectedUnit.Code, x.Sender.SelectedQuantity));

            // A login status change refetches the session so IsLoggedIn and AccountId follow the
            // new account.
            isAccountUpdatedObs.Subscribe((_) => UpdateUserSessionCommand.Execute().Subscribe(
                _ => { },
                ExceptionHandler.Handle));

            // Every load result replaces the cache contents, whatever load type produced it.
            UpdateCartItemsCommand.Subscribe(updatedCartItems => UpdateCartItemViewModels(updatedCartItems.items));
            // Outside edit mode, a load that reports a price update or an unavailable quantity for
            // any item sets _isUpdated, which makes the next Continue show a notice instead of
            // proceeding.
            UpdateCartItemsCommand
                .Where(_ => IsEditingCart is false)
                .Subscribe(updatedCartItems =>
                {
                    if (updatedCartItems.itemPropertyChanges.Count > 0
                        && updatedCartItems.itemPropertyChanges.Values.Any(x => x is ItemPropertyChange.PriceUpdated or ItemPropertyChange.QuantityNotAvailable))
                    {
                        _isUpdated = true;
                    }
                });

            // The event carries the full current cart, which is diffed into the cache.
            isCartUpdatedFromExternalChangesObs.Subscribe((e) => UpdateCartItemViewModels(e.EventArgs.CurrentCartItems));
            // Configuration changes reload with server sync in normal cart mode; any other
            // IsEditingCart value, null included, reloads the external items.
            userSettingsUpdatedObs.Subscribe((_) =>
            {
                UpdateCartItemsCommand
                    .Execute((IsEditingCart is false) ? CartOperationLoadType.FromStoredCartAdjusted : CartOperationLoadType.FromExternalCart)
                    .Subscribe(
                        _ => { },
                        ExceptionHandler.Handle);
            });
            // After a login change the normal cart reloads from storage without server sync; edit
            // mode reloads the external items.
            isAccountUpdatedObs.Subscribe((_) =>
            {
                UpdateCartItemsCommand
                    .Execute((IsEditingCart is false) ? CartOperationLoadType.FromStoredCart : CartOperationLoadType.FromExternalCart)
                    .Subscribe(
                        _ => { },
                        ExceptionHandler.Handle);
            });
            // Reloads only when the page becomes active; deactivation and a still-null
            // IsEditingCart do nothing.
            cartOperationJustFinishedObs.Subscribe((_) =>
            {
                if (!IsActive) return;
                if (IsEditingCart is true) UpdateCartItemsCommand.Execute(CartOperationLoadType.FromExternalCart).Subscribe(
                        _ => { },
                        ExceptionHandler.Handle);
                else if (IsEditingCart is false) UpdateCartItemsCommand.Execute(CartOperationLoadType.FromStoredCart).Subscribe(
                        _ => { },
                        ExceptionHandler.Handle);
            });

            // The spinner state follows IsExecuting, so overlapping triggers show Loading until
            // the command is idle again.
            _cartItemsStateOaph = UpdateCartItemsCommand.IsExecuting
                .Select(isUpdateCartItemsCommandExecuting => isUpdateCartItemsCommandExecuting ? LayoutState.Loading : LayoutState.Success)
                .ToProperty(this, x => x.CartItemsState);
            // For example a total of 80 with a minimum of 100 gives false; with no minimum the
            // double.MinValue fallback makes any total pass.
            _isMinimumOrderValueFollowedOaph = Observable.CombineLatest(
                this.WhenAnyValue(x => x.CartTotalPrice),
                minimumOrderValueObs,
                (totalSum, minimum) => totalSum >= (minimum ?? double.MinValue))
                .ToProperty(this, x => x.IsMinimumOrderValueFollowed);
            // Depends only on the ordering-stopped flag and on a minimum being configured, not on
            // the current total.
            _shouldMinimumOrderValueWarningBeShownOaph = Observable.CombineLatest(
                isOrderingStoppedObs,
                minimumOrderValueObs,
                (isOrderingStopped, minimum) => isOrderingStopped && minimum is not null)
                .ToProperty(this, x => x.ShouldMinimumOrderValueWarningBeShown);
            // For example a total of 250 with a maximum of 200 gives false; with no maximum any
            // total passes.
            _isMaximumOrderValueFollowedOaph = Observable.CombineLatest(
                this.WhenAnyValue(x => x.CartTotalPrice),
                maximumOrderValueObs,
                (totalSum, maximum) => totalSum <= (maximum ?? double.MaxValue))
                .ToProperty(this, x => x.IsMaximumOrderValueFollowed);
            _shouldMaximumOrderValueWarningBeShownOaph = Observable.CombineLatest(
                isOrderingStoppedObs,
                maximumOrderValueObs,
                (isOrderingStopped, max) => isOrderingStopped && max is not null)
                .ToProperty(this, x => x.ShouldMaximumOrderValueWarningBeShown);
            // Counts distinct non-blank BrandId values; for brands A, A, B and a blank one the
            // count is 2, so a minimum of 3 is not met.
            _isMinimumBrandCountFollowedOaph = Observable.CombineLatest(
                cartItemsObs,
                minimumBrandCountObs,
                (cartItems, minBrandCount) => minBrandCount is null || cartItems.Select(cartItem => cartItem.BrandId).Distinct().Where(brandId => !string.IsNullOrWhiteSpace(brandId)).Count() >= minBrandCount)
                .ToProperty(this, x => x.IsMinimumBrandCountFollowed);
            // Like the order value warnings, this depends only on the stopped flag and on a
            // configured minimum.
            _shouldMinimumBrandCountWarningBeShownOaph = Observable.CombineLatest(
                isOrderingStoppedObs,
                minimumBrandCountObs,
                (isOrderingStopped, bc) => isOrderingStopped && bc is not null)
                .ToProperty(this, x => x.ShouldMinimumBrandCountWarningBeShown);

            // Rebuilds the condition validation whenever the conditions, the items, the total or
            // the currency change, and feeds both the error list and canContinueObs.
            var cartConditionsValidationState = Observable.CombineLatest(
                    _cartConditionsObs,
                    cartItemsObs,
                    this.WhenAnyValue(x => x.CartTotalPrice),
                    this.WhenAnyValue(x => x.Currency),
                    (conds, cartItems, totalPrice, curr) => (conds, cartItems, totalPrice, curr))
                .Select((changed) =>
                {
                    // With no conditions or an empty cart every condition counts as met.
                    if (changed.conds is not null && changed.conds.Count > 0 && changed.cartItems.Count > 0)
                    {
                        var messages = new List<string>();
                        foreach (var cartCondition in changed.conds)
                        {
                            // Each condition is checked against its minimum or maximum; every
                            // violated one adds one formatted message, so the messages list every
                            // broken limit, not just the first.
                            switch (cartCondition.Condition)
                            {
                                case OrderConditionType.OrderValue:
                                    switch (cartCondition.Type)
                                    {
                                        case ConditionType.MinLimit:
                                            // The order value condition compares CartTotalPrice
                                            // with the condition value and includes the currency
                                            // symbol in the message.
                                            if (changed.totalPrice < cartCondition.Value) messages.Add(string.Format(CultureManager.CurrentCulture, AppResources._231, AppResources._229, cartCondition.Value, changed.curr));
                                            break;
                                        case ConditionType.MaxLimit:
                                            if (changed.totalPrice > cartCondition.Value) messages.Add(string.Format(CultureManager.CurrentCulture, AppResources._231, AppResources._230, cartCondition.Value, changed.curr));
                                            break;
                                    }
                                    break;
                                case OrderConditionType.OrderCategoryCount:
                                    // Uses the same distinct non-blank BrandId count as
                                    // IsMinimumBrandCountFollowed.
                                    int brandCount = changed.cartItems.Select(cartItem => cartItem.BrandId).Distinct().Count(brandId => !string.IsNullOrWhiteSpace(brandId));
                                    switch (cartCondition.Type)
                                    {
                                        case ConditionType.MinLimit:
                                            if (brandCount < cartCondition.Value) messages.Add(string.Format(CultureManager.CurrentCulture, AppResources._232, AppResources._229, cartCondition.Value));
                                            break;
                                        case ConditionType.MaxLimit:
                                            if (brandCount > cartCondition.Value) messages.Add(string.Format(CultureManager.CurrentCulture, AppResources._232, AppResources._230, cartCondition.Value));
                                            break;
                                    }
                                    break;
                                case OrderConditionType.OrderItemCount:
                                    // Counts cart lines, not quantities; three lines of five units
                                    // each give 3.
                                    int itemCount = changed.cartItems.Count;
                                    switch (cartCondition.Type)
                                    {
                                        case ConditionType.MinLimit:
                                            if (itemCount < cartCondition.Value) messages.Add(string.Format(CultureManager.CurrentCulture, AppResources._233, AppResources._229, cartCondition.Value));
                                            break;
                                        case ConditionType.MaxLimit:
                                            if (itemCount > cartCondition.Value) messages.Add(string.Format(CultureManager.CurrentCulture, AppResources._233, AppResources._230, cartCondition.Value));
                                            break;
                                    }
                                    break;
                                case OrderConditionType.SpecificItemCount:
                                    switch (cartCondition.CategoryType)
                                    {
                                        // Only the Item category type is checked here; any other
                                        // category type on this condition adds no message.
                                        case CategoryType.Item:
                                            // Lines are matched by item code, so the same item in
                                            // several units is checked as one quantity.
                                            var matchingCartItems = changed.cartItems.Where(ci => ci.Code == cartCondition.ItemCode).ToArray();
                                            if (matchingCartItems.Length > 0)
                                            {
                                                // Quantities are summed in main-unit fractions; for
                                                // example two lines of the same code worth 1.5 and 2
                                                // main units give 3.5, which breaks a minimum of 4.
                                                var quantityInMainUnitFraction = matchingCartItems.Sum(ci => ci.SelectedQuantityInMainUnitFractions);
                                                switch (cartCondition.Type)
                                                {
                                                    case ConditionType.MinLimit:
                                                        if (quantityInMainUnitFraction < cartCondition.Value) messages.Add(string.Format(CultureManager.CurrentCulture, AppResources._239, AppResources._234, matchingCartItems[0].Name, AppResources._229, cartCondition.Value, matchingCartItems[0].MainUnit?.Name));
                                                        break;
                                                    case ConditionType.MaxLimit:
                                                        if (quantityInMainUnitFraction > cartCondition.Value) messages.Add(string.Format(CultureManager.CurrentCulture, AppResources._239, AppResources._234, matchingCartItems[0].Name, AppResources._230, cartCondition.Value, matchingCartItems[0].MainUnit?.Name));
                                                        break;
                                                }
                                            }
                                            break;
                                    }
                                    break;
                                case OrderConditionType.SpecificCategoryCount:
                                    switch (cartCondition.CategoryType)
                                    {
                                        // Item-level and missing category types are skipped here
                                        // because item limits are handled by the SpecificItemCount
                                        // case.
                                        case null or CategoryType.Item:
                                            break;
                                        default:
                                            if (!string.IsNullOrWhiteSpace(cartCondition.CategoryCode))
                                            {
                                                // Available categories currently: Brand only
                                                var matchingCartItems = changed.cartItems.Where(ci => ci.BrandId == cartCondition.CategoryCode).ToArray();
                                                // A condition whose category matches no line adds no
                                                // message, even for a minimum limit.
                                                if (matchingCartItems.Length > 0)
                                                {
                                                    var quantityInMainUnitFraction = matchingCartItems.Sum(ci => ci.SelectedQuantityInMainUnitFractions);
                                                    // Picks the label for the condition's category type;
                                                    // Item cannot occur here because of the case above.
                                                    var categoryName = cartCondition.CategoryType switch
                                                    {
                                                        CategoryType.Item => AppResources._234,
                                                        CategoryType.Brand => AppResources._235,
                                                        CategoryType.Group => AppResources._236,
                                                        CategoryType.BrandGroup => AppResources._237,
                                                        CategoryType.Customer => AppResources._238,
                                                        _ => string.Empty,
                                                    };
                                                    // Distinct names of the matching lines, joined with
                                                    // the separator resource followed by a space.
                                                    var itemNames = string.Join(AppResources._240 + " ", matchingCartItems.Select(ci => ci.Name).Distinct());
                                                    // Distinct non-blank main unit names of the matching
                                                    // lines, joined with "/".
                                                    var mainUnitName = string.Join("/", matchingCartItems.Select(ci => ci.MainUnit?.Name).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct());
                                                    switch (cartCondition.Type)
                                                    {
                                                        case ConditionType.MinLimit:
                                                            if (quantityInMainUnitFraction < cartCondition.Value) messages.Add(string.Format(CultureManager.CurrentCulture, AppResources._239, categoryName, itemNames, AppResources._229, cartCondition.Value, mainUnitName));
                                                            break;
                                                        case ConditionType.MaxLimit:
                                                            if (quantityInMainUnitFraction > cartCondition.Value) messages.Add(string.Format(CultureManager.CurrentCulture, AppResources._239, categoryName, itemNames, AppResources._230, cartCondition.Value, mainUnitName));
                                                            break;
                                                    }
                                                }
                                            }
                                            break;
                                    }
                                    break;
                            }
                        }
                        // Blank messages are dropped before the state is built, but a list holding
                        // only blank messages still yields an invalid state.
                        return messages.Count > 0 ? new ValidationState(false, ReactiveUI.Validation.Collections.ValidationText.Create(messages.Where(x => !string.IsNullOrWhiteSpace(x)))) : ValidationState.Valid;
                    }
                    else
                    {
                        return ValidationState.Valid;
                    }
                });

            // Null when the conditions are met, otherwise the violated condition messages in
            // order.
            _violatedConditionsErrorMessagesOaph = cartConditionsValidationState
                .Select(validationState => !validationState.IsValid ? (IReadOnlyCollection<string>)Array.AsReadOnly(validationState.Text.ToArray()) : null)
                .ToProperty(this, x => x.ViolatedConditionsErrorMessages);

            // AutoRefresh re-evaluates when any item's IsValid changes; an empty collection counts
            // as valid.
            var cartItemsIsValidObs = _cartItems.ToObservableChangeSet()
                        .AutoRefresh(ci => ci.IsValid)
                        .ToCollection()
                        .Select(coll => coll.All(x => x.IsValid));

            // The list form of CombineLatest emits an IList of the ten latest values, read by
            // index below in this order.
            var canContinueObs = Observable.CombineLatest(
                    UpdateCartItemsCommand.IsExecuting,
                    this.WhenAnyValue(x => x.IsLoggedIn),
                    this.WhenAnyValue(x => x.CartHasItems),
                    this.WhenAnyValue(x => x.IsMinimumOrderValueFollowed),
                    this.WhenAnyValue(x => x.IsMaximumOrderValueFollowed),
                    this.WhenAnyValue(x => x.IsMinimumBrandCountFollowed),
                    this.WhenAnyValue(x => x.IsWaitingOrRejected),
                    this.WhenAnyValue(x => x.IsAccountOrderStopped),
                    cartConditionsValidationState.Select(conditionsValidationState => conditionsValidationState.IsValid),
                    cartItemsIsValidObs)
                .Select(changed =>
                {
                    // Guards the positional reads below against a list of the wrong size.
                    if (changed is null || changed.Count != 10) return false;
                    var isUpdatingCartItems = changed[0];
                    var isLoggedIn = changed[1];
                    var cartHasItems = changed[2];
                    var isMinimumOrderValueFollowed = changed[3];
                    var isMaximumOrderValueFollowed = changed[4];
                    var isMinimumBrandCountFollowed = changed[5];
                    var isWaitingOrRejected = changed[6];
                    var isAccountOrderStopped = changed[7];
                    var areCartConditionsValid = changed[8];
                    var areCartItemsValid = changed[9];
                    // A signed-out user can always continue, because Continue then opens sign-in;
                    // the other checks apply only once logged in.
                    if (!isLoggedIn) return true;
                    // Blocks continuing while a load is running, so an order is not built from
                    // items being replaced.
                    if (isUpdatingCartItems) return false;
                    return cartHasItems
                        && isMinimumOrderValueFollowed
                        && isMaximumOrderValueFollowed
                        && isMinimumBrandCountFollowed
                        && !isWaitingOrRejected
                        && !isAccountOrderStopped
                        && areCartConditionsValid
                        && areCartItemsValid;
                });

            ContinueCommand = ReactiveCommand.CreateFromTask(ExecuteContinueCommand, canContinueObs);

            // Shared by the load and cart-change subscriptions; EditDiff with
            // ItemTrans.EqualityComparer adds, removes or updates only the items that differ, and
            // a null list clears the cache.
            void UpdateCartItemViewModels(IEnumerable<ItemTrans> cartItems)
            {
                _cartItemsCache.EditDiff(cartItems ?? Array.Empty<ItemTrans>(), ItemTrans.EqualityComparer);
            }
        }

        /// <summary>
        /// Copies a model's values into an existing item view model through its CopyFrom method.
        /// </summary>
        private static void UpdateCartItemViewModelFromItemTrans(CartItemViewModel existingViewModel, ItemTrans equivalentModel)
        {
            existingViewModel.CopyFrom(equivalentModel);
        }

        private async Task<UserSession> ExecuteUpdateUserSessionCommand()
        {
            return await _sessionManager.GetCurrentSession().ConfigureAwait(false);
        }

        /// <summary>
        /// Picks the item source for each load type; every path also returns a change dictionary,
        /// empty unless the server sync reports changes.
        /// </summary>
        private async Task<(IEnumerable<ItemTrans> items, Dictionary<string, ItemPropertyChange> itemPropertyChanges)> ExecuteUpdateCartItemsCommand(CartOperationLoadType cartOperationLoadType)
        {
            switch (cartOperationLoadType)
            {
                case CartOperationLoadType.FromStoredCart:
                    return (await _cartManager.GetAll().ConfigureAwait(false), new Dictionary<string, ItemPropertyChange>());
                case CartOperationLoadType.FromExternalCart:
                    // Returns the stored external items unchanged, possibly null;
                    // UpdateCartItemViewModels turns null into an empty cart.
                    return (_externalItems, new Dictionary<string, ItemPropertyChange>());
                case CartOperationLoadType.FromStoredCartAdjusted:
                    // The only path that reports per-item changes, taken from the second element
                    // of the sync response.
                    var serverSyncResponse = await _cartManager.GetAllServerSynced().ConfigureAwait(false);
                    return (serverSyncResponse.Item1, serverSyncResponse.Item2);
                case CartOperationLoadType.FromExternalCartAdjusted:
                    // Server-syncs the external items, but reports no per-item changes.
                    return (await _cartManager.GetAllExternalServerSynced(_externalItems).ConfigureAwait(false), new Dictionary<string, ItemPropertyChange>());
                default:
                    // Unknown load types give null items, which empty the cart view models.
                    return (null, new Dictionary<string, ItemPropertyChange>());
            }
        }

        private async Task ExecuteOpenCartItemDetailsCommand(CartItemViewModel cartItemToOpen)
        {
            if (cartItemToOpen is null) return;
            // Only the call that swaps 0 to 1 navigates; a second tap while navigation runs
            // returns at once.
            if (Interlocked.CompareExchange(ref _isNavigating, NavigatingFlag, NotNavigatingFlag) != NotNavigatingFlag) return;

            await NavigationService.NavigateAsync("Page_ItemDetails", new NavigationParameters { { "Item", cartItemToOpen } }).ConfigureAwait(true);
            // Resets the flag after navigation completes so the next tap can open details again.
            Interlocked.Exchange(ref _isNavigating, NotNavigatingFlag);
        }

        private async Task ExecuteDeleteCartItemCommand(CartItemViewModel cartItemToDelete)
        {
            if (cartItemToDelete is null) return;
            // In edit mode the line is removed only from the local cache, so the stored cart stays
            // untouched until the edited order is saved.
            if (IsEditingCart is true)
            {
                _cartItemsCache.Remove(ItemTrans.KeyGetter(cartItemToDelete));
            }
            else if (IsEditingCart is false)
            {
                // Outside edit mode the cart manager deletes the line; this method leaves the
                // cache alone, which follows through cart change events or later loads.
                await _cartManager.DeleteItem(cartItemToDelete.Code, cartItemToDelete.SelectedUnit.Code).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Signed-out users are sent to sign-in; the normal cart goes on to shipping with a new
        /// order; edit mode saves the edited order directly.
        /// </summary>
        private async Task ExecuteContinueCommand()
        {
            if (IsLoggedIn)
            {
                if (IsEditingCart is false)
                {
                    // Any line left at quantity 0 stops the flow with an alert.
                    if (_cartItems.Any(ci => ci.SelectedQuantity == 0))
                    {
                        await _pageDialogService.DisplayAlertAsync(AppResources._63, AppResources._227, AppResources._14)
                            .ConfigureAwait(true);
                        return;
                    }
                    else
                    {
                        // A price or availability change from the last load is shown once; the
                        // flag is cleared so the next Continue proceeds.
                        if (_isUpdated)
                        {
                            _isUpdated = false;
                            await _pageDialogService.DisplayAlertAsync(null, AppResources._228, AppResources._14)
                                .ConfigureAwait(true);
                            return;
                        }
                        // Lines with quantity 0 are left out, and the order carries only account,
                        // phone number and items; shipping details are added on the next page.
                        var preOrder = new Order
                        {
                            AccountId = _userSessionObs.Value.GetUidAsLong(),
                            PhoneNumber = _userSettingsObs.Value.PhoneNumber,
                            Items = _cartItems.Where(ci => ci.SelectedQuantity > 0).Select(ci => new PrinoTec.Shared.Models.Orders.OrderItem(ci.Code, ci.SelectedQuantity, ci.SelectedUnit.Code)).ToArray(),
                        };

                        await NavigationService.NavigateAsync("Page_Shipping", new NavigationParameters { { "ActiveOrder", preOrder } }).ConfigureAwait(true);
                        return;
                    }
                }
                else if (IsEditingCart is true)
                {
                    // Rebuilds the whole order from the current lines, keeping the original id and
                    // delivery date; address and payment type are set to 0 here.
                    var editedOrder = new Order
                    {
                        OrderId = _order?.OrderId ?? 0,
                        AccountId = _userSessionObs.Value.GetUidAsLong(),
                        PhoneNumber = _userSettingsObs.Value.PhoneNumber,
                        Items = _cartItems.Where(ci => ci.SelectedQuantity > 0).Select(ci => new PrinoTec.Shared.Models.Orders.OrderItem(ci.Code, ci.SelectedQuantity, ci.SelectedUnit.Code)).ToArray(),
                        AddressId = 0,
                        SendDate = _order?.DeliveryDate,
                        PaymentType = 0
                    };
                    // SaveOrder runs on the thread pool and reports success as a boolean that
                    // picks the branch below.
                    if (await Task.Run(() => _onlineOrderService.SaveOrder(editedOrder)).ConfigureAwait(true))
                    {
                        await _pageDialogService.DisplayAlertAsync(AppResources._61, AppResources._62, AppResources._14, CultureManager.GetPrismFlowDirection())
                            .ConfigureAwait(true);
                        // Passes IsOrderUpdated back so the previous page can react to the save.
                        await NavigationService.GoBackAsync(new NavigationParameters { { "IsOrderUpdated", true } })
                            .ConfigureAwait(true);
                    }
                    else
                    {
                        await _pageDialogService.DisplayAlertAsync(AppResources._63, Core.FE.Resources.AppResources.somethingWentWrong, AppResources._14, CultureManager.GetPrismFlowDirection())
                           .ConfigureAwait(true);
                        return;
                    }
                }
            }
            else
            {
                // Sign-in opens modally inside its own navigation page, flagged as opened from
                // within the app.
                await NavigationService.NavigateAsync("NavigationPage/Page_SignIn", new NavigationParameters { { "OpenedFromInside", true } }, useModalNavigation: true).ConfigureAwait(true);
                return;
            }
        }

        /// <summary>
        /// Sets the mode before starting the session and item loads, because the load type and
        /// later branches depend on IsEditingCart.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            if (parameters is null) throw new ArgumentNullException(nameof(parameters));
            base.Initialize(parameters);
            // Performance markers wrap the whole initialization under one reference.
            Xamarin.Forms.Internals.Performance.Start(out string performanceReference);
            Xamarin.Forms.Internals.Performance.Start(performanceReference, "Initializing CartPageViewModel");

            // A missing or false parameter gives false, so IsEditingCart is never null after
            // Initialize.
            IsEditingCart = parameters.TryGetValue(nameof(IsEditingCart), out bool isEditingCart) && isEditingCart;
            switch (IsEditingCart)
            {
                case true:
                    // External items and the tracked order are read only in edit mode; either may
                    // be absent, leaving the field null.
                    if (parameters.TryGetValue("ExternalItems", out IEnumerable<ItemTrans> externalItems))
                    {
                        _externalItems = externalItems;
                    }
                    if (parameters.TryGetValue(nameof(Order), out TrackedOrder order))
                    {
                        _order = order;
                    }
                    break;
            }

            // Both commands run without being awaited; failures go to the exception handler.
            UpdateUserSessionCommand.Execute().Subscribe(
                _ => { },
                ExceptionHandler.Handle);
            // The normal cart loads with server sync, so price or availability changes reach
            // _isUpdated on first display; edit mode shows the items passed in.
            UpdateCartItemsCommand
                .Execute((IsEditingCart is false) ? CartOperationLoadType.FromStoredCartAdjusted : CartOperationLoadType.FromExternalCart)
                .Subscribe(
                    _ => { },
                    ExceptionHandler.Handle);

            Xamarin.Forms.Internals.Performance.Stop(performanceReference, "Initializing CartPageViewModel");
            Xamarin.Forms.Internals.Performance.Stop(performanceReference);
        }

        /// <summary>
        /// Pushes every configuration value into the subjects and properties; it runs once during
        /// construction and again on each ConfigurationsUpdated event.
        /// </summary>
        private void UpdateConfigurationPropertiesFromConfigurationManager(Unit _)
        {
            _balancePolicyObs.OnNext(Optional.Some(_configurationsManager.BalancePolicy));
            MinimumOrderValue = _configurationsManager.MinimumOrderValue;
            MaximumOrderValue = _configurationsManager.MaximumOrderValue;
            MinimumBrandCount = _configurationsManager.MinimumBrandCount;
            _totalCartViewPositionObs.OnNext(_configurationsManager.TotalCartValuePosition);
            _isOrderingStoppedObs.OnNext(_configurationsManager.IsOrderingStopped);
            // A null or empty conditions array becomes null, which the validation treats as no
            // conditions.
            _cartConditionsObs.OnNext((_configurationsManager.CartConditions is { Length: > 0 }) ? Array.AsReadOnly(_configurationsManager.CartConditions) : null);
        }

        private void UpdateUserSessionFromResult(UserSession userSession)
        {
            _userSessionObs.OnNext(userSession);
        }

        /// <summary>
        /// Each change raises IsActiveChanged, which drives the reload on activation.
        /// </summary>
        [Reactive] public bool IsActive { get; set; }

        public event EventHandler IsActiveChanged;
        public bool CartHasItems => _cartHasItemsOaph.Value;
        public double CartTotalPrice => _cartTotalPriceOaph.Value;
        public bool IsCartViewTop => _isCartViewTopOaph.Value;
        public bool IsCartViewBottom => _isCartViewBottomOaph.Value;
        /// <summary>
        /// Part of the validation inputs, so changing it reformats the condition messages.
        /// </summary>
        [Reactive] public string Currency { get; set; }

        /// <summary>
        /// Set by the load subscription and read and cleared by ExecuteContinueCommand.
        /// </summary>
        private bool _isUpdated = false;

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            _ = parameters.GetNavigationMode();
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters is null) throw new ArgumentNullException(nameof(parameters));
            switch (parameters.GetNavigationMode())
            {
                // Coming back after a completed order in normal cart mode moves on to tracked
                // orders; the navigation task is not awaited.
                case NavigationMode.Back when IsEditingCart is false && parameters.TryGetValue("IsOrderCompleted", out bool isOrderCompleted) && isOrderCompleted:
                    _ = NavigationService.NavigateAsync("Page_TrackedOrders");
                    return;
            }
        }

        /// <summary>
        /// Created in the constructor to satisfy IValidatableViewModel.
        /// </summary>
        public ValidationContext ValidationContext { get; }

        /// <summary>
        /// Stored and external loads return items as they are; the adjusted variants sync them with
        /// the server first.
        /// </summary>
        public enum CartOperationLoadType
        {
            FromStoredCart = 0,
            FromExternalCart = 1,
            FromStoredCartAdjusted = 2,
            FromExternalCartAdjusted = 3,
        }
    }
}
