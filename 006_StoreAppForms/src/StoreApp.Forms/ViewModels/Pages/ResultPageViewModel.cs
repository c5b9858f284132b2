/*
 * Backs a store results page that loads items for a section, a category, several categories at
 * once or a search query, and shows them filtered, priced, sorted and bound for display. Each load
 * command runs its fetch on the task pool and hands the result to an UpdateAppropriateCaches
 * overload, which fills the raw DynamicData caches for items, categories and filter groups. One
 * pipeline filters the raw items by the selected filter values and category, turns them into
 * display models with formatted prices, sorts them and binds them on the main thread. The class
 * also mirrors the cart for its total, follows configuration for where the total is shown, and
 * handles favorites, add-to-cart and navigation to details.
 */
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
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Utilities;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.Utilities.Abstractions.Interfaces;
using Core.Utilities.Comparers;
using PrinoTec.Shared.Calculators;
using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Events;
using PrinoTec.Shared.Events.OnlineStore;
using PrinoTec.Shared.Extensions;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Managers.Reactive;
using PrinoTec.Shared.Models;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Resources;
using Core.Extensions;
using DynamicData;
using DynamicData.Binding;
using DynamicData.PLinq;
using Prism.Common;
using Prism.Navigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using StoreApp.Forms.Helpers;
using StoreApp.Forms.Models;
using StoreApp.Forms.ViewModels.Abstractions.Interfaces;
using Xamarin.CommunityToolkit.UI.Views;
using EnumsNET;

namespace StoreApp.Forms.ViewModels.Pages
{
    /// <summary>
    /// Only five members, all declared near the end, feed the cart-total display: CartHasItems,
    /// CartTotalPrice, IsCartViewTop, IsCartViewBottom and Currency. OnNavigatedTo reloads the cart
    /// each time the page is shown.
    /// </summary>
    public sealed class ResultPageViewModel : ReactivePageViewModel, INavigatedAware, ICartTotalViewModel
    {
        private readonly IPopUpService _popUpService;

        private readonly IConfigurationsManager _configurationsManager;
        private readonly ISectionsManager _sectionsManager;
        private readonly ICartManager _cartManager;
        private readonly IFavoriteItemsManager _favoriteItemsManager;

        /// <summary>
        /// Holds a copy of the cart's contents. UpdateCartItemsCommand and the cart manager's
        /// CartChanged event both replace it through EditDiff, and it only feeds the CartHasItems
        /// and CartTotalPrice properties.
        /// </summary>
        private readonly SourceCache<ItemTrans, string> _cartItemsCache;
        private readonly SourceCache<Classification, string> _categoriesCache;
        private readonly ReadOnlyObservableCollection<Classification> _categories;
        /// <summary>
        /// Has one entry per filter group, keyed by the group name, with the group's FilterDto
        /// options as the value. It is projected into FilterGroup objects for _filtersGroups, and
        /// the filter popup is given those groups.
        /// </summary>
        private readonly SourceCache<KeyValuePair<string, List<FilterDto>>, string> _filtersCache;
        private readonly ReadOnlyObservableCollection<FilterGroup> _filtersGroups;
        /// <summary>
        /// Holds the filter options the user picked in the filter popup. Any change to it rebuilds
        /// the item predicate, so the results refilter on their own.
        /// </summary>
        private readonly SourceCache<FilterDto, string> _selectedFiltersCache;
        /// <summary>
        /// Holds the raw items of the current result. Results is derived from it. The details,
        /// favorite and add-to-cart commands look items up here by code, because display models
        /// carry only formatted data.
        /// </summary>
        private readonly SourceCache<ItemDef, string> _resultsCache;
        private readonly ReadOnlyObservableCollection<ItemDisplayModel> _results;
        private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _isCartViewTopOaph;
        private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _isCartViewBottomOaph;
        private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _cartHasItemsOaph;
        private readonly ReactiveUI.ObservableAsPropertyHelper<double> _cartTotalPriceOaph;
        private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _hasCategoriesOaph;
        private readonly ReactiveUI.ObservableAsPropertyHelper<LayoutState> _resultsStateOaph;
        /// <summary>
        /// The load methods signal this after a fetch completes. The first signal, one second late,
        /// is what lets IsEmptyStatusActive start producing values.
        /// </summary>
        private readonly Subject<Unit> _finishedExecutingObs;
        private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _isEmptyStatusActiveOaph;
        private readonly ReactiveUI.ObservableAsPropertyHelper<ItemDisplayModel[]> _resultsNewOaph;
        /// <summary>
        /// A null value means no sort has been chosen yet, and the sorter selection treats that the
        /// same as SortingType.None.
        /// </summary>
        private readonly BehaviorSubject<SortingType?> _selectedSortObs;
        /// <summary>
        /// When true, a category matches items whose second classification id starts with the
        /// category id. When false, the ids must be equal. Every cache update resets it.
        /// </summary>
        private readonly BehaviorSubject<bool> _isSecondClassificationUseSubLevelObs;
        private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _canFilterOaph;
        /// <summary>
        /// Stays null until configuration arrives. Null puts the cart total at the top.
        /// </summary>
        private readonly BehaviorSubject<TotalCartViewPosition?> _totalCartViewPositionObs;
        /// <summary>
        /// Stays null when configuration has no cart conditions. An empty array is turned into null
        /// as well.
        /// </summary>
        private readonly BehaviorSubject<IReadOnlyCollection<CartCondition>?> _cartConditionsObs;

        private static readonly Func<KeyValuePair<string, List<FilterDto>>,string> _filterGroupKeySelector =
            filterGroup => filterGroup.Key;

        /// <summary>
        /// Two groups are equal when their keys match ordinally and their lists hold the same
        /// options in any order. For example, "Color" with [Red, Blue] equals "Color" with [Blue,
        /// Red], so EditDiff leaves that entry as it is.
        /// </summary>
        private static readonly Func<KeyValuePair<string, List<FilterDto>>,KeyValuePair<string, List<FilterDto>>,bool> _filterGroupEqualityComparer = (first, second) => string.Equals(first.Key, second.Key, StringComparison.Ordinal) && first.Value.IsOrderIndependentEqualTo(second.Value);

        public ReadOnlyObservableCollection<Classification> Categories => _categories;
        public ReadOnlyObservableCollection<ItemDisplayModel> Results => _results;

        public bool HasCategories => _hasCategoriesOaph.Value;

        public LayoutState ResultsState => _resultsStateOaph.Value;

        public bool IsEmptyStatusActive => _isEmptyStatusActiveOaph.Value;

        public ItemDisplayModel[] ResultsNew => _resultsNewOaph.Value;

        public bool CanFilter => _canFilterOaph.Value;

        [Reactive] public bool IsAllAvailable { get; set; }

        [Reactive] public Classification? SelectedCategory { get; set; }

        public ReactiveCommand<Unit, IEnumerable<ItemTrans>> UpdateCartItemsCommand { get; }

        public ReactiveCommand<Classification, Unit> CategorySelectedCommandCommand { get; }

        public ReactiveCommand<(long sectionId, CategoryType? type, string code), ItemsAndFiltersDataDto?> UpdateCategoryItemsCommand { get; }

        public ReactiveCommand<(long sectionId, CategoryType[] types, string[] codes), ItemsAndFiltersDataDto?> UpdateCategoryItemsFromMultipleTypesAndCodesCommand { get; }

        public ReactiveCommand<long?, SectionDto?> UpdateSectionItemsCommand { get; }

        public ReactiveCommand<(CategoryType? type, string code), IEnumerable<ItemDef>?> UpdateCategoryItemsFromCategoryCodeCommand { get; }

        public ReactiveCommand<string, IEnumerable<ItemDef>?> UpdateSectionItemsFromSearchQueryCommand { get; }

        public ReactiveCommand<Unit, Unit> OpenSortCommand { get; }

        public ReactiveCommand<Unit, Unit> OpenFilterCommand { get; }

        public ReactiveCommand<ItemDisplayModel, Unit> GoToItemDetailsFromItemDisplayModelCommand { get; }

        public ReactiveCommand<ItemDisplayModel, Unit> ToggleFavoriteStatusFromItemDisplayModelCommand { get; }

        public ReactiveCommand<ItemDisplayModel, Unit> AddToCartFromItemDisplayModelCommand { get; }

        public ResultPageViewModel(
                IExceptionHandler exceptionHandler,
              ICultureManager cultureManager,
              INavigationService navigationService,
              IPopUpService popUpService,
              IConfigurationsManager configurationsManager,
              ILoginManager loginManager,

              ISectionsManager sectionsManager,
              ICartManager cartManager,
              IFavoriteItemsManager favoriteItemsManager)
            : base(
                  exceptionHandler: exceptionHandler,
                  cultureManager: cultureManager,
                  navigationService: navigationService)
        {
            _popUpService = popUpService;

            _configurationsManager = configurationsManager;
            _sectionsManager = sectionsManager;
            _cartManager = cartManager;
            _favoriteItemsManager = favoriteItemsManager;

            // Each cache is keyed by its model's own KeyGetter, so EditDiff and Lookup match items
            // by that key.
            _cartItemsCache = new SourceCache<ItemTrans, string>(ItemTrans.KeyGetter);
            _categoriesCache = new SourceCache<Classification, string>(Classification.KeyGetter);
            _filtersCache = new SourceCache<KeyValuePair<string, List<FilterDto>>, string>(_filterGroupKeySelector);
            _selectedFiltersCache = new SourceCache<FilterDto, string>(FilterDto.KeyGetter);
            _resultsCache = new SourceCache<ItemDef, string>(ItemDef.KeyGetter);

            _finishedExecutingObs = new Subject<Unit>();

            _selectedSortObs = new BehaviorSubject<SortingType?>(null);
            _isSecondClassificationUseSubLevelObs = new BehaviorSubject<bool>(false);
            _totalCartViewPositionObs = new BehaviorSubject<TotalCartViewPosition?>(null);
            _cartConditionsObs = new BehaviorSubject<IReadOnlyCollection<CartCondition>?>(null);

            // Emits the current SelectedCategory and every later change to it. It is combined into
            // the item predicate further down.
            var selectedCategoryObs = this.WhenAnyValue(vm => vm.SelectedCategory);

            // FromEventPattern attaches a handler to CartChanged when subscribed and removes it
            // when that subscription is disposed.
            var cartItemsObs =
                Observable.FromEventPattern<EventHandler<CartItemsChangedEvent>, CartItemsChangedEvent>(
                    h => _cartManager.CartChanged += h, h => _cartManager.CartChanged -= h);

            var loginStatusObs =
                Observable.FromEventPattern<EventHandler<LoginStatusChangedEvent>, LoginStatusChangedEvent>(
                    h => loginManager.LoginStatusChanged += h, h => loginManager.LoginStatusChanged -= h);

            // Fetches the full cart list on the task pool. Its results are applied by the
            // subscription below.
            UpdateCartItemsCommand = ReactiveCommand.CreateFromTask(ExecuteUpdateCartItemsCommand).DisposeWith(Disposal);
            UpdateCartItemsCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // A null cart result is treated as an empty list, so EditDiff then removes every
            // cached cart item.
            UpdateCartItemsCommand
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Subscribe(
                    cartItems =>
                    {
                        _cartItemsCache.EditDiff(cartItems ?? Array.Empty<ItemTrans>(), ItemTrans.EqualityComparer);
                    },
                    ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            var totalCartViewPositionObs = _totalCartViewPositionObs
                .Select(totalCartViewPosition =>
                {
                    // Null and Up place the total at the top. None and Down do not. Any other enum
                    // value throws, and ToProperty routes that error to ThrownExceptions.
                    switch (totalCartViewPosition)
                    {
                        case null:
                            return true;
                        case TotalCartViewPosition.None:
                            return false;
                        case TotalCartViewPosition.Up:
                            return true;
                        case TotalCartViewPosition.Down:
                            return false;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(totalCartViewPosition), totalCartViewPosition, null);
                    }
                });

            // Reads false until the first position value arrives, because deferSubscription delays
            // subscribing until the property is first read.
            _isCartViewTopOaph = totalCartViewPositionObs
                .ToProperty(this, nameof(IsCartViewTop), initialValue: false, deferSubscription: true)
                .DisposeWith(Disposal);
            _isCartViewTopOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // Mirrors the top mapping, except that only Down gives true, so a null position shows
            // the total at the top and not at the bottom.
            var totalCartViewBottomPositionObs = _totalCartViewPositionObs
                .Select(totalCartViewPosition =>
                {
                    switch (totalCartViewPosition)
                    {
                        case null:
                            return false;
                        case TotalCartViewPosition.None:
                            return false;
                        case TotalCartViewPosition.Up:
                            return false;
                        case TotalCartViewPosition.Down:
                            return true;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(totalCartViewPosition), totalCartViewPosition, null);
                    }
                });

            _isCartViewBottomOaph = totalCartViewBottomPositionObs
                .ToProperty(this, nameof(IsCartViewBottom), initialValue: false, deferSubscription: true)
                .DisposeWith(Disposal);
            _isCartViewBottomOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // Every configuration notification is reduced to Unit and applied on the main thread,
            // because the handler sets the reactive IsAllAvailable property and pushes into the
            // subjects the UI properties read from.
            _configurationsManager
                .GetConfigurationsManagerObservable()
                .Select(_ => Unit.Default)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(UpdateConfigurationPropertiesFromConfigurationManager, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            var cartItemsSourceObs = _cartItemsCache.Connect();

            var categoriesSourceObs = _categoriesCache.Connect();

            var filtersSourceObs = _filtersCache.Connect();

            var selectedFiltersSourceObs = _selectedFiltersCache.Connect();

            var resultsSourceObs = _resultsCache.Connect();

            // Must be assigned before the results pipeline below captures Currency into a local. A
            // later change to Currency does not reach prices already formatted by that pipeline.
            Currency = CultureManager.RegionInfo.CurrencySymbol;

            // The cart cache is bound to a local read-only collection so that change-set streams
            // can be taken from it for the count and total.
            cartItemsSourceObs
              .Bind(out ReadOnlyObservableCollection<ItemTrans> cartItems, resetThreshold: 25)
              .DisposeMany()
              .Subscribe(_ => { }, ExceptionHandler.Handle)
              .DisposeWith(Disposal);

            var cartItemsCollectionObs = cartItems.ToObservableChangeSet();

            // AutoRefresh re-emits when an item's TotalPriceForSelectedUnit changes, so the total
            // follows quantity or unit edits and not only adds and removes.
            var transformedCartItemsCollectionObs = cartItemsCollectionObs
                .AutoRefresh(cartItem => cartItem.TotalPriceForSelectedUnit);

            // DistinctUntilChanged stops CartHasItems from raising notifications while the count
            // changes but stays above zero.
            _cartHasItemsOaph = cartItemsCollectionObs
                .ToCollection()
                .Select(cartItems => cartItems.Count > 0)
                .DistinctUntilChanged()
                .ToProperty(this, nameof(CartHasItems), initialValue: false, deferSubscription: true, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(Disposal);
            _cartHasItemsOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // Sums TotalPriceForSelectedUnit over every cart item. For example, items at 3.5 and
            // 6.0 give 9.5, and an empty cart gives 0.
            _cartTotalPriceOaph = transformedCartItemsCollectionObs
                .ToCollection()
                .Select(cartItems => cartItems.Sum(cartItem => cartItem.TotalPriceForSelectedUnit))
                .ToProperty(this, nameof(CartTotalPrice), initialValue: 0d, deferSubscription: true, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(Disposal);
            _cartTotalPriceOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // Categories are bound on the main thread because _categories is the collection the
            // page binds to.
            categoriesSourceObs
              .ObserveOn(RxApp.MainThreadScheduler)
              .Bind(out _categories, resetThreshold: 25)
              .DisposeMany()
              .Subscribe(_ => { }, ExceptionHandler.Handle)
              .DisposeWith(Disposal);

            var categoriesCollectionObs = _categories.ToObservableChangeSet();

            _hasCategoriesOaph = categoriesCollectionObs
                .ToCollection()
                .Select(categoriesCollection => categoriesCollection.Count > 0)
                .ToProperty(this, nameof(HasCategories), initialValue: false, deferSubscription: true)
                .DisposeWith(Disposal);
            _hasCategoriesOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            selectedFiltersSourceObs
                .Bind(out ReadOnlyObservableCollection<FilterDto> selectedFiltersCollection, resetThreshold: 25)
                .DisposeMany()
                .Subscribe(_ => { }, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            // Builds a new predicate whenever the selected filters, the selected category or the
            // sub-level flag changes. StartWithEmpty lets the predicate exist before any filter is
            // picked.
            var resultsFiltersObs =
                selectedFiltersCollection
                    .ToObservableChangeSet()
                    .ToCollection()
                    .StartWithEmpty()
                    .CombineLatest(selectedCategoryObs, _isSecondClassificationUseSubLevelObs)
                    .Select(changed =>
                    {
                        var (selectedFilters, category, subLevelCategory) = changed;

                        return new Func<ItemDef, bool>(item =>
                        {
                            // Selected filters are ORed. With Color=Red and Size=M selected, an
                            // item whose Color is Red passes even if its Size is L. An item with
                            // no FilterValues fails whenever any filter is selected.
                            if (selectedFilters.Count != 0 && !selectedFilters.Any(selectedFilter => item.FilterValues?.TryGetValue(selectedFilter.CategoryType, out var filterValue) is true && string.Equals(filterValue, selectedFilter.Value, StringComparison.Ordinal)))
                                return false;
                            if (category is null)
                                return true;
                            // In sub-level mode, category "01" matches item "0105" by prefix.
                            // Otherwise only "01" matches "01". An item with a null
                            // SecondClassificationId fails whenever a category is selected.
                            if (subLevelCategory ? !(item.SecondClassificationId?.StartsWith(category.Id, StringComparison.Ordinal) is true) : !string.Equals(item.SecondClassificationId, category.Id, StringComparison.Ordinal))
                                return false;
                            return true;
                        });
                    });

            // Every filter group entry becomes a FilterGroup before being bound on the main thread
            // into _filtersGroups.
            filtersSourceObs
                .Transform(x => new FilterGroup(x.Key, x.Value))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _filtersGroups, resetThreshold: 25)
                .DisposeMany()
                .Subscribe(_ => { }, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            var filtersCollectionObs = _filtersGroups.ToObservableChangeSet();

            // The four comparers are created once and reused. The None sorter holds no sort
            // expressions, so it imposes no order of its own.
            IComparer<ItemDisplayModel> displayModelNoneSorter = new SortExpressionComparer<ItemDisplayModel>();
            IComparer<ItemDisplayModel> displayModelPriceLowToHighSorter = new ItemDisplayModelAscendingComparer();
            IComparer<ItemDisplayModel> displayModelPriceHighToLowSorter = new ItemDisplayModelDescendingComparer();
            IComparer<ItemDisplayModel> displayModelNameSorter = SortExpressionComparer<ItemDisplayModel>.Ascending(x => x.Name);
            // Any value outside the listed cases, and null, falls back to the None sorter.
            // StartWith gives Sort a comparer before the subject has been read.
            var sortersObs = _selectedSortObs
                .Select(selectedSort =>
                {
                    IComparer<ItemDisplayModel> comparer;

                    if (selectedSort != null)
                    {
                        switch (selectedSort.Value)
                        {
                            case SortingType.None:
                                comparer = displayModelNoneSorter;
                                break;
                            case SortingType.PriceLowToHigh:
                                comparer = displayModelPriceLowToHighSorter;
                                break;
                            case SortingType.PriceHighToLow:
                                comparer = displayModelPriceHighToLowSorter;
                                break;
                            case SortingType.Name:
                                comparer = displayModelNameSorter;
                                break;
                            default:
                                comparer = displayModelNoneSorter;
                                break;
                        }
                    }
                    else
                    {
                        comparer = displayModelNoneSorter;
                    }

                    return comparer;
                })
                .StartWith(displayModelNoneSorter);

            // The culture, currency symbol and price format are read once here, so the parallel
            // transform does not reach back into the view model for them.
            var currentCulture = CultureManager.CurrentCulture;
            string? currency = Currency;
            string priceFormat = AppResources.Format_Price;

            // The order of steps is filter on the task pool, transform, sort, switch to the main
            // thread, then bind. Binding with resetThreshold 100 turns change sets of more than
            // 100 items into one collection reset.
            resultsSourceObs
                  .ObserveOn(RxApp.TaskpoolScheduler)
                  .Filter(resultsFiltersObs, suppressEmptyChangeSets: true)
                  .Transform(x =>
                  {
                      // Only priceValue and priceBeforeDiscountValue are used from the
                      // calculator's result. PriceValue keeps the number for the price comparers,
                      // and Price is the formatted text.
                      var effectivePrices = PriceCalculator.GetEffectivePrices(price: x.PriceForMainUnit, priceBeforeDiscount: x.PriceForMainUnitBeforeDiscount);
                      (double? priceValue, double? priceBeforeDiscountValue) = effectivePrices;
                      // Price is formatted with arguments 0 for the value and 1 for the currency
                      // symbol. PriceBeforeDiscount stays null when there is no earlier price.
                      // IsImageUrlValid checks only that the URL is not null.
                      return new ItemDisplayModel
                      {
                          Code = x.Code,
                          Name = x.Name,
                          PriceValue = priceValue,
                          Price = string.Format(provider: currentCulture, format: priceFormat, arg0: priceValue, arg1: currency),
                          PriceBeforeDiscount = priceBeforeDiscountValue is { } priceBeforeDiscountNonNullable ? string.Format(provider: currentCulture, format: priceFormat, arg0: priceBeforeDiscountNonNullable, arg1: currency) : null,
                          UnitName = x.UnitName,
                          IsFavorite = x.IsFavorite,
                          IsImageUrlValid = x.DefaultImageUrl != null,
                          ImageUrl = x.DefaultImageUrl,
                      };
                  }, new ParallelisationOptions(ParallelType.Parallelise, 100, 4))
                  .Sort(sortersObs)
                  .ObserveOn(RxApp.MainThreadScheduler)
                  .Bind(out _results, resetThreshold: 100)
                  .DisposeMany()
                  .Subscribe(_ => { }, ExceptionHandler.Handle)
                  .DisposeWith(Disposal);

            // Takes change sets from the bound Results collection, so the derived properties below
            // see exactly what the page displays.
            var resultsCollectionObs = _results.ToObservableChangeSet();

            // Publishes a new array snapshot on every change. StartWith(null) means ResultsNew
            // reads null until the first snapshot is made.
            _resultsNewOaph = resultsCollectionObs
                .ToCollection()
                .Select(x => x.ToArray())
                .StartWith(default(ItemDisplayModel[]))
                .ToProperty(this, nameof(ResultsNew), initialValue: null, deferSubscription: true)
                .DisposeWith(Disposal);

            _resultsNewOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // Filtering is possible only while at least one filter group exists.
            var canFilterObs = filtersCollectionObs
                .ToCollection()
                .Select(filters => filters.Count > 0);

            _canFilterOaph = canFilterObs
                .ToProperty(this, nameof(CanFilter), initialValue: false, deferSubscription: true)
                .DisposeWith(Disposal);
            _canFilterOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // CartChanged events replace the cart cache directly with the event's current items. A
            // null list empties it.
            cartItemsObs
                 .Subscribe(
                      e => _cartItemsCache.EditDiff(e.EventArgs.CurrentCartItems ?? Array.Empty<ItemTrans>(), ItemTrans.EqualityComparer),
                      ExceptionHandler.Handle)
                 .DisposeWith(Disposal);

            // When the login status changes, the cart is fetched again, because its contents may
            // depend on who is logged in.
            loginStatusObs
                .Subscribe(
                    loginStatusChanged => UpdateCartItemsCommand
                        .Execute()
                        .Subscribe(_ => { }, ExceptionHandler.Handle),
                    ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            // Only assigns SelectedCategory. The item predicate reacts to that change on its own.
            CategorySelectedCommandCommand = ReactiveCommand.Create<Classification>(ExecuteCategorySelectedCommandCommand).DisposeWith(Disposal);
            CategorySelectedCommandCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // UpdateCategoryItemsCommand and the four load commands after it each have their
            // results applied on the task pool by the matching UpdateAppropriateCaches overload. A
            // null result clears the caches.
            UpdateCategoryItemsCommand = ReactiveCommand.CreateFromTask<(long sectionId, CategoryType? type, string code), ItemsAndFiltersDataDto?>(ExecuteUpdateCategoryItemsCommand).DisposeWith(Disposal);
            UpdateCategoryItemsCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            UpdateCategoryItemsCommand
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Subscribe(UpdateAppropriateCaches, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            UpdateCategoryItemsFromMultipleTypesAndCodesCommand =
                ReactiveCommand.CreateFromTask<(long sectionId, CategoryType[] types, string[] codes),
                    ItemsAndFiltersDataDto?>(ExecuteUpdateCategoryItemsFromMultipleTypesAndCodesCommand)
                    .DisposeWith(Disposal);
            UpdateCategoryItemsFromMultipleTypesAndCodesCommand.ThrownExceptions.Subscribe(Exceptions)
                .DisposeWith(Disposal);

            UpdateCategoryItemsFromMultipleTypesAndCodesCommand
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Subscribe(UpdateAppropriateCaches, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            UpdateSectionItemsCommand = ReactiveCommand.CreateFromTask<long?, SectionDto?>(ExecuteUpdateSectionItemsCommand).DisposeWith(Disposal);
            UpdateSectionItemsCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            UpdateSectionItemsCommand
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Subscribe(UpdateAppropriateCaches, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            UpdateCategoryItemsFromCategoryCodeCommand = ReactiveCommand.CreateFromTask<(CategoryType? type, string code), IEnumerable<ItemDef>?>(ExecuteUpdateCategoryItemsFromCategoryCodeCommand).DisposeWith(Disposal);
            UpdateCategoryItemsFromCategoryCodeCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            UpdateCategoryItemsFromCategoryCodeCommand
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Subscribe(UpdateAppropriateCaches, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            UpdateSectionItemsFromSearchQueryCommand = ReactiveCommand.CreateFromTask<string, IEnumerable<ItemDef>?>(ExecuteUpdateSectionItemsFromSearchQueryCommand).DisposeWith(Disposal);
            UpdateSectionItemsFromSearchQueryCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            UpdateSectionItemsFromSearchQueryCommand
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Subscribe(UpdateAppropriateCaches, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            // This command and the ones after it are gated by the base class's
            // NoCommandsIsExecuting observable.
            OpenSortCommand = ReactiveCommand.CreateFromTask(ExecuteOpenSortCommand, NoCommandsIsExecuting).DisposeWith(Disposal);
            OpenSortCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // OpenFilterCommand also needs canFilterObs, so it stays disabled while there are no
            // filter groups.
            var canOpenFilterObs = NoCommandsIsExecuting
                .CombineLatest(canFilterObs)
                .Select(Core.FE.Utilities.ReactiveHelpers.CanExecuteCombiner);

            OpenFilterCommand = ReactiveCommand.CreateFromTask(ExecuteOpenFilterCommand, canOpenFilterObs).DisposeWith(Disposal);
            OpenFilterCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            GoToItemDetailsFromItemDisplayModelCommand = ReactiveCommand.CreateFromTask<ItemDisplayModel>(ExecuteGoToItemDetailsFromItemDisplayModel, NoCommandsIsExecuting).DisposeWith(Disposal);
            GoToItemDetailsFromItemDisplayModelCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            ToggleFavoriteStatusFromItemDisplayModelCommand = ReactiveCommand.CreateFromTask<ItemDisplayModel>(ExecuteToggleFavoriteStatusFromItemDisplayModelCommand, NoCommandsIsExecuting).DisposeWith(Disposal);
            ToggleFavoriteStatusFromItemDisplayModelCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            AddToCartFromItemDisplayModelCommand = ReactiveCommand.CreateFromTask<ItemDisplayModel>(ExecuteAddToCartFromItemDisplayModelCommand, NoCommandsIsExecuting).DisposeWith(Disposal);
            AddToCartFromItemDisplayModelCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // Watches the five load commands only. Cart, sort, filter, favorite and navigation
            // commands don't affect ResultsState.
            var resultsStateFlagsObs =
                UpdateCategoryItemsCommand.IsExecuting
                    .CombineLatest(UpdateCategoryItemsFromMultipleTypesAndCodesCommand.IsExecuting,
                        UpdateSectionItemsCommand.IsExecuting, UpdateCategoryItemsFromCategoryCodeCommand.IsExecuting,
                        UpdateSectionItemsFromSearchQueryCommand.IsExecuting);

            // Any running load shows Loading. For example, a search in progress gives Loading even
            // after an earlier category load has finished. Only when all five are idle is the
            // state Success.
            var resultsStateObs = resultsStateFlagsObs
                .Select(changed =>
                    changed.First || changed.Second || changed.Third || changed.Fourth || changed.Fifth
                        ? LayoutState.Loading
                        : LayoutState.Success);

            // Starts as Loading, so the page shows a loading layout before the first load begins.
            _resultsStateOaph = resultsStateObs
                .ToProperty(this, nameof(ResultsState), initialValue: LayoutState.Loading, deferSubscription: true)
                .DisposeWith(Disposal);

            _resultsStateOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // CombineLatest emits nothing until the first finish signal, delayed by one second and
            // taken once, has fired. After that, changes to the state or the result count alone
            // drive the value.
            var isEmptyStatusActiveChangesObs =
                _finishedExecutingObs.Delay(TimeSpan.FromSeconds(1)).Take(1)
                    .CombineLatest(
                        resultsStateObs.Select(x => x != LayoutState.Success),
                        resultsCollectionObs.ToCollection().StartWithEmpty().Select(collection => collection.Count)
                    );

            // Reads false until then, and afterwards is true only when no load is running and the
            // result count is zero. For example, a search that returns nothing shows the empty
            // status about one second after it completes.
            _isEmptyStatusActiveOaph = isEmptyStatusActiveChangesObs
                .Select(changed =>
                {
                    return
                        !changed.Second && changed.Third <= 0;
                })
                .ToProperty(this, nameof(IsEmptyStatusActive), deferSubscription: false, scheduler: RxApp.MainThreadScheduler).DisposeWith(Disposal);

            _isEmptyStatusActiveOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // All twelve commands are handed to the base class's RegisterNonParallelCommands.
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
                GoToItemDetailsFromItemDisplayModelCommand,
            });

            // The caches and subjects are added to Disposal, so disposing the view model completes
            // them together with the subscriptions above.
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
        /// Handles the two commands that return bare item lists. Categories and filters are always
        /// cleared because such lists carry neither, and the sub-level flag goes back to false. A
        /// null list also empties the results.
        /// </summary>
        void UpdateAppropriateCaches(IEnumerable<ItemDef>? items)
        {
            if (items == null)
            {
                _categoriesCache.Clear();
                _resultsCache.Clear();
                _filtersCache.Clear();
                _isSecondClassificationUseSubLevelObs.OnNext(false);
            }
            else
            {
                _categoriesCache.Clear();

                // EditDiff compares against the cached items with ItemDef.EqualityComparer and
                // emits only the adds, updates and removes, so unchanged display models are kept.
                _resultsCache.EditDiff(items, ItemDef.EqualityComparer);

                _filtersCache.Clear();

                _isSecondClassificationUseSubLevelObs.OnNext(false);
            }
        }

        /// <summary>
        /// Each part of the result is applied on its own: a null items, classifications or filters
        /// member clears only its own cache. The sub-level flag is then taken from the result.
        /// </summary>
        void UpdateAppropriateCaches(ItemsAndFiltersDataDto? items)
        {
            if (items == null)
            {
                _resultsCache.Clear();
                _categoriesCache.Clear();
                _filtersCache.Clear();
                _isSecondClassificationUseSubLevelObs.OnNext(false);
            }
            else
            {
                var sectionItems = items.Items;
                var categoriesCollection = items.SecondClassifications;
                var filtersCollection = items.Filters;

                if (sectionItems == null)
                {
                    _resultsCache.Clear();
                }
                else
                {
                    _resultsCache.EditDiff(sectionItems, ItemDef.EqualityComparer);
                }

                if (categoriesCollection == null)
                {
                    _categoriesCache.Clear();
                }
                else
                {
                    _categoriesCache.EditDiff(categoriesCollection, Classification.EqualityComparer);
                }

                if (filtersCollection == null)
                {
                    _filtersCache.Clear();
                }
                else
                {
                    _filtersCache.EditDiff(filtersCollection, _filterGroupEqualityComparer);
                }

                _isSecondClassificationUseSubLevelObs.OnNext(items.IsSecondClassificationUseSubLevel);
            }
        }

        /// <summary>
        /// Updates items and categories the same way as the overload above. Filters are always
        /// cleared because this result type carries none.
        /// </summary>
        void UpdateAppropriateCaches(SectionDto? sectionDto)
        {
            if (sectionDto == null)
            {
                _resultsCache.Clear();
                _categoriesCache.Clear();
                _filtersCache.Clear();
                _isSecondClassificationUseSubLevelObs.OnNext(false);
            }
            else
            {
                var sectionItems = sectionDto.Items;
                var categoriesCollection = sectionDto.SecondClassifications;

                if (sectionItems == null)
                {
                    _resultsCache.Clear();
                }
                else
                {
                    _resultsCache.EditDiff(sectionItems, ItemDef.EqualityComparer);
                }

                if (categoriesCollection == null)
                {
                    _categoriesCache.Clear();
                }
                else
                {
                    _categoriesCache.EditDiff(categoriesCollection, Classification.EqualityComparer);
                }

                _filtersCache.Clear();

                _isSecondClassificationUseSubLevelObs.OnNext(sectionDto.IsSecondClassificationUseSubLevel);
            }
        }

        /// <summary>
        /// Sets IsAllAvailable to true, then pushes the current cart-total position and cart
        /// conditions. A null or empty conditions array is published as null.
        /// </summary>
        void UpdateConfigurationPropertiesFromConfigurationManager(Unit _)
        {
            IsAllAvailable = true;
            _totalCartViewPositionObs.OnNext(_configurationsManager.TotalCartValuePosition);
            _cartConditionsObs.OnNext(_configurationsManager.CartConditions is { Length: > 0 } conds ? Array.AsReadOnly(conds) : null);
        }

        /// <summary>
        /// The cart manager's GetAll runs on the task pool. ConfigureAwait(false) is enough because
        /// the command's subscriber moves the result to the task pool itself.
        /// </summary>
        async Task<IEnumerable<ItemTrans>?> ExecuteUpdateCartItemsCommand()
        {
            var cartItems = await Task.Run(() => _cartManager.GetAll())
                                      .ConfigureAwait(continueOnCapturedContext: false);
            return cartItems;
        }

        void ExecuteCategorySelectedCommandCommand(Classification selectedCategory)
        {
            SelectedCategory = selectedCategory;
        }

        /// <summary>
        /// Returns null without fetching, and without a finish signal, when the category type is
        /// missing or the code is blank. That null then clears the caches.
        /// </summary>
        async Task<ItemsAndFiltersDataDto?> ExecuteUpdateCategoryItemsCommand((long sectionId, CategoryType? type, string code) arg)
        {
            if (arg.type == null || string.IsNullOrWhiteSpace(arg.code))
                return null;

            var itemsData = await Task.Run(() => _sectionsManager.GetCategoryItems(arg.sectionId, arg.type.Value, arg.code))
                .ConfigureAwait(continueOnCapturedContext: false);

            // Calling OnNext on a disposed Subject throws, so the finish signal is skipped if the
            // view model was disposed while the fetch was still running.
            if (!_finishedExecutingObs.IsDisposed)
            {
                _finishedExecutingObs.OnNext(Unit.Default);
            }

            return itemsData;
        }

        /// <summary>
        /// Fetches one result per type and code pair and merges them into one result. An empty or
        /// missing types or codes array returns null.
        /// </summary>
        async Task<ItemsAndFiltersDataDto?> ExecuteUpdateCategoryItemsFromMultipleTypesAndCodesCommand((long sectionId, CategoryType[] types, string[] codes) arg)
        {
            if (arg.types == null || arg.types.Length == 0 || arg.codes == null || arg.codes.Length == 0)
                return null;

            int lenT1 = arg.types.Length;
            int lenT2 = arg.codes.Length;

            // The pairs are matched by position and surplus entries are ignored. For example,
            // three types and two codes produce two requests, for pairs 0 and 1.
            int loopLen = Math.Min(lenT1, lenT2);

            Task<ItemsAndFiltersDataDto?>[] taskList = new Task<ItemsAndFiltersDataDto?>[loopLen];

            // Each request is awaited inside the loop before the next one starts, so the requests
            // run one after another. WhenAll below then only collects their results in order.
            for (int i = 0; i < loopLen; i++)
            {
                int iLocal = i;
                taskList[i] = Task.Run(() => _sectionsManager.GetCategoryItems(arg.sectionId, arg.types[iLocal], arg.codes[iLocal]));
                await taskList[i].ConfigureAwait(continueOnCapturedContext: false);
            }

            var itemCollTasks = await Task.WhenAll(taskList).ConfigureAwait(continueOnCapturedContext: false);

            var itemCollArr =
                itemCollTasks.Where(itemColl => itemColl != null).ToArray();

            // Null results are skipped, and so are null item lists. The items are concatenated
            // without removing duplicates.
            var items =
                itemCollArr.SelectMany(itemColl => itemColl.Items ?? Enumerable.Empty<ItemDef>()).ToArray();

            // Filter groups with the same key are merged by concatenating their options and
            // passing them through Distinct. For example, two "Color" groups become a single
            // "Color" entry.
            var filters = itemCollArr.SelectMany(itemsColl => itemsColl.Filters?.ToArray() ?? Array.Empty<KeyValuePair<string, List<FilterDto>>>())
                .GroupBy(kvp => kvp.Key, (key, kvps) => new { Key = key, Value = kvps.SelectMany(ikvp => ikvp.Value).Distinct().ToList() })
                .ToDictionary(x => x.Key, x => x.Value);


            // When no non-null results exist, All is true for both flags, so the merged result is
            // marked as sub-level with an empty category list.
            bool isSecondClassificationUseSubLevel = itemCollArr.All(itemColl => itemColl.IsSecondClassificationUseSubLevel);
            bool isSecondClassificationNotUseSubLevel = itemCollArr.All(itemColl => !itemColl.IsSecondClassificationUseSubLevel);

            if (!_finishedExecutingObs.IsDisposed)
            {
                _finishedExecutingObs.OnNext(Unit.Default);
            }

            // Categories are merged only when every result agrees on the sub-level flag, with
            // duplicates removed by key. Mixed flags give null, and applying null clears the
            // category cache.
            return new ItemsAndFiltersDataDto
            {
                Items = items,
                Filters = filters,
                SecondClassifications =
                    isSecondClassificationUseSubLevel ||
                    isSecondClassificationNotUseSubLevel
                        ? itemCollArr.SelectMany(itemColl =>
                            itemColl.SecondClassifications ?? Enumerable.Empty<Classification>())
                            .Distinct(new GenericEqualityComparer<Classification>(
                                Classification.EqualityComparer,
                                c => Classification.KeyGetter(c).GetHashCode(StringComparison.Ordinal)))
                            .ToArray()
                        : null,
                IsSecondClassificationUseSubLevel = isSecondClassificationUseSubLevel,
            };
        }

        /// <summary>
        /// Returns null without fetching when no section id is given. The id goes to the manager as
        /// an invariant string, so 1234 becomes "1234" with no culture-specific digit grouping.
        /// </summary>
        async Task<SectionDto?> ExecuteUpdateSectionItemsCommand(long? sectionId)
        {
            if (sectionId == null)
                return null;

            var itemsData = await Task.Run(() => _sectionsManager.GetSectionItems(sectionId.Value.ToString(CultureInfo.InvariantCulture)))
                .ConfigureAwait(continueOnCapturedContext: false);

            if (!_finishedExecutingObs.IsDisposed)
            {
                _finishedExecutingObs.OnNext(Unit.Default);
            }

            return itemsData;
        }

        /// <summary>
        /// Same guard as the section-scoped category load, but queries by type and code alone and
        /// returns a bare item list.
        /// </summary>
        async Task<IEnumerable<ItemDef>?> ExecuteUpdateCategoryItemsFromCategoryCodeCommand(
            (CategoryType? type, string code) arg)
        {
            if (arg.type == null || string.IsNullOrWhiteSpace(arg.code))
                return null;

            var items = await Task.Run(() => _sectionsManager.GetCategoryItems(arg.type.Value, arg.code))
                .ConfigureAwait(continueOnCapturedContext: false);

            if (!_finishedExecutingObs.IsDisposed)
            {
                _finishedExecutingObs.OnNext(Unit.Default);
            }

            return items;
        }

        /// <summary>
        /// A blank or whitespace query returns null without searching, and applying that null
        /// empties the results.
        /// </summary>
        async Task<IEnumerable<ItemDef>?> ExecuteUpdateSectionItemsFromSearchQueryCommand(string searchQuery)
        {
            if (string.IsNullOrWhiteSpace(searchQuery))
                return null;

            var items = await Task.Run(() => _sectionsManager.Search(searchQuery))
                .ConfigureAwait(continueOnCapturedContext: false);

            if (!_finishedExecutingObs.IsDisposed)
            {
                _finishedExecutingObs.OnNext(Unit.Default);
            }

            return items;
        }

        /// <summary>
        /// The labels are read before the popup opens, so the name selector closure only uses local
        /// strings.
        /// </summary>
        async Task ExecuteOpenSortCommand()
        {
            string priceLowToHighText = AppResources.PriceLowToHigh;
            string priceHighToLowText = AppResources.PriceHighToLow;
            string nameText = AppResources.Name;

            // Offers every SortingType except None. The key selector uses the enum name as the
            // key, and the name selector maps each value to its localized label.
            var result = await _popUpService.ShowResultPopUpAsync<object[]>("PopUp_GenericChoiceSelector",
                    new NavigationParameters
                    {
                        {
                            "Items", Enums.GetValues<SortingType>()
                                .Where(value => value != SortingType.None)
                                .Cast<object>()
                        },
                        { "IsSearchable", false },
                        { "IsMultiSelect", false },
                        {
                            "KeySelector", new Func<object, string>(o =>
                                o is SortingType sortType ? (sortType).AsString(EnumFormat.Name) ?? string.Empty : string.Empty)
                        },
                        {
                            "NameSelector", new Func<object, string>(o =>
                            {
                                return o is SortingType sortType
                                    ? sortType switch
                                    {
                                        SortingType.None => string.Empty,
                                        SortingType.PriceLowToHigh => priceLowToHighText,
                                        SortingType.PriceHighToLow => priceHighToLowText,
                                        SortingType.Name => nameText,
                                        _ => throw new ArgumentOutOfRangeException()
                                    }
                                    : string.Empty;
                            })
                        }
                    })
                .ConfigureAwait(true);

            // Because of the ?. operator, value is a nullable SortingType. A cancelled popup (null
            // result) gives null and leaves the sort unchanged. A non-null but empty selection
            // gives SortingType.None and resets the sort.
            var value = result?
                .OfType<SortingType>()
                .FirstOrDefault();

            if (value != null)
            {
                _selectedSortObs.OnNext(value.Value);
            }
        }

        /// <summary>
        /// The popup is given copies of the current groups and selections. A non-null result
        /// replaces the selection through EditDiff, which rebuilds the item predicate. A null
        /// result keeps the old selection.
        /// </summary>
        async Task ExecuteOpenFilterCommand()
        {
            var result = await _popUpService.ShowResultPopUpAsync<IEnumerable<FilterDto>>("PopUp_FiltersSelector",
                new NavigationParameters
                {
                    {"AllFilterGroups", _filtersGroups.ToList()},
                    {"SelectedFilters", _selectedFiltersCache.Items.ToList()},
                })
                .ConfigureAwait(true);

            if (result != null)
            {
                _selectedFiltersCache.EditDiff(result, FilterDto.EqualityComparer);
            }
        }

        /// <summary>
        /// Navigates with the raw ItemDef, not the display model. A null model, or a code that is
        /// no longer in the cache, does nothing.
        /// </summary>
        async Task ExecuteGoToItemDetailsFromItemDisplayModel(ItemDisplayModel itemDisplayModel)
        {
            if (itemDisplayModel == null)
                return;

            var itemDef = _resultsCache.Lookup(itemDisplayModel.Code);

            if (!itemDef.HasValue)
                return;

            await NavigationService
                .NavigateAsync("Page_ItemDetails",
                    new NavigationParameters { { "Item", itemDef.Value } })
                .ConfigureAwait(true);
        }

        /// <summary>
        /// The cached item is updated only when the manager reports success. It is looked up again
        /// after the await because the results may have changed while the call was running.
        /// </summary>
        async Task ExecuteToggleFavoriteStatusFromItemDisplayModelCommand(ItemDisplayModel itemDisplayModel)
        {
            if (itemDisplayModel == null)
                return;

            var currentStatus = itemDisplayModel.IsFavorite;

            var itemCode = itemDisplayModel.Code;

            var operationSucceeded = await Task.Run(() => _favoriteItemsManager.ToggleFavorite(itemCode, currentStatus))
               .ConfigureAwait(true);

            if (operationSucceeded)
            {
                var cachedItemDef = _resultsCache.Lookup(itemCode);
                if (!cachedItemDef.HasValue)
                    return;

                // The flag is flipped on a Clone() of the cached item, and AddOrUpdate stores it,
                // which sends an update through the pipeline to rebuild that item's display model
                // with the new IsFavorite.
                var toggledItemDef = cachedItemDef.Value.Clone();
                toggledItemDef.IsFavorite = !toggledItemDef.IsFavorite;
                _resultsCache.AddOrUpdate(toggledItemDef);
            }
        }

        /// <summary>
        /// Looks up the raw item by code. A null model or an unknown code does nothing.
        /// </summary>
        async Task ExecuteAddToCartFromItemDisplayModelCommand(ItemDisplayModel itemDisplayModel)
        {
            if (itemDisplayModel == null)
                return;

            var itemCode = itemDisplayModel.Code;

            var itemDef = _resultsCache.Lookup(itemCode);
            if (!itemDef.HasValue)
                return;

            // Passes the cart-conditions stream reduced to this item's code, so ProcessAddToCart
            // receives the conditions that apply to the item being added.
            await global::StoreApp.Forms.Helpers.CartHelpers.ProcessAddToCart(itemDef.Value, _cartManager, _popUpService, _cartConditionsObs.Select(conds => conds.CollapseCartConditionsForItem(itemCode)))
            .ConfigureAwait(true);
        }

        /// <summary>
        /// Null parameters throw. A Title parameter sets the page title. The first matching
        /// parameter set then chooses exactly one way to load.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            base.Initialize(parameters);

            if (parameters.TryGetValue("Title", out string title))
            {
                Title = title;
            }

            // The order of the checks matters. The section-plus-single-category set is tried first
            // and SectionId alone later. Checking SectionId first would hide the category and
            // multi-category sets.
            if ((parameters.TryGetValue("SectionId", out long sectionId)) &&
                (parameters.TryGetValue("CategoryType", out CategoryType categoryType)) &&
                (parameters.TryGetValue("CategoryCode", out string categoryCode)))
            {
                // ReactiveCommand.Execute starts the command only when its result is subscribed
                // to, so each branch subscribes. Errors go to ExceptionHandler.
                UpdateCategoryItemsCommand
                    .Execute((sectionId, categoryType, categoryCode))
                    .Subscribe(_ => { }, ExceptionHandler.Handle);
            }
            else if ((parameters.TryGetValue("CategoryType", out CategoryType categoryType2)) &&
                     (parameters.TryGetValue("CategoryCode", out string categoryCode2)))
            {
                // Chosen when a category type and code are present but no SectionId is.
                UpdateCategoryItemsFromCategoryCodeCommand
                    .Execute((categoryType2, categoryCode2))
                    .Subscribe(_ => { }, ExceptionHandler.Handle);
            }
            else if ((parameters.TryGetValue("SectionId", out long sectionId1)) &&
                     (parameters.TryGetValue("CategoryTypes", out CategoryType[] categoryTypes)) &&
                     (parameters.TryGetValue("CategoryCodes", out string[] categoryCodes)))
            {
                // Chosen when SectionId comes with the plural CategoryTypes and CategoryCodes
                // parameters.
                UpdateCategoryItemsFromMultipleTypesAndCodesCommand
                    .Execute((sectionId1, categoryTypes, categoryCodes))
                    .Subscribe(_ => { }, ExceptionHandler.Handle);
            }
            else if (parameters.TryGetValue("SectionId", out long sectionId2))
            {
                // Loads the whole section when only SectionId is present.
                UpdateSectionItemsCommand
                    .Execute(sectionId2)
                    .Subscribe(_ => { }, ExceptionHandler.Handle);
            }
            else if (parameters.TryGetValue("SearchQuery", out string searchQuery))
            {
                // Runs a search when none of the section or category parameter sets match.
                UpdateSectionItemsFromSearchQueryCommand
                    .Execute(searchQuery)
                    .Subscribe(_ => { }, ExceptionHandler.Handle);
            }
            else if (parameters.TryGetValue("ItemsData", out ItemsAndFiltersDataDto itemsData))
            {
                // Applies already-fetched data directly, without running a command, so no load
                // command runs and no finish signal is raised on this path.
                UpdateAppropriateCaches(itemsData);
            }
        }

        /// <summary>
        /// Reflects whether the mirrored cart has at least one item. It reads false until first
        /// accessed, because its subscription is deferred.
        /// </summary>
        public bool CartHasItems => _cartHasItemsOaph.Value;

        /// <summary>
        /// Holds the sum of TotalPriceForSelectedUnit over the mirrored cart, updated on the main
        /// thread.
        /// </summary>
        public double CartTotalPrice => _cartTotalPriceOaph.Value;

        public bool IsCartViewTop => _isCartViewTopOaph.Value;

        public bool IsCartViewBottom => _isCartViewBottomOaph.Value;

        /// <summary>
        /// Set once in the constructor from the current region's currency symbol, and read by the
        /// price formatting that runs on the task pool.
        /// </summary>
        [Reactive] public string? Currency { get; set; }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Fetches the cart again on every arrival, so totals stay current after returning from the
        /// details page or the cart.
        /// </summary>
        public void OnNavigatedTo(INavigationParameters parameters)
        {
            UpdateCartItemsCommand
                .Execute()
                .Subscribe(_ => { }, ExceptionHandler.Handle);
        }

        /// <summary>
        /// None is the default sort and is left out of the sort popup. The other three values map
        /// to the price-ascending, price-descending and name comparers.
        /// </summary>
        public enum SortingType
        {
            None,
            PriceLowToHigh,
            PriceHighToLow,
            Name
        }
    }
}
