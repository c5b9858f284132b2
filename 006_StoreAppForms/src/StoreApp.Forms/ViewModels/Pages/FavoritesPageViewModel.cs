/*
 * Presents the user's favorite items: it fetches them from the favorite-items manager, keeps them
 * in a keyed cache and exposes only those still flagged favorite. It also offers commands to open,
 * unfavorite or leave. Loading runs on page initialization and again on every status-changed event
 * from the manager, and each result is diffed into the cache so the bound collection updates
 * incrementally. The layout state follows the load command's executing flag. The empty-state flag
 * is held back until half a second after the first fetch completes. Every subscription, the cache
 * and the signal subject are released through Disposal.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using PrinoTec.Shared.Events;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.Utilities.Abstractions.Interfaces;
using DynamicData;
using DynamicData.Binding;
using JetBrains.Annotations;
using Prism.Navigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Xamarin.CommunityToolkit.UI.Views;

namespace StoreApp.Forms.ViewModels.Pages {
    public sealed class FavoritesPageViewModel : ReactivePageViewModel {
        private readonly IFavoriteItemsManager _favoriteItemsManager;

        /// <summary>
        /// Items are keyed by ItemDef.KeyGetter, so EditDiff below adds, updates and removes
        /// entries by key rather than by reference.
        /// </summary>
        private readonly SourceCache<ItemDef, string> _favoritesCache;
        private readonly ReadOnlyObservableCollection<ItemDef> _favorites;
        public ReadOnlyObservableCollection<ItemDef> Favorites => _favorites;

        private readonly ObservableAsPropertyHelper<LayoutState> _favoritesStateOaph;
        public LayoutState FavoritesState => _favoritesStateOaph.Value;

        private readonly ObservableAsPropertyHelper<bool> _isEmptyStatusActiveOaph;
        public bool IsEmptyStatusActive => _isEmptyStatusActiveOaph.Value;

        /// <summary>
        /// Fires once per completed fetch and is read only by the empty-state pipeline.
        /// </summary>
        private readonly Subject<Unit> _finishedExecutingObs;

        [Reactive]
        public string Currency { get; set; }

        public ReactiveCommand<Unit, System.Collections.Generic.IEnumerable<ItemDef>> LoadFavoriteItemsCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        public ReactiveCommand<ItemDef, Unit> OpenFavoriteItemDetailsCommand { get; }
        public ReactiveCommand<ItemDef, Unit> DeleteFavoriteItemDetailsCommand { get; }

        public FavoritesPageViewModel([NotNull] IExceptionHandler exceptionHandler, [NotNull] ICultureManager cultureManager, [NotNull] INavigationService navigationService, [NotNull] IFavoriteItemsManager favoriteItemsManager)
        : base(exceptionHandler, cultureManager, navigationService) {
            this._favoritesCache = new SourceCache<ItemDef, string>(ItemDef.KeyGetter);
            this._finishedExecutingObs = new Subject<Unit>();

            this._favoriteItemsManager = favoriteItemsManager;
            var favoriteItemStatusChanged = Observable
                .FromEventPattern<EventHandler<FavoriteItemStatusChangedEvent>, FavoriteItemStatusChangedEvent>(
                    h => _favoriteItemsManager.FavoriteItemStatusChanged += h,
                    h => _favoriteItemsManager.FavoriteItemStatusChanged -= h);
            var isFavoriteItemsSourceCache = _favoritesCache.Connect();

            this.Currency = this.CultureManager.RegionInfo.CurrencySymbol;

            // AutoRefresh re-runs the filter when an item's IsFavorite changes, so an item
            // unflagged elsewhere leaves Favorites without a reload. Changes are moved to the main
            // thread before Bind because the bound collection drives the UI. A change set larger
            // than 25 is applied as one reset instead of individual notifications.
            isFavoriteItemsSourceCache
                .AutoRefresh(fi => fi.IsFavorite)
                .Filter(fi => fi.IsFavorite)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out this._favorites, resetThreshold: 25)
                .DisposeMany()
                .Subscribe(_ => { }, this.ExceptionHandler.Handle)
                .DisposeWith(this.Disposal);

            // Count snapshots of the bound list. StartWithEmpty emits an empty collection at once,
            // so the CombineLatest below already has a count of zero before any load.
            IObservable<System.Collections.Generic.IReadOnlyCollection<ItemDef>> isFavoriteItemsSourceCacheObs = this._favorites
                .ToObservableChangeSet()
                .ToCollection()
                .StartWithEmpty();

            this.LoadFavoriteItemsCommand = ReactiveCommand
                .CreateFromTask(this.ExecuteLoadFavoriteItemsCommand, this.NoCommandsIsExecuting)
                .DisposeWith(this.Disposal);
            this.LoadFavoriteItemsCommand.ThrownExceptions.Subscribe(this.Exceptions).DisposeWith(this.Disposal);
            // A null result is treated as an empty array, which makes EditDiff remove every cached
            // item. ItemDef.EqualityComparer decides which same-key items count as changed.
            this.LoadFavoriteItemsCommand
                .Subscribe(newFavoriteItemsArr => this._favoritesCache.EditDiff(newFavoriteItemsArr ?? Array.Empty<ItemDef>(), ItemDef.EqualityComparer), this.ExceptionHandler.Handle)
                .DisposeWith(this.Disposal);
            // Any status change triggers a full reload, and its errors go to the exception
            // handler.
            favoriteItemStatusChanged
                .Subscribe(a => { this.LoadFavoriteItemsCommand.Execute().Subscribe(_ => { }, this.ExceptionHandler.Handle); }, this.ExceptionHandler.Handle)
                .DisposeWith(this.Disposal);

            // Loading while a fetch runs, Success otherwise. The property starts as Loading until
            // the first emission.
            IObservable<LayoutState> favoritesStateObs = this.LoadFavoriteItemsCommand.IsExecuting
                .Select(log => log ? LayoutState.Loading : LayoutState.Success);
            this._favoritesStateOaph = favoritesStateObs
                .ToProperty(this, nameof(this.FavoritesState), LayoutState.Loading, deferSubscription: false, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(this.Disposal);
            this._favoritesStateOaph.ThrownExceptions.Subscribe(this.Exceptions).DisposeWith(this.Disposal);

            // Take(1) passes only the first fetch signal, 0.5 s late. CombineLatest stays silent
            // until then, so the flag keeps its default false. Afterwards it recomputes on every
            // executing or count change. Example: a first fetch returns nothing, so after 0.5 s
            // isLoading is false and the count is 0, giving true. A later reload with 3 items
            // gives false. The signal is raised before the fetched items reach the cache.
            IObservable<bool> isEmptyStatusActiveObs = this._finishedExecutingObs
                .Delay(TimeSpan.FromSeconds(0.5))
                .Take(1)
                .CombineLatest(
                    this.LoadFavoriteItemsCommand.IsExecuting,
                    isFavoriteItemsSourceCacheObs.Select(x => x.Count),
                    (_, isLoading, itemCount) => !isLoading && itemCount <= 0);
            this._isEmptyStatusActiveOaph = isEmptyStatusActiveObs
                .ToProperty(this, nameof(this.IsEmptyStatusActive), deferSubscription: false, scheduler: RxApp.MainThreadScheduler)
                .DisposeWith(this.Disposal);
            this._isEmptyStatusActiveOaph.ThrownExceptions.Subscribe(this.Exceptions).DisposeWith(this.Disposal);

            this.OpenFavoriteItemDetailsCommand = ReactiveCommand.CreateFromTask<ItemDef>(this.ExecuteOpenFavoriteItemDetailsCommand, this.NoCommandsIsExecuting)
                .DisposeWith(this.Disposal);
            this.OpenFavoriteItemDetailsCommand.ThrownExceptions.Subscribe(this.Exceptions).DisposeWith(this.Disposal);
            this.DeleteFavoriteItemDetailsCommand = ReactiveCommand.CreateFromTask<ItemDef>(this.ExecuteDeleteFavoriteItemDetailsCommand, this.NoCommandsIsExecuting)
                .DisposeWith(this.Disposal);
            this.DeleteFavoriteItemDetailsCommand.ThrownExceptions.Subscribe(this.Exceptions).DisposeWith(this.Disposal);

            this.CancelCommand = ReactiveCommand
                .CreateFromTask(this.ExecuteCancelCommand, this.NoCommandsIsExecuting)
                .DisposeWith(this.Disposal);
            this.CancelCommand.ThrownExceptions.Subscribe(this.Exceptions).DisposeWith(this.Disposal);

            // All four commands share NoCommandsIsExecuting as their can-execute condition and are
            // registered together with the base class as non-parallel.
            this.RegisterNonParallelCommands(new IReactiveCommand[] {
                this.LoadFavoriteItemsCommand,
                this.OpenFavoriteItemDetailsCommand,
                this.DeleteFavoriteItemDetailsCommand,
                this.CancelCommand
            });

            this.Disposal.Add(this._favoritesCache);
            this.Disposal.Add(this._finishedExecutingObs);
        }

        /// <summary>
        /// A null selection does nothing; otherwise the item is passed to the details page under
        /// the "Item" key.
        /// </summary>
        private async Task ExecuteOpenFavoriteItemDetailsCommand(ItemDef selectedFavoriteItem) {
            if (selectedFavoriteItem == null) { return; }

            await this.NavigationService.NavigateAsync("Page_ItemDetails", new NavigationParameters {
                {"Item", selectedFavoriteItem}
            }).ConfigureAwait(true);
        }
        
        /// <summary>
        /// Only items currently marked favorite are toggled, so the toggle always unfavorites. The
        /// list is not edited here: it changes through the IsFavorite filter or a reload on the
        /// manager's event.
        /// </summary>
        private async Task ExecuteDeleteFavoriteItemDetailsCommand(ItemDef favoriteItemToBeDeleted)
        {
            if (favoriteItemToBeDeleted == null || !favoriteItemToBeDeleted.IsFavorite) { return; }
            await this._favoriteItemsManager.ToggleFavorite(favoriteItemToBeDeleted).ConfigureAwait(true);
        }

        /// <summary>
        /// ConfigureAwait(false) lets the signal and the return run off the UI thread. The cache
        /// pipeline's ObserveOn moves results back before binding.
        /// </summary>
        private async Task<System.Collections.Generic.IEnumerable<ItemDef>> ExecuteLoadFavoriteItemsCommand() {
            var items = await this._favoriteItemsManager.GetAll().ConfigureAwait(false);
            this._finishedExecutingObs.OnNext(Unit.Default);
            return items;
        }

        private Task ExecuteCancelCommand()
        {
            // Returns to the root of the navigation stack instead of popping one page.
            return this.NavigationService.GoBackToRootAsync();
        }

        public override void Initialize(INavigationParameters parameters) {
            base.Initialize(parameters);
            // Starts the first fetch when the page is initialized, and failures go to the
            // exception handler.
            this.LoadFavoriteItemsCommand.Execute().Subscribe(_ => {}, this.ExceptionHandler.Handle);
        }
    }
}
