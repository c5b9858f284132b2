/*
 * Backs a general pick-one or pick-many pop-up over arbitrary objects that are passed in through
 * navigation parameters. Initialize builds a keyed cache of the objects, wraps each one in a
 * selectable display model with a key and a name, optionally filters them by a search query, and
 * binds the result to Items. In single-select mode, tapping an unselected item closes the pop-up
 * at once with that object. In multi-select mode, taps only toggle the flag, and Done returns
 * every selected object. Initialize must run before the commands are useful, because the cache,
 * the selectors and the dismiss token are all set there.
 */
using Core.FE.XAM.Pages.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.FE.XAM.Services.Abstractions.Interfaces;
using Core.FE.Managers.Abstractions.Interfaces;
using DynamicData;
using DynamicData.Binding;
using Prism.Navigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using StoreApp.Forms.Models;
using Core.Utilities.Abstractions.Interfaces;

namespace StoreApp.Forms.ViewModels.PopUps
{
    public class GenericChoiceSelectorPopUpViewModel : ReactivePageViewModel, IResultPageViewModel<object[]>
    {
        private readonly IPopUpService _popUpService;
        /// <summary>
        /// Filled by Bind in Initialize and null until then, which is why Initialize raises
        /// PropertyChanged for Items by hand.
        /// </summary>
        private ReadOnlyObservableCollection<SelectableDisplayModel>? _items;
        private Func<object, string>? _keySelector;
        private Func<object, string>? _nameSelector;
        private SourceCache<object, string>? _itemsCache;
        private Func<object, object, bool>? _itemsEqualityComparer;


        public ReadOnlyObservableCollection<SelectableDisplayModel>? Items => _items;

        [Reactive]
        public bool IsSearchable { get; set; }

        [Reactive]
        public string? SearchQuery { get; set; }

        [Reactive]
        public bool IsMultiSelect { get; set; }


        public ReactiveCommand<SelectableDisplayModel, Unit> SelectedItemChangedCommand { get; }
        public ReactiveCommand<Unit, Unit> DoneCommand { get; }

        public IDismissToken<object[]>? DismissToken { get; set; }


        public GenericChoiceSelectorPopUpViewModel(IExceptionHandler exceptionHandler,
                                                   ICultureManager cultureManager,
                                                   INavigationService navigationService,
                                                   IPopUpService popUpService)
            : base(exceptionHandler, cultureManager, navigationService)
        {
            // Set objects reference.
            _popUpService = popUpService;

            // Create commands.
            SelectedItemChangedCommand = ReactiveCommand.CreateFromTask<SelectableDisplayModel>(ExecuteSelectedItemChangedCommand,
                                                                                                NoCommandsIsExecuting)
                                                        .DisposeWith(Disposal);
            SelectedItemChangedCommand.ThrownExceptions.Subscribe(Exceptions)
                                                       .DisposeWith(Disposal);
            DoneCommand = ReactiveCommand.CreateFromTask(ExecuteDoneCommand,
                                                         NoCommandsIsExecuting)
                                         .DisposeWith(Disposal);
            DoneCommand.ThrownExceptions.Subscribe(Exceptions)
                                        .DisposeWith(Disposal);

            // Register command execution strategies.
            RegisterNonParallelCommands(SelectedItemChangedCommand);
        }

        private async Task ExecuteSelectedItemChangedCommand(SelectableDisplayModel tappedSelectableDisplayModel)
        {
            // Single-select: tapping an item that is already selected does nothing. Tapping
            // another item marks it and dismisses with a one-element array.
            if (!IsMultiSelect)
            {
                if (!tappedSelectableDisplayModel.IsSelected)
                {
                    tappedSelectableDisplayModel.IsSelected = true;
                    await _popUpService.Dismiss(DismissToken, new[] { tappedSelectableDisplayModel.Data }).ConfigureAwait(true);
                }
            }
            else
            {
                tappedSelectableDisplayModel.IsSelected = !tappedSelectableDisplayModel.IsSelected;
            }
        }

        private async Task ExecuteDoneCommand()
        {
            // In single-select mode, Done does nothing, because the result was already returned on
            // the tap.
            if (IsMultiSelect)
            {
                // Maps each selected display model back to its source object by joining Data
                // against the cache items with default equality. The result follows the order of
                // the bound collection, and if either side is missing it becomes an empty array.
                var selectedItems = _items?.Where(m => m.IsSelected)
                                          .Join(_itemsCache?.Items ?? Array.Empty<object>(),
                                                m => m.Data, o => o, (_, inner) => inner)
                                          ?? Array.Empty<object>();

                await _popUpService.Dismiss(DismissToken, selectedItems.ToArray()).ConfigureAwait(true);
            }
        }


        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            _popUpService.SetDismissToken(this, parameters);

            // Without a key selector, each object's hash code in invariant culture becomes its
            // key. Objects with equal hash codes therefore share one cache key, and only one of
            // them is kept.
            if (parameters.TryGetValue("KeySelector", out Func<object, string>? keySelector) && keySelector is not null)
            {
                _keySelector = keySelector;
            }
            else
            {
                _keySelector = o => o.GetHashCode().ToString(CultureInfo.InvariantCulture);
            }

            if (parameters.TryGetValue("NameSelector", out Func<object, string>? nameSelector) && nameSelector is not null)
            {
                _nameSelector = nameSelector;
            }
            else
            {
                // A missing "NameSelector" parameter makes this throw InvalidOperationException,
                // unless a name selector is still set from an earlier Initialize call.
                _ = _nameSelector ?? throw new InvalidOperationException();
            }


            // The cache is created here rather than in the constructor because its key selector is
            // only known from the parameters.
            _itemsCache = new SourceCache<object, string>(_keySelector);

            // The pipeline wraps each object, applies the current search filter, binds to Items on
            // the main thread, and disposes the display models as they leave the cache.
            _itemsCache.Connect()
                       .Transform(obj => new SelectableDisplayModel(_keySelector(obj), _nameSelector(obj), obj))
                       .Filter(this.WhenAnyValue(vm => vm.IsSearchable,
                                                 vm => vm.SearchQuery)
                                           .Select(changed => new Func<SelectableDisplayModel, bool>(s =>
                                           {
                                               // The filter is rebuilt each time IsSearchable or
                                               // SearchQuery changes. An item passes if search is
                                               // off, if the query is blank, or if its Name
                                               // contains the query. Contains compares ordinally,
                                               // so "App" does not match "apple".
                                               if (!changed.Item1)
                                               {
                                                   this.Log().Debug("");
                                                   return true;
                                               }
                                               else if (string.IsNullOrWhiteSpace(changed.Item2))
                                               {
                                                   this.Log().Debug("");
                                                   return true;
                                               }
                                               else if (s.Name.Contains(changed.Item2))
                                               {
                                                   this.Log().Debug("");
                                                   return true;
                                               }
                                               else
                                               {
                                                   this.Log().Debug("");
                                                   return false;
                                               }
                                           })))
                       .ObserveOn(RxApp.MainThreadScheduler)
                       .Bind(out _items)
                       .DisposeMany()
                       .Subscribe(_ => { }, ExceptionHandler.Handle)
                       .DisposeWith(Disposal);

            this.RaisePropertyChanged(nameof(Items));

            // These flags are set after the pipeline exists, so turning on IsSearchable re-runs
            // the filter over the items added below.
            if (parameters.TryGetValue("IsMultiSelect", out bool isMultiSelect))
            {
                IsMultiSelect = isMultiSelect;
            }

            if (parameters.TryGetValue("IsSearchable", out bool isSearchable))
            {
                IsSearchable = isSearchable;
            }

            // Items count as the same when their keys match under ordinal comparison, and EditDiff
            // uses this rule to decide what to add, update or remove.
            _itemsEqualityComparer = (f, s) => string.Equals(_keySelector(f), _keySelector(s), StringComparison.Ordinal);

            if (parameters.TryGetValue("Items", out IEnumerable<object>? items))
            {
                // A null item list empties the cache through the diff.
                _itemsCache.EditDiff(items ?? Array.Empty<object>(), _itemsEqualityComparer);
            }
        }

        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources();

            _itemsCache?.Dispose();
            // Nulling the cache makes a later release skip the dispose, and it makes Done join
            // against an empty set.
            _itemsCache = null;
        }
    }
}
