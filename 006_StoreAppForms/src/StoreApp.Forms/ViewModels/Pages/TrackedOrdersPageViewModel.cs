/*
 * Loads the tracked orders for the current session's account into a cache keyed by order id and
 * shows them to the page as a sorted, paged list on the main thread. LoadTrackedOrdersCommand
 * fetches the orders and diffs them into the cache. The cache pipeline turns each order into a
 * TrackedOrderModel, sorts by order date and then by status, both descending, and cuts a window
 * driven by _pageRequests. LoadMoreCommand widens that window. The loading and empty flags come
 * from the command's busy state and the bound list's count. Orders are fetched on Initialize, and
 * fetched again after navigating back from a cancelled order that is in the cache.
 */
using System.Reactive.Linq;
using DynamicData;
using ReactiveUI;
using Xamarin.CommunityToolkit.UI.Views;

namespace StoreApp.Forms.ViewModels.Pages;

public sealed class TrackedOrdersPageViewModel : ReactivePageViewModel, INavigatedAware
{
    /// <summary>
    /// Number of items each LoadMore adds to the visible window.
    /// </summary>
    private const int PageSize = 10;

    private readonly ISessionManager _sessionManager;
    private readonly IOnlineOrderService _onlineOrderService;

    /// <summary>
    /// Orders are keyed by OrderId, so a fetched order whose id is already cached replaces that
    /// entry instead of being added twice.
    /// </summary>
    private static readonly Func<TrackedOrder, long> _trackedOrderKeySelector = to => to.OrderId;

    /// <summary>
    /// EditDiff uses this to decide whether an order with an existing key has changed, relying on
    /// TrackedOrder's == operator.
    /// </summary>
    private static readonly Func<TrackedOrder, TrackedOrder, bool> _trackedOrderEqualityComparer =
        (f, s) => f == s;

    private readonly SourceCache<TrackedOrder, long> _trackedOrdersCache = new(_trackedOrderKeySelector);

    private readonly ReadOnlyObservableCollection<TrackedOrderModel> _trackedOrders;

    public ReadOnlyObservableCollection<TrackedOrderModel> TrackedOrders => _trackedOrders;

    /// <summary>
    /// Starts as page 1 with 10 items.
    /// </summary>
    private readonly BehaviorSubject<IPageRequest> _pageRequests =
        new(new PageRequest(1, PageSize));

    /// <summary>
    /// Counts the pages currently shown; the shown code never resets it.
    /// </summary>
    private int _currentPageNum = 1;

    /// <summary>
    /// Fires after each fetch; the empty-state check uses only its first signal.
    /// </summary>
    private readonly Subject<Unit> _finishedExecutingObs = new();

    private readonly ObservableAsPropertyHelper<LayoutState> _trackedOrdersStateOaph;

    public LayoutState TrackedOrdersState => _trackedOrdersStateOaph.Value;

    private readonly ObservableAsPropertyHelper<bool> _isEmptyStatusActiveOaph;

    public bool IsEmptyStatusActive => _isEmptyStatusActiveOaph.Value;

    [Reactive]
    public string Currency { get; set; }

    [Reactive]
    public bool HasOrderTracking { get; set; }

    public ReactiveCommand<Unit, IEnumerable<TrackedOrder>> LoadTrackedOrdersCommand { get; }

    private async Task<IEnumerable<TrackedOrder>> ExecuteLoadTrackedOrdersCommand()
    {
        // With ConfigureAwait(false), the rest of the method may run off the UI thread; the cache
        // pipeline moves back to the main thread before binding.
        var session = await _sessionManager.GetCurrentSession().ConfigureAwait(false);

        var sessionUid = session.GetUidAsLong();

        var trackedOrders = await _onlineOrderService
            .GetTrackedOrdersForAccount(sessionUid).ConfigureAwait(false);

        //Notify that trackedOrders have been fetched
        if (!_finishedExecutingObs.IsDisposed)
            _finishedExecutingObs.OnNext(Unit.Default);

        // The finished signal fires before this result reaches the subscriber that edits the
        // cache, so the cache is not yet updated at that moment; the empty check delays that
        // signal by one second.
        return trackedOrders;
    }


    public ReactiveCommand<Unit, Unit> LoadMoreCommand { get; }

    private Task ExecuteLoadMoreCommand()
    {
        ++_currentPageNum;
        // The request always asks for page 1 with a growing size, so the list grows rather than
        // flipping pages: after one call, _currentPageNum is 2 and the first 20 sorted items show.
        _pageRequests.OnNext(new PageRequest(1, _currentPageNum * PageSize));
        return Task.CompletedTask;
    }


    public ReactiveCommand<TrackedOrderModel, Unit> GoToTrackedOrderDetailsCommand { get; }

    private async Task ExecuteGoToTrackedOrderDetailsCommand(
        TrackedOrderModel? selectedTrackedOrderModel)
    {
        // A null selection does nothing.
        if (selectedTrackedOrderModel is null)
            return;

        var parameters = new NavigationParameters
        {
            { "TrackedOrder", selectedTrackedOrderModel }
        };

        await NavigationService.NavigateAsync("Page_TrackedOrderDetails", parameters)
            .ConfigureAwait(true);
    }

    public TrackedOrdersPageViewModel(
        IExceptionHandler exceptionHandler,
        ICultureManager cultureManager,
        INavigationService navigationService,
        ISessionManager sessionManager,
        IOnlineOrderService onlineOrderService,
        ILicenseOptionsManager licenseOptionsManager
    ) : base(exceptionHandler, cultureManager, navigationService)
    {
        if (navigationService is null) throw new ArgumentNullException(nameof(navigationService));
        if (licenseOptionsManager is null) throw new ArgumentNullException(nameof(licenseOptionsManager));

        _sessionManager = sessionManager ?? throw new ArgumentNullException(nameof(sessionManager));
        _onlineOrderService = onlineOrderService ?? throw new ArgumentNullException(nameof(onlineOrderService));

        // Both values are read once, at construction.
        HasOrderTracking = licenseOptionsManager.HasOrderTracking;
        Currency = CultureManager.RegionInfo.CurrencySymbol;

        // Transform, sort and paging run on the task pool and binding runs on the main thread;
        // DisposeMany disposes models as they leave the pipeline.
        _trackedOrdersCache.Connect()
            .ObserveOn(RxApp.TaskpoolScheduler)
            .Transform(to => new TrackedOrderModel(to))
            .Sort(SortExpressionComparer<TrackedOrderModel>.Descending(trackedOrder => trackedOrder.OrderDate)
                .ThenByDescending(trackedOrder => trackedOrder.OrderStatus))
            .Page(_pageRequests)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Bind(out _trackedOrders)
            .DisposeMany()
            .Subscribe(
                _ =>
                {
                },
                ExceptionHandler.Handle
            )
            .DisposeWith(Disposal);


        // Emits the bound, already paged collection; StartWithEmpty gives CombineLatest a first
        // value before any change arrives.
        var trackedOrdersObs = _trackedOrders.ToObservableChangeSet().ToCollection().StartWithEmpty();

        LoadTrackedOrdersCommand = ReactiveCommand.CreateFromTask(ExecuteLoadTrackedOrdersCommand)
            .DisposeWith(Disposal);

        LoadTrackedOrdersCommand.ThrownExceptions
            .Subscribe(Exceptions)
            .DisposeWith(Disposal);

        LoadTrackedOrdersCommand.Subscribe(
                trackedOrders =>
                {
                    // A null result is treated as empty, which removes every cached order.
                    _trackedOrdersCache.EditDiff(trackedOrders ?? Array.Empty<TrackedOrder>(),
                        _trackedOrderEqualityComparer);
                },
                ExceptionHandler.Handle
            )
            .DisposeWith(Disposal);

        var trackedOrdersStateObs = LoadTrackedOrdersCommand.IsExecuting.Select(isBusy =>
            isBusy ? LayoutState.Loading : LayoutState.Success
        );

        // Starts as Loading until IsExecuting produces its first value.
        _trackedOrdersStateOaph = trackedOrdersStateObs.ToProperty(
                this,
                x => x.TrackedOrdersState,
                LayoutState.Loading,
                scheduler: RxApp.MainThreadScheduler
            )
            .DisposeWith(Disposal);


        _trackedOrdersStateOaph.ThrownExceptions
            .Subscribe(
                Exceptions
            )
            .DisposeWith(Disposal);

        // True only when the state is Success and the bound list is empty: if the first fetch
        // returns nothing, Item2 is false and Item3 is 0, so the result is true. Take(1) means
        // only the first fetch starts this, but CombineLatest keeps reacting to later state and
        // count changes.
        var isEmptyStateObs = _finishedExecutingObs.Delay(TimeSpan.FromSeconds(1))
            .Take(1)
            .CombineLatest(trackedOrdersStateObs.Select(x => x != LayoutState.Success),
                trackedOrdersObs.Select(x => x.Count))
            .Select(changed => !changed.Item2 && changed.Item3 <= 0);

        _isEmptyStatusActiveOaph = isEmptyStateObs.ToProperty(
                this,
                x => x.IsEmptyStatusActive,
                false,
                scheduler: RxApp.MainThreadScheduler
            )
            .DisposeWith(Disposal);


        _isEmptyStatusActiveOaph.ThrownExceptions
            .Subscribe(
                Exceptions
            )
            .DisposeWith(Disposal);

        LoadMoreCommand = ReactiveCommand.CreateFromTask(ExecuteLoadMoreCommand)
            .DisposeWith(Disposal);

        LoadMoreCommand.ThrownExceptions
            .Subscribe(Exceptions)
            .DisposeWith(Disposal);

        // Navigation is enabled only while NoCommandsIsExecuting allows it.
        GoToTrackedOrderDetailsCommand = ReactiveCommand.CreateFromTask<TrackedOrderModel>(
            ExecuteGoToTrackedOrderDetailsCommand, NoCommandsIsExecuting)
            .DisposeWith(Disposal);

        GoToTrackedOrderDetailsCommand.ThrownExceptions
            .Subscribe(Exceptions)
            .DisposeWith(Disposal);

        RegisterNonParallelCommands(LoadTrackedOrdersCommand, LoadMoreCommand, GoToTrackedOrderDetailsCommand);

        // The cache and both subjects are disposed with the view model; the IsDisposed check in
        // the fetch guards against signalling after that.
        Disposal.Add(_trackedOrdersCache);
        Disposal.Add(_pageRequests);
        Disposal.Add(_finishedExecutingObs);
    }

    public override void Initialize(INavigationParameters parameters)
    {
        base.Initialize(parameters);


        // The first fetch runs here; errors go to ExceptionHandler.
        LoadTrackedOrdersCommand.Execute()
            .Subscribe(
                _ =>
                {
                },
                ExceptionHandler.Handle);
    }

    private void HandleCancelledOrder(INavigationParameters parameters)
    {
        if (parameters.GetNavigationMode() != NavigationMode.Back) return;
        if (!parameters.TryGetValue<bool>("IsOrderCancelled", out var isCancelled)) return;
        if (!isCancelled) return;
        if (!parameters.TryGetValue<long>("OrderId", out var cancelledOrderId)) return;

        // A reload runs only on back navigation with IsOrderCancelled true, an OrderId present,
        // and that order still in the cache.
        if (_trackedOrdersCache.Items.FirstOrDefault(o => o.OrderId == cancelledOrderId) is null) return;

        LoadTrackedOrdersCommand.Execute().Subscribe(
            _ =>
            {
            },
            ExceptionHandler.Handle
        );
    }

    public void OnNavigatedFrom(INavigationParameters parameters)
    {
    }

    public void OnNavigatedTo(INavigationParameters parameters)
    {
        // Null parameters throw instead of being ignored.
        if (parameters is null) throw new ArgumentNullException(nameof(parameters));

        HandleCancelledOrder(parameters);
    }
}
