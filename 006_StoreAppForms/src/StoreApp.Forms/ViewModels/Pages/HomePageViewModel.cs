/*
 * Keeps a home page's view model in step with the cart, section and favorite managers, and exposes
 * navigation commands for the page. The constructor turns the managers' events into observables.
 * It pushes cart item and section lists into two keyed SourceCaches with EditDiff, and builds the
 * bound properties and the sorted section collection from those caches. Initialize starts the
 * first cart and section loads. Five navigation commands share the `_isNavigating` flag so that
 * only one page push runs at a time.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using PrinoTec.Shared;
using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Enums.OnlineStore;
using PrinoTec.Shared.Events;
using PrinoTec.Shared.Events.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Managers.Reactive;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.Utilities.Abstractions.Interfaces;
using DynamicData;
using DynamicData.Binding;
using Prism.Common;
using Prism.Navigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Enumerable = System.Linq.Enumerable;

namespace StoreApp.Forms.ViewModels.Pages;

public sealed partial class HomePageViewModel : ReactivePageViewModel, Abstractions.Interfaces.ICartTotalViewModel
{
    /// <summary>
    /// Passed as `deferSubscription` to every ToProperty call, so each helper subscribes to its
    /// source only when its Value is first read.
    /// </summary>
    private const bool DeferReactiveSubs = true;
    /// <summary>
    /// Values of `_isNavigating`, swapped with Interlocked so a second navigation can see that one
    /// is already running.
    /// </summary>
    private const int NotNavigatingFlag = 0;
    private const int NavigatingFlag = 1;

    private readonly IPopUpService _popUpService;

    private readonly IConfigurationsManager _configurationsManager;
    private readonly ICartManager _cartManager;
    private readonly ISectionsManager _sectionsManager;
    private readonly IFavoriteItemsManager _favoriteItemsManager;

    /// <summary>
    /// Holds the current cart lines keyed by ItemTrans.KeyGetter; EditDiff on this cache drives
    /// CartHasItems and CartTotalPrice.
    /// </summary>
    private readonly SourceCache<ItemTrans, string> _cartItemsCache = new(ItemTrans.KeyGetter);
    /// <summary>
    /// Holds every section from the sections manager, side-menu ones included; the navigation
    /// commands search this cache, while the page binds only the filtered copy.
    /// </summary>
    private readonly SourceCache<SectionDto, long> _sectionsCache = new(SectionDto.KeyGetter);

    public LayoutState NonSideMenuSectionsState => _nonSideMenuSectionsStateOaph.Value;

    public ReadOnlyObservableCollection<SectionDto> NonSideMenuSectionItems => _nonSideMenuSectionItems;
    [Reactive] public string StoreName { get; private set; }
    public ReactiveCommand<Unit, IEnumerable<ItemTrans>> UpdateCartItemsCommand { get; }
    public ReactiveCommand<bool, IEnumerable<SectionDto>> UpdateSectionsCommand { get; }
    public ReactiveCommand<ItemDef, Unit> GoToResultsFromBannerItemCommand { get; }
    public ReactiveCommand<ItemDef, Unit> GoToResultsFromCategoriesItemCommand { get; }
    public ReactiveCommand<SectionDto, Unit> GoToResultsFromAllCategoryItemsCommand { get; }
    public ReactiveCommand<SectionDto, Unit> GoToResultsFromProductsCriteriaSectionCommand { get; }
    public ReactiveCommand<ItemDef, Unit> GoToItemDetailsFromProductCriteriaItemCommand { get; }
    public ReactiveCommand<ItemDef, Unit> ToggleFavoriteStatusCommand { get; }
    public ReactiveCommand<ItemDef, Unit> AddToCartCommand { get; }

    public HomePageViewModel(
        IExceptionHandler exceptionHandler,
        ICultureManager cultureManager,
        INavigationService navigationService,
        IApplicationManager applicationManager,
        IPopUpService popUpService,
        IConfigurationsManager configurationsManager,
        ILoginManager loginManager,
        ICartManager cartManager,
        ISectionsManager sectionsManager,
        IFavoriteItemsManager favoriteItemsManager
    ) : base(
        exceptionHandler,
        cultureManager,
        navigationService
    )
    {
        // applicationManager and loginManager are used only inside the constructor, so they are
        // checked here but not stored.
        if (applicationManager == null) throw new ArgumentNullException(nameof(applicationManager));
        if (loginManager == null) throw new ArgumentNullException(nameof(loginManager));

        _popUpService = popUpService ?? throw new ArgumentNullException(nameof(popUpService));
        _configurationsManager = configurationsManager ?? throw new ArgumentNullException(nameof(configurationsManager));
        _cartManager = cartManager ?? throw new ArgumentNullException(nameof(cartManager));
        _sectionsManager = sectionsManager ?? throw new ArgumentNullException(nameof(sectionsManager));
        _favoriteItemsManager = favoriteItemsManager ?? throw new ArgumentNullException(nameof(favoriteItemsManager));

        //Workaround for events as long as no nuget package ReactiveUI.Events.Xamarin/Avalonia in SCI in place
        var cartItemsChanged = Observable.FromEventPattern<EventHandler<CartItemsChangedEvent>, CartItemsChangedEvent>(
            h => _cartManager.CartChanged += h,
            h => _cartManager.CartChanged -= h);

        var sectionsChanged =
            Observable.FromEventPattern<EventHandler<SectionsChangedEvent>, SectionsChangedEvent>(
                h => _sectionsManager.SectionsChanged += h,
                h => _sectionsManager.SectionsChanged -= h);

        var favoriteItemStatusChanged = Observable.FromEventPattern<EventHandler<FavoriteItemStatusChangedEvent>, FavoriteItemStatusChangedEvent>(
            h => _favoriteItemsManager.FavoriteItemStatusChanged += h,
            h => _favoriteItemsManager.FavoriteItemStatusChanged -= h);

        var loginStatusChanged = Observable.FromEventPattern<EventHandler<LoginStatusChangedEvent>, LoginStatusChangedEvent>(
            h => loginManager.LoginStatusChanged += h,
            h => loginManager.LoginStatusChanged -= h);

        // Each of the two cart-position properties subscribes to this mapped observable on its
        // own.
        var cartTotalViewPositionObs = _configurationsManager.GetConfigurationsManagerObservable().Select(
            configurationManger => configurationManger.TotalCartValuePosition);

        StoreName = applicationManager.Name;
        // Takes the currency symbol from the culture manager's current region once, at
        // construction.
        Currency = CultureManager.RegionInfo.CurrencySymbol;

        IObservable<IChangeSet<ItemTrans, string>> cartItemsCacheConnect = _cartItemsCache.Connect();
        IObservable<IChangeSet<SectionDto, long>> sectionsCacheConnect = _sectionsCache.Connect();
        #region _isCartViewTop

        // Maps the configured position to top visibility: a missing position (null) counts as top,
        // None hides both views, and an undefined enum value throws, which ends the stream and
        // reaches ThrownExceptions.
        IObservable<bool> isCartViewTopObs = cartTotalViewPositionObs.Select(totalCartViewPosition => totalCartViewPosition switch
        {
            null => true,
            TotalCartViewPosition.None => false,
            TotalCartViewPosition.Up => true,
            TotalCartViewPosition.Down => false,
            _ => throw new ArgumentOutOfRangeException(nameof(totalCartViewPosition), totalCartViewPosition, null)
        });

        _isCartViewTopOaph = isCartViewTopObs.ToProperty(
                this,
                nameof(IsCartViewTop),
                deferSubscription: DeferReactiveSubs
            )
            .DisposeWith(Disposal);

        // Routes errors from the top-visibility helper, such as the ArgumentOutOfRangeException
        // above, to the base's Exceptions observer.
        _isCartViewTopOaph.ThrownExceptions.Subscribe(Exceptions)
            .DisposeWith(Disposal);

        #endregion

        #region _isCartViewBottom

        // Bottom visibility is true only for Down, so null and None both leave the bottom view
        // hidden.
        IObservable<bool> isCartViewBottomObs = cartTotalViewPositionObs.Select(totalCartViewPosition => totalCartViewPosition switch
        {
            null => false,
            TotalCartViewPosition.None => false,
            TotalCartViewPosition.Up => false,
            TotalCartViewPosition.Down => true,
            _ => throw new ArgumentOutOfRangeException(nameof(totalCartViewPosition), totalCartViewPosition, null)
        });

        _isCartViewBottomOaph = isCartViewBottomObs.ToProperty(
                this,
                nameof(IsCartViewBottom),
                deferSubscription: DeferReactiveSubs
            )
            .DisposeWith(Disposal);

        _isCartViewBottomOaph.ThrownExceptions.Subscribe(Exceptions)
            .DisposeWith(Disposal);

        #endregion

        #region CartStuff

        // Mirrors the cache into a ReadOnlyObservableCollection; the empty onNext only keeps the
        // pipeline subscribed, and DisposeMany disposes removed items that implement IDisposable.
        cartItemsCacheConnect
            .Bind(out var cartItems)
            .DisposeMany()
            .Subscribe(x => { }, ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        // Turns the bound collection back into a list change set so that AutoRefresh can watch
        // property changes on individual items, which the keyed cache stream does not report.
        IObservable<IChangeSet<ItemTrans>> cartItemsChangeset = cartItems.ToObservableChangeSet();

        // Re-emits an item whenever its TotalPriceForSelectedUnit raises PropertyChanged, so a
        // quantity or unit change updates the total without adding or removing a cart line.
        IObservable<IChangeSet<ItemTrans>> cartItemsAutoRefreshed = cartItemsChangeset.AutoRefresh(x => x.TotalPriceForSelectedUnit);

        // StartWithEmpty gives an initial empty collection before the first load, and
        // Replay(1).RefCount() shares one subscription and hands the latest snapshot to late
        // subscribers.
        IObservable<IReadOnlyCollection<ItemTrans>> cartItemsChangeSetUnboxed =
            cartItemsChangeset.ToCollection().StartWithEmpty().Replay(1).RefCount();

        IObservable<IReadOnlyCollection<ItemTrans>> cartItemsChangeSetAutoRefreshedUnboxed =
            cartItemsAutoRefreshed.ToCollection().StartWithEmpty().Replay(1).RefCount();

        // Emits true when the cart has at least one line; DistinctUntilChanged drops repeats, so
        // going from two lines to three raises no new CartHasItems notification.
        IObservable<bool> isCartEmptyObs = cartItemsChangeSetUnboxed.Select(cartItems => cartItems.Count > 0)
            .DistinctUntilChanged();

        _cartHasItemsOaph = isCartEmptyObs.ToProperty(
                this,
                nameof(CartHasItems),
                deferSubscription: DeferReactiveSubs
            )
            .DisposeWith(Disposal);

        _cartHasItemsOaph.ThrownExceptions.Subscribe(Exceptions)
            .DisposeWith(Disposal);

        // Sums on the task pool; two lines priced 2.5 and 4.0 give 6.5, and the initial empty
        // snapshot gives 0.
        IObservable<double> totalCartPriceObs =
            cartItemsChangeSetAutoRefreshedUnboxed.ObserveOn(RxApp.TaskpoolScheduler).Select(cartItems => cartItems.Sum(cartItem => cartItem.TotalPriceForSelectedUnit));

        _cartTotalPriceOaph = totalCartPriceObs.ToProperty(
                this,
                nameof(CartTotalPrice),
                deferSubscription: DeferReactiveSubs
            )
            .DisposeWith(Disposal);

        _cartTotalPriceOaph.ThrownExceptions.Subscribe(Exceptions)
            .DisposeWith(Disposal);

        #endregion

        #region Main stuff

        // Drops ProductsSideMenu sections and sorts by DisplayOrder ascending on the task pool
        // (orders 3, 1, 2 bind as 1, 2, 3), then switches to the main thread before Bind updates
        // the collection the page reads.
        sectionsCacheConnect
            .ObserveOn(RxApp.TaskpoolScheduler)
            .Filter(section => section.Type != SectionType.ProductsSideMenu)
            .Sort(SortExpressionComparer<SectionDto>.Ascending(section => section.DisplayOrder))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Bind(out _nonSideMenuSectionItems)
            .DisposeMany()
            .Subscribe(_ => { }, ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        #endregion

        #region ForceRefreshContentCommand

        // Created with no canExecute, so it can be run from Initialize and from login changes at
        // any time.
        UpdateCartItemsCommand = ReactiveCommand.CreateFromTask(ExecuteUpdateCartItemsCommand)
            .DisposeWith(Disposal);

        UpdateCartItemsCommand.ThrownExceptions.Subscribe(ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        // Each successful result is diffed into the cart cache by key; a null result becomes an
        // empty array, which removes every cached line.
        UpdateCartItemsCommand.Subscribe(
                cartItems =>
                {
                    _cartItemsCache.EditDiff(
                        cartItems ?? Array.Empty<ItemTrans>(),
                        ItemTrans.EqualityComparer);
                },
                ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        // Cart changes pushed by the cart manager go through the same EditDiff path as explicit
        // reloads, so both sources leave the cache in the same state.
        cartItemsChanged.Subscribe(
                e =>
                {
                    var cartItems = e.EventArgs.CurrentCartItems;

                    _cartItemsCache.EditDiff(
                        cartItems ?? Array.Empty<ItemTrans>(),
                        ItemTrans.EqualityComparer);
                },
                ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        // Execute returns an observable that runs the command only when subscribed, hence the
        // inner Subscribe.
        loginStatusChanged.Subscribe(
                a =>
                {
                    //Make sure the cart gets updated if there is an update made to the cart in eComm just before user relogs
                    //Also, the account used to add to cart from user perspective could have been changed during the logout
                    UpdateCartItemsCommand.Execute().Subscribe(_ => { }, ExceptionHandler.Handle);
                },
                ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        #endregion

        #region ForceRefreshContentCommand

        // The bool parameter chooses between a forced refresh and a load-if-needed; see
        // ExecuteUpdateSectionsCommand.
        UpdateSectionsCommand = ReactiveCommand.CreateFromTask<bool, IEnumerable<SectionDto>>(ExecuteUpdateSectionsCommand)
            .DisposeWith(Disposal);

        UpdateSectionsCommand.ThrownExceptions.Subscribe(ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        // Diffs each returned section list into the sections cache with
        // SectionDto.EqualityComparer, so unchanged sections are not re-emitted to the bound
        // collection.
        UpdateSectionsCommand.Subscribe(
                sections =>
                {
                    _sectionsCache.EditDiff(
                        sections ?? Array.Empty<SectionDto>(),
                        SectionDto.EqualityComparer);
                },
                ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        sectionsChanged
            .Select(sectionsChangedEventObj => sectionsChangedEventObj.EventArgs.NewSections)
            .Subscribe(
                sections =>
                {
                    _sectionsCache.EditDiff(
                        //BEWARE: we also might receive NULL as param thrm SectionsChanged
                        sections ?? Array.Empty<SectionDto>(),
                        SectionDto.EqualityComparer);
                },
                ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        #endregion

        #region Section state

        // Shows Loading while UpdateSectionsCommand runs and Success whenever it is not running.
        IObservable<LayoutState> nonSideMenuSectionsStateObs =
            UpdateSectionsCommand.IsExecuting.Select(
                isUpdateSectionsCommandExecuting => isUpdateSectionsCommandExecuting
                    ? LayoutState.Loading
                    : LayoutState.Success);

        // initialValue Loading covers the time before IsExecuting first emits, so the page starts
        // in the loading layout.
        _nonSideMenuSectionsStateOaph = nonSideMenuSectionsStateObs.ToProperty(
            this,
            nameof(NonSideMenuSectionsState),
            initialValue: LayoutState.Loading,
            deferSubscription: DeferReactiveSubs
        )
        .DisposeWith(Disposal);

        _nonSideMenuSectionsStateOaph.ThrownExceptions.Subscribe(Exceptions)
            .DisposeWith(Disposal);

        #endregion

        #region FavoriteItemStatusChanged event

        // Marshals to the main thread so that IsFavorite changes on section items happen on the
        // thread that updates the bound collection.
        favoriteItemStatusChanged
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(
                favoriteItemStatusChangedEventObj =>
                {
                    OnItemFavoriteStatusChanged(favoriteItemStatusChangedEventObj.EventArgs.Code, favoriteItemStatusChangedEventObj.EventArgs.NewStatus);
                },
                ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        #endregion

        #region GoToResultsFromBannerItemCommand

        // NoCommandsIsExecuting is passed as the canExecute observable, so the command is disabled
        // while that base observable is false.
        GoToResultsFromBannerItemCommand =
            ReactiveCommand.CreateFromTask<ItemDef>(ExecuteGoToResultsFromBannerItemCommand, NoCommandsIsExecuting)
                .DisposeWith(Disposal);

        GoToResultsFromBannerItemCommand.ThrownExceptions
            .Subscribe(ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        #endregion

        #region GoToResultsFromCategoryItemCommand

        GoToResultsFromAllCategoryItemsCommand =
            ReactiveCommand.CreateFromTask<SectionDto>(ExecuteGoToResultsFromAllCategoryItemsCommand, NoCommandsIsExecuting)
                .DisposeWith(Disposal);

        GoToResultsFromAllCategoryItemsCommand.ThrownExceptions
            .Subscribe(ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        #endregion

        #region GoToResultsFromProductsCriteriaSectionCommand

        GoToResultsFromProductsCriteriaSectionCommand =
            ReactiveCommand.CreateFromTask<SectionDto>(ExecuteGoToResultsFromProductsCriteriaItemCommand, NoCommandsIsExecuting)
                .DisposeWith(Disposal);

        GoToResultsFromProductsCriteriaSectionCommand.ThrownExceptions
            .Subscribe(ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        #endregion

        #region GoToItemDetailsFromProductCriteriaItemCommand

        GoToItemDetailsFromProductCriteriaItemCommand =
            ReactiveCommand.CreateFromTask<ItemDef>(ExecuteGoToItemDetailsFromProductCriteriaItemCommand, NoCommandsIsExecuting)
                .DisposeWith(Disposal);

        GoToItemDetailsFromProductCriteriaItemCommand.ThrownExceptions
            .Subscribe(ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        #endregion

        #region AddToFavoriteCommand

        ToggleFavoriteStatusCommand =
            ReactiveCommand.CreateFromTask<ItemDef>(ExecuteToggleFavoriteStatusCommand, NoCommandsIsExecuting)
                .DisposeWith(Disposal);

        ToggleFavoriteStatusCommand.ThrownExceptions
            .Subscribe(ExceptionHandler.Handle)
            .DisposeWith(Disposal);
        #endregion

        #region AddToCartCommand

        // Errors go to the Exceptions observer here, while the other commands send theirs to
        // ExceptionHandler.Handle.
        AddToCartCommand =
            ReactiveCommand.CreateFromTask<ItemDef>(ExecuteAddToCartCommand, NoCommandsIsExecuting)
                .DisposeWith(Disposal);

        AddToCartCommand.ThrownExceptions
            .Subscribe(Exceptions)
            .DisposeWith(Disposal);

        #endregion


        #region GoToResultsFromCategoriesItemCommand

        GoToResultsFromCategoriesItemCommand =
            ReactiveCommand.CreateFromTask<ItemDef>(ExecuteGoToResultsFromCategoriesItemCommand, NoCommandsIsExecuting)
                .DisposeWith(Disposal);

        GoToResultsFromCategoriesItemCommand.ThrownExceptions
            .Subscribe(ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        #endregion

        // Hands all nine commands to the base class's RegisterNonParallelCommands.
        RegisterNonParallelCommands(
            UpdateCartItemsCommand,
            UpdateSectionsCommand,
            GoToResultsFromBannerItemCommand,
            GoToResultsFromAllCategoryItemsCommand,
            GoToResultsFromProductsCriteriaSectionCommand,
            GoToItemDetailsFromProductCriteriaItemCommand,
            ToggleFavoriteStatusCommand,
            AddToCartCommand,
            GoToResultsFromCategoriesItemCommand
        );

        // Both caches are added to Disposal so they are disposed together with the subscriptions
        // built on them.
        Disposal.Add(_cartItemsCache);
        Disposal.Add(_sectionsCache);
    }

    /// <summary>
    /// The returned items reach the cache through the UpdateCartItemsCommand subscription, not
    /// through this method.
    /// </summary>
    private async Task<IEnumerable<ItemTrans>> ExecuteUpdateCartItemsCommand()
    {
        return await _cartManager.GetAll().ConfigureAwait(false);
    }

    /// <summary>
    /// When forceRefresh is true the manager refreshes its sections; when false it only ensures
    /// they are loaded. Either way the current list is then read synchronously from GetSections.
    /// Initialize passes false.
    /// </summary>
    private async Task<IEnumerable<SectionDto>> ExecuteUpdateSectionsCommand(bool forceRefresh)
    {
        if (forceRefresh)
        {
            await _sectionsManager.RefreshSections().ConfigureAwait(false);
        }
        else
        {
            await _sectionsManager.EnsureSectionsLoaded().ConfigureAwait(false);
        }

        return _sectionsManager.GetSections();
    }

    /// <summary>
    /// Shared by the five navigation commands; ToggleFavoriteStatus and AddToCart do not check it.
    /// </summary>
    private int _isNavigating = NotNavigatingFlag;

    /// <summary>
    /// CompareExchange returns the old value: the first tap swaps 0 to 1 and navigates, while a
    /// second tap during that push sees 1 and returns at once.
    /// </summary>
    private async Task ExecuteGoToResultsFromBannerItemCommand(ItemDef selectedBannerItem)
    {
        if (selectedBannerItem == null) return;

        //Concurrency control
        if (Interlocked.CompareExchange(ref _isNavigating, NavigatingFlag, NotNavigatingFlag) != NotNavigatingFlag)
            return;

        SectionDto? resultsContextSection;

        // None navigates nowhere; Item opens item details by code; every other category type opens
        // the results page with the banner item's context.
        switch (selectedBannerItem.CategoryType)
        {
            case CategoryType.None:
                break;

            case CategoryType.Item:
                await NavigationService.NavigateAsync("Page_ItemDetails",
                    new NavigationParameters { { "ItemCode", selectedBannerItem.Code } }).ConfigureAwait(true);

                break;

            default:
                // Finds the first cached section, side-menu sections included, that lists this
                // item under `==`; if none matches, SectionId falls back to 0.
                resultsContextSection =
                    _sectionsCache.Items.FirstOrDefault(section => section.Items?.FirstOrDefault(item => item == selectedBannerItem) != null);

                await NavigationService.NavigateAsync("Page_Result2",
                    new NavigationParameters
                    {
                        { "Title", selectedBannerItem.Name },
                        { "SectionId", resultsContextSection?.SectionId ?? 0 },
                        { "CategoryType", selectedBannerItem.CategoryType },
                        { "CategoryCode", selectedBannerItem.Code },
                        { "SelectedItem", selectedBannerItem }
                    }).ConfigureAwait(true);

                break;
        }

        //Concurrency control
        Interlocked.Exchange(ref _isNavigating, NotNavigatingFlag);
    }

    /// <summary>
    /// Opens results for every item in the section: CategoryTypes and CategoryCodes are parallel
    /// arrays, so index i in both describes Items[i], and a section with null Items sends two empty
    /// arrays.
    /// </summary>
    private async Task ExecuteGoToResultsFromAllCategoryItemsCommand(SectionDto? selectedSection)
    {
        if (selectedSection == null) return;

        //Concurrency control
        if (Interlocked.CompareExchange(ref _isNavigating, NavigatingFlag, NotNavigatingFlag) != NotNavigatingFlag)
            return;

        var items = selectedSection.Items ?? Array.Empty<ItemDef>();

        await NavigationService.NavigateAsync("Page_Result2",
            new NavigationParameters
            {
                { "Title", selectedSection.HeaderTitle },
                { "SectionId", selectedSection.SectionId },
                { "CategoryTypes", items.Select(item => item.CategoryType).ToArray()},
                { "CategoryCodes", items.Select(item => item.Code).ToArray() },
                { "SelectedItem", null}
            }).ConfigureAwait(true);

        //Concurrency control
        Interlocked.Exchange(ref _isNavigating, NotNavigatingFlag);
    }

    /// <summary>
    /// Sends only the title and section id, with no category data, so the results page works from
    /// the section alone.
    /// </summary>
    private async Task ExecuteGoToResultsFromProductsCriteriaItemCommand(SectionDto? selectedProductsCriteriaSection)
    {
        if (selectedProductsCriteriaSection == null) return;
        
        //Concurrency control
        if (Interlocked.CompareExchange(ref _isNavigating, NavigatingFlag, NotNavigatingFlag) != NotNavigatingFlag)
            return;

        await NavigationService.NavigateAsync("Page_Result2",
            new NavigationParameters
            {
                { "Title", selectedProductsCriteriaSection.HeaderTitle },
                { "SectionId", selectedProductsCriteriaSection.SectionId },
                { "SelectedItem", null}
            }).ConfigureAwait(true);

        //Concurrency control
        Interlocked.Exchange(ref _isNavigating, NotNavigatingFlag);
    }

    /// <summary>
    /// Passes the whole ItemDef under "Item", unlike the banner path, which sends only "ItemCode".
    /// </summary>
    private async Task ExecuteGoToItemDetailsFromProductCriteriaItemCommand(ItemDef? selectedProductsCriteriaItem)
    {
        if (selectedProductsCriteriaItem == null) return;
        
        //Concurrency control
        if (Interlocked.CompareExchange(ref _isNavigating, NavigatingFlag, NotNavigatingFlag) != NotNavigatingFlag)
            return;

        await NavigationService.NavigateAsync("Page_ItemDetails",
                new NavigationParameters
                {
                    { "Item", selectedProductsCriteriaItem }
                })
            .ConfigureAwait(true);

        //Concurrency control
        Interlocked.Exchange(ref _isNavigating, NotNavigatingFlag);
    }

    /// <summary>
    /// Only calls the manager; this view model's IsFavorite flags change when the manager raises
    /// FavoriteItemStatusChanged, which OnItemFavoriteStatusChanged handles.
    /// </summary>
    private async Task ExecuteToggleFavoriteStatusCommand(ItemDef? selectedProductsCriteriaItem)
    {
        if (selectedProductsCriteriaItem == null) return;

        await _favoriteItemsManager.ToggleFavorite(selectedProductsCriteriaItem).ConfigureAwait(true);
    }

    /// <summary>
    /// The item code is read once so the conditions lambda below collapses conditions for this item
    /// only.
    /// </summary>
    private async Task ExecuteAddToCartCommand(ItemDef? selectedProductsCriteriaItem)
    {
        if (selectedProductsCriteriaItem == null) return;

        var itemCode = selectedProductsCriteriaItem.Code;

        // Passes the configuration stream rather than a snapshot: each emission yields the cart
        // conditions reduced to this item by CollapseCartConditionsForItem.
        await Helpers.CartHelpers.ProcessAddToCart(
                selectedProductsCriteriaItem,
                _cartManager,
                _popUpService,
                _configurationsManager
                    .GetConfigurationsManagerObservable()
                    .Select(configurationManger =>
                    {
                        var conditionsArray = configurationManger.CartConditions;
                        // The property pattern rejects both null and empty arrays, so a
                        // configuration without conditions reaches the collapse step as null.
                        return conditionsArray is { Length: > 0 }
                            ? Array.AsReadOnly(conditionsArray)
                            : null;
                    }).Select<ReadOnlyCollection<CartCondition>?,
                        IReadOnlyCollection<CartCondition>?>(conds =>
                        Helpers.CartHelpers.CollapseCartConditionsForItem(conds, itemCode)))
            .ConfigureAwait(true);
    }

    private async Task ExecuteGoToResultsFromCategoriesItemCommand(ItemDef? selectedCategoriesItem)
    {
        if (selectedCategoriesItem == null) return;

        //Concurrency control
        if (Interlocked.CompareExchange(ref _isNavigating, NavigatingFlag, NotNavigatingFlag) != NotNavigatingFlag)
            return;

        // Same section lookup as the banner path: the first cached section that contains the item
        // supplies SectionId, or 0 if no section does.
        var resultsContextSection =
            _sectionsCache.Items.FirstOrDefault(section => section.Items?.FirstOrDefault(item => item == selectedCategoriesItem) != null);

        await NavigationService.NavigateAsync("Page_Result2",
            new NavigationParameters
            {
                { "Title", selectedCategoriesItem.Name },
                { "SectionId", resultsContextSection?.SectionId ?? 0 },
                { "CategoryType", selectedCategoriesItem.CategoryType },
                { "CategoryCode", selectedCategoriesItem.Code },
                { "SelectedItem", selectedCategoriesItem }
            }).ConfigureAwait(true);

        //Concurrency control
        Interlocked.Exchange(ref _isNavigating, NotNavigatingFlag);
    }

    /// <summary>
    /// Sets IsFavorite on every item whose code matches ordinally, in every non-side-menu section,
    /// so an item listed in two sections is updated in both; sections with null Items are skipped.
    /// </summary>
    private void OnItemFavoriteStatusChanged(string code, bool newStatus)
    {
        foreach (var item in NonSideMenuSectionItems.SelectMany(
                         section =>
                         {
                             var sectionItems = section.Items;
                             return sectionItems ?? Enumerable.Empty<ItemDef>();
                         })
                     .Where(item => string.Equals(item.Code, code, StringComparison.Ordinal)))
        {
            item.IsFavorite = newStatus;
        }
    }

    /// <summary>
    /// Runs the base initialization first, then starts the first cart load and the non-forced
    /// section load between two pairs of Performance markers.
    /// </summary>
    public override void Initialize(INavigationParameters parameters)
    {
        base.Initialize(parameters);
        Performance.Start(out string reference);
        Performance.Start(reference, "Initializing HomePageViewModel");
        #region Start reactive actions
        // Price calculator starts running now
        // We subscribe to UpdateCartItemsCommand to ensure commands are executed on the main thread,
        // required by ReactiveCommands and relevant ReactiveUI handlers.
        UpdateCartItemsCommand.Execute().Subscribe(_ => { }, ExceptionHandler.Handle);
        // We subscribe to UpdateSectionsCommand to ensure commands are executed on the main thread,
        // required by ReactiveCommands and relevant ReactiveUI handlers.
        UpdateSectionsCommand.Execute(false).Subscribe(_ => { }, ExceptionHandler.Handle);
        #endregion
        Performance.Stop(reference, "Initializing HomePageViewModel");
        Performance.Stop(reference);
    }


    #region cart stuff

    /// <summary>
    /// Backing fields for the bound properties; each is assigned only in the constructor's reactive
    /// setup.
    /// </summary>
    private readonly ObservableAsPropertyHelper<LayoutState> _nonSideMenuSectionsStateOaph;
    private readonly ReadOnlyObservableCollection<SectionDto> _nonSideMenuSectionItems;
    private readonly ObservableAsPropertyHelper<bool> _cartHasItemsOaph;
    private readonly ObservableAsPropertyHelper<double> _cartTotalPriceOaph;
    private readonly ObservableAsPropertyHelper<bool> _isCartViewTopOaph;
    private readonly ObservableAsPropertyHelper<bool> _isCartViewBottomOaph;

    /// <summary>
    /// False until first read subscribes the deferred helper, and then follows the count of cart
    /// lines.
    /// </summary>
    public bool CartHasItems => _cartHasItemsOaph.Value;
    /// <summary>
    /// The summed TotalPriceForSelectedUnit of all cart lines, recomputed when a line is added,
    /// removed or repriced.
    /// </summary>
    public double CartTotalPrice => _cartTotalPriceOaph.Value;
    public bool IsCartViewTop => _isCartViewTopOaph.Value;
    public bool IsCartViewBottom => _isCartViewBottomOaph.Value;
    /// <summary>
    /// Assigned in the constructor from the culture's region, so `null!` never shows after
    /// construction.
    /// </summary>
    [Reactive] public string Currency { get; set; } = null!;

    #endregion

}
