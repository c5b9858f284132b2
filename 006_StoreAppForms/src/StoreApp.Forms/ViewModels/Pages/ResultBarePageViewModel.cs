/*
 * Drives a product results page: it loads items from one of several sources, keeps them in
 * DynamicData caches, and exposes filtered, sorted, display-ready collections along with cart
 * state. Initialize reads the navigation parameters and picks a fetch command. Each command runs
 * on the task pool, and its result reaches the caches through the UpdateAppropriateCaches overload
 * that matches its type. The results cache then passes through a predicate built from the selected
 * filters, the selected category and the sub-level flag, is transformed into ItemDisplayModel, and
 * is sorted by the comparer chosen in the sort popup. Cart lines arrive on navigation, on login
 * changes and on cart events, and feed CartHasItems and a live CartTotalPrice. Configuration
 * emissions set the cart-total position and the conditions used to reprice cart lines.
 */
using PrinoTec.Shared.Calculators;
using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Events;
using PrinoTec.Shared.Events.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Managers.Reactive;
using PrinoTec.Shared.Models;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Resources;
using Core.Extensions;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.Utilities.Abstractions.Interfaces;
using Core.Utilities.Comparers;
using DynamicData;
using DynamicData.Binding;
using DynamicData.PLinq;
using EnumsNET;
using JetBrains.Annotations;
using Prism.Navigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using StoreApp.Forms.Helpers;
using StoreApp.Forms.Models;
using StoreApp.Forms.ViewModels.Abstractions.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;

namespace StoreApp.Forms.ViewModels.Pages
{
    /// <summary>
    /// Acts as the page view model and as ICartTotalViewModel. The cart-related properties are fed
    /// by the cart cache and by configuration emissions.
    /// </summary>
    public sealed class ResultBarePageViewModel : ReactivePageViewModel, INavigatedAware, ICartTotalViewModel
    {
        /// <summary>
        /// The key of a filter group is its name, so a group with the same name in a later load
        /// replaces the earlier one during EditDiff.
        /// </summary>
        private static readonly Func<KeyValuePair<string, List<FilterDtoBare>>, string> _filterGroupKeySelector = static filterGroup => filterGroup.Key;
        /// <summary>
        /// EditDiff uses this to decide whether an existing group has changed. The keys must match
        /// ordinally and the filter lists must pass IsOrderIndependentEqualTo; otherwise an update
        /// is emitted and the FilterGroupBare is rebuilt.
        /// </summary>
        private static readonly Func<KeyValuePair<string, List<FilterDtoBare>>, KeyValuePair<string, List<FilterDtoBare>>, bool> _filterGroupEqualityComparer = static (first, second) =>
            string.Equals(first.Key, second.Key, StringComparison.Ordinal)
            && first.Value.IsOrderIndependentEqualTo(second.Value);

        private readonly IPopUpService _popUpService;
        private readonly IConfigurationsManager _configurationsManager;
        private readonly ISectionsManager _sectionsManager;
        private readonly ICartManager _cartManager;
        private readonly IFavoriteItemsManager _favoriteItemsManager;

        /// <summary>
        /// Cart lines keyed by ItemTrans.KeyGetter. Both the UpdateCartItemsCommand results and
        /// CartChanged events write here through EditDiff, so only lines that were added, removed
        /// or compare unequal produce changes.
        /// </summary>
        private readonly SourceCache<ItemTrans, string> _cartItemsCache;
        /// <summary>
        /// Holds the second classifications of the current load. It is bound to Categories on the
        /// main thread.
        /// </summary>
        private readonly SourceCache<ClassificationDtoBare, string> _categoriesCache;
        private readonly ReadOnlyObservableCollection<ClassificationDtoBare> _categories;
        /// <summary>
        /// Maps each filter group name to its filters. The groups are wrapped into FilterGroupBare
        /// and bound to _filtersGroups.
        /// </summary>
        private readonly SourceCache<KeyValuePair<string, List<FilterDtoBare>>, string> _filtersCache;
        private readonly ReadOnlyObservableCollection<FilterGroupBare> _filtersGroups;
        /// <summary>
        /// Holds the filters chosen in the filter popup. Its contents feed the results predicate.
        /// </summary>
        private readonly SourceCache<FilterDtoBare, string> _selectedFiltersCache;
        /// <summary>
        /// Holds the raw items of the current load and is the source of the whole Results pipeline.
        /// Favorite toggles also update it.
        /// </summary>
        private readonly SourceCache<ItemDefDtoBare, string> _resultsCache;
        private readonly ReadOnlyObservableCollection<ItemDisplayModel> _results;

        /// <summary>
        /// Signals that a fetch command received a response. Only the first signal counts: delayed
        /// by one second, it arms IsEmptyStatusActive.
        /// </summary>
        private readonly Subject<Unit> _finishedExecutingObs;
        private readonly ObservableAsPropertyHelper<bool> _isCartViewTopOaph;
        private readonly ObservableAsPropertyHelper<bool> _isCartViewBottomOaph;
        /// <summary>
        /// Holds the current sort choice. It starts as null, which maps to the comparer that
        /// applies no ordering.
        /// </summary>
        private readonly BehaviorSubject<SortingType?> _selectedSortObs;
        /// <summary>
        /// Chooses between prefix (true) and exact (false) category matching in the predicate.
        /// Loads that carry no flag reset it to false.
        /// </summary>
        private readonly BehaviorSubject<bool> _isSecondClassificationUseSubLevelObs;
        /// <summary>
        /// Stays null until the first configuration emission. Null places the cart total at the
        /// top.
        /// </summary>
        private readonly BehaviorSubject<TotalCartViewPosition?> _totalCartViewPositionObs;
        /// <summary>
        /// Holds the latest cart conditions, or null when configuration has none. UpdateCartItems
        /// reads it synchronously through Value, and AddToCart reads it as a stream.
        /// </summary>
        private readonly BehaviorSubject<IReadOnlyCollection<CartCondition>?> _cartConditionsObs;
        private readonly ObservableAsPropertyHelper<bool> _cartHasItemsOaph;
        private readonly ObservableAsPropertyHelper<double> _cartTotalPriceOaph;

        private readonly ObservableAsPropertyHelper<bool> _hasCategoriesOaph;
        /// <summary>
        /// Set through CategorySelectedCommandCommand. Null means the predicate applies no category
        /// restriction.
        /// </summary>
        [Reactive] public ClassificationDtoBare? SelectedCategory { get; set; }
        public ReadOnlyObservableCollection<ClassificationDtoBare> Categories => _categories;
        public ReadOnlyObservableCollection<ItemDisplayModel> Results => _results;

        public bool HasCategories => _hasCategoriesOaph.Value;
        private readonly ObservableAsPropertyHelper<LayoutState> _resultsStateOaph;
        private readonly ObservableAsPropertyHelper<bool> _isEmptyStatusActiveOaph;
        private readonly ObservableAsPropertyHelper<ItemDisplayModel[]?> _resultsNewOaph;
        private readonly ObservableAsPropertyHelper<bool> _canFilterOaph;

        /// <summary>
        /// Set to true on each configuration emission. Nothing in this class sets it back to false.
        /// </summary>
        [Reactive] public bool IsAllAvailable { get; set; }
        public bool CartHasItems => _cartHasItemsOaph.Value;
        public double CartTotalPrice => _cartTotalPriceOaph.Value;
        public LayoutState ResultsState => _resultsStateOaph.Value;
        public bool IsEmptyStatusActive => _isEmptyStatusActiveOaph.Value;
        /// <summary>
        /// Array snapshot of Results. It is null before the first emission and is replaced by a new
        /// array whenever Results changes.
        /// </summary>
        public ItemDisplayModel[]? ResultsNew => _resultsNewOaph.Value;
        public bool CanFilter => _canFilterOaph.Value;
        public bool IsCartViewTop => _isCartViewTopOaph.Value;
        public bool IsCartViewBottom => _isCartViewBottomOaph.Value;

        /// <summary>
        /// Initialized from the region's currency symbol. The price strings capture the value once
        /// during construction, so later assignments do not change how display models are
        /// formatted.
        /// </summary>
        [Reactive] public string Currency { get; set; }

        public ReactiveCommand<Unit, IEnumerable<ItemTrans>> UpdateCartItemsCommand { get; }
        public ReactiveCommand<ClassificationDtoBare?, Unit> CategorySelectedCommandCommand { get; }
        public ReactiveCommand<(long sectionId, CategoryType? categoryType, string categoryCode), ItemsAndFiltersDataDtoBare?> UpdateCategoryItemsCommand { get; }
        public ReactiveCommand<(long sectionId, CategoryType[] categoryTypes, string[] categoryCodes), ItemsAndFiltersDataDtoBare?> UpdateCategoryItemsFromMultipleTypesAndCodesCommand { get; }
        public ReactiveCommand<long?, SectionDtoBare?> UpdateSectionItemsCommand { get; }
        public ReactiveCommand<(CategoryType? categoryType, string categoryCode), IEnumerable<ItemDefDtoBare>?> UpdateCategoryItemsFromCategoryCodeCommand { get; }
        public ReactiveCommand<string?, IEnumerable<ItemDefDtoBare>?> UpdateSectionItemsFromSearchQueryCommand { get; }
        public ReactiveCommand<Unit, Unit> OpenSortCommand { get; }
        public ReactiveCommand<Unit, Unit> OpenFilterCommand { get; }
        public ReactiveCommand<ItemDisplayModel, Unit> GoToItemDetailsFromItemDisplayModelCommand { get; }
        public ReactiveCommand<ItemDisplayModel, Unit> ToggleFavoriteStatusFromItemDisplayModelCommand { get; }
        public ReactiveCommand<ItemDisplayModel, Unit> AddToCartFromItemDisplayModelCommand { get; }

        public ResultBarePageViewModel(
            IExceptionHandler exceptionHandler,
            ICultureManager cultureManager,
            INavigationService navigationService,
            IPopUpService popUpService,
            IConfigurationsManager configurationsManager,
            ILoginManager loginManager,
            ISectionsManager sectionsManager,
            ICartManager cartManager,
            IFavoriteItemsManager favoriteItemsManager
        ) : base(exceptionHandler, cultureManager, navigationService)
        {
            // The caches are created first because the connections, bindings and commands below
            // subscribe to them.
            _cartItemsCache = new SourceCache<ItemTrans, string>(ItemTrans.KeyGetter);
            _categoriesCache = new SourceCache<ClassificationDtoBare, string>(ClassificationDtoBare.KeyGetter);
            _filtersCache = new SourceCache<KeyValuePair<string, List<FilterDtoBare>>, string>(_filterGroupKeySelector);
            _selectedFiltersCache = new SourceCache<FilterDtoBare, string>(FilterDtoBare.KeyGetter);
            _resultsCache = new SourceCache<ItemDefDtoBare, string>(ItemDefDtoBare.KeyGetter);
            _finishedExecutingObs = new Subject<Unit>();
            _selectedSortObs = new BehaviorSubject<SortingType?>(null);
            _isSecondClassificationUseSubLevelObs = new BehaviorSubject<bool>(false);
            _totalCartViewPositionObs = new BehaviorSubject<TotalCartViewPosition?>(null);
            // The subjects start with null or false, so CombineLatest and Value reads have
            // something to work with before configuration or any load arrives.
            _cartConditionsObs = new BehaviorSubject<IReadOnlyCollection<CartCondition>?>(null);

            _popUpService = popUpService;
            _configurationsManager = configurationsManager;
            _sectionsManager = sectionsManager;
            _cartManager = cartManager;
            _favoriteItemsManager = favoriteItemsManager;

            var selectedCategoryObs = this.WhenAnyValue(vm => vm.SelectedCategory);
            // Subscribing attaches a handler to CartChanged, and disposing the subscription
            // detaches it.
            var cartItemsChangedObs = Observable.FromEventPattern<EventHandler<CartItemsChangedEvent>, CartItemsChangedEvent>(h => _cartManager.CartChanged += h, h => _cartManager.CartChanged -= h);
            var loginStatusChangedObs = Observable.FromEventPattern<EventHandler<LoginStatusChangedEvent>, LoginStatusChangedEvent>(h => loginManager.LoginStatusChanged += h, h => loginManager.LoginStatusChanged -= h);

            // Fetches cart lines and reprices them. It is registered with the other commands at
            // the end of the constructor.
            UpdateCartItemsCommand = ReactiveCommand.CreateFromTask(ExecuteUpdateCartItemsCommand).DisposeWith(Disposal);
            UpdateCartItemsCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // Results are applied on the task pool. A null result becomes an empty array, so the
            // cache is emptied rather than left unchanged.
            UpdateCartItemsCommand
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Subscribe(cartItems => _cartItemsCache.EditDiff(cartItems ?? Array.Empty<ItemTrans>(), ItemTrans.EqualityComparer), ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            // Maps the configured position to top visibility. Null (no configuration yet) and Up
            // show the view; None and Down hide it. A value outside the enum throws, and the
            // exception surfaces through ThrownExceptions below.
            _isCartViewTopOaph = _totalCartViewPositionObs
                .Select(totalCartViewPosition => totalCartViewPosition switch
                {
                    TotalCartViewPosition.None => false,
                    TotalCartViewPosition.Up => true,
                    TotalCartViewPosition.Down => false,
                    null => true,
                    _ => throw new ArgumentOutOfRangeException(nameof(totalCartViewPosition), totalCartViewPosition, null)
                })
                .ToProperty(this, nameof(IsCartViewTop))
                .DisposeWith(Disposal);

            _isCartViewTopOaph
                .ThrownExceptions
                .Subscribe(Exceptions)
                .DisposeWith(Disposal);

            // Visible only for Down. With null this is false while IsCartViewTop is true, so
            // before configuration the total shows at the top only.
            _isCartViewBottomOaph = _totalCartViewPositionObs
                .Select(totalCartViewPosition => totalCartViewPosition switch
                {
                    TotalCartViewPosition.None => false,
                    TotalCartViewPosition.Up => false,
                    TotalCartViewPosition.Down => true,
                    null => false,
                    _ => throw new ArgumentOutOfRangeException(nameof(totalCartViewPosition), totalCartViewPosition, null)
                })
                .ToProperty(this, nameof(IsCartViewBottom))
                .DisposeWith(Disposal);

            _isCartViewBottomOaph
                .ThrownExceptions
                .Subscribe(Exceptions)
                .DisposeWith(Disposal);

            // Each configuration emission is reduced to Unit and handled on the main thread,
            // because the handler sets the bindable IsAllAvailable.
            _configurationsManager
                .GetConfigurationsManagerObservable()
                .Select(_ => Unit.Default)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(UpdateConfigurationPropertiesFromConfigurationManager, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            // Connect(null, true) applies no predicate and suppresses empty change sets, so
            // downstream operators see only real changes.
            var currentCartItemsConnection = _cartItemsCache.Connect(null, true);
            var currentCategoriesConnection = _categoriesCache.Connect(null, true);
            var currentFiltersConnection = _filtersCache.Connect(null, true);
            var currentSelectedFiltersConnection = _selectedFiltersCache.Connect(null, true);
            var currentResultsConnection = _resultsCache.Connect(null, true);

            // This must be set before the price format captures `currency` further down; if it
            // were moved after that point, the prices would be formatted with a null currency.
            Currency = CultureManager.RegionInfo.CurrencySymbol;

            // The binding targets a local collection. resetThreshold 25 makes a change set with
            // more changes than that reset the collection instead of being applied change by
            // change. With useReplaceForUpdates true, an updated element is replaced in place.
            currentCartItemsConnection
                .Bind(out var cartItems, 25, true)
                .DisposeMany()
                .Subscribe(_ => { }, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            // The cart is viewed two ways. The plain collection drives the has-items flag. The
            // AutoRefresh view re-emits when an existing line's TotalPriceForSelectedUnit changes,
            // so the total is recomputed without reloading. AutoRefresh requires ItemTrans to
            // raise PropertyChanged.
            var cartItemsChangeSetObs = cartItems.ToObservableChangeSet();
            var cartItemsAutoRefreshObs = cartItemsChangeSetObs.AutoRefresh(x => x.TotalPriceForSelectedUnit);
            var cartItemsCollectionObs = cartItemsChangeSetObs.ToCollection();
            var cartItemsCollectionUpdatingObs = cartItemsAutoRefreshObs.ToCollection();

            // DistinctUntilChanged makes the property notify only when the cart switches between
            // empty and non-empty.
            _cartHasItemsOaph = cartItemsCollectionObs
                .Select(cartItems => cartItems.Count > 0)
                .DistinctUntilChanged()
                .ToProperty(this, nameof(CartHasItems), scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(Disposal);

            _cartHasItemsOaph
                .ThrownExceptions
                .Subscribe(Exceptions)
                .DisposeWith(Disposal);

            // Example: lines with totals 2.5 and 4 give 6.5. If one line's
            // TotalPriceForSelectedUnit changes from 4 to 3, AutoRefresh re-emits and the sum
            // becomes 5.5.
            _cartTotalPriceOaph = cartItemsCollectionUpdatingObs
                .Select(cartItems => cartItems.Sum(cartItem => cartItem.TotalPriceForSelectedUnit))
                .ToProperty(this, nameof(CartTotalPrice), scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(Disposal);

            _cartTotalPriceOaph
                .ThrownExceptions
                .Subscribe(Exceptions)
                .DisposeWith(Disposal);

            // Categories move to the main thread before binding because the view binds Categories.
            currentCategoriesConnection
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _categories, 25, true)
                .DisposeMany()
                .Subscribe(_ => { }, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            var categoryCollectionObs = _categories
                .ToObservableChangeSet()
                .ToCollection();

            // Follows the bound collection, so it changes only after the main-thread bind has
            // applied.
            _hasCategoriesOaph = categoryCollectionObs
                .Select(categoriesCollection => categoriesCollection.Count > 0)
                .ToProperty(this, nameof(HasCategories))
                .DisposeWith(Disposal);

            _hasCategoriesOaph
                .ThrownExceptions
                .Subscribe(Exceptions)
                .DisposeWith(Disposal);

            // No ObserveOn here, so the collection changes on whichever thread edits
            // _selectedFiltersCache. The filter popup edits it after resuming on the captured
            // context.
            currentSelectedFiltersConnection
                .Bind(out var selectedFilters, 25, true)
                .DisposeMany()
                .Subscribe(_ => { }, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            // Carries the current selected filters. StartWithEmpty lets the CombineLatest below
            // emit before any filter has been chosen.
            var currentValuesForIsSecondClassificationUseSubLevelObs = selectedFilters
                .ToObservableChangeSet()
                .ToCollection()
                .StartWithEmpty();

            // Each change of selected filters, selected category or the sub-level flag produces a
            // new predicate. Filter then re-evaluates every cached item against it.
            var dataInputFilterObs = currentValuesForIsSecondClassificationUseSubLevelObs
                .CombineLatest(selectedCategoryObs, _isSecondClassificationUseSubLevelObs)
                .Select(((IReadOnlyCollection<FilterDtoBare> selectedFilters, ClassificationDtoBare? selectedCategory, bool useSubLevel) changed) =>
                {
                    return (Func<ItemDefDtoBare, bool>)FilterByPropConditions;

                    bool FilterByPropConditions(ItemDefDtoBare item)
                    {
                        // Selected filters are OR-ed. An item passes if at least one selection's
                        // CategoryType maps, in the item's FilterValues, to exactly that Value
                        // (ordinal). Example: with selections Color=Red and Size=M, an item with
                        // Color=Red and Size=L passes. An item with null FilterValues fails.
                        if (changed.selectedFilters.Count > 0)
                        {
                            var selectedFilterFound = changed.selectedFilters.Any(selectedFilter => item.FilterValues?.TryGetValue(selectedFilter.CategoryType, out string? filterValue) == true && string.Equals(filterValue, selectedFilter.Value, StringComparison.Ordinal));

                            if (!selectedFilterFound)
                            {
                                // No filter found for this item, ignore this item
                                return false;
                            }
                        }

                        // With no category chosen, the filter check above decides alone.
                        if (changed.selectedCategory is null)
                        {
                            return true;
                        }
                        else if (changed.useSubLevel ? item.SecondClassificationId?.StartsWith(changed.selectedCategory.Id, StringComparison.Ordinal) != true : !string.Equals(item.SecondClassificationId, changed.selectedCategory.Id, StringComparison.Ordinal))
                        {
                            // Reached when the category does not match. With the sub-level flag,
                            // SecondClassificationId must start with the category Id; otherwise
                            // the two must be equal. Example with Id "12": sub-level keeps "1203"
                            // and "12" but drops "21", while exact matching keeps only "12". A
                            // null SecondClassificationId fails both.
                            return false;
                        }

                        return true;
                    }
                });

            // The overload of UpdateAppropriateCaches is chosen by the command's result type.
            // Cache edits happen on the task pool, and the pipelines move to the main thread
            // before binding.
            UpdateCategoryItemsCommand = ReactiveCommand.CreateFromTask<(long sectionId, CategoryType? categoryType, string categoryCode), ItemsAndFiltersDataDtoBare?>(ExecuteUpdateCategoryItemsCommand).DisposeWith(Disposal);
            UpdateCategoryItemsCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            UpdateCategoryItemsCommand
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Subscribe(UpdateAppropriateCaches, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            // Same wiring for the multi-category load, whose result has the same DTO type as
            // UpdateCategoryItemsCommand.
            UpdateCategoryItemsFromMultipleTypesAndCodesCommand = ReactiveCommand.CreateFromTask<(long sectionId, CategoryType[] categoryTypes, string[] categoryCodes), ItemsAndFiltersDataDtoBare?>(ExecuteUpdateCategoryItemsFromMultipleTypesAndCodesCommand).DisposeWith(Disposal);
            UpdateCategoryItemsFromMultipleTypesAndCodesCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            UpdateCategoryItemsFromMultipleTypesAndCodesCommand
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Subscribe(UpdateAppropriateCaches, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            // Section loads return a SectionDtoBare, which has its own cache overload.
            UpdateSectionItemsCommand = ReactiveCommand.CreateFromTask<long?, SectionDtoBare?>(ExecuteUpdateSectionItemsCommand).DisposeWith(Disposal);
            UpdateSectionItemsCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            UpdateSectionItemsCommand
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Subscribe(UpdateAppropriateCaches, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            // Category-code loads return a plain item list, which clears categories and filters.
            UpdateCategoryItemsFromCategoryCodeCommand = ReactiveCommand.CreateFromTask<(CategoryType? categoryType, string categoryCode), IEnumerable<ItemDefDtoBare>?>(ExecuteUpdateCategoryItemsFromCategoryCodeCommand).DisposeWith(Disposal);
            UpdateCategoryItemsFromCategoryCodeCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            UpdateCategoryItemsFromCategoryCodeCommand
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Subscribe(UpdateAppropriateCaches, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            // Search results are a plain item list as well.
            UpdateSectionItemsFromSearchQueryCommand = ReactiveCommand.CreateFromTask<string?, IEnumerable<ItemDefDtoBare>?>(ExecuteUpdateSectionItemsFromSearchQueryCommand).DisposeWith(Disposal);
            UpdateSectionItemsFromSearchQueryCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            UpdateSectionItemsFromSearchQueryCommand
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Subscribe(UpdateAppropriateCaches, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            // Groups are wrapped into FilterGroupBare on the thread that edited the cache. Only
            // after that do they move to the main thread for binding.
            var filterGroupsConnection = currentFiltersConnection
                .Transform(filterGroup => new FilterGroupBare(filterGroup.Key, filterGroup.Value))
                .ObserveOn(RxApp.MainThreadScheduler);

            filterGroupsConnection
                .Bind(out _filtersGroups, 25, true)
                .DisposeMany()
                .Subscribe(_ => { }, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            // This collection's count drives both OpenFilterCommand availability and CanFilter.
            var filterGroupsCollectionObs = _filtersGroups.ToObservableChangeSet().ToCollection();

            // Availability comes from the base class's NoCommandsIsExecuting.
            OpenSortCommand = ReactiveCommand.CreateFromTask(ExecuteOpenSortCommand, NoCommandsIsExecuting).DisposeWith(Disposal);
            OpenSortCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // Combines NoCommandsIsExecuting with "at least one filter group" through the shared
            // CanExecuteCombiner.
            var openFilterCanExecuteObs = NoCommandsIsExecuting
                .CombineLatest(filterGroupsCollectionObs.Select(filters => filters.Count > 0))
                .Select(Core.FE.Utilities.ReactiveHelpers.CanExecuteCombiner);

            OpenFilterCommand = ReactiveCommand.CreateFromTask(ExecuteOpenFilterCommand, openFilterCanExecuteObs).DisposeWith(Disposal);
            OpenFilterCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // The comparers are built once and reused. The none comparer has no sort expressions,
            // so it treats all items as equal.
            IComparer<ItemDisplayModel> displayModelNoneSorter = new SortExpressionComparer<ItemDisplayModel>();
            IComparer<ItemDisplayModel> displayModelPriceLowToHighSorter = new ItemDisplayModelAscendingComparer();
            IComparer<ItemDisplayModel> displayModelPriceHighToLowSorter = new ItemDisplayModelDescendingComparer();
            IComparer<ItemDisplayModel> displayModelNameSorter = SortExpressionComparer<ItemDisplayModel>.Ascending(x => x.Name);
            // Null, None and any value outside the enum fall back to the none comparer. StartWith
            // gives Sort a comparer immediately.
            var selectedSortObsComparer = _selectedSortObs.Select((selectedSort => selectedSort switch
            {
                null => displayModelNoneSorter,
                SortingType.None => displayModelNoneSorter,
                SortingType.PriceLowToHigh => displayModelPriceLowToHighSorter,
                SortingType.PriceHighToLow => displayModelPriceHighToLowSorter,
                SortingType.Name => displayModelNameSorter,
                _ => displayModelNoneSorter
            })).StartWith(displayModelNoneSorter);

            // Culture, currency and format are captured once for every display model. The format
            // receives the price as argument 0 and the currency as argument 1.
            var currentCulture = CultureManager.CurrentCulture;
            var currency = Currency;
            var priceFormat = AppResources._266;

            // Filtering runs on the task pool with the current predicate. Display models are then
            // built, with DynamicData's parallel option set to threshold 100 and up to 4 workers,
            // and sorted by the current comparer. The final ObserveOn keeps changes to the bound
            // Results on the main thread.
            var resultsConnection = currentResultsConnection
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Filter(dataInputFilterObs)
                .Transform(x =>
                {
                    // PriceCalculator supplies the effective price and an optional pre-discount
                    // price. Without a pre-discount value, PriceBeforeDiscount is null.
                    // IsImageUrlValid only checks that the URL is not null.
                    var (price, priceBeforeDiscount) = PriceCalculator.GetEffectivePrices(x.PriceForMainUnit, x.PriceForMainUnitBeforeDiscount);
                    return new ItemDisplayModel
                    {
                        Code = x.Code,
                        Name = x.Name,
                        PriceValue = price,
                        Price = string.Format(currentCulture, priceFormat, price, currency),
                        PriceBeforeDiscount = priceBeforeDiscount is { } priceBeforeDiscountNonNullable ? string.Format(currentCulture, priceFormat, priceBeforeDiscountNonNullable, currency) : null,
                        UnitName = x.UnitName,
                        IsFavorite = x.IsFavorite,
                        IsImageUrlValid = x.DefaultImageUrl is not null,
                        ImageUrl = x.DefaultImageUrl
                    };
                }, new ParallelisationOptions(ParallelType.Parallelise, 100, 4))
                .Sort(selectedSortObsComparer)
                .ObserveOn(RxApp.MainThreadScheduler);

            // Uses a reset threshold of 100, so large reloads reset the collection instead of
            // applying each change.
            resultsConnection
                .Bind(out _results, 100, true)
                .DisposeMany()
                .Subscribe(_ => { }, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            var resultsCollectionObs = _results
                .ToObservableChangeSet()
                .ToCollection();

            // Emits null first, then a fresh array each time the Results collection changes.
            _resultsNewOaph = resultsCollectionObs
                .Select(x => x.ToArray())
                .StartWith(default(ItemDisplayModel[]))
                .ToProperty(this, nameof(ResultsNew))
                .DisposeWith(Disposal);

            _resultsNewOaph
                .ThrownExceptions
                .Subscribe(Exceptions)
                .DisposeWith(Disposal);

            _canFilterOaph = filterGroupsCollectionObs
                .Select(filters => filters.Count > 0)
                .ToProperty(this, nameof(CanFilter))
                .DisposeWith(Disposal);

            _canFilterOaph
                .ThrownExceptions
                .Subscribe(Exceptions)
                .DisposeWith(Disposal);

            // Cart events write the event's lines straight into the cache. A null list empties it.
            // Unlike UpdateCartItemsCommand, this path does not call UpdatePrice.
            cartItemsChangedObs
                .Subscribe(e =>
                {
                    _cartItemsCache.EditDiff(e.EventArgs.CurrentCartItems ?? Array.Empty<ItemTrans>(), ItemTrans.EqualityComparer);
                }, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            // A login change refetches the cart, which reprices it with the current conditions.
            loginStatusChangedObs
                .Subscribe(_ =>
                {
                    UpdateCartItemsCommand.Execute().Subscribe(_ => { }, ExceptionHandler.Handle);
                }, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            // Synchronous; its only effect is to set SelectedCategory.
            CategorySelectedCommandCommand = ReactiveCommand.Create<ClassificationDtoBare?>(ExecuteCategorySelectedCommandCommand).DisposeWith(Disposal);
            CategorySelectedCommandCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // These three item actions are gated by NoCommandsIsExecuting.
            ToggleFavoriteStatusFromItemDisplayModelCommand = ReactiveCommand.CreateFromTask<ItemDisplayModel>(ExecuteToggleFavoriteStatusFromItemDisplayModelCommand, NoCommandsIsExecuting).DisposeWith(Disposal);
            ToggleFavoriteStatusFromItemDisplayModelCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            AddToCartFromItemDisplayModelCommand = ReactiveCommand.CreateFromTask<ItemDisplayModel>(ExecuteAddToCartFromItemDisplayModelCommand, NoCommandsIsExecuting).DisposeWith(Disposal);
            AddToCartFromItemDisplayModelCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            GoToItemDetailsFromItemDisplayModelCommand = ReactiveCommand.CreateFromTask<ItemDisplayModel>(ExecuteGoToItemDetailsFromItemDisplayModel, NoCommandsIsExecuting).DisposeWith(Disposal);
            GoToItemDetailsFromItemDisplayModelCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // Success only when all five fetch commands are idle; if any of them is executing, the
            // state is Loading. The cart and popup commands do not affect it.
            var resultsStateObs = UpdateCategoryItemsCommand.IsExecuting
                .CombineLatest(
                    UpdateCategoryItemsFromMultipleTypesAndCodesCommand.IsExecuting,
                    UpdateSectionItemsCommand.IsExecuting,
                    UpdateCategoryItemsFromCategoryCodeCommand.IsExecuting,
                    UpdateSectionItemsFromSearchQueryCommand.IsExecuting
                )
                .Select(changed => changed switch
                {
                    (false, false, false, false, false) => LayoutState.Success,
                    _ => LayoutState.Loading
                });

            // Loading is the initial value before the combined stream first emits.
            _resultsStateOaph = resultsStateObs
                .ToProperty(this, nameof(ResultsState), LayoutState.Loading)
                .DisposeWith(Disposal);

            _resultsStateOaph
                .ThrownExceptions
                .Subscribe(Exceptions)
                .DisposeWith(Disposal);

            // Armed once by the first fetch signal, delayed one second. After that it is true
            // whenever loading has finished and Results is empty. Example: a search returns no
            // items; one second after the signal, loading is false and the count is 0, so the
            // property is true. A later load turns it false while loading. Loading through
            // ItemsData sends no signal, so on that path it stays false.
            _isEmptyStatusActiveOaph = _finishedExecutingObs
                .Delay(TimeSpan.FromSeconds(1))
                .Take(1)
                .CombineLatest(
                    resultsStateObs.Select(x => x != LayoutState.Success),
                    resultsCollectionObs.StartWithEmpty().Select(x => x.Count)
                )
                .Select(changed => !changed.Item2 && changed.Item3 <= 0)
                .ToProperty(this, nameof(IsEmptyStatusActive), false, RxApp.MainThreadScheduler)
                .DisposeWith(Disposal);

            _isEmptyStatusActiveOaph
                .ThrownExceptions
                .Subscribe(Exceptions)
                .DisposeWith(Disposal);

            // Hands all twelve commands to the base class's RegisterNonParallelCommands.
            RegisterNonParallelCommands(new IReactiveCommand[]
            {
                UpdateCartItemsCommand,
                CategorySelectedCommandCommand,
                UpdateCategoryItemsCommand,
                UpdateCategoryItemsFromMultipleTypesAndCodesCommand,
                UpdateSectionItemsCommand,
                UpdateCategoryItemsFromCategoryCodeCommand,
                UpdateSectionItemsFromSearchQueryCommand,
                OpenSortCommand,
                OpenFilterCommand,
                ToggleFavoriteStatusFromItemDisplayModelCommand,
                AddToCartFromItemDisplayModelCommand,
                GoToItemDetailsFromItemDisplayModelCommand
            });

            // The caches and subjects are added to Disposal so they are released with the view
            // model. The subscriptions above were registered through DisposeWith.
            Disposal.Add(_cartItemsCache);
            Disposal.Add(_categoriesCache);
            Disposal.Add(_filtersCache);
            Disposal.Add(_selectedFiltersCache);
            Disposal.Add(_resultsCache);
            Disposal.Add(_finishedExecutingObs);
            Disposal.Add(_selectedSortObs);
            Disposal.Add(_isSecondClassificationUseSubLevelObs);
            Disposal.Add(_totalCartViewPositionObs);
            Disposal.Add(_cartConditionsObs);
        }

        /// <summary>
        /// Handles plain item lists from the category-code load and from search. These carry no
        /// categories, filters or flag, so categories and filters are cleared and the flag is
        /// reset. A null result, such as from a blank query, clears everything.
        /// </summary>
        private void UpdateAppropriateCaches(IEnumerable<ItemDefDtoBare>? sectionItems)
        {
            if (sectionItems is null)
            {
                _categoriesCache.Clear();
                _resultsCache.Clear();
                _filtersCache.Clear();
                _isSecondClassificationUseSubLevelObs.OnNext(false);
                return;
            }

            _categoriesCache.Clear();
            _resultsCache.EditDiff(sectionItems, ItemDefDtoBare.EqualityComparer);
            _filtersCache.Clear();
            _isSecondClassificationUseSubLevelObs.OnNext(false);
        }

        /// <summary>
        /// Each part of the DTO is handled separately: a null part clears its cache, and a present
        /// part is diffed into it. The sub-level flag comes from the DTO.
        /// </summary>
        private void UpdateAppropriateCaches(ItemsAndFiltersDataDtoBare? sectionItems)
        {
            if (sectionItems is null)
            {
                _resultsCache.Clear();
                _categoriesCache.Clear();
                _filtersCache.Clear();
                _isSecondClassificationUseSubLevelObs.OnNext(false);
                return;
            }

            var items = sectionItems.Items;
            var secondaryClassifications = sectionItems.SecondClassifications;
            var filters = sectionItems.Filters;

            if (items is null)
            {
                _resultsCache.Clear();
            }
            else
            {
                _resultsCache.EditDiff(items, ItemDefDtoBare.EqualityComparer);
            }

            if (secondaryClassifications is null)
            {
                _categoriesCache.Clear();
            }
            else
            {
                _categoriesCache.EditDiff(secondaryClassifications, ClassificationDtoBare.EqualityComparer);
            }

            if (filters is null)
            {
                _filtersCache.Clear();
            }
            else
            {
                _filtersCache.EditDiff(filters, _filterGroupEqualityComparer);
            }
            _isSecondClassificationUseSubLevelObs.OnNext(sectionItems.IsSecondClassificationUseSubLevel);
        }

        /// <summary>
        /// Section loads carry items and classifications but no filters, so the filter groups are
        /// cleared each time.
        /// </summary>
        private void UpdateAppropriateCaches(SectionDtoBare? sectionDto)
        {
            if (sectionDto is null)
            {
                _resultsCache.Clear();
                _categoriesCache.Clear();
                _filtersCache.Clear();
                _isSecondClassificationUseSubLevelObs.OnNext(false);
                return;
            }

            var items = sectionDto.Items;
            var secondaryClassifications = sectionDto.SecondClassifications;

            if (items is null)
            {
                _resultsCache.Clear();
            }
            else
            {
                _resultsCache.EditDiff(items, ItemDefDtoBare.EqualityComparer);
            }

            if (secondaryClassifications is null)
            {
                _categoriesCache.Clear();
            }
            else
            {
                _categoriesCache.EditDiff(secondaryClassifications, ClassificationDtoBare.EqualityComparer);
            }

            _filtersCache.Clear();
            _isSecondClassificationUseSubLevelObs.OnNext(sectionDto.IsSecondClassificationUseSubLevel);
        }

        /// <summary>
        /// Runs on the main thread for each configuration emission. A null or empty conditions
        /// array becomes null, so consumers see a single "no conditions" value.
        /// </summary>
        private void UpdateConfigurationPropertiesFromConfigurationManager(Unit _)
        {
            IsAllAvailable = true;
            _totalCartViewPositionObs.OnNext(_configurationsManager.TotalCartValuePosition);
            _cartConditionsObs.OnNext(_configurationsManager.CartConditions is { Length: > 0 } conditionsArray ? Array.AsReadOnly(conditionsArray) : null);
        }

        /// <summary>
        /// Fetches all cart lines and calls UpdatePrice on each with the latest conditions before
        /// they reach the cache. A null or empty array is returned untouched, and the subscriber
        /// turns null into an empty cache.
        /// </summary>
        private async Task<IEnumerable<ItemTrans>?> ExecuteUpdateCartItemsCommand()
        {
            var cartItemsRaw = await _cartManager.GetAll().ConfigureAwait(false);

            if (cartItemsRaw is not { Length: > 0 })
            {
                return cartItemsRaw;
            }

            foreach (var cartItem in cartItemsRaw)
            {
                cartItem.UpdatePrice(_cartConditionsObs.Value);
            }

            return cartItemsRaw;
        }

        /// <summary>
        /// Setting SelectedCategory feeds selectedCategoryObs, which rebuilds the results
        /// predicate. Passing null removes the category restriction.
        /// </summary>
        private void ExecuteCategorySelectedCommandCommand(ClassificationDtoBare? selectedCategory)
        {
            SelectedCategory = selectedCategory;
        }

        /// <summary>
        /// A missing type or a blank code returns null without calling the sections manager. That
        /// clears all caches and sends no signal to _finishedExecutingObs. The IsDisposed check
        /// avoids calling OnNext on a subject that was disposed while the call was awaited.
        /// </summary>
        private async Task<ItemsAndFiltersDataDtoBare?> ExecuteUpdateCategoryItemsCommand((long sectionId, CategoryType? categoryType, string categoryCode) arg)
        {
            if (arg.categoryType is not { } categoryType
                || string.IsNullOrWhiteSpace(arg.categoryCode))
            {
                return null;
            }

            var results = await _sectionsManager.GetCategoryItemsBare(arg.sectionId, categoryType, arg.categoryCode).ConfigureAwait(false);

            if (!_finishedExecutingObs.IsDisposed)
            {
                _finishedExecutingObs.OnNext(Unit.Default);
            }

            return results;
        }

        /// <summary>
        /// Types and codes are paired by index, so arrays of lengths 3 and 2 give 2 requests and
        /// the third type is ignored. Each Task.Run is awaited inside the loop, so each request
        /// finishes before the next starts; WhenAll then gathers the finished results. Null
        /// responses are dropped.
        /// </summary>
        private async Task<ItemsAndFiltersDataDtoBare?> ExecuteUpdateCategoryItemsFromMultipleTypesAndCodesCommand((long sectionId, CategoryType[] categoryTypes, string[] categoryCodes) arg)
        {
            if (arg.categoryTypes is not { Length: > 0 } categoryTypes
                || arg.categoryCodes is not { Length: > 0 } categoryCodes)
            {
                return null;
            }

            var objLength = categoryTypes.Length;
            var subLength = categoryCodes.Length;
            var minLength = Math.Min(objLength, subLength);

            var taskList = new Task<ItemsAndFiltersDataDtoBare?>[minLength];

            for (var i = 0; i < minLength; i++)
            {
                var i1 = i;
                taskList[i] = Task.Run(() => _sectionsManager.GetCategoryItemsBare(arg.sectionId, arg.categoryTypes[i1], arg.categoryCodes[i1]));
                await taskList[i].ConfigureAwait(false);
            }

            var allItemLists = (await Task.WhenAll(taskList).ConfigureAwait(false)).Where(itemColl => itemColl is not null).ToArray();

            // Items from all responses are concatenated in request order, with null item lists
            // treated as empty.
            var aggregatedItems = allItemLists
                .SelectMany(itemColl => itemColl!.Items ?? Enumerable.Empty<ItemDefDtoBare>())
                .ToArray();

            // Filters from all responses are grouped by group name. Lists under the same name are
            // flattened and passed through Distinct using FilterDtoBare's default equality.
            // Example: "Color" with [Red] in one response and [Red, Blue] in another merges into
            // one "Color" list.
            var aggregatedFilters = allItemLists
                .SelectMany(itemsColl => itemsColl!.Filters?.ToArray() ?? Array.Empty<KeyValuePair<string, List<FilterDtoBare>>>())
                .GroupBy(kvp => kvp.Key, kvp => kvp.Value)
                .ToDictionary(x => x.Key, x => x.SelectMany(ikvp => ikvp).Distinct().ToList());

            // Checks whether the responses agree on the sub-level flag. Flags [true, true] give
            // active, and [false, false] give not active. With [true, false] neither holds, so
            // SecondClassifications is null (categories are cleared) and the flag is false. With
            // no responses both are vacuously true.
            var isSecondLevelActiveForAllObjects = allItemLists.All(itemColl => itemColl!.IsSecondClassificationUseSubLevel);
            var isSecondLevelNotActiveForAllObjects = allItemLists.All(itemColl => !itemColl!.IsSecondClassificationUseSubLevel);

            if (!_finishedExecutingObs.IsDisposed)
            {
                _finishedExecutingObs.OnNext(Unit.Default);
            }

            // Classifications are deduplicated with ClassificationDtoBare.EqualityComparer,
            // hashing the ordinal hash of each key.
            return new ItemsAndFiltersDataDtoBare
            {
                Items = aggregatedItems,
                Filters = aggregatedFilters,
                SecondClassifications = (isSecondLevelActiveForAllObjects || isSecondLevelNotActiveForAllObjects) ? allItemLists.SelectMany(itemColl => itemColl!.SecondClassifications ?? Enumerable.Empty<ClassificationDtoBare>()).Distinct(new GenericEqualityComparer<ClassificationDtoBare>(ClassificationDtoBare.EqualityComparer, c => ClassificationDtoBare.KeyGetter.Invoke(c).GetHashCode(StringComparison.Ordinal))).ToArray() : null,
                IsSecondClassificationUseSubLevel = isSecondLevelActiveForAllObjects
            };
        }

        /// <summary>
        /// The id is passed as an invariant-culture string, so 1042 becomes "1042". A null id
        /// returns null, which clears all caches.
        /// </summary>
        private async Task<SectionDtoBare?> ExecuteUpdateSectionItemsCommand(long? sectionId)
        {
            if (sectionId is null)
            {
                return null;
            }

            var results = await _sectionsManager.GetSectionItemsBare(sectionId.Value.ToString(CultureInfo.InvariantCulture)).ConfigureAwait(false);

            if (!_finishedExecutingObs.IsDisposed)
            {
                _finishedExecutingObs.OnNext(Unit.Default);
            }

            return results;
        }

        /// <summary>
        /// Same guards as the section-scoped category load, but no section id is sent to the
        /// sections manager.
        /// </summary>
        private async Task<IEnumerable<ItemDefDtoBare>?> ExecuteUpdateCategoryItemsFromCategoryCodeCommand((CategoryType? categoryType, string categoryCode) arg)
        {
            if (arg.categoryType is not { } categoryType
            || string.IsNullOrWhiteSpace(arg.categoryCode))
            {
                return null;
            }

            var results = await _sectionsManager.GetCategoryItemsBare(categoryType, arg.categoryCode).ConfigureAwait(false);

            if (!_finishedExecutingObs.IsDisposed)
            {
                _finishedExecutingObs.OnNext(Unit.Default);
            }

            return results;
        }

        /// <summary>
        /// A blank or null query returns null without searching, which clears all caches.
        /// </summary>
        private async Task<IEnumerable<ItemDefDtoBare>?> ExecuteUpdateSectionItemsFromSearchQueryCommand(string? searchQuery)
        {
            if (string.IsNullOrWhiteSpace(searchQuery))
            {
                return null;
            }

            var results = await _sectionsManager.SearchBare(searchQuery).ConfigureAwait(false);

            if (!_finishedExecutingObs.IsDisposed)
            {
                _finishedExecutingObs.OnNext(Unit.Default);
            }

            return results;
        }

        /// <summary>
        /// The popup lists every SortingType except None as a single, non-searchable choice. Keys
        /// are enum names and labels come from resources. ConfigureAwait(true) resumes on the
        /// captured context.
        /// </summary>
        private async Task ExecuteOpenSortCommand()
        {
            var priceLowToHighText = AppResources._67;
            var priceHighToLowText = AppResources._68;
            var nameText = AppResources._66;

            var result = await _popUpService.ShowResultPopUpAsync<object[]>("PopUp_GenericChoiceSelector", new NavigationParameters
            {
                {
                    "Items", EnumsNET.Enums.GetValues<SortingType>().Where(value => value switch
                        {
                            SortingType.None => false,
                            _ => true
                        }).Cast<object>()
                },
                { "IsSearchable", false },
                { "IsMultiSelect", false },
                {
                    "KeySelector", new Func<object, string?>(o => (o is SortingType value ? value.AsString(EnumFormat.Name) : null) ?? string.Empty)
                },
                {
                    "NameSelector", new Func<object, string?>(o => o is SortingType nameValue ? nameValue switch
                        {
                            SortingType.None => string.Empty,
                            SortingType.PriceLowToHigh => priceLowToHighText,
                            SortingType.PriceHighToLow => priceHighToLowText,
                            SortingType.Name => nameText,
                            _ => throw new ArgumentOutOfRangeException()
                        } : string.Empty)
                }
            }).ConfigureAwait(true);

            // A null result leaves selectedSort null and the sort unchanged. A result with no
            // SortingType makes FirstOrDefault return None (0), which is pushed and switches back
            // to the none comparer.
            var selectedSort = result?.OfType<SortingType>().FirstOrDefault();

            if (selectedSort is { } selectedSortNonNullable)
            {
                _selectedSortObs.OnNext(selectedSortNonNullable);
            }
        }

        /// <summary>
        /// Bare groups and selections are converted to the popup's FilterGroup and FilterDto types.
        /// The result is converted back and diffed into the selected filters. An empty result
        /// clears the selection, so the filter check is skipped; a null result leaves the selection
        /// as it was.
        /// </summary>
        private async Task ExecuteOpenFilterCommand()
        {
            var result = await _popUpService.ShowResultPopUpAsync<IEnumerable<FilterDto>>("PopUp_FiltersSelector", new NavigationParameters
            {
                {
                    "AllFilterGroups", _filtersGroups.Select(x => new FilterGroup(x.FilterName, x.Select(y => new FilterDto(y.CategoryType, y.Value, y.Name, y.ImageUrl)))).ToList()
                },
                {
                    "SelectedFilters", _selectedFiltersCache.Items.Select(x => new FilterDto(x.CategoryType, x.Value, x.Name, x.ImageUrl)).ToList()
                }
            }).ConfigureAwait(true);

            if (result is not null)
            {
                _selectedFiltersCache.EditDiff(result.Select(x => new FilterDtoBare(x.CategoryType, x.Value, x.Name, x.ImageUrl)), FilterDtoBare.EqualityComparer);
            }
        }

        /// <summary>
        /// The full item is fetched by code on the thread pool. When it is not found, no navigation
        /// happens.
        /// </summary>
        private async Task ExecuteGoToItemDetailsFromItemDisplayModel(ItemDisplayModel itemDisplayModel)
        {
            if (itemDisplayModel is null)
            {
                return;
            }

            var itemDef = await Task.Run(() => _sectionsManager.GetItemByCode(itemDisplayModel.Code)).ConfigureAwait(true);

            if (itemDef is null)
            {
                return;
            }

            await NavigationService.NavigateAsync("Page_ItemDetails", new NavigationParameters
            {
                { "Item", itemDef }
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// ToggleFavorite receives the code and the current flag. When it returns true, the cached
        /// DTO is flipped through WithIsFavorite and re-added. AddOrUpdate emits an update that
        /// passes through filter, transform and sort, rebuilding that display model. If the item
        /// has left the cache, nothing changes.
        /// </summary>
        private async Task ExecuteToggleFavoriteStatusFromItemDisplayModelCommand(ItemDisplayModel itemDisplayModel)
        {
            if (itemDisplayModel is null)
            {
                return;
            }

            var result = await Task.Run(() => _favoriteItemsManager.ToggleFavorite(itemDisplayModel.Code, itemDisplayModel.IsFavorite)).ConfigureAwait(true);

            if (result)
            {
                var currentItem = _resultsCache.Lookup(itemDisplayModel.Code);

                if (!currentItem.HasValue)
                {
                    return;
                }

                _resultsCache.AddOrUpdate(currentItem.Value.WithIsFavorite(!currentItem.Value.IsFavorite));
            }
        }

        /// <summary>
        /// The cart helper receives the full item and a stream of the cart conditions collapsed for
        /// this item's code.
        /// </summary>
        private async Task ExecuteAddToCartFromItemDisplayModelCommand(ItemDisplayModel itemDisplayModel)
        {
            if (itemDisplayModel is null)
            {
                return;
            }

            var itemCode = itemDisplayModel.Code;
            var item = await Task.Run(() => _sectionsManager.GetItemByCode(itemDisplayModel.Code)).ConfigureAwait(true);

            if (item is null)
            {
                return;
            }

            await CartHelpers.ProcessAddToCart(item, _cartManager, _popUpService, _cartConditionsObs.Select(conds => CartHelpers.CollapseCartConditionsForItem(conds, itemCode))).ConfigureAwait(true);
        }

        /// <summary>
        /// Null parameters throw. Title is optional. The source is then chosen by the first branch
        /// whose parameters are all present, so the order of the branches decides which load runs.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            if (parameters is null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            base.Initialize(parameters);

            if (parameters.TryGetValue("Title", out string? pageTitle))
            {
                Title = pageTitle;
            }

            if (parameters.TryGetValue("SectionId", out long sectionId) && parameters.TryGetValue("CategoryType", out CategoryType categoryType) && parameters.TryGetValue("CategoryCode", out string? categoryCode))
            {
                // Example: SectionId, CategoryType and CategoryCode lead here even if
                // CategoryTypes is also present. A null code becomes empty, so the command returns
                // null and the caches are cleared.
                UpdateCategoryItemsCommand.Execute((sectionId, categoryType, categoryCode ?? string.Empty)).Subscribe(_ => { }, ExceptionHandler.Handle);
            }
            else if (parameters.TryGetValue("CategoryType", out CategoryType newCategoryType) && parameters.TryGetValue("CategoryCode", out string? newCategoryCode))
            {
                // CategoryType and CategoryCode without a usable SectionId use the load that takes
                // no section.
                UpdateCategoryItemsFromCategoryCodeCommand.Execute((newCategoryType, newCategoryCode ?? string.Empty)).Subscribe(_ => { }, ExceptionHandler.Handle);
            }
            else if (parameters.TryGetValue("SectionId", out long sectionIdFromMultipleTypesAndCodes) && parameters.TryGetValue("CategoryTypes", out CategoryType[]? multipleCategoryTypes) && parameters.TryGetValue("CategoryCodes", out string[]? multipleCategoryCodes))
            {
                // Null arrays become empty, so the command returns null and the caches are
                // cleared.
                UpdateCategoryItemsFromMultipleTypesAndCodesCommand.Execute((sectionIdFromMultipleTypesAndCodes, multipleCategoryTypes ?? Array.Empty<CategoryType>(), multipleCategoryCodes ?? Array.Empty<string>())).Subscribe(_ => { }, ExceptionHandler.Handle);
            }
            else if (parameters.TryGetValue("SectionId", out long sectionId2))
            {
                // SectionId alone loads the whole section.
                UpdateSectionItemsCommand.Execute(sectionId2).Subscribe(_ => { }, ExceptionHandler.Handle);
            }
            else if (parameters.TryGetValue("SearchQuery", out string? searchQuery))
            {
                // A search query is used only when no section or category parameters matched.
                UpdateSectionItemsFromSearchQueryCommand.Execute(searchQuery).Subscribe(_ => { }, ExceptionHandler.Handle);
            }
            else if (parameters.TryGetValue("ItemsData", out ItemsAndFiltersDataDtoBare itemsData))
            {
                // Pre-loaded data is applied synchronously on the caller's thread. No fetch
                // command runs, so _finishedExecutingObs is not signalled.
                UpdateAppropriateCaches(itemsData);
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // The cart is refetched each time the page is navigated to, so totals reflect changes
            // made elsewhere.
            UpdateCartItemsCommand.Execute().Subscribe(_ => { }, ExceptionHandler.Handle);
        }

        /// <summary>
        /// The sort choices. None is left out of the popup and maps to the comparer that applies no
        /// ordering.
        /// </summary>
        public enum SortingType
        {
            None = 0,
            PriceLowToHigh = 1,
            PriceHighToLow = 2,
            Name = 3
        }
    }
}
