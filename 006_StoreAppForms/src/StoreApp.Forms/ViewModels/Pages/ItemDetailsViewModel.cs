/*
 * Backs an item details page. It holds one item, supplied directly or loaded by its code, and
 * turns it into balance text, image slider entries and a favorite flag. It also mirrors the cart
 * into a keyed cache, and that cache drives the has-items flag and the total price. The
 * configuration stream sets the balance policy, the cart conditions and where the cart total is
 * shown. Cart contents reach the cache from UpdateCartItemsCommand and from the cart manager's
 * CartChanged event, and both go through OnCartItemsChanged. Every subscription and command is
 * tied to Disposal.
 */
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Utilities;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.FE.XAM.Prism.Utilities;
using Core.Extensions;
using Core.Utilities.Abstractions.Interfaces;
using DynamicData;
using DynamicData.Binding;
using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Events;
using PrinoTec.Shared.Events.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Managers.Reactive;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Resources;
using StoreApp.Forms.Helpers;
using StoreApp.Forms.Models;
using StoreApp.Forms.ViewModels.Abstractions.Interfaces;
using Prism.Navigation;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace StoreApp.Forms.ViewModels.Pages
{
    /// <summary>
    /// The INavigatedAware members decide when the cart is reloaded, and the cart-related
    /// properties come from the cart cache built in the constructor.
    /// </summary>
    public sealed class ItemDetailsViewModel : ReactivePageViewModel, INavigatedAware, ICartTotalViewModel
    {
        /// <summary>
        /// The order of wiring matters. The cache must be bound into sourceCartItems before the
        /// observables that read from it are derived, and each command must exist before code that
        /// subscribes to it.
        /// </summary>
        public ItemDetailsViewModel(Core.Utilities.Abstractions.Interfaces.IExceptionHandler exceptionHandler, Core.FE.Managers.Abstractions.Interfaces.ICultureManager cultureManager, Prism.Navigation.INavigationService navigationService, Core.FE.XAM.Prism.Services.Abstractions.Interfaces.IPopUpService popUpService, PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore.IConfigurationsManager configurationsManager, PrinoTec.Shared.Managers.Abstractions.Interfaces.ILoginManager loginManager, PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore.ISectionsManager sectionsManager, PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore.ICartManager cartManager, PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore.IFavoriteItemsManager favoriteItemsManager)
            : base(exceptionHandler, cultureManager, navigationService)
        {
            _popUpService = popUpService;

            _sectionsManager = sectionsManager;
            _cartManager = cartManager;
            _favoriteItemsManager = favoriteItemsManager;

            var itemChangedObservable = this.WhenAnyValue(vm => vm.Item);

            // FromEventPattern attaches the handler only when subscribed and detaches it when that
            // subscription is disposed. The favorite, cart and login handlers therefore live only
            // as long as the subscriptions below that are added to Disposal.
            var favoriteItemStatusChangedEventObservable = Observable.FromEventPattern<EventHandler<FavoriteItemStatusChangedEvent>, FavoriteItemStatusChangedEvent>(h => _favoriteItemsManager.FavoriteItemStatusChanged += h,
                                                                                                                                                                h => _favoriteItemsManager.FavoriteItemStatusChanged -= h);
            var cartChangedObservable = Observable.FromEventPattern<EventHandler<CartItemsChangedEvent>, CartItemsChangedEvent>(h => _cartManager.CartChanged += h,
                                                                                                                                                         h => _cartManager.CartChanged -= h);
            var loginStatusChangedEventObservable = Observable.FromEventPattern<EventHandler<LoginStatusChangedEvent>, LoginStatusChangedEvent>(h => loginManager.LoginStatusChanged += h,
                                                                                                                                                 h => loginManager.LoginStatusChanged -= h);
            // Configuration values are moved onto the UI thread before anything derives properties
            // from them.
            var configurationsManagerObservable = configurationsManager.GetConfigurationsManagerObservable().ObserveOn(RxApp.MainThreadScheduler);

            // The cast to a nullable type matches the BalancePolicy property, which stays null
            // until the configuration first emits.
            var balancePolicyObservable = configurationsManagerObservable.Select(configurationsManagerI => (BalancePolicy?)configurationsManagerI.BalancePolicy);
            _balancePolicyOaph = balancePolicyObservable.ToProperty(this, vm => vm.BalancePolicy, scheduler: RxApp.MainThreadScheduler).DisposeWith(Disposal);

            // A null or empty array becomes null, so later code has only one "no conditions" case
            // to handle. This stream is not turned into a property; each add-to-cart subscribes to
            // it again.
            _cartConditionsObs = configurationsManagerObservable.Select(configurationsManagerI => { var cartConditions = configurationsManagerI.CartConditions; if (cartConditions is { Length: > 0 }) return Array.AsReadOnly(cartConditions); return null; });

            var totalCartViewPositionObservable = configurationsManagerObservable.Select(configurationsManagerI => configurationsManagerI.TotalCartValuePosition);
            // A missing position (null) shows the total at the top. For example, Up gives top true
            // and bottom false, while None gives both false. An enum value not listed here throws,
            // and the throw reaches Exceptions through ThrownExceptions.
            var isCartViewTopObservable = totalCartViewPositionObservable.Select(totalCartViewPosition => totalCartViewPosition switch
            {
                TotalCartViewPosition.None => false,
                TotalCartViewPosition.Down => false,
                TotalCartViewPosition.Up => true,
                null => true,
                _ => throw new ArgumentOutOfRangeException(nameof(totalCartViewPosition), totalCartViewPosition, null)
            });
            _isCartViewTopOaph = isCartViewTopObservable.ToProperty(this, vm => vm.IsCartViewTop, scheduler: RxApp.MainThreadScheduler).DisposeWith(Disposal);
            _isCartViewTopOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);
            var isCartViewBottomObservable = totalCartViewPositionObservable.Select(totalCartViewPosition => totalCartViewPosition switch
            {
                TotalCartViewPosition.None => false,
                TotalCartViewPosition.Down => true,
                TotalCartViewPosition.Up => false,
                null => false,
                _ => throw new ArgumentOutOfRangeException(nameof(totalCartViewPosition), totalCartViewPosition, null)
            });
            _isCartViewBottomOaph = isCartViewBottomObservable.ToProperty(this, vm => vm.IsCartViewBottom, scheduler: RxApp.MainThreadScheduler).DisposeWith(Disposal);
            _isCartViewBottomOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // Status changes raised anywhere in the app update the shown item when its code
            // matches.
            favoriteItemStatusChangedEventObservable.ObserveOn(RxApp.MainThreadScheduler).Subscribe(@event => OnItemFavoriteStatusChanged(@event.EventArgs.Code, @event.EventArgs.NewStatus), ExceptionHandler.Handle).DisposeWith(Disposal);

            // The symbol is read once here, so later culture changes do not update it.
            Currency = CultureManager.RegionInfo.CurrencySymbol;


            // Favorite and add-to-cart are enabled from NoCommandsIsExecuting together with a
            // non-null Item, joined by ReactiveHelpers.CanExecuteCombiner.
            var canLoadObservable = NoCommandsIsExecuting.CombineLatest(itemChangedObservable.Select(item => item is not null)).Select(ReactiveHelpers.CanExecuteCombiner);

            // The cache is bound on the UI thread into the read-only sourceCartItems collection.
            // DisposeMany disposes items that implement IDisposable when they are removed.
            _cartItemsCache.Connect()
                           .ObserveOn(RxApp.MainThreadScheduler)
                           .Bind(out var sourceCartItems)
                           .DisposeMany()
                           .Subscribe(_ => { }, ExceptionHandler.Handle)
                           .DisposeWith(Disposal);

            // The bound collection feeds two branches. The plain branch counts items. The
            // AutoRefresh branch also re-emits when an item's TotalPriceForSelectedUnit changes,
            // so the total follows price changes inside an item even when the cache itself is
            // unchanged.
            var cartItemsObservable = sourceCartItems.ToObservableChangeSet();
            var cartItemsObservableWithAutoRefresh = cartItemsObservable.AutoRefresh(x => x.TotalPriceForSelectedUnit);
            // StartWithEmpty makes CartHasItems start as false before any cart data arrives.
            var cartItemsCollectionObservable = cartItemsObservable.ToCollection().StartWithEmpty();
            var cartItemsCollectionObservable2 = cartItemsObservableWithAutoRefresh.ToCollection();

            // Counting runs on the task pool. DistinctUntilChanged passes on only changes between
            // empty and non-empty, so going from 3 items to 5 items emits nothing.
            var cartHasItemsObservable = cartItemsCollectionObservable.ObserveOn(RxApp.TaskpoolScheduler).Select(cartItems => cartItems.Count).Select(count => count > 0).DistinctUntilChanged();
            _cartHasItemsOaph = cartHasItemsObservable.ToProperty(this, vm => vm.CartHasItems, scheduler: RxApp.MainThreadScheduler).DisposeWith(Disposal);
            _cartHasItemsOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // For example, items priced 2.5 and 4 give a total of 6.5.
            var cartTotalPriceObservable = cartItemsCollectionObservable2.Select(cartItems => cartItems.Sum(cartItem => cartItem.TotalPriceForSelectedUnit));
            _cartTotalPriceOaph = cartTotalPriceObservable.ToProperty(this, vm => vm.CartTotalPrice, scheduler: RxApp.MainThreadScheduler).DisposeWith(Disposal);
            _cartTotalPriceOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // The command's result goes through the same OnCartItemsChanged path as the
            // CartChanged event.
            UpdateCartItemsCommand = ReactiveCommand.CreateFromTask(ExecuteUpdateCartItemsCommand).DisposeWith(Disposal);
            UpdateCartItemsCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);
            UpdateCartItemsCommand.Subscribe(OnCartItemsChanged, ExceptionHandler.Handle).DisposeWith(Disposal);

            cartChangedObservable.Subscribe(e => OnCartItemsChanged(e.EventArgs.CurrentCartItems), ExceptionHandler.Handle).DisposeWith(Disposal);
            // A login change reloads the cart. Execute is cold, so the inner Subscribe is what
            // actually runs it.
            loginStatusChangedEventObservable.Subscribe(_ => UpdateCartItemsCommand.Execute().Subscribe(_ => { }, ExceptionHandler.Handle), ExceptionHandler.Handle).DisposeWith(Disposal);

            LoadItemFromCodeCommand = ReactiveCommand.CreateFromTask<string, ItemDef?>(ExecuteLoadItemFromCodeCommand).DisposeWith(Disposal);
            LoadItemFromCodeCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);
            // A lookup that returns null sets Item to null, which also disables the item commands.
            LoadItemFromCodeCommand.Subscribe(item => Item = item, ExceptionHandler.Handle).DisposeWith(Disposal);

            // StartWith gives CombineLatest a value before the ImageUrls path first resolves. Only
            // reassigning ImageUrls, not edits inside the collection, is observed.
            var itemImageUrlsObservable = this.WhenAnyValue(vm => vm.Item.ImageUrls).StartWith(new ObservableCollectionExtended<Uri>());
            // Null or empty URLs give an empty slider. Otherwise each URL becomes one entry
            // holding the item and its absolute URI, so two URLs give two slides.
            _viewsOaph = itemChangedObservable.CombineLatest(itemImageUrlsObservable).Select(changed => changed.Item2 is null || changed.Item2.Count == 0 ? new() : changed.Item2.Select(itemImageUrl => new SliderContent { Item = changed.Item1, Content = itemImageUrl.AbsoluteUri }).ToObservableCollection()).ToProperty(this, vm => vm.Views, scheduler: RxApp.MainThreadScheduler).DisposeWith(Disposal);
            _viewsOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            ToggleFavoriteStatusCommand = ReactiveCommand.CreateFromTask(ExecuteToggleFavoriteStatusCommand, canLoadObservable).DisposeWith(Disposal);
            ToggleFavoriteStatusCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // Under AvailableBalance, the balance (null counts as 0) is formatted with up to four
            // decimals in the current culture and followed by the unit name; for example, 12.5
            // with unit kg shows as 12.5 kg, using the culture's separator. Under
            // AvailableOrNotAvailable, AppResources._88 is shown when the balance is above zero
            // and AppResources._89 otherwise. Every other policy, including null before the
            // configuration arrives, gives an empty string. No text is produced until the policy
            // stream emits.
            var balanceObservable = this.WhenAnyValue(vm => vm.Item.BalanceForDisplayedUnit).StartWith((double?)null).CombineLatest(this.WhenAnyValue(vm => vm.Item.DisplayedUnit.Name).StartWith((string?)null), balancePolicyObservable).Select(changed => changed.Item3 switch { PrinoTec.Shared.Enums.BalancePolicy.AvailableBalance => NumbersHandler.ConvertToCulture(changed.Item1.GetValueOrDefault().ToString("0.####", CultureManager.CurrentCulture), CultureManager.CurrentCulture) + " " + changed.Item2, PrinoTec.Shared.Enums.BalancePolicy.AvailableOrNotAvailable => (changed.Item1 is { } bdBalance && bdBalance > 0 ? AppResources._88 : AppResources._89), PrinoTec.Shared.Enums.BalancePolicy.QuantityIsNotAvailable => string.Empty, PrinoTec.Shared.Enums.BalancePolicy.WithoutBalance => string.Empty, _ => string.Empty });
            _balanceOaph = balanceObservable.ToProperty(this, vm => vm.Balance, scheduler: RxApp.MainThreadScheduler).DisposeWith(Disposal);
            _balanceOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // IsBalance is true exactly for the two policies that produce balance text.
            var isBalanceObservable = balancePolicyObservable.Select(balancePolicy => balancePolicy switch { PrinoTec.Shared.Enums.BalancePolicy.AvailableBalance => true, PrinoTec.Shared.Enums.BalancePolicy.AvailableOrNotAvailable => true, PrinoTec.Shared.Enums.BalancePolicy.QuantityIsNotAvailable => false, PrinoTec.Shared.Enums.BalancePolicy.WithoutBalance => false, _ => false });
            _isBalanceOaph = isBalanceObservable.ToProperty(this, vm => vm.IsBalance, scheduler: RxApp.MainThreadScheduler).DisposeWith(Disposal);
            _isBalanceOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            AddToCartCommand = ReactiveCommand.CreateFromTask(ExecuteAddToCartCommand, canLoadObservable).DisposeWith(Disposal);
            AddToCartCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // All four commands are passed to RegisterNonParallelCommands, which ties into
            // NoCommandsIsExecuting used by canLoadObservable.
            RegisterNonParallelCommands(UpdateCartItemsCommand, LoadItemFromCodeCommand, ToggleFavoriteStatusCommand, AddToCartCommand);

            // The cache is owned here, so it is disposed with the view model.
            Disposal.Add(_cartItemsCache);
        }
        private async Task<IEnumerable<ItemTrans>> ExecuteUpdateCartItemsCommand()
        {
            return await _cartManager.GetAll().ConfigureAwait(true);
        }
        /// <summary>
        /// Does nothing when no item is loaded.
        /// </summary>
        private async Task ExecuteToggleFavoriteStatusCommand()
        {
            if (Item == null)
                return;

            await _favoriteItemsManager.ToggleFavorite(Item).ConfigureAwait(true);
        }
        /// <summary>
        /// The lookup runs through Task.Run, off the calling thread.
        /// </summary>
        private Task<ItemDef?> ExecuteLoadItemFromCodeCommand(string itemCode) => Task.Run(() => _sectionsManager.GetItemByCode(itemCode));
        /// <summary>
        /// The code is captured before awaiting, so the cart conditions are narrowed for the item
        /// that was shown when the command started.
        /// </summary>
        private async Task ExecuteAddToCartCommand()
        {
            string itemCode = Item.Code;
            await StoreApp.Forms.Helpers.CartHelpers.ProcessAddToCart(Item, _cartManager, _popUpService, _cartConditionsObs.Select(conds => StoreApp.Forms.Helpers.CartHelpers.CollapseCartConditionsForItem(conds, itemCode))).ConfigureAwait(true);
        }
        private readonly IPopUpService _popUpService;

        private readonly ISectionsManager _sectionsManager;
        private readonly ICartManager _cartManager;
        private readonly IFavoriteItemsManager _favoriteItemsManager;

        /// <summary>
        /// Cache entries are keyed by ItemTrans.KeyGetter, so one key holds one cart line.
        /// </summary>
        private static readonly Func<ItemTrans, string> _itemTransKeySelector = ItemTrans.KeyGetter;

        /// <summary>
        /// Uses ItemTrans's == operator. When it returns false for two entries with the same key,
        /// EditDiff replaces the cached entry.
        /// </summary>
        private static readonly Func<ItemTrans, ItemTrans, bool> _cartItemsEqualityComparer = (first, second) => first == second;
        private readonly SourceCache<ItemTrans, string> _cartItemsCache = new(cartItem => _itemTransKeySelector(cartItem));

        private readonly ObservableAsPropertyHelper<string> _balanceOaph;
        public string Balance => _balanceOaph.Value;

        private readonly ObservableAsPropertyHelper<bool> _isBalanceOaph;
        public bool IsBalance => _isBalanceOaph.Value;

        private readonly ObservableAsPropertyHelper<ObservableCollection<SliderContent>> _viewsOaph;
        public ObservableCollection<SliderContent> Views => _viewsOaph.Value;
        /// <summary>
        /// Sets the flag on the shown item instance, matching codes with an ordinal comparison.
        /// </summary>
        private void OnItemFavoriteStatusChanged(string code, bool newStatus)
        {
            if (Item != null && string.Equals(Item.Code, code, StringComparison.Ordinal))
                Item.IsFavorite = newStatus;
        }
        /// <summary>
        /// Null clears the cache. Otherwise keys missing from the input are removed, new keys are
        /// added and unequal entries are replaced. For example, cache {A,B} with input {B',C}
        /// removes A, adds C and replaces B if B' differs from B.
        /// </summary>
        private void OnCartItemsChanged(IEnumerable<ItemTrans>? cartItems)
        {
            _cartItemsCache.EditDiff(cartItems ?? Array.Empty<ItemTrans>(), _cartItemsEqualityComparer);
        }

        /// <summary>
        /// A full Item parameter wins over ItemCode. If neither is given, Item stays null and the
        /// item commands remain disabled.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            if (parameters is null)
                throw new ArgumentNullException(nameof(parameters));

            base.Initialize(parameters);

            if (parameters.TryGetValue("Item", out ItemDef? item))
                Item = item;
            else if (parameters.TryGetValue("ItemCode", out string? itemCode))
                LoadItemFromCodeCommand.Execute(itemCode).Subscribe(_ => { }, ExceptionHandler.Handle);
        }

        private readonly ObservableAsPropertyHelper<bool> _cartHasItemsOaph;
        public bool CartHasItems => _cartHasItemsOaph.Value;

        private readonly ObservableAsPropertyHelper<double> _cartTotalPriceOaph;
        public double CartTotalPrice => _cartTotalPriceOaph.Value;


        private readonly ObservableAsPropertyHelper<bool> _isCartViewTopOaph;
        public bool IsCartViewTop => _isCartViewTopOaph.Value;

        private readonly ObservableAsPropertyHelper<bool> _isCartViewBottomOaph;
        public bool IsCartViewBottom => _isCartViewBottomOaph.Value;

        private readonly ObservableAsPropertyHelper<BalancePolicy?> _balancePolicyOaph;
        public BalancePolicy? BalancePolicy => _balancePolicyOaph.Value;

        /// <summary>
        /// A cold stream that each add-to-cart subscribes to in order to read the current
        /// conditions.
        /// </summary>
        private readonly IObservable<IReadOnlyCollection<CartCondition>?> _cartConditionsObs;

        /// <summary>
        /// Set only by Initialize or by the result of LoadItemFromCodeCommand.
        /// </summary>
        [Reactive]
        public ItemDef? Item { get; private set; }

        [Reactive]
        public string Currency { get; set; }

        public ReactiveCommand<Unit, IEnumerable<ItemTrans>> UpdateCartItemsCommand { get; }

        public ReactiveCommand<string, ItemDef?> LoadItemFromCodeCommand { get; }

        public ReactiveCommand<Unit, Unit> ToggleFavoriteStatusCommand { get; }

        public ReactiveCommand<Unit, Unit> AddToCartCommand { get; }

        /// <summary>
        /// Nothing is released when leaving, because all subscriptions are tied to Disposal.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Any navigation except Back, including first arrival, reloads the cart.
        /// </summary>
        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // back on the page (e.g. from the quantity popup), it has followed CartChanged all along: a reload here reads the cart
            // before the popup's change is saved and, arriving after that change's CartChanged, would put the old quantity back
            if (parameters.GetNavigationMode() != NavigationMode.Back)
                UpdateCartItemsCommand.Execute().Subscribe(_ => { }, ExceptionHandler.Handle);
        }
    }
}
