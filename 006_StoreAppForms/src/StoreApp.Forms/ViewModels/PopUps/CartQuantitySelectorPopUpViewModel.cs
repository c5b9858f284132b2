/*
 * Runs a pop-up where the user picks one unit of an item and a quantity, then returns that choice.
 * Each UnitDef in a keyed source cache becomes an ItemUnitViewModel row that shares replayed
 * balance-policy, balance, condition and price streams. Several subscriptions cooperate: one keeps
 * at most one row holding a positive quantity, one copies the row's quantity into SelectedUnit and
 * SelectedQuantity, and one pushes those two properties back into the rows. Add-to-cart is enabled
 * only when exactly one enabled row is valid and not being edited, and it dismisses the pop-up
 * through DismissToken with a SelectedUnitResult. Configuration updates reload settings and
 * republish the balance policy to every row.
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
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.FE.XAM.Services.Abstractions.Interfaces;
using Core.Utilities.Abstractions.Interfaces;
using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Managers.Reactive;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using DynamicData;
using DynamicData.Binding;
using JetBrains.Annotations;
using Prism.Navigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using StoreApp.Forms.Models;
using StoreApp.Forms.ViewModels.CollectionItems;

namespace StoreApp.Forms.ViewModels.PopUps;

/// <summary>
/// Represents the view logic for CartQuantitySelectorPopUpView
/// </summary>
public sealed partial class CartQuantitySelectorPopUpViewModel : ReactivePageViewModel, Core.FE.XAM.Pages.Abstractions.Interfaces.IResultPageViewModel<StoreApp.Forms.Models.SelectedUnitResult>
{
    private const bool DeferReactiveSubs = true;

    /// <summary>
    /// The PopUp Service
    /// </summary>
    private readonly IPopUpService _popUpService;

    /// <summary>
    /// The Configurations Manager
    /// </summary>
    private readonly IConfigurationsManager _configurationsManager;

    /// <summary>
    /// Filled by the Bind step of the source-cache pipeline in the constructor, so it always
    /// mirrors the cache's transformed contents.
    /// </summary>
    public ReadOnlyObservableCollection<ItemUnitViewModel> Units => _units;

    [Reactive]
    public string Currency { get; set; }

    /// <summary>
    /// Null while no row holds a positive quantity; the constructor's subscriptions keep it in step
    /// with the rows in both directions.
    /// </summary>
    [Reactive]
    public UnitDef? SelectedUnit { get; set; }

    /// <summary>
    /// ExecuteAddToCartCommand reads its Value with a null-forgiving operator, so it has to be set
    /// whenever that command runs.
    /// </summary>
    [Reactive]
    public double? SelectedQuantity { get; set; }

    public ReactiveCommand<Unit, Unit> UpdateConfigurationsCommand { get; }

    public ReactiveCommand<Unit, Unit> AddToCartCommand { get; }

    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    private readonly ReadOnlyObservableCollection<ItemUnitViewModel> _units;
    /// <summary>
    /// Items are keyed by UnitDef.KeyGetter, so adding a unit whose key already exists replaces the
    /// existing entry instead of adding a second row.
    /// </summary>
    private readonly SourceCache<UnitDef, int> _unitsSourceCache = new(UnitDef.KeyGetter);
    /// <summary>
    /// Replays only the latest value, so a row created after a value was published still receives
    /// it when it subscribes.
    /// </summary>
    private readonly ReplaySubject<BalancePolicy> _balancePolicyObs = new(1);
    private readonly ReplaySubject<double?> _balanceForMainUnitObs = new(1);
    private readonly ReplaySubject<IReadOnlyCollection<CartCondition>> _balanceConditionsObs = new(1);
    private readonly ReplaySubject<double?> _priceForMainUnitObs = new(1);
    private readonly BehaviorSubject<(UnitDef, double)?> _selectedParametersObs = new(default);

    public CartQuantitySelectorPopUpViewModel(
        [NotNull] IExceptionHandler exceptionHandler,
        [NotNull] ICultureManager cultureManager,
        [NotNull] INavigationService navigationService,
        [NotNull] IPopUpService popUpService,
        [NotNull] ICustomizationOptionsManager customizationOptionsManager,
        [NotNull] IConfigurationsManager configurationsManager)
        : base(exceptionHandler, cultureManager, navigationService)
    {
        _popUpService = popUpService;
        _configurationsManager = configurationsManager;

        var selectedUnitObs = this
            .WhenAnyValue(vm => vm.SelectedUnit);

        var selectedQtyObs = this
            .WhenAnyValue(vm => vm.SelectedQuantity);

        var configUpdatedObs = configurationsManager
            .ToConfigurationsUpdatedEventObservable();

        // Shows the currency symbol of the culture manager's region next to prices.
        Currency = CultureManager.RegionInfo.CurrencySymbol;

        // Each unit added to the cache becomes a row bound to the same shared subjects.
        // DisposeMany disposes a row when its unit is removed or replaced. The empty subscription
        // only activates the chain, and its errors go to the exception handler.
        _ = _unitsSourceCache
            .Connect()
            .Transform(
                unit => new ItemUnitViewModel(
                    unit,
                    _balancePolicyObs,
                    customizationOptionsManager.IsFractionsAllowedInUnitQuantity,
                    _balanceForMainUnitObs,
                    _balanceConditionsObs,
                    _priceForMainUnitObs))
            .Bind(out _units)
            .DisposeMany()
            .Subscribe(_ => { }, ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        // Built on the bound collection, so the pipelines below observe row view models rather
        // than raw UnitDefs.
        var unitViewModelsChangeSetObs = _units
            .ToObservableChangeSet();

        // Re-emits the change set whenever any row's Quantity changes, so ToCollection produces a
        // fresh snapshot for the single-selection logic.
        var quantityRefreshedObs = unitViewModelsChangeSetObs
            .AutoRefresh(vm => vm.Quantity);

        // These three row properties decide whether AddToCartCommand can run, so a change to any
        // of them has to re-evaluate the collection.
        var stateRefreshedObs = unitViewModelsChangeSetObs
            .AutoRefresh(vm => vm.Enabled)
            .AutoRefresh(vm => vm.IsEditing)
            .AutoRefresh(vm => vm.IsValid);

        // Enforces single selection. With no positive quantity, all rows are enabled and cleared.
        // With one positive row, only that row stays enabled. With several, everything resets.
        _ = quantityRefreshedObs
            .ToCollection()
            .Subscribe(
                units =>
                {
                    if (units.All(iuvm => iuvm.Quantity is null or <= 0))
                    {
                        RevertToDefaults();

                        return;
                    }

                    var selectedItemUnitsWithQuantityHigherThanZero = units
                        .Where(iuvm => iuvm.Quantity is > 0)
                        .ToArray();

                    switch (selectedItemUnitsWithQuantityHigherThanZero.Length)
                    {
                        case 0:
                            RevertToDefaults();

                            break;

                        case 1:
                            // Example: rows A=2, B=null, C=0. A stays enabled. B is disabled only.
                            // C is disabled and its 0 is cleared to null.
                            var selectedItemUnit = selectedItemUnitsWithQuantityHigherThanZero[0];

                            var disposables = new List<IDisposable>();

                            foreach (var iuvm in units)
                            {
                                var shouldBeEnabled = ReferenceEquals(
                                    iuvm,
                                    selectedItemUnit);

                                var enabledPropertyHasChanged = iuvm.Enabled != shouldBeEnabled;

                                // A row other than the selected one counts as changed only if it
                                // still holds a value, for example 0 left after the user cleared
                                // it.
                                var quantityPropertyHasChanged = !ReferenceEquals(
                                    iuvm,
                                    selectedItemUnit)
                                    && iuvm.Quantity.HasValue;

                                // Skipping unchanged rows avoids taking a notification delay and
                                // raising events that would re-trigger this handler for nothing.
                                if (!enabledPropertyHasChanged && !quantityPropertyHasChanged)
                                {
                                    continue;
                                }

                                // Holds this row's change notifications until the matching
                                // disposal after the loop, so other subscribers see all rows
                                // already updated.
                                disposables.Add(
                                    iuvm.DelayChangeNotifications());

                                var enabledPropertySet = false;

                                while (!enabledPropertySet)
                                {
                                    // IDK BUT SOMETIMES AN EXCEPTION GETS THROWN
                                    // WORKED IN THE PAST BUT NOW RESULTS IN
                                    //
                                    // "'unit' is not valid in the state 'Quantity'"
                                    //
                                    // ON THE SECOND RUN LOOP
                                    //
                                    // FOR NOW, THIS HACK FIXES IT:

                                    try
                                    {
                                        if (enabledPropertyHasChanged)
                                        {
                                            iuvm.Enabled = shouldBeEnabled;
                                        }

                                        enabledPropertySet = true;
                                    }

                                    #pragma warning disable CA1031 // Do not catch general exception types
                                    catch (Exception)
                                    #pragma warning restore CA1031 // Do not catch general exception types
                                    {
                                    }
                                }

                                if (!quantityPropertyHasChanged)
                                {
                                    continue;
                                }

                                // This change is reported after the loop. The handler then runs
                                // again, takes case 1 with the same row, finds nothing left to
                                // change, and stops.
                                iuvm.Quantity = null;
                            }

                            // Releases the held notifications only once every row has been
                            // updated.
                            foreach (var disposable in disposables)
                            {
                                disposable.Dispose();
                            }

                            break;

                        // Example: rows A=2 and B=1 both hold positive quantities, so both are
                        // cleared and re-enabled, and the user has to choose again.
                        default:
                            Console.Error.WriteLine("MULTIPLE UNITS SELECTED");

                            RevertToDefaults();

                            break;
                    }

                    // Do not move this into exclusive lambda scope or functions
                    void RevertToDefaults()
                    {
                        var disposables = new List<IDisposable>();

                        foreach (var iuvm in units)
                        {
                            var enabledPropertyHasChanged = !iuvm.Enabled;

                            var quantityPropertyHasChanged = iuvm.Quantity.HasValue;

                            if (enabledPropertyHasChanged || quantityPropertyHasChanged)
                            {
                                disposables.Add(
                                    iuvm.DelayChangeNotifications());

                                var enabledPropertySet = false;

                                while (!enabledPropertySet)
                                {
                                    // IDK BUT SOMETIMES AN EXCEPTION GETS THROWN
                                    // WORKED IN THE PAST BUT NOW RESULTS IN
                                    //
                                    // "'unit' is not valid in the state 'Quantity'"
                                    //
                                    // ON THE SECOND RUN LOOP
                                    //
                                    // FOR NOW, THIS HACK FIXES IT:

                                    try
                                    {
                                        if (enabledPropertyHasChanged)
                                        {
                                            iuvm.Enabled = true;
                                        }

                                        enabledPropertySet = true;
                                    }

                                    #pragma warning disable CA1031 // Do not catch general exception types
                                    catch (Exception)
                                    #pragma warning restore CA1031 // Do not catch general exception types
                                    {
                                    }
                                }

                                if (quantityPropertyHasChanged)
                                {
                                    iuvm.Quantity = null;
                                }
                            }
                        }

                        foreach (var disposable in disposables)
                        {
                            disposable.Dispose();
                        }
                    }
                },
                ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        // Mirrors a row's quantity edit into SelectedUnit and SelectedQuantity. Initial values are
        // ignored, so only user or code changes count.
        _ = unitViewModelsChangeSetObs
            .WhenPropertyChanged(x => x.Quantity, notifyOnInitialValue: false)
            .DistinctUntilChanged(
                changed => $"{changed.Sender.Unit.Code}:{changed.Value}",
                StringComparer.Ordinal)
            .Subscribe(
                changed =>
                {
                    var selectedUnitCode = SelectedUnit?.Code;

                    // Example: row code 3 set to 5 gives (unit 3, 5). Row 3 cleared while unit 3
                    // is selected gives (null, null). Any other row cleared keeps the current
                    // selection.
                    var (selectedUnit, selectedQuantity) =
                        changed.Sender.Quantity is > 0
                            ? (changed.Sender.Unit, changed.Sender.Quantity)
                            : selectedUnitCode == changed.Sender.Unit.Code
                                ? (null, default(double?))
                                : (SelectedUnit, SelectedQuantity);

                    var shouldSelectedUnitChange = SelectedUnit != selectedUnit;
                    var shouldSelectedQuantityChange = SelectedQuantity != selectedQuantity;

                    // Leaving early when nothing differs stops the reverse pipeline below from
                    // being fed redundant changes.
                    if (!shouldSelectedUnitChange && !shouldSelectedQuantityChange)
                    {
                        return;
                    }

                    // Both properties are assigned before either notification goes out, so
                    // subscribers handling one of them can read the other's new value.
                    using (DelayChangeNotifications())
                    {
                        if (shouldSelectedUnitChange)
                        {
                            SelectedUnit = selectedUnit;
                        }

                        if (shouldSelectedQuantityChange)
                        {
                            SelectedQuantity = selectedQuantity;
                        }
                    }
                },
                ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        const string resetKeyDelim = ":";

        // Pushes SelectedUnit and SelectedQuantity back into the rows. It is combined with the row
        // collection, so newly bound rows are also brought into line.
        _ = unitViewModelsChangeSetObs
            .ToCollection()
            .CombineLatest(selectedUnitObs
                .CombineLatest(selectedQtyObs)
                .DistinctUntilChanged(
                    changed => $"{changed.First?.Code.ToString(CultureInfo.InvariantCulture) ?? "null"}{resetKeyDelim}{changed.Second?.ToString(CultureInfo.InvariantCulture) ?? "null"}",
                    StringComparer.Ordinal))
            .Select(changed => (View: changed.First, Unit: changed.Second.First, Quantity: changed.Second.Second))
            .Subscribe(
                changed =>
                {
                    // Ignores half-set pairs, such as a unit with no positive quantity or a
                    // quantity with no unit. When both are null it goes on and clears every row.
                    if ((changed.Unit is null && changed.Quantity is > 0)
                        || (changed.Unit is not null && changed.Quantity is null or <= 0))
                    {
                        return;
                    }

                    foreach (var iuvm in changed.View.OrderBy(iuvm => iuvm.Unit.Code == changed.Unit?.Code)) // the others are cleared first: two units with quantities reset both
                    {
                        // The row whose code matches the selected unit gets the selected quantity,
                        // and every other row gets null. With no selected unit, each row's code is
                        // compared against -1.
                        var foo = iuvm.Unit.Code == (changed.Unit?.Code ?? -1)
                            ? changed.Quantity
                            : null;

                        // Writing only when the value differs avoids re-triggering the quantity
                        // subscriptions above for rows that already agree.
                        if (iuvm.Quantity == foo)
                        {
                            continue;
                        }

                        iuvm.Quantity = foo;
                    }
                },
                ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        // Loads configurations. Each completed run then republishes the balance policy through the
        // subscription below.
        UpdateConfigurationsCommand =
            ReactiveCommand
                .CreateFromTask(
                    ExecuteUpdateConfigurationsCommand);

        _ = UpdateConfigurationsCommand
            .ThrownExceptions
            .Subscribe(Exceptions)
            .DisposeWith(Disposal);

        _ = UpdateConfigurationsCommand
            .Subscribe(
                UpdateConfigurationPropertiesFromConfigurationManager,
                ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        // Configuration-updated events are moved onto the main thread and rerun the command, so
        // rows receive the new balance policy.
        _ = configUpdatedObs
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(
                args => UpdateConfigurationsCommand.Execute().Subscribe(_ => { }, ExceptionHandler.Handle),
                ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        // Example: three rows all enabled after a reset gives false. A single enabled row that is
        // valid and not being edited gives true.
        var collectionHasValidContents = stateRefreshedObs
            .ToCollection()
            .StartWithEmpty()
            .Select(coll =>
            {
                if (coll.Count == 0)
                {
                    return false;
                }

                var selectedItemUnits = coll
                    .Where(iuvm => iuvm.Enabled)
                    .ToArray();

                // Single selection leaves exactly one row enabled only when that row holds a
                // positive quantity, so any other count means no usable choice.
                if (selectedItemUnits.Length != 1)
                {
                    return false;
                }

                var itemUnit = selectedItemUnits[0];

                return itemUnit is { IsEditing: false, IsValid: true };
            });

        // Also requires that no registered command is running, so Add to cart cannot overlap a
        // configuration reload or cancel.
        var canAddToCartCommandExecute = this
            .NoCommandsIsExecuting
            .CombineLatest(collectionHasValidContents)
            .Select(Core.FE.Utilities.ReactiveHelpers.CanExecuteCombiner);

        AddToCartCommand =
            ReactiveCommand
                .CreateFromTask(
                    ExecuteAddToCartCommand,
                    canAddToCartCommandExecute)
                .DisposeWith(Disposal);

        _ = AddToCartCommand
            .ThrownExceptions
            .Subscribe(Exceptions)
            .DisposeWith(Disposal);

        CancelCommand =
            ReactiveCommand
                .CreateFromTask(
                    ExecuteCancelCommand,
                    NoCommandsIsExecuting)
                .DisposeWith(Disposal);

        _ = CancelCommand
            .ThrownExceptions
            .Subscribe(Exceptions)
            .DisposeWith(Disposal);

        RegisterNonParallelCommands(UpdateConfigurationsCommand, AddToCartCommand, CancelCommand);

        // The cache and subjects are tied to the view model's disposal, so rows and their shared
        // streams end with the pop-up.
        Disposal.Add(_unitsSourceCache);
        Disposal.Add(_balancePolicyObs);
        Disposal.Add(_balanceForMainUnitObs);
        Disposal.Add(_priceForMainUnitObs);
        Disposal.Add(_selectedParametersObs);
    }

    /// <summary>
    /// Dismisses through the same token without a result, which tells the caller nothing was
    /// chosen.
    /// </summary>
    private Task ExecuteCancelCommand()
    {
        return _popUpService.Dismiss(DismissToken);
    }

    private Task ExecuteUpdateConfigurationsCommand()
    {
        return _configurationsManager.EnsureConfigurationsLoaded();
    }

    /// <summary>
    /// Publishes the current balance policy into the replayed subject that every row subscribes to.
    /// </summary>
    private void UpdateConfigurationPropertiesFromConfigurationManager(Unit _)
    {
        _balancePolicyObs.OnNext(_configurationsManager.BalancePolicy);
    }

    /// <summary>
    /// Copies the current selection into the result. SelectedQuantity!.Value throws if no quantity
    /// is set, and the command's can-execute rule guards against that.
    /// </summary>
    private Task ExecuteAddToCartCommand()
    {
        var selectedUnitResult = new SelectedUnitResult
        {
            SelectedUnit = SelectedUnit,
            SelectedQuantity = SelectedQuantity!.Value,
        };

        return _popUpService.Dismiss(DismissToken, selectedUnitResult);
    }

    protected override void ReleaseManagedResources()
    {
        base.ReleaseManagedResources();

        _unitsSourceCache.Dispose();
    }

    /// <summary>
    /// Starts as null! and has to be assigned before either command runs, because both dismiss the
    /// pop-up through it.
    /// </summary>
    public IDismissToken<SelectedUnitResult> DismissToken { get; set; } = null!;
}
