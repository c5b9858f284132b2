/*
 * Backs a pop-up where the user picks filters from grouped options and returns the chosen set to
 * whoever opened it. Initialize takes the option groups and any filters already chosen, and stores
 * the chosen ones in a keyed cache. Each tap adds a filter to the cache or removes it, and every
 * change to the cache re-marks which options show as selected. Apply and Clear both close the
 * pop-up through the dismiss token that Initialize obtained, passing the cache contents as the
 * result, which are empty after Clear.
 */
using Core.FE.XAM.Pages.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.FE.XAM.Services.Abstractions.Interfaces;
using Core.FE.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Models;
using DynamicData;
using Prism.Navigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using StoreApp.Forms.Models;
using Core.Utilities.Abstractions.Interfaces;

namespace StoreApp.Forms.ViewModels.PopUps
{
    public sealed class FiltersSelectorPopUpViewModel : ReactivePageViewModel, IResultPageViewModel<IEnumerable<FilterDto>>
    {
        private readonly IPopUpService _popUpService;
        /// <summary>
        /// The single record of which filters are chosen. Each option's IsSelected flag is
        /// recomputed from this cache and never the reverse, except for the tapped item read by the
        /// command.
        /// </summary>
        private readonly SourceCache<FilterDto, string> _selectedFiltersCache;

        /// <summary>
        /// Keys the cache, so adding a filter whose key already exists replaces the entry instead
        /// of duplicating it.
        /// </summary>
        private static readonly Func<FilterDto, string> _filterKeySelector = FilterDto.KeyGetter;


        [Reactive]
        public List<FilterGroup>? AllFilterGroups { get; set; }

        public ReactiveCommand<FilterDto, Unit> SelectedFilterChangedCommand { get; }

        public ReactiveCommand<Unit, Unit> ApplyFiltersCommand { get; }

        public ReactiveCommand<Unit, Unit> ClearFiltersCommand { get; }

        public IDismissToken<IEnumerable<FilterDto>>? DismissToken { get; set; }


        public FiltersSelectorPopUpViewModel(IExceptionHandler exceptionHandler,
                                                 ICultureManager cultureManager,
                                                 INavigationService navigationService,
                                                 IPopUpService popUpService)
            : base(exceptionHandler, cultureManager, navigationService)
        {
            // Initialize new objects
            _selectedFiltersCache = new SourceCache<FilterDto, string>(_filterKeySelector);

            // Set objects reference.
            _popUpService = popUpService;

            // Create Observables and Subscriptions
            _selectedFiltersCache
                .Connect()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(OnSelectedFiltersChanged,
                           ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            // Create commands.
            SelectedFilterChangedCommand = ReactiveCommand.CreateFromTask<FilterDto>(ExecuteSelectedFilterChangedCommand,
                                                                                     NoCommandsIsExecuting)
                .DisposeWith(Disposal);
            // Faults from each command go to the shared Exceptions handler instead of tearing down
            // the command.
            SelectedFilterChangedCommand.ThrownExceptions.Subscribe(Exceptions)
                                        .DisposeWith(Disposal);
            ApplyFiltersCommand = ReactiveCommand.CreateFromTask(ExecuteApplyFiltersCommand,
                                                                                     NoCommandsIsExecuting)
                .DisposeWith(Disposal);
            ApplyFiltersCommand.ThrownExceptions.Subscribe(Exceptions)
                                        .DisposeWith(Disposal);
            ClearFiltersCommand = ReactiveCommand.CreateFromTask(ExecuteClearFiltersCommand,
                                                                                     NoCommandsIsExecuting)
                .DisposeWith(Disposal);
            ClearFiltersCommand.ThrownExceptions.Subscribe(Exceptions)
                                        .DisposeWith(Disposal);

            // Register command execution strategies.
            RegisterNonParallelCommands(SelectedFilterChangedCommand,
                                        SelectedFilterChangedCommand);
        }

        /// <summary>
        /// The change set is ignored. Every option in every group is re-marked against the whole
        /// cache, so a single add, remove or clear resyncs all flags. If AllFilterGroups is null,
        /// nothing happens.
        /// </summary>
        private void OnSelectedFiltersChanged(IChangeSet<FilterDto, string> _)
        {
            foreach (var filterGroupOption in AllFilterGroups?.SelectMany(filterGroupOption => filterGroupOption) ?? Enumerable.Empty<FilterDto>())
            {
                filterGroupOption.IsSelected = _selectedFiltersCache.Items.Contains(filterGroupOption);
            }
        }

        /// <summary>
        /// The view has already toggled IsSelected on the tapped filter before this runs, so the
        /// current flag says whether to add it or remove it. A null argument is ignored.
        /// </summary>
        private Task ExecuteSelectedFilterChangedCommand(FilterDto? selectedFilterDto)
        {
            if (selectedFilterDto is null)
            {
                return Task.CompletedTask;
            }

            if (selectedFilterDto.IsSelected)
            {
                _selectedFiltersCache.AddOrUpdate(selectedFilterDto);
            }
            else
            {
                _selectedFiltersCache.Remove(selectedFilterDto);
            }

            return Task.CompletedTask;
        }

        private async Task ExecuteApplyFiltersCommand()
        {
            // The pop-up closes with whatever is in the cache, including an empty collection when
            // nothing was picked.
            await _popUpService.Dismiss(DismissToken, _selectedFiltersCache.Items).ConfigureAwait(true);
        }

        private async Task ExecuteClearFiltersCommand()
        {
            // Emptying the cache first means the caller receives an empty result. The cache
            // subscription also clears every selected flag.
            _selectedFiltersCache.Clear();
            await _popUpService.Dismiss(DismissToken, _selectedFiltersCache.Items).ConfigureAwait(true);
        }


        /// <summary>
        /// Throws on null parameters. The dismiss token must be set before either command can
        /// return a result.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            if (parameters is null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            base.Initialize(parameters);

            _popUpService.SetDismissToken(this, parameters);

            // The groups are assigned before the preselected filters are added, so the change that
            // follows can mark the matching options.
            if (parameters.TryGetValue("AllFilterGroups", out List<FilterGroup>? allFilterGroups))
            {
                AllFilterGroups = allFilterGroups;
            }

            if (parameters.TryGetValue("SelectedFilters", out List<FilterDto>? selectedFilters))
            {
                // A null list under the key counts as no preselection.
                _selectedFiltersCache.AddOrUpdate(selectedFilters ?? Enumerable.Empty<FilterDto>());
            }
        }

        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources();

            // The cache is disposed after the base class has released the Disposal subscriptions
            // that read from it.
            _selectedFiltersCache.Dispose();
        }
    }
}
