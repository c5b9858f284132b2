/*
 * Drives a popup form that collects one delivery address and hands it back to the caller through
 * the popup's dismiss token. The construction-time user type picks one of two shapes: a Normal
 * address (state, area, home, floor and apartment numbers) or a Commercial customer address
 * (governorate, city, optional region and a map position). Choosing a governorate, city or state
 * reloads the next list down from the state service. When a list arrives, the current selection is
 * swapped for the listed item with the same code. Each visible field has its own validation
 * stream, and together they enable the add command. Initialize must run before add or cancel,
 * because it sets the dismiss token and seeds the fields from navigation parameters.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using Prism.Navigation;
using Prism.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Helpers;
using ReactiveUI.Validation.States;
using Rg.Plugins.Popup.Services;
using StoreApp.Forms.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Utilities;
using Core.FE.Utilities.Abstractions.Interfaces;
using Core.FE.Utilities.Abstractions.Models;
using Core.FE.XAM.Pages.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.FE.XAM.Services.Abstractions.Interfaces;
using Core.Utilities.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Models;
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Enums.OnlineStore;
using PrinoTec.Shared.Models.Profile.OnlineStore;
using PrinoTec.Shared.Resources;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;

namespace StoreApp.Forms.ViewModels.ResultPages
{
    /// <summary>
    /// Returns a nullable (bool, object?) pair when the popup closes: (true, address) after a
    /// successful add and (false, null) after cancel.
    /// </summary>
    public sealed class AddNewAddressResultPageViewModel : ReactivePageViewModel, IResultPageViewModel<(bool, object?)?>, IValidatableViewModel
    {
        /// <summary>
        /// Shows the alerts raised when a device location request times out or location services
        /// are off.
        /// </summary>
        private readonly IPageDialogService _pageDialogService;
        /// <summary>
        /// Opens the single-item pickers and the location picker popup, and closes this popup with
        /// its result through DismissToken.
        /// </summary>
        private readonly IPopUpService _popUpService;
        /// <summary>
        /// Asks for the when-in-use location permission before the device position is read.
        /// </summary>
        private readonly IPermissionHandler _permissionHandler;
        /// <summary>
        /// Source of NonFreeLocationInfoMessage; its ConfigurationsUpdated event triggers a reload
        /// of that message.
        /// </summary>
        private readonly IConfigurationsManager _configurationsManager;
        /// <summary>
        /// Supplies the governorate, city, region, state and area lists, each fetched by the
        /// parent's code where one is needed.
        /// </summary>
        private readonly IStateService _stateService;

        /// <summary>
        /// Every cache is keyed by Code, so each code holds one entry, and reloads are applied as
        /// diffs rather than by clearing and refilling.
        /// </summary>
        private readonly SourceCache<GovernorateDto, string> _governoratesCache;
        /// <summary>
        /// Filled through Bind on the main thread, so the bound UI list only changes there.
        /// </summary>
        private readonly ReadOnlyObservableCollection<GovernorateDto> _governorates;

        private readonly SourceCache<CityDto, string> _citiesCache;
        private readonly ReadOnlyObservableCollection<CityDto> _cities;

        private readonly SourceCache<RegionDto, string> _regionsCache;
        private readonly ReadOnlyObservableCollection<RegionDto> _regions;

        private readonly SourceCache<StateDto, string> _statesCache;
        private readonly ReadOnlyObservableCollection<StateDto> _states;

        private readonly SourceCache<AreaDto, string> _areasCache;
        private readonly ReadOnlyObservableCollection<AreaDto> _areas;

        /// <summary>
        /// Governorates, cities and regions exist only for Commercial users; States and Areas exist
        /// only for Normal users.
        /// </summary>
        public ReadOnlyObservableCollection<GovernorateDto> Governorates => _governorates;
        public ReadOnlyObservableCollection<CityDto> Cities => _cities;
        public ReadOnlyObservableCollection<RegionDto> Regions => _regions;
        public ReadOnlyObservableCollection<StateDto> States => _states;
        public ReadOnlyObservableCollection<AreaDto> Areas => _areas;

        /// <summary>
        /// Fixed at construction and never changes afterwards, so every visibility flag derived
        /// from it is also fixed for the life of the view model.
        /// </summary>
        public UserType UserType { get; }
        /// <summary>
        /// When a field's visibility flag is false, its validation stream emits a single null and
        /// that field no longer blocks the add command.
        /// </summary>
        public bool IsGovernoratesVisible { get; }
        public bool IsCitiesVisible { get; }
        /// <summary>
        /// True only when the region field is both visible and marked required in the customization
        /// options.
        /// </summary>
        public bool IsRegionRequired { get; }
        public bool IsRegionVisible { get; }
        /// <summary>
        /// Requires a Commercial user and IsRegionVisible; used to decide whether region validation
        /// applies at all.
        /// </summary>
        public bool IsRegionsVisible { get; }
        public bool IsHomeNumberVisible { get; }
        public bool IsFloorNumberVisible { get; }
        public bool IsApartmentNumberVisible { get; }
        /// <summary>
        /// Read from the customization options at construction and exposed for binding; nothing
        /// else in this class reads it.
        /// </summary>
        public AddressSpecificity AddressSpecificity { get; }
        public bool IsStatesVisible { get; }
        public bool IsAreasVisible { get; }
        /// <summary>
        /// Only Commercial users pick a map position, and only for them is the position
        /// reverse-geocoded into SelectedLocationAddress.
        /// </summary>
        public bool IsLocationSelectionVisible { get; }
        public bool IsFreeLocation { get; }

        /// <summary>
        /// Selections have private setters: they change only through the picker commands, list
        /// reconciliation and Initialize.
        /// </summary>
        [Reactive] public GovernorateDto? SelectedGovernorate { get; private set; }
        [Reactive] public CityDto? SelectedCity { get; private set; }
        [Reactive] public RegionDto? SelectedRegion { get; private set; }
        /// <summary>
        /// Free-text fields are bound two-way; whitespace-only text fails the validation of any
        /// visible numbered field and of Street.
        /// </summary>
        [Reactive] public string? HomeNumber { get; set; }
        [Reactive] public string? FloorNumber { get; set; }
        [Reactive] public string? ApartmentNumber { get; set; }
        [Reactive] public string? Street { get; set; }
        [Reactive] public string? SpecialMark { get; set; }
        [Reactive] public StateDto? SelectedState { get; private set; }
        [Reactive] public AreaDto? SelectedArea { get; private set; }
        /// <summary>
        /// A (0, 0) position is treated as no position when it is reverse-geocoded, and it is never
        /// produced by the GPS path.
        /// </summary>
        [Reactive] public Position? SelectedLocation { get; private set; }
        /// <summary>
        /// Set from the first reverse-geocoded address line, or null when there is no usable
        /// position or lookup fails.
        /// </summary>
        [Reactive] public string? SelectedLocationAddress { get; set; }
        /// <summary>
        /// Copied from the configurations manager each time UpdateConfigurationsCommand completes.
        /// </summary>
        [Reactive] public string? NonFreeLocationInfoMessage { get; set; }
        /// <summary>
        /// Set by the popup service in Initialize; add and cancel both pass it back to close this
        /// popup with a result.
        /// </summary>
        public IDismissToken<(bool, object?)?> DismissToken { get; set; }
        [Reactive] public bool IsPartOfSignUpProcess { get; set; }
        /// <summary>
        /// Defaults to true unless the caller passes an IsCancellable parameter.
        /// </summary>
        [Reactive] public bool IsCancellable { get; set; }

        /// <summary>
        /// Load commands fetch data and feed the caches; GoTo commands open pickers and change the
        /// matching selection.
        /// </summary>
        public ReactiveCommand<Unit, Unit> UpdateConfigurationsCommand { get; }
        public ReactiveCommand<Unit, IEnumerable<GovernorateDto>> LoadGovernoratesCommand { get; }
        public ReactiveCommand<Unit, Unit> GoToGovernoratesSelectorCommand { get; }
        public ReactiveCommand<string, IEnumerable<CityDto>> LoadCitiesCommand { get; }
        public ReactiveCommand<Unit, Unit> GoToCitiesSelectorCommand { get; }
        public ReactiveCommand<string, IEnumerable<RegionDto>> LoadRegionsCommand { get; }
        public ReactiveCommand<Unit, Unit> GoToRegionsSelectorCommand { get; }
        public ReactiveCommand<Unit, IEnumerable<StateDto>> LoadStatesCommand { get; }
        public ReactiveCommand<Unit, Unit> GoToStatesSelectorCommand { get; }
        public ReactiveCommand<string, IEnumerable<AreaDto>> LoadAreasCommand { get; }
        public ReactiveCommand<Unit, Unit> GoToAreasSelectorCommand { get; }
        /// <summary>
        /// The bool argument picks the source: false reads the device GPS and true opens the map
        /// picker popup; the result holds a success flag and a position.
        /// </summary>
        public ReactiveCommand<bool, (bool, Position?)> GoToLocationSelectorCommand { get; }
        public ReactiveCommand<Unit, Unit> AddNewAddressCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        /// <summary>
        /// Holds the rules that ReactiveHelpers links to each property below, so the view can show
        /// per-field messages.
        /// </summary>
        public ValidationContext ValidationContext { get; }

        /// <summary>
        /// Order matters here: caches and bound collections first, then reconciliation and
        /// validation streams, then commands, which need those streams for their can-execute logic.
        /// </summary>
        public AddNewAddressResultPageViewModel(IExceptionHandler exceptionHandler, ICultureManager cultureManager,
            INavigationService navigationService, IPageDialogService pageDialogService, IPopUpService popUpService,
            IPermissionHandler permissionHandler, ICustomizationOptionsManager customizationOptionsManager,
            IConfigurationsManager configurationsManager, IStateService stateService) : base(exceptionHandler, cultureManager, navigationService)
        {
            // Created before any rule is linked, because every
            // LinkValidationStateAndValidationRule call below adds to this context.
            ValidationContext = new ValidationContext();

            // The key selector is declared for MinimalIdentifiableDto but fits every cache through
            // delegate contravariance, so all five caches key their items by Code.
            _governoratesCache = new SourceCache<GovernorateDto, string>(_minimalIdentifiableDtoKeySelector);

            _citiesCache = new SourceCache<CityDto, string>(_minimalIdentifiableDtoKeySelector);

            _regionsCache = new SourceCache<RegionDto, string>(_minimalIdentifiableDtoKeySelector);

            _statesCache = new SourceCache<StateDto, string>(_minimalIdentifiableDtoKeySelector);

            _areasCache = new SourceCache<AreaDto, string>(_minimalIdentifiableDtoKeySelector);

            // Checked by hand instead of stored, because the manager is only read here in the
            // constructor.
            if (customizationOptionsManager is null)
                throw new ArgumentNullException(nameof(customizationOptionsManager));

            _pageDialogService = pageDialogService ?? throw new ArgumentNullException(nameof(pageDialogService));
            _popUpService = popUpService ?? throw new ArgumentNullException(nameof(popUpService));
            _permissionHandler = permissionHandler ?? throw new ArgumentNullException(nameof(permissionHandler));
            _configurationsManager = configurationsManager ?? throw new ArgumentNullException(nameof(configurationsManager));
            _stateService = stateService ?? throw new ArgumentNullException(nameof(stateService));

            // WhenAnyValue emits the current value when subscribed and then every change; the
            // validation streams below rely on that first emission.
            var onGovernorateChanged = this.WhenAnyValue(vm => vm.SelectedGovernorate);
            var onCityChanged = this.WhenAnyValue(vm => vm.SelectedCity);
            var onRegionChanged = this.WhenAnyValue(vm => vm.SelectedRegion);
            var onHomeNumberChanged = this.WhenAnyValue(vm => vm.HomeNumber);
            var onFloorNumberChanged = this.WhenAnyValue(vm => vm.FloorNumber);
            var onApartmentNumberChanged = this.WhenAnyValue(vm => vm.ApartmentNumber);
            var onStreetChanged = this.WhenAnyValue(vm => vm.Street);
            var onStateChanged = this.WhenAnyValue(vm => vm.SelectedState);
            var onAreaChanged = this.WhenAnyValue(vm => vm.SelectedArea);
            var onSelectedLocationChanged = this.WhenAnyValue(vm => vm.SelectedLocation);
            // Wraps the manager's event so that each raise reruns UpdateConfigurationsCommand; the
            // handler is removed when the subscription is disposed.
            var configurationsChanged = Observable.FromEventPattern<EventHandler, EventArgs>(h => _configurationsManager.ConfigurationsUpdated += h,
                h => _configurationsManager.ConfigurationsUpdated -= h);

            // Read once; later changes to the customization options do not reach an existing view
            // model.
            IsFreeLocation = customizationOptionsManager.IsFreeLocation;
            // Commercial takes priority: if the Commercial bit is in AllowedUserTypes, even
            // together with Normal, the form is Commercial; otherwise it is Normal. For example,
            // Normal|Commercial gives Commercial, and Normal alone gives Normal.
            UserType = (customizationOptionsManager.AllowedUserTypes & UserType.Commercial) != 0 ? UserType.Commercial : UserType.Normal;
            AddressSpecificity = customizationOptionsManager.AddressSpecificity;
            // Property pattern: both flags must be true. For example, IsRegionVisible false with
            // IsRegionRequired true still gives false.
            IsRegionRequired = customizationOptionsManager is
                {
                    IsRegionVisible: true,
                    IsRegionRequired: true
                };
            IsRegionVisible = customizationOptionsManager.IsRegionVisible;

            // Bind needs the ObserveOn step in front of it, so collection changes reach the UI on
            // the main thread; the empty onNext only keeps the pipeline subscribed until Disposal
            // is disposed.
            _governoratesCache.Connect()
                              .ObserveOn(RxApp.MainThreadScheduler)
                              .Bind(out _governorates)
                              .DisposeMany()
                              .Subscribe(_ => { }, exceptionHandler.Handle)
                              .DisposeWith(Disposal);
            // Reconciles the selection with the loaded list: a placeholder that only carries a
            // code, such as one built from a GovernorateCode parameter with an empty name, is
            // replaced by the listed item whose code matches.
            _governorates.ToObservableChangeSet()
                              .ToCollection()
                              .CombineLatest(onGovernorateChanged)
                              .Subscribe(changed =>
                              {
                                  // Does nothing while the list is empty or nothing is selected,
                                  // so a placeholder stays in place until the list arrives.
                                  if (changed.Item1.Count == 0 || changed.Item2 is null)
                                      return;

                                  // Matches codes ordinal and case-insensitively, so a selected
                                  // code "ab" picks the listed item with code "AB", along with
                                  // that item's name.
                                  var governorate = changed.Item1.FirstOrDefault(governorate => string.Equals(changed.Item2.Code,
                                                                                                               governorate.Code,
                                                                                                               StringComparison.OrdinalIgnoreCase));

                                  // When no listed code matches, the selection is left as it is;
                                  // the city, region and area validators report that mismatch
                                  // separately.
                                  if (governorate is not null)
                                      SelectedGovernorate = governorate;
                              },
                                         exceptionHandler.Handle)
                              .DisposeWith(Disposal);

            _citiesCache.Connect()
                       .ObserveOn(RxApp.MainThreadScheduler)
                       .Bind(out _cities)
                       .DisposeMany()
                       .Subscribe(_ => { }, exceptionHandler.Handle)
                       .DisposeWith(Disposal);

            // Replay(1).RefCount() shares one subscription between the reconciliation below and
            // the city validator, and gives a later subscriber the latest list immediately.
            var onCitiesChanged = _cities.ToObservableChangeSet()
                                         .ToCollection()
                                         .Replay(1)
                                         .RefCount();
            // Same code-matching swap as for governorates; a newly assigned city also triggers a
            // regions load through onCityChanged.
            onCitiesChanged.CombineLatest(onCityChanged)
                           .Subscribe(changed =>
                           {
                               if (changed.Item1.Count == 0 || changed.Item2 is null)
                                   return;

                               var city = changed.Item1.FirstOrDefault(city => string.Equals(changed.Item2.Code,
                                                                                              city.Code,
                                                                                              StringComparison.OrdinalIgnoreCase));

                               if (city is not null)
                                   SelectedCity = city;
                           },
                                      exceptionHandler.Handle)
                           .DisposeWith(Disposal);

            // Region lists are loaded per city and, like cities, go through a shared replayed
            // stream because the region validator also reads them.
            _regionsCache.Connect()
                         .ObserveOn(RxApp.MainThreadScheduler)
                         .Bind(out _regions)
                         .DisposeMany()
                         .Subscribe(_ => { }, exceptionHandler.Handle)
                         .DisposeWith(Disposal);

            var onRegionsChanged = _regions.ToObservableChangeSet()
                                           .ToCollection()
                                           .Replay(1)
                                           .RefCount();
            // Keeps SelectedRegion pointing at the listed item with the same code, so a region
            // restored from an address gets the listed item's name.
            onRegionsChanged.CombineLatest(onRegionChanged)
                            .Subscribe(changed =>
                            {
                                if (changed.Item1.Count == 0 || changed.Item2 is null)
                                    return;

                                var region = changed.Item1.FirstOrDefault(region => string.Equals(changed.Item2.Code,
                                                                                                   region.Code,
                                                                                                   StringComparison.OrdinalIgnoreCase));

                                if (region is not null)
                                    SelectedRegion = region;
                            },
                                       exceptionHandler.Handle)
                            .DisposeWith(Disposal);

            // The state list is loaded without a parent code and is only reconciled here, so its
            // change stream is not shared.
            _statesCache.Connect()
                       .ObserveOn(RxApp.MainThreadScheduler)
                       .Bind(out _states)
                       .DisposeMany()
                       .Subscribe(_ => { }, exceptionHandler.Handle)
                       .DisposeWith(Disposal);
            _states.ToObservableChangeSet()
                              .ToCollection()
                              .CombineLatest(onStateChanged)
                              .Subscribe(changed =>
                              {
                                  if (changed.Item1.Count == 0 || changed.Item2 is null)
                                      return;

                                  var state = changed.Item1.FirstOrDefault(state => string.Equals(changed.Item2.Code,
                                                                                                   state.Code,
                                                                                                   StringComparison.OrdinalIgnoreCase));

                                  if (state is not null)
                                      SelectedState = state;
                              },
                                         exceptionHandler.Handle)
                              .DisposeWith(Disposal);

            // Area lists are loaded per state code, and their replayed stream also feeds the area
            // validator.
            _areasCache.Connect()
                       .ObserveOn(RxApp.MainThreadScheduler)
                       .Bind(out _areas)
                       .DisposeMany()
                       .Subscribe(_ => { }, exceptionHandler.Handle)
                       .DisposeWith(Disposal);
            var onAreasChanged = _areas.ToObservableChangeSet()
                                       .ToCollection()
                                       .Replay(1)
                                       .RefCount();
            // Swaps SelectedArea for the listed area whose code matches, case-insensitively, once
            // the areas of the selected state arrive.
            onAreasChanged.CombineLatest(onAreaChanged)
                          .Subscribe(changed =>
                          {
                              if (changed.Item1.Count == 0 || changed.Item2 is null)
                                  return;

                              var state = changed.Item1.FirstOrDefault(state => string.Equals(changed.Item2.Code,
                                                                                              state.Code,
                                                                                              StringComparison.OrdinalIgnoreCase));

                              if (state is not null)
                                  SelectedArea = state;
                          },
                                     exceptionHandler.Handle)
                          .DisposeWith(Disposal);

            IsGovernoratesVisible = UserType switch
                                    {
                                        UserType.None    => false,
                                        UserType.Normal => false,
                                        UserType.Commercial   => true,

                                        _ => false
                                    };

            IsCitiesVisible = UserType switch
                              {
                                  UserType.None    => false,
                                  UserType.Normal => false,
                                  UserType.Commercial   => true,

                                  _ => false
                              };

            // Both conditions must hold: a Normal user never sees regions, and a Commercial user
            // sees them only when the options make the region visible.
            IsRegionsVisible = UserType switch
                               {
                                       UserType.None    => false,
                                       UserType.Normal => false,
                                       UserType.Commercial   => true,
                                       
                                       _ => false
                                   } &&
                               IsRegionVisible;

            // Home number and the four flags copied from it below show only for Normal users,
            // which makes them the exact opposite of the Commercial-only fields.
            IsHomeNumberVisible = UserType switch
                                  {
                                          UserType.None    => false,
                                          UserType.Normal => true,
                                          UserType.Commercial   => false,

                                          _ => false
                                      };
            IsFloorNumberVisible = IsHomeNumberVisible;
            IsApartmentNumberVisible = IsHomeNumberVisible;
            IsStatesVisible = IsHomeNumberVisible;
            IsAreasVisible = IsHomeNumberVisible;
            // Map position selection and its reverse geocoding apply to Commercial users only.
            IsLocationSelectionVisible = UserType switch
                                             {
                                                     UserType.None    => false,
                                                     UserType.Normal => false,
                                                     UserType.Commercial   => true,

                                                     _ => false
                                                 };

            #region [- Validations -]

            // Validation pattern shared by the fields below: a hidden field emits one null
            // (meaning no rule); a visible field starts invalid with an empty message, so the add
            // command begins disabled without showing an error. SkipWhile ignores the nulls that
            // arrive before the first selection, and a later return to null gives an invalid state
            // with a message.
            IObservable<IValidationState?> validateGovernorate = IsGovernoratesVisible == false
                ? Observable.Return<IValidationState?>(null)
                : onGovernorateChanged.SkipWhile(x => x is null)
                                      .Select<GovernorateDto?, IValidationState?>(selectedGovernorate =>
                                       {
                                           // Reached only after a value has been seen at least
                                           // once, so clearing a chosen governorate through the
                                           // picker shows the required-field message.
                                           if (selectedGovernorate is null)
                                               return new ValidationState(false, AppResources._73);
                                           return ReactiveUI.Validation.States.ValidationState.Valid;
                                       })
                                      .StartWith(new ValidationState(false, string.Empty));

            // Links this stream to SelectedGovernorate in ValidationContext so the view can show
            // its message; the subscription lives until Disposal is disposed.
            ReactiveHelpers.LinkValidationStateAndValidationRule(this, vm => vm.SelectedGovernorate, validateGovernorate)
                .DisposeWith(Disposal);

            // Adds a membership check on top of the required check, and also needs the city list,
            // so it produces no value from CombineLatest until onCitiesChanged has emitted at
            // least once.
            IObservable<IValidationState?> validateSelectedCity = IsCitiesVisible == false
                ? Observable.Return<IValidationState?>(null)
                : onCityChanged.SkipWhile(x => x is null)
                               .CombineLatest(onCitiesChanged)
                               .Select<(CityDto? City, IReadOnlyCollection<CityDto>), IValidationState?>(changed =>
                                {
                                    var selectedCity = changed.City;
                                    if (selectedCity is null)
                                        return new ValidationState(false, AppResources._73);
                                    // Applies only when the current list has more than one city.
                                    // Example: after the governorate changes, a new list of five
                                    // cities that lacks the old city's code gives the second
                                    // message; a list of zero or one city skips this check.
                                    if (changed.Item2.Count > 1 &&
                                        changed.Item2.FirstOrDefault(city => city.Code == selectedCity.Code) is null)
                                        return new ValidationState(false, AppResources._285);
                                    return ReactiveUI.Validation.States.ValidationState.Valid;
                                })
                               .StartWith(new ValidationState(false, string.Empty));

            ReactiveHelpers.LinkValidationStateAndValidationRule(this, vm => vm.SelectedCity, validateSelectedCity)
                .DisposeWith(Disposal);

            // Two conditions lead to no rule: regions hidden, or regions visible but optional.
            // Only a visible and required region gets the required and membership checks.
            IObservable<IValidationState?> validateRegion = IsRegionsVisible == false
                ? Observable.Return<IValidationState?>(null)
                : IsRegionRequired == false
                    ? Observable.Return<IValidationState?>(null)
                    : onRegionChanged.SkipWhile(x => x is null)
                                     .CombineLatest(onRegionsChanged)
                                     .Select<(RegionDto? Region, IReadOnlyCollection<RegionDto>), IValidationState?>(changed =>
                                      {
                                          var selectedRegion = changed.Region;
                                          if (selectedRegion is null)
                                              return new ValidationState(false, AppResources._73);
                                          // Compares codes with == here, while the reconciliation
                                          // above ignores case.
                                          if (changed.Item2.Count > 1 &&
                                              changed.Item2.FirstOrDefault(city => city.Code == selectedRegion.Code) is null)
                                              return new ValidationState(false, AppResources._286);
                                          return ReactiveUI.Validation.States.ValidationState.Valid;
                                      })
                                     .StartWith(new ValidationState(false, string.Empty));

            ReactiveHelpers.LinkValidationStateAndValidationRule(this, vm => vm.SelectedRegion, validateRegion)
                .DisposeWith(Disposal);

            // The trailing null-forgiving operator only silences the nullable warning on the
            // conditional; it has no effect at run time.
            IObservable<IValidationState?> validateHomeNumber =
                IsHomeNumberVisible == false ? Observable.Return<IValidationState?>(null) : onHomeNumberChanged.SkipWhile(x => x is null)
                                                  .Select<string?, IValidationState?>(homeNumber =>
                                                   {
                                                       // Whitespace-only text counts as empty, so "  "
                                                       // fails just as null does.
                                                       if (string.IsNullOrWhiteSpace(homeNumber))
                                                           return new ValidationState(false, AppResources._73);
                                                       return ReactiveUI.Validation.States.ValidationState.Valid;
                                                   })
                                                  .StartWith(new ValidationState(false, string.Empty))!;

            ReactiveHelpers.LinkValidationStateAndValidationRule(this, vm => vm.HomeNumber, validateHomeNumber)
                .DisposeWith(Disposal);

            IObservable<IValidationState?> validateFloorNumber = IsFloorNumberVisible == false
                ? Observable.Return<IValidationState?>(null)
                : onFloorNumberChanged.SkipWhile(x => x is null)
                                       .Select<string?, IValidationState?>(floorNumber =>
                                        {
                                            if (string.IsNullOrWhiteSpace(floorNumber))
                                                return new ValidationState(false, AppResources._73);
                                            return ReactiveUI.Validation.States.ValidationState.Valid;
                                        })
                                       .StartWith(new ValidationState(false, string.Empty));

            ReactiveHelpers.LinkValidationStateAndValidationRule(this, vm => vm.FloorNumber, validateFloorNumber)
                .DisposeWith(Disposal);

            // Apartment and floor numbers follow the same required-text rule as the home number
            // and are only active for Normal users.
            IObservable<IValidationState?> validateApartmentNumber = IsApartmentNumberVisible == false
                ? Observable.Return<IValidationState?>(null)
                : onApartmentNumberChanged.SkipWhile(x => x is null)
                                          .Select<string?, IValidationState?>(apartmentNumber =>
                                           {
                                               if (string.IsNullOrWhiteSpace(apartmentNumber))
                                                   return new ValidationState(false, AppResources._73);
                                               return ReactiveUI.Validation.States.ValidationState.Valid;
                                           })
                                          .StartWith(new ValidationState(false, string.Empty));

            ReactiveHelpers.LinkValidationStateAndValidationRule(this, vm => vm.ApartmentNumber, validateApartmentNumber)
                .DisposeWith(Disposal);

            // Street is required for both user types. Skip(1) drops only the value WhenAnyValue
            // emits on subscription, which is null because Initialize runs after construction. Any
            // later assignment, including one from Initialize, is validated.
            IObservable<IValidationState?> validateStreet = onStreetChanged.Skip(1)
                                                                           .Select<string?, IValidationState?>(street =>
                                                                            {
                                                                                if (string.IsNullOrWhiteSpace(street))
                                                                                    return new ValidationState(false, AppResources._73);
                                                                                return ReactiveUI.Validation.States.ValidationState.Valid;
                                                                            })
                                                                           .StartWith(new ValidationState(false, string.Empty));

            ReactiveHelpers.LinkValidationStateAndValidationRule(this, vm => vm.Street, validateStreet)
                .DisposeWith(Disposal);

            // Special mark is optional: the stream emits the empty invalid state and then Valid at
            // once on subscription, so it never blocks the add command.
            IObservable<IValidationState?> validateSpecialMark = Observable.Return<IValidationState?>(ReactiveUI.Validation.States.ValidationState.Valid)
                                                                           .StartWith(new ValidationState(false, string.Empty));

            ReactiveHelpers.LinkValidationStateAndValidationRule(this, vm => vm.SpecialMark, validateSpecialMark)
                .DisposeWith(Disposal);

            // State follows the required-selection rule and is only active for Normal users; it
            // also drives the areas load.
            IObservable<IValidationState?> validateState = IsStatesVisible == false
                ? Observable.Return<IValidationState?>(null)
                : onStateChanged.SkipWhile(x => x is null)
                                       .Select<StateDto?, IValidationState?>(selectedState =>
                                        {
                                            if (selectedState is null)
                                                return new ValidationState(false, AppResources._73);
                                            return ReactiveUI.Validation.States.ValidationState.Valid;
                                        })
                                       .StartWith(new ValidationState(false, string.Empty));

            ReactiveHelpers.LinkValidationStateAndValidationRule(this, vm => vm.SelectedState, validateState)
                .DisposeWith(Disposal);

            // Area validation combines the selected area with the current area list, using the
            // required check plus the more-than-one-item membership check, for Normal users only.
            IObservable<IValidationState?> validateSelectedArea = IsAreasVisible == false
                ? Observable.Return<IValidationState?>(null)
                : onAreaChanged.SkipWhile(x => x is null)
                               .CombineLatest(onAreasChanged)
                               .Select<(AreaDto? Area, IReadOnlyCollection<AreaDto>), IValidationState?>(changed =>
                                {
                                    var selectedState = changed.Area;
                                    if (selectedState is null)
                                        return new ValidationState(false, AppResources._73);
                                    if (changed.Item2.Count > 1 &&
                                        changed.Item2.FirstOrDefault(city => city.Code == selectedState.Code) is null)
                                        return new ValidationState(false, AppResources._286);
                                    return ReactiveUI.Validation.States.ValidationState.Valid;
                                })
                               .StartWith(new ValidationState(false, string.Empty));

            ReactiveHelpers.LinkValidationStateAndValidationRule(this, vm => vm.SelectedArea, validateSelectedArea)
                .DisposeWith(Disposal);

            // A position is required for Commercial users; Position? is a nullable struct, so the
            // check is HasValue rather than a reference null.
            IObservable<IValidationState?> validateSelectedLocation = IsLocationSelectionVisible == false
                ? Observable.Return<IValidationState?>(null)
                : onSelectedLocationChanged.SkipWhile(x => x is null)
                                           .Select<Position?, IValidationState?>(selectedLocation =>
                                            {
                                                if (selectedLocation.HasValue == false)
                                                    return new ValidationState(false, AppResources._73);
                                                return ReactiveUI.Validation.States.ValidationState.Valid;
                                            })
                                           .StartWith(new ValidationState(false, string.Empty));

            ReactiveHelpers.LinkValidationStateAndValidationRule(this, vm => vm.SelectedLocation, validateSelectedLocation)
                .DisposeWith(Disposal);

            // Turns each new position into a readable address with the Xamarin.Essentials geocoder
            // and stores the first result, so the view can show what the chosen point resolves to.
            onSelectedLocationChanged
                .SelectMany<Position?, string?>(async selectedLocation =>
                 {
                     if (IsLocationSelectionVisible == false)
                         return null;
                     // Skips geocoding for a missing position and for exactly (0, 0), the fallback
                     // that ExecuteAddNewAddressCommand writes when no position is set.
                     if (selectedLocation.HasValue == false ||
                         (selectedLocation.Value.Latitude == 0 && selectedLocation.Value.Longitude == 0))
                         return null;

                     try
                     {
                         // ConfigureAwait(false) lets the lookup finish off the UI thread; the
                         // ObserveOn below moves the property assignment back to the main thread.
                         var addresses = await new Geocoder().GetAddressesForPositionAsync(selectedLocation.Value)
                             .ConfigureAwait(false);
                         return addresses.FirstOrDefault();
                     }
                     catch (Exception)
                     {
                         // Any lookup failure, such as no network, simply clears the shown address
                         // instead of surfacing an error.
                         return null;
                     }
                 })
                .Catch<string?, Exception>(_ => Observable.Return<string?>(null))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(finalAddress => SelectedLocationAddress = finalAddress, exceptionHandler.Handle)
                .DisposeWith(Disposal);

            #endregion

            #region [- Commands -]

            // Each run makes sure the configurations are loaded, and each completed run then
            // copies the info message into NonFreeLocationInfoMessage.
            UpdateConfigurationsCommand = ReactiveCommand.CreateFromTask(ExecuteUpdateConfigurationsCommand)
                .DisposeWith(Disposal);
            // Every command forwards its failures to Exceptions, so an error does not end the
            // command's own result stream.
            UpdateConfigurationsCommand.ThrownExceptions
                .Subscribe(Exceptions)
                .DisposeWith(Disposal);
            // A ReactiveCommand emits its result after each successful execution; for this command
            // that is Unit, which is handed to the copy method.
            UpdateConfigurationsCommand
                .Subscribe(UpdateConfigurationPropertiesFromConfigurationManager, exceptionHandler.Handle)
                .DisposeWith(Disposal);
            // Starts the command fresh on each ConfigurationsUpdated event; the inner subscription
            // is needed because Execute does nothing until it is subscribed.
            configurationsChanged
                .Subscribe(_ => UpdateConfigurationsCommand.Execute()
                                                           .Subscribe(_ => { }, exceptionHandler.Handle),
                           exceptionHandler.Handle)
                .DisposeWith(Disposal);

            LoadGovernoratesCommand =
                ReactiveCommand.CreateFromTask<IEnumerable<GovernorateDto>>(ExecuteLoadGovernoratesCommand)
                .DisposeWith(Disposal);
            LoadGovernoratesCommand.ThrownExceptions
                .Subscribe(Exceptions)
                .DisposeWith(Disposal);
            // EditDiff compares the fresh list with the cache by Code: new codes are added,
            // missing ones removed, and existing ones replaced when the equality comparer says
            // they differ. A null result becomes an empty array, which clears the cache.
            LoadGovernoratesCommand
                .Subscribe(newGovernorates =>
                           {
                               _governoratesCache.EditDiff(newGovernorates ?? Array.Empty<GovernorateDto>(),
                                                           _governorateDtoEqualityComparer);
                           },
                           exceptionHandler.Handle)
                .DisposeWith(Disposal);
            // Governorates are loaded once at construction and only for Commercial users; Normal
            // users never fetch them.
            if (IsGovernoratesVisible)
            {
                LoadGovernoratesCommand.Execute()
                                       .Subscribe(_ => { }, exceptionHandler.Handle);
            }

            // Every picker command can run only while NoCommandsIsExecuting allows it, so a picker
            // cannot open while another listed command is running.
            GoToGovernoratesSelectorCommand = ReactiveCommand
                                              .CreateFromTask(ExecuteGoToGovernoratesSelectorCommand,
                                                              NoCommandsIsExecuting)
                                              .DisposeWith(Disposal);
            GoToGovernoratesSelectorCommand.ThrownExceptions
                .Subscribe(Exceptions)
                .DisposeWith(Disposal);

            // Takes the governorate code as its argument; a blank or null code yields an empty
            // list without calling the service.
            LoadCitiesCommand = ReactiveCommand.CreateFromTask<string, IEnumerable<CityDto>>(ExecuteLoadCitiesCommand)
                                               .DisposeWith(Disposal);
            LoadCitiesCommand.ThrownExceptions
                             .Subscribe(Exceptions)
                             .DisposeWith(Disposal);
            LoadCitiesCommand
                .Subscribe(newCities =>
                           {
                               // A changed governorate produces a new city set; the diff removes
                               // the old governorate's cities, which can then fail the city
                               // membership check.
                               _citiesCache.EditDiff(newCities ?? Array.Empty<CityDto>(),
                                                     _cityDtoEqualityComparer);
                           },
                           exceptionHandler.Handle)
                .DisposeWith(Disposal);
            // Every governorate change, including its first value on subscription and a change to
            // null, reloads the cities; null passes a null code and clears the list.
            onGovernorateChanged
                .Subscribe(selectedGovernorate =>
                           {
                               // The subscription to Execute is what starts the load; without it
                               // the command would never run.
                               LoadCitiesCommand.Execute(selectedGovernorate?.Code)
                                                .Subscribe(_ => { }, exceptionHandler.Handle);
                           },
                           exceptionHandler.Handle)
                .DisposeWith(Disposal);
            GoToCitiesSelectorCommand = ReactiveCommand.CreateFromTask(ExecuteGoToCitiesSelectorCommand,
                                                                       NoCommandsIsExecuting)
                                                       .DisposeWith(Disposal);
            GoToCitiesSelectorCommand.ThrownExceptions
                                     .Subscribe(Exceptions)
                                     .DisposeWith(Disposal);

            // Regions depend on the selected city in the same way that cities depend on the
            // governorate.
            LoadRegionsCommand
                = ReactiveCommand.CreateFromTask<string, IEnumerable<RegionDto>>(ExecuteLoadRegionsCommand)
                                 .DisposeWith(Disposal);
            LoadRegionsCommand
                .ThrownExceptions
                .Subscribe(Exceptions)
                .DisposeWith(Disposal);
            LoadRegionsCommand
                .Subscribe(newRegions =>
                           {
                               _regionsCache.EditDiff(newRegions ?? Array.Empty<RegionDto>(),
                                                      _regionDtoEqualityComparer);
                           },
                           exceptionHandler.Handle)
                .DisposeWith(Disposal);
            // Each city change, including null, reloads the regions for that city's code, and null
            // clears them.
            onCityChanged
                .Subscribe(selectedCity =>
                           {
                               LoadRegionsCommand.Execute(selectedCity?.Code)
                                                 .Subscribe(_ => { }, exceptionHandler.Handle);
                           },
                           exceptionHandler.Handle)
                .DisposeWith(Disposal);
            GoToRegionsSelectorCommand = ReactiveCommand.CreateFromTask(ExecuteGoToRegionsSelectorCommand,
                                                                        NoCommandsIsExecuting)
                                                        .DisposeWith(Disposal);
            GoToRegionsSelectorCommand.ThrownExceptions
                                      .Subscribe(Exceptions)
                                      .DisposeWith(Disposal);

            // The state list needs no parent code; it is loaded here for Normal users and loaded
            // again on every Initialize.
            LoadStatesCommand =
                ReactiveCommand.CreateFromTask<IEnumerable<StateDto>>(ExecuteLoadStatesCommand)
                .DisposeWith(Disposal);
            LoadStatesCommand.ThrownExceptions
                .Subscribe(Exceptions)
                .DisposeWith(Disposal);
            LoadStatesCommand
                .Subscribe(newStates =>
                           {
                               _statesCache.EditDiff(newStates ?? Array.Empty<StateDto>(),
                                                     _stateDtoEqualityComparer);
                           },
                           exceptionHandler.Handle)
                .DisposeWith(Disposal);
            // Only Normal users load states at construction, to match IsStatesVisible.
            if (IsStatesVisible)
            {
                LoadStatesCommand.Execute()
                                 .Subscribe(_ => { }, exceptionHandler.Handle);
            }

            GoToStatesSelectorCommand = ReactiveCommand
                                        .CreateFromTask(ExecuteGoToStatesSelectorCommand,
                                                        NoCommandsIsExecuting)
                                        .DisposeWith(Disposal);
            GoToStatesSelectorCommand.ThrownExceptions
                .Subscribe(Exceptions)
                .DisposeWith(Disposal);

            // Areas are loaded per state code, and a blank code gives an empty list.
            LoadAreasCommand = ReactiveCommand.CreateFromTask<string, IEnumerable<AreaDto>>(ExecuteLoadAreasCommand)
                                               .DisposeWith(Disposal);
            LoadAreasCommand.ThrownExceptions
                             .Subscribe(Exceptions)
                             .DisposeWith(Disposal);
            LoadAreasCommand
                .Subscribe(newAreas =>
                           {
                               _areasCache.EditDiff(newAreas ?? Array.Empty<AreaDto>(),
                                                     _areaDtoEqualityComparer);
                           },
                           exceptionHandler.Handle)
                .DisposeWith(Disposal);
            // Every state change reloads its areas; Initialize's Address branch sets SelectedState
            // to null, which empties the area list until a state is picked.
            onStateChanged
                .Subscribe(selectedState =>
                           {
                               LoadAreasCommand.Execute(selectedState?.Code)
                                                .Subscribe(_ => { }, exceptionHandler.Handle);
                           },
                           exceptionHandler.Handle)
                .DisposeWith(Disposal);
            GoToAreasSelectorCommand = ReactiveCommand.CreateFromTask(ExecuteGoToAreasSelectorCommand,
                                                                       NoCommandsIsExecuting)
                                                       .DisposeWith(Disposal);
            GoToAreasSelectorCommand.ThrownExceptions
                                     .Subscribe(Exceptions)
                                     .DisposeWith(Disposal);

            // CreateFromObservable is used because the flow chains permission, GPS and dialog
            // steps as observables instead of one task.
            GoToLocationSelectorCommand = ReactiveCommand.CreateFromObservable<bool, (bool, Position?)>(ExecuteGoToLocationSelectorCommand,
                                                                             NoCommandsIsExecuting)
                                                         .DisposeWith(Disposal);
            GoToLocationSelectorCommand.ThrownExceptions
                .Subscribe(Exceptions)
                .DisposeWith(Disposal);

            // Only a successful result replaces SelectedLocation; a failed or cancelled attempt
            // keeps the previous position.
            GoToLocationSelectorCommand.Subscribe(result =>
                                                  {
                                                      if (result.Item1)
                                                          SelectedLocation = result.Item2;
                                                  },
                                                  exceptionHandler.Handle)
                                       .DisposeWith(Disposal);

            // CombineLatest needs every source to emit once; hidden fields emit null at once and
            // visible ones start with their empty invalid state, so the first combined list
            // arrives straight away. Nulls are then dropped, leaving only the active rules.
            var validationObjects = Observable.CombineLatest(validateGovernorate,
                                                             validateSelectedCity,
                                                             validateRegion,
                                                             validateHomeNumber,
                                                             validateFloorNumber,
                                                             validateApartmentNumber,
                                                             validateStreet,
                                                             validateSpecialMark,
                                                             validateState,
                                                             validateSelectedArea,
                                                             validateSelectedLocation)
                                              .Select(changed => changed
                                                          .Where(x => x is not null)
                                                          .ToList());

            // The add command is enabled only when every remaining rule is valid and
            // NoCommandsIsExecuting allows it; StartWith(false) keeps it disabled before the first
            // combined value. Example: for a Normal user the four Commercial rules are null, so
            // home, floor, apartment, street, special mark, state and area must all be valid.
            var addNewAddressCommandCanExecute = Observable.StartWith(NoCommandsIsExecuting.CombineLatest(validationObjects.Select(changed => changed.All(
                                                                                                               validationObj => validationObj?.IsValid ?? true
                                                                                                                                  )))
                                                                                           .Select(ReactiveHelpers.CanExecuteCombiner),
                                                                      new[]
                                                                      {
                                                                          false
                                                                      });
            // Because its can-execute stream requires valid state and area (Normal) or governorate
            // and city (Commercial), the null-forgiving reads in ExecuteAddNewAddressCommand
            // depend on this gate.
            AddNewAddressCommand = ReactiveCommand.CreateFromTask(ExecuteAddNewAddressCommand,
                                                                  addNewAddressCommandCanExecute)
                                                  .DisposeWith(Disposal);
            AddNewAddressCommand.ThrownExceptions
                .Subscribe(Exceptions)
                .DisposeWith(Disposal);

            // Cancel is not tied to validation, so it can close the popup even while the form is
            // invalid.
            CancelCommand = ReactiveCommand.CreateFromTask(ExecuteCancelCommand, NoCommandsIsExecuting)
                                           .DisposeWith(Disposal);
            CancelCommand.ThrownExceptions
                .Subscribe(Exceptions)
                .DisposeWith(Disposal);

            // The five loaders, add and cancel are registered here; the picker commands and the
            // location command are not in this list.
            RegisterNonParallelCommands(LoadGovernoratesCommand,
                                        LoadCitiesCommand,
                                        LoadRegionsCommand,
                                        LoadStatesCommand,
                                        LoadAreasCommand,
                                        AddNewAddressCommand, CancelCommand);

            #endregion

            #region [- Disposables -]

            // The caches are added after all the subscriptions on them, so they are disposed
            // together with the view model.
            Disposal.Add(_governoratesCache);
            Disposal.Add(_citiesCache);
            Disposal.Add(_regionsCache);
            Disposal.Add(_statesCache);
            Disposal.Add(_areasCache);

            #endregion
        }

        /// <summary>
        /// Takes a Unit so it can be passed straight to the command's Subscribe.
        /// </summary>
        private void UpdateConfigurationPropertiesFromConfigurationManager(Unit _)
        {
            NonFreeLocationInfoMessage = _configurationsManager.NonFreeLocationInfoMessage;
        }

        private Task ExecuteUpdateConfigurationsCommand()
        {
            // Returns the manager's task directly; the command finishes when configurations are
            // loaded, and a failure goes to ThrownExceptions.
            return _configurationsManager.EnsureConfigurationsLoaded();
        }

        private async Task<IEnumerable<GovernorateDto>> ExecuteLoadGovernoratesCommand()
        {
            // Fetches every governorate; the result is applied to the cache by the
            // LoadGovernoratesCommand subscriber, not here.
            return await _stateService.GetGovernorates().ConfigureAwait(false);
        }

        /// <summary>
        /// Opens a single-choice picker over the current governorate list, using code as the key
        /// and name as the label.
        /// </summary>
        private async Task ExecuteGoToGovernoratesSelectorCommand()
        {
            // ConfigureAwait(true) returns to the UI context, so the reactive property is set on
            // the thread the view binds from.
            var selectSingleResult = await _popUpService.PromptSelectSingle(Governorates, true,
                                                                            g => g.Code, g => g.Name)
                                                        .ConfigureAwait(true);

            // Item1 tells whether the picker returned a choice: when true, the selection becomes
            // Item2, which may be null and then clears it; when false, the old selection stays.
            // The inner conditional yields Item2 in both cases.
            SelectedGovernorate = selectSingleResult.Item1
                ? selectSingleResult.Item2 is null ? null : selectSingleResult.Item2
                : SelectedGovernorate;
        }

        private async Task<IEnumerable<CityDto>> ExecuteLoadCitiesCommand(string? governorateId)
        {
            // A blank governorate code short-circuits to an empty list, which is how clearing a
            // governorate empties the city list.
            return string.IsNullOrWhiteSpace(governorateId) ? Array.Empty<CityDto>() : await _stateService.GetCities(governorateId).ConfigureAwait(false);
        }

        private async Task ExecuteGoToCitiesSelectorCommand()
        {
            // Picks from the cities currently loaded for the selected governorate.
            var selectSingleResult = await _popUpService.PromptSelectSingle(Cities, true,
                                                                            c => c.Code, c => c.Name)
                                                        .ConfigureAwait(true);

            // Same rule as the governorate picker: a returned choice replaces the selection, and a
            // dismissed picker keeps it.
            SelectedCity = selectSingleResult.Item1
                ? selectSingleResult.Item2 is null ? null : selectSingleResult.Item2
                : SelectedCity;
        }

        private async Task<IEnumerable<RegionDto>> ExecuteLoadRegionsCommand(string? cityId)
        {
            // A blank city code returns no regions without a service call.
            return string.IsNullOrWhiteSpace(cityId) ? Array.Empty<RegionDto>() : await _stateService.GetRegions(cityId).ConfigureAwait(false);
        }

        private async Task ExecuteGoToRegionsSelectorCommand()
        {
            // Picks a region from the list loaded for the selected city.
            var selectSingleResult = await _popUpService.PromptSelectSingle(Regions, true,
                                                                            r => r.Code, r => r.Name)
                                                        .ConfigureAwait(true);

            SelectedRegion = selectSingleResult.Item1
                ? selectSingleResult.Item2 is null ? null : selectSingleResult.Item2
                : SelectedRegion;
        }

        private async Task<IEnumerable<StateDto>> ExecuteLoadStatesCommand()
        {
            // States are fetched without a parent code.
            return await _stateService.GetStates().ConfigureAwait(false);
        }

        private async Task ExecuteGoToStatesSelectorCommand()
        {
            // Picks a state; the change then triggers LoadAreasCommand with the new state's code.
            var selectSingleResult = await _popUpService.PromptSelectSingle(States, true,
                                                                            s => s.Code, s => s.Name)
                                                        .ConfigureAwait(true);

            SelectedState = selectSingleResult.Item1
                ? selectSingleResult.Item2 is null ? null : selectSingleResult.Item2
                : SelectedState;
        }

        private async Task<IEnumerable<AreaDto>> ExecuteLoadAreasCommand(string? stateId)
        {
            // A blank state code returns no areas without a service call.
            return string.IsNullOrWhiteSpace(stateId) ? Array.Empty<AreaDto>() : await _stateService.GetAreas(stateId).ConfigureAwait(false);
        }

        private async Task ExecuteGoToAreasSelectorCommand()
        {
            // Picks an area from the list loaded for the selected state.
            var selectSingleResult = await _popUpService.PromptSelectSingle(Areas, true,
                                                                            a => a.Code, a => a.Name)
                                                        .ConfigureAwait(true);

            SelectedArea = selectSingleResult.Item1
                ? selectSingleResult.Item2 is null ? null : selectSingleResult.Item2
                : SelectedArea;
        }

        /// <summary>
        /// Wrapping the flag in Observable.Return defers all work until the command subscribes, so
        /// the permission prompt or popup only opens when the command executes.
        /// </summary>
        private IObservable<(bool, Position?)> ExecuteGoToLocationSelectorCommand(bool isFreeLocationP)
        {
            return Observable.Return(isFreeLocationP)
                             .SelectMany<bool, (bool, Position?)>(isFreeLocation =>
                              {
                                  // A false flag means read the device's own position instead of
                                  // opening the map picker.
                                  if (isFreeLocation == false)
                                  {
                                      // The permission check is started on the main thread and
                                      // then moved to the task pool, so the GPS request that
                                      // follows does not run on the UI thread.
                                      return _permissionHandler.CheckPermission(Permission.LocationWhenInUse)
                                                              .ToObservable(RxApp.MainThreadScheduler)
                                                              .ObserveOn(RxApp.TaskpoolScheduler)
                                                              .SelectMany<bool, (bool, Position?)>(permission =>
                                                               {
                                                                   // A denied permission ends quietly with (false,
                                                                   // null), so SelectedLocation keeps its value.
                                                                   if (permission == false)
                                                                       return Observable.Return<(bool, Position?)>((false, null));

                                                                   // The token source cancels the GPS request after 30
                                                                   // seconds; a timed-out request surfaces as
                                                                   // TaskCanceledException and is handled below.
                                                                   var cancelTokenSource = new CancellationTokenSource();
                                                                   cancelTokenSource.CancelAfter(TimeSpan.FromSeconds(30));

                                                                   // Asks for the best accuracy. A null location or
                                                                   // exactly (0, 0) maps to (false, null), and any
                                                                   // other fix maps to (true, position).
                                                                   return Geolocation
                                                                          .GetLocationAsync(
                                                                               new GeolocationRequest
                                                                               {
                                                                                   DesiredAccuracy = GeolocationAccuracy.Best
                                                                               }, cancelTokenSource.Token)
                                                                          .ToObservable(RxApp.TaskpoolScheduler)
                                                                          .Select(l =>
                                                                           {
                                                                               (bool status, Position? selectedLocation) result =
                                                                                   l is null ||
                                                                                   (l.Latitude == 0 &&
                                                                                    l.Longitude == 0)
                                                                                       ? (false, null)
                                                                                       : (true,
                                                                                          new
                                                                                              Position
                                                                                          (l.Latitude,
                                                                                           l.Longitude));
                                                                               return result;
                                                                           })
                                                                          .Catch<(bool, Position?),
                                                                               TaskCanceledException>(_ =>
                                                                            {
                                                                                // On timeout, moves to the main thread, shows an
                                                                                // alert from the app resources and then returns
                                                                                // (false, null).
                                                                                return Observable
                                                                                       .Return<(bool, Position?)>((false, null))
                                                                                       .ObserveOn(RxApp.MainThreadScheduler)
                                                                                       .SelectMany(async defaultPosition =>
                                                                                        {
                                                                                            await _pageDialogService
                                                                                                  .DisplayAlertAsync(null,
                                                                                                                     AppResources
                                                                                                                         ._215,
                                                                                                                     AppResources
                                                                                                                         ._14)
                                                                                                  .ConfigureAwait(true);
                                                                                            return defaultPosition;
                                                                                        });
                                                                            })
                                                                          .Catch<(bool, Position?),
                                                                               FeatureNotEnabledException>(_ =>
                                                                            {
                                                                                // FeatureNotEnabledException comes from
                                                                                // Xamarin.Essentials when location services are
                                                                                // turned off; it gets its own alert and also ends
                                                                                // with (false, null).
                                                                                return Observable
                                                                                       .Return<(bool, Position?)>((false, null))
                                                                                       .ObserveOn(RxApp.MainThreadScheduler)
                                                                                       .SelectMany(async defaultPosition =>
                                                                                        {
                                                                                            await _pageDialogService
                                                                                                  .DisplayAlertAsync(null,
                                                                                                                     AppResources
                                                                                                                         ._216,
                                                                                                                     AppResources
                                                                                                                         ._14)
                                                                                                  .ConfigureAwait(true);
                                                                                            return defaultPosition;
                                                                                        });
                                                                            });
                                                               });
                                  }

                                  // A true flag opens the location picker popup, seeded with the
                                  // current SelectedLocation under the "Location" key.
                                  return _popUpService
                                         .ShowResultPopUpAsync<Position?>("PopUp_LocationSelector",
                                             new NavigationParameters
                                             {
                                                 {
                                                     "Location",
                                                     SelectedLocation
                                                 }
                                             })
                                         .ToObservable(RxApp.MainThreadScheduler)
                                         .Select(result =>
                                          {
                                              // A position from the popup counts as success; a
                                              // popup closed without a position returns (false,
                                              // null).
                                              if (result.HasValue)
                                                  return (true, result);
                                              return (false, null);
                                          });
                              });
        }

        /// <summary>
        /// Builds the address in the shape of the user type and closes the popup with (true,
        /// address).
        /// </summary>
        private async Task ExecuteAddNewAddressCommand()
        {
            // Flag tests, checked in order; since UserType is always exactly Normal or Commercial,
            // exactly one branch runs.
            if ((UserType & UserType.Normal) != 0)
            {
                // Builds an Address from the Normal fields, with the state name, area name and
                // area code taken from the validated selections.
                await _popUpService.Dismiss(DismissToken, (true, new Address(0,
                                                                             Street,
                                                                             SpecialMark,
                                                                             true,
                                                                             0,
                                                                             ApartmentNumber,
                                                                             FloorNumber,
                                                                             HomeNumber,
                                                                             null,
                                                                             SelectedState!.Name,
                                                                             SelectedArea!.Name,
                                                                             SelectedArea!.Code,
                                                                             null,
                                                                             null,
                                                                             null
                                                                             ))).ConfigureAwait(true);
            }
            else if ((UserType & UserType.Commercial) != 0)
            {
                // Builds a CustomerAddress from the governorate and city; the region is optional
                // and passed as null when absent, and a missing position is written as 0 latitude
                // and 0 longitude.
                await _popUpService.Dismiss(DismissToken, (true, new CustomerAddress(
                                                               0,
                                                               Street,
                                                               SpecialMark,
                                                               true,
                                                               0,
                                                               SelectedGovernorate!.Name,
                                                               SelectedGovernorate!.Code,
                                                               SelectedCity!.Name,
                                                               SelectedCity!.Code,
                                                               SelectedRegion?.Name,
                                                               SelectedRegion?.Code,
                                                               SelectedLocation?.Latitude ?? 0,
                                                               SelectedLocation?.Longitude ?? 0
                                                               ))).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Closes the popup with (false, null), which the caller reads as no address.
        /// </summary>
        private async Task ExecuteCancelCommand()
        {
            // Depends on DismissToken having been set by Initialize.
            await _popUpService.Dismiss(DismissToken, (false, null)).ConfigureAwait(true);
        }

        /// <summary>
        /// Runs after construction with the navigation parameters; it sets the dismiss token,
        /// refreshes configurations and seeds the form from one of three mutually exclusive
        /// parameter sources.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            if (parameters is null)
                throw new ArgumentNullException(nameof(parameters));

            // The base class sees the parameters before this class reads them.
            base.Initialize(parameters);

            // Must come before any add or cancel, because both dismiss through this token.
            _popUpService.SetDismissToken(this, parameters);

            // Refreshes the info message on every Initialize, in addition to reloads triggered by
            // ConfigurationsUpdated.
            UpdateConfigurationsCommand
                .Execute()
                .Subscribe(_ => { }, ExceptionHandler.Handle);

            // Loads states on every Initialize, even for Commercial users, for whom the state list
            // is hidden.
            LoadStatesCommand.Execute().Subscribe(_ => { }, ExceptionHandler.Handle);

            // An "Address" parameter takes priority over all the other keys and means editing a
            // Normal address.
            if (parameters.TryGetValue("Address", out Address address) &&
                address is not null)
            {
                // Commercial selections are cleared so that no stale governorate, city or region
                // survives into the edit.
                SelectedGovernorate = null;
                SelectedCity = null;
                SelectedRegion = null;

                HomeNumber = address.HomeNumber;
                FloorNumber = address.FloorNumber;
                ApartmentNumber = address.ApartmentNumber;
                Street = address.Street;
                SpecialMark = address.SpecialMark;
                // Clearing the state also clears the area list, so the area placeholder below
                // stays unresolved until the user picks a state and its areas load.
                SelectedState = null;
                // Restores the area as a placeholder made from the saved code and name;
                // reconciliation swaps in the listed area once a matching list arrives.
                SelectedArea = new AreaDto(address.AreaCode, address.Area);
                SelectedLocation = null;
            }
            else if (parameters.TryGetValue("CustomerAddress", out CustomerAddress customerAddress) &&
                     customerAddress is not null)
            {
                // Editing a CustomerAddress: governorate and city are rebuilt from the saved codes
                // and names, which also triggers the city and region loads.
                SelectedGovernorate = new GovernorateDto(customerAddress.GovernorateCode, customerAddress.GovernorateName);
                SelectedCity = new CityDto(customerAddress.CityCode, customerAddress.CityName);
                // The customer address's area fields fill the region; when the area code is blank,
                // SelectedRegion is left as it was.
                if (string.IsNullOrWhiteSpace(customerAddress.AreaCode) == false)
                {
                    SelectedRegion = new RegionDto(customerAddress.AreaCode!, customerAddress.AreaName ?? string.Empty);
                }

                // Normal-only fields are cleared for a Commercial edit.
                HomeNumber = null;
                FloorNumber = null;
                ApartmentNumber = null;
                Street = customerAddress.Street;
                SpecialMark = customerAddress.SpecialMark;
                SelectedState = null;
                SelectedArea = null;
                // Restores the saved position; a saved (0, 0) is kept as a position, but it is not
                // reverse-geocoded.
                SelectedLocation = new Position(customerAddress.Latitude, customerAddress.Longitude);
            }
            else
            {
                // With no whole address, each field is read from its own key; a full DTO takes
                // priority over a bare code, and a bare code becomes a placeholder with an empty
                // name.
                if (parameters.TryGetValue("Governorate", out GovernorateDto governorate))
                {
                    SelectedGovernorate = governorate;
                }
                else if (parameters.TryGetValue("GovernorateCode",
                                                out string governorateCode) &&
                         string.IsNullOrWhiteSpace(governorateCode) == false)
                {
                    // Example: a GovernorateCode "ab" gives a placeholder named ""; when the list
                    // holds code "AB", reconciliation replaces it with that item and its name.
                    SelectedGovernorate = new GovernorateDto(governorateCode, string.Empty);
                }

                // City follows the same rule: the DTO first, otherwise a non-blank CityCode as a
                // placeholder.
                if (parameters.TryGetValue("City", out CityDto city))
                {
                    SelectedCity = city;
                }
                else if (parameters.TryGetValue("CityCode",
                                                out string cityCode) &&
                         string.IsNullOrWhiteSpace(cityCode) == false)
                {
                    SelectedCity = new CityDto(cityCode, string.Empty);
                }
                // Region follows the same rule; a region placeholder is replaced once that city's
                // regions load.
                if (parameters.TryGetValue("Region", out RegionDto region))
                {
                    SelectedRegion = region;
                }
                else if (parameters.TryGetValue("RegionCode",
                                                out string regionCode) &&
                         string.IsNullOrWhiteSpace(regionCode) == false)
                {
                    SelectedRegion = new RegionDto(regionCode, string.Empty);
                }
                // Text fields are copied as given, so an empty or whitespace value will fail a
                // visible field's validation.
                if (parameters.TryGetValue("HomeNumber", out string homeNumber))
                {
                    HomeNumber = homeNumber;
                }

                if (parameters.TryGetValue("FloorNumber", out string floorNumber))
                {
                    FloorNumber = floorNumber;
                }

                if (parameters.TryGetValue("ApartmentNumber",
                                           out string apartmentNumber))
                {
                    ApartmentNumber = apartmentNumber;
                }

                if (parameters.TryGetValue("Street", out string street))
                {
                    Street = street;
                }

                if (parameters.TryGetValue("SpecialMark", out string specialMark))
                {
                    SpecialMark = specialMark;
                }

                // State follows the DTO-then-code rule; setting it also starts the load of its
                // areas.
                if (parameters.TryGetValue("State", out StateDto state))
                {
                    SelectedState = state;
                }
                else if (parameters.TryGetValue("StateCode",
                                                out string stateCode) &&
                         string.IsNullOrWhiteSpace(stateCode) == false)
                {
                    SelectedState = new StateDto(stateCode, string.Empty);
                }

                // Area follows the DTO-then-code rule, and its placeholder resolves once the
                // selected state's areas are loaded.
                if (parameters.TryGetValue("Area", out AreaDto area))
                {
                    SelectedArea = area;
                }
                else if (parameters.TryGetValue("AreaCode", out string areaCode) &&
                         string.IsNullOrWhiteSpace(areaCode) == false)
                {
                    SelectedArea = new AreaDto(areaCode, string.Empty);
                }

                // A "Location" value is taken as given.
                if (parameters.TryGetValue("Location", out Position location))
                    SelectedLocation = location;
            }

            // When the key is present, whatever its value, GPS acquisition starts at once, so the
            // sign-up flow gets a device position without the user asking for one.
            if (parameters.TryGetValue("IsPartOfSignUpProcess",
                                       out bool isPartOfSignUpProcess))
            {
                IsPartOfSignUpProcess = isPartOfSignUpProcess;
                // Passing false chooses the device GPS path; a success overwrites any location
                // restored above.
                GoToLocationSelectorCommand.Execute(false)
                                           .Subscribe(_ => { }, ExceptionHandler.Handle);
            }

            // The non-short-circuit | still reads a value: a missing key gives true, and a present
            // key gives its own value. Example: no key gives true, and IsCancellable=false gives
            // false.
            IsCancellable = parameters.TryGetValue("IsCancellable", out bool isCancellable) == false
                            | isCancellable;
        }

        /// <summary>
        /// Cache key selector: every DTO is identified by its Code, so two items with the same code
        /// take a single cache slot.
        /// </summary>
        private static readonly Func<MinimalIdentifiableDto, string> _minimalIdentifiableDtoKeySelector =
            s => s.Code;

        /// <summary>
        /// Used by EditDiff to decide whether an item whose key already exists must be replaced;
        /// the == operator used is the one the DTO type defines.
        /// </summary>
        private static readonly Func<GovernorateDto, GovernorateDto, bool> _governorateDtoEqualityComparer =
            (f, s) => f == s;

        private static readonly Func<CityDto, CityDto, bool> _cityDtoEqualityComparer =
            (f, s) => f == s;

        private static readonly Func<RegionDto, RegionDto, bool> _regionDtoEqualityComparer =
            (f, s) => f == s;

        private static readonly Func<StateDto, StateDto, bool> _stateDtoEqualityComparer =
            (f, s) => f == s;
        private static readonly Func<AreaDto, AreaDto, bool> _areaDtoEqualityComparer =
            (f, s) => f == s;
    }
}
