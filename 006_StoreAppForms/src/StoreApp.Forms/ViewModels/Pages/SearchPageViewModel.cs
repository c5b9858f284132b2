/*
 * Keeps a list of recent search queries in persistent storage and mirrors it into a bindable
 * read-only collection. Stored queries are loaded into a SourceCache keyed by the query text,
 * which is bound on the main thread to RecentItems, and HasRecentItems follows whether that
 * collection has any entries. Loads run on Initialize, after each search, and each time
 * IsActiveChanged is raised, which happens when IsActive changes. A search saves its query,
 * reloads the list and navigates to a results page, while clearing deletes the stored key and
 * empties the cache.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.Utilities.Abstractions.Interfaces;
using ReactiveUI.Fody.Helpers;
using Prism;
using Prism.Navigation;
using ReactiveUI;
using AsyncReactiveCommand = ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Threading.Tasks.Task>;
using ReactiveCommandUnit = ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit>;
using Xamarin.Forms.Internals;
using Prism.Ioc;

namespace StoreApp.Forms.ViewModels.Pages;
public sealed class SearchPageViewModel : ReactivePageViewModel, IActiveAware
{
    /// <summary>
    /// Storage key under which the recent queries are read, written and deleted as one string
    /// array.
    /// </summary>
    private const string RecentSearches = "RecentSearches";

    private readonly IStorageManager _storageManager;
    private readonly SourceCache<string, string> _recentItemsCache;
    private readonly ReadOnlyObservableCollection<string> _recentItems;
    private readonly ObservableAsPropertyHelper<bool> _hasRecentItemsOaph;

    public ReadOnlyObservableCollection<string> RecentItems => _recentItems;
    public bool HasRecentItems => _hasRecentItemsOaph.Value;

    [Reactive]
    public string?     StoreName { get; set; }

    public ReactiveCommand<Unit, IEnumerable<string>> LoadRecentItemsCommand { get; }
    public ReactiveCommand<Unit, Unit>                ClearRecentItemsCommand { get; set; }

    public ReactiveCommand<string, Unit> PerformSearchCommand { get; set; }

    [Reactive]
    public bool IsActive { get; set; }

    public event EventHandler? IsActiveChanged;

    public SearchPageViewModel(IExceptionHandler                                                 exceptionHandler,
                               ICultureManager                                                   cultureManager,
                               INavigationService                                                navigationService,
                               IApplicationManager applicationManager,
                               IStorageManager                                                   storageManager)
        : base(exceptionHandler, cultureManager, navigationService)
    {
        // The key selector returns the query itself, so equal strings share one cache entry and
        // duplicates cannot appear in RecentItems.
        _recentItemsCache = new (static searchQuery => searchQuery);

        if (applicationManager is null)
            throw new ArgumentNullException(nameof(applicationManager));
        _storageManager = storageManager ?? throw new ArgumentNullException(nameof(storageManager));
        // WhenAnyValue emits the current IsActive value on subscription and then each later
        // change.
        var isActiveChanged = this.WhenAnyValue(vm => vm.IsActive);
        var activationChangedEvent
            = Observable.FromEventPattern(h => IsActiveChanged += h,
                                          h => IsActiveChanged -= h);
        StoreName = applicationManager.Name;

        // This subscription is made before the event is wired to the load command further down.
        // The initial value emitted here therefore raises IsActiveChanged with no reload attached,
        // and only later changes trigger a load.
        isActiveChanged.Subscribe(_ => IsActiveChanged?.Invoke(this, EventArgs.Empty), ExceptionHandler.Handle)
                          .DisposeWith(Disposal);

        // Bind fills _recentItems, which the HasRecentItems pipeline below reads. The cache
        // pipeline must therefore be built first.
        _recentItemsCache.Connect()
                         .ObserveOn(RxApp.MainThreadScheduler)
                         .Bind(out _recentItems)
                         .DisposeMany()
                         .Subscribe(x => { }, ExceptionHandler.Handle)
                         .DisposeWith(Disposal);

        #region Binding properties

        var canChangeNameObservable
            = _recentItems.ToObservableChangeSet()
                          .ToCollection()
                          .Select(x => x.Count > 0);
        // Starts as false until the bound collection reports its first change set.
        _hasRecentItemsOaph = canChangeNameObservable.ToProperty(this,
                                                                  nameof(HasRecentItems),
                                                                  false,
                                                                  RxApp.MainThreadScheduler)
                                                       .DisposeWith(Disposal);
        _hasRecentItemsOaph.ThrownExceptions
                            .Subscribe(Exceptions)
                            .DisposeWith(Disposal);
        #endregion

        #region Commands

        LoadRecentItemsCommand = ReactiveCommand.CreateFromTask<IEnumerable<string>>(ExecuteLoadRecentItemsCommand)
                                                .DisposeWith(Disposal);

        LoadRecentItemsCommand.ThrownExceptions
                               .Subscribe(Exceptions)
                               .DisposeWith(Disposal);

        // EditDiff compares the loaded array against the cache using ordinal equality. With cache
        // {a, b} and stored [b, c], a is removed, c is added and b is left in place. A null load
        // result becomes an empty array, which removes every entry.
        LoadRecentItemsCommand.Subscribe(recentItems => { _recentItemsCache.EditDiff(recentItems ?? Array.Empty<string>(), static (first, second) => string.Equals(first, second, StringComparison.Ordinal)); },
                                          ExceptionHandler.Handle)
                               .DisposeWith(Disposal);

        // Each raise of IsActiveChanged starts a load. The inner subscription only routes errors,
        // and the results reach the cache through the subscription above.
        activationChangedEvent.Subscribe(a => LoadRecentItemsCommand.Execute()
                                                                    .Subscribe(static _ => { }, ExceptionHandler.Handle)
                                          , ExceptionHandler.Handle)
                               .DisposeWith(Disposal);

        ClearRecentItemsCommand = ReactiveCommand.CreateFromTask(ExecuteClearRecentItemsCommand,
                                                                 NoCommandsIsExecuting)
                                                 .DisposeWith(Disposal);

        ClearRecentItemsCommand.ThrownExceptions
                               .Subscribe(Exceptions)
                               .DisposeWith(Disposal);

        PerformSearchCommand = ReactiveCommand.CreateFromTask<string?>(ExecutePerformSearchCommand,
                                                                        NoCommandsIsExecuting)
                                              .DisposeWith(Disposal);

        PerformSearchCommand.ThrownExceptions
                             .Subscribe(Exceptions)
                             .DisposeWith(Disposal);

        // Registered together so that NoCommandsIsExecuting can block Clear and PerformSearch
        // while any of these commands is running.
        RegisterNonParallelCommands(LoadRecentItemsCommand,
                                     ClearRecentItemsCommand,
                                     PerformSearchCommand);
        #endregion

        // The cache is disposed together with the view model's other subscriptions.
        Disposal.Add(_recentItemsCache);
    }

    /// <summary>
    /// Storage may return null here when nothing has been saved yet. The subscriber above turns
    /// that into an empty list.
    /// </summary>
    private async Task<IEnumerable<string>> ExecuteLoadRecentItemsCommand() { return await _storageManager.GetItemAsync<string[]>(RecentSearches, true, false).ConfigureAwait(continueOnCapturedContext: false); }

    private async Task ExecuteClearRecentItemsCommand()
    {
        // The stored key is deleted before the cache is cleared. If the delete throws, the visible
        // list is kept and the error goes to ThrownExceptions.
        await _storageManager.DeleteItemAsync(RecentSearches, true, false).ConfigureAwait(false);
        _recentItemsCache.Clear();
    }

    private async Task ExecutePerformSearchCommand(string? searchQuery)
    {
        // Null, empty or whitespace-only queries end the command without saving anything or
        // navigating.
        if (string.IsNullOrWhiteSpace(searchQuery))
            return;
        await AddToRecent(searchQuery).ConfigureAwait(true);
        // The reload is started but not awaited, so navigation can begin before the list is
        // refreshed.
        LoadRecentItemsCommand.Execute()
                              .Subscribe(static _ => { },
                                          ExceptionHandler.Handle);
                            // The query is passed both as the page title and as the search
                            // parameter, with no selected item.
                            await NavigationService.NavigateAsync("Page_Result2",
                                                              new NavigationParameters
                                                              {
                                                                  { "Title", searchQuery },
                                                                  { "SearchQuery", searchQuery },
                                                                  { "SelectedItem", null }
                                                              }).ConfigureAwait(true);
    }

    private async Task AddToRecent(string query)
    {
        // A missing stored array becomes an empty list, so the first search writes a one-element
        // array.
        var items = (await _storageManager.GetItemAsync<string[]>(RecentSearches, true, false).ConfigureAwait(false))?.ToList()
                 ?? new List<string>();

        // An existing query is neither moved nor rewritten, and a new one is appended at the end.
        // For example, [a, b] plus "a" causes no write, while [a, b] plus "c" stores [a, b, c].
        if (!items.Contains(query))
        {
            items.Add(query);
            await _storageManager.SetItemAsync(RecentSearches,
                                               items.ToArray(),
                                               true,
                                               false).ConfigureAwait(false);
        }
    }

    public override void Initialize(INavigationParameters parameters)
    {
        base.Initialize(parameters);
        // The reference returned here pairs the nested Start and Stop calls below.
        Performance.Start(out string reference);
        Performance.Start(reference, "Initializing SearchPageViewModel");
        // The load is fire-and-forget, so the timed span covers only starting the command, not
        // waiting for storage.
        LoadRecentItemsCommand.Execute()
                               .Subscribe(static _ => { },
                                           ExceptionHandler.Handle);
        Performance.Stop(reference, "Initializing SearchPageViewModel");
        Performance.Stop(reference);
    }
}
