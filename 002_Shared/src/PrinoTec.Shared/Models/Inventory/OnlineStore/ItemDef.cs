/*
 * Models one online-store item as a reactive view model: the JSON constructor cleans up the server
 * fields, then SetUpCalculatedProperties turns them into a network of observables. Price, price
 * before discount, balance and the Units collection feed that network. It derives the main,
 * default and displayed unit, effective main-unit prices, displayed-unit balance and prices, and
 * whether a before-discount price is shown. Each derived value is exposed both as an observable
 * and as a property backed by an ObservableAsPropertyHelper that is disposed with the view model.
 * Equality compares the server fields, with tolerances for numbers and order-independent
 * collection checks, and the copy constructor gives a clone its own collections, units and
 * pipelines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PrinoTec.Shared.Calculators;
using PrinoTec.Shared.Enums;
using Core.Extensions;
using Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;
using Core.Utilities;
using Core.Utilities.Comparers;
using DynamicData;
using DynamicData.Binding;
using EnumsNET;
using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
#nullable disable warnings

namespace PrinoTec.Shared.Models.Inventory.OnlineStore {
    [DebuggerDisplay($"{{{nameof(ToInitializedObjectPropertiesString)}(),nq}}")]
    public partial class ItemDef : BaseReactiveViewModel, IEquatable<ItemDef>, ICloneable {
        /// <summary>
        /// Keys an item by Code, which both constructors set and the JSON constructor refuses to
        /// leave null or whitespace, so every constructed item has a non-blank key.
        /// </summary>
        public static readonly Func<ItemDef, string> KeyGetter = (itemDef) => itemDef.Code;
        /// <summary>
        /// Goes through operator ==, which reaches the Equals(object) override, so two distinct
        /// instances with the same server data compare equal rather than by reference.
        /// </summary>
        public static readonly Func<ItemDef, ItemDef, bool> EqualityComparer = (left, right) => left == right;

        /// <remarks>
        /// Sets a value that indicates whether reactive subscriptions are deferred until first access, or immediately subscribed.
        /// Letting all these properties activate until first read improves application performance when designing lists of data, introducing
        ///   also the unwonted side effect of a value subscription that never takes place.
        /// </remarks>
        private const bool DeferReactiveSubs = true;

        /// <summary>
        /// Each helper caches the latest value of one derived observable and backs the matching
        /// read-only property further down; all are assigned once in SetUpCalculatedProperties, so
        /// reading a derived property works only after a constructor has called it.
        /// </summary>
        private ObservableAsPropertyHelper<double?> _finalPriceForMainUnitOaph;
        private ObservableAsPropertyHelper<UnitDef> _mainUnitOaph;
        private ObservableAsPropertyHelper<double?> _effectivePriceForMainUnitOaph;
        private ObservableAsPropertyHelper<double?> _effectivePriceForMainUnitBeforeDiscountOaph;
        private ObservableAsPropertyHelper<double?> _effectiveFinalPriceForMainUnitOaph;
        private ObservableAsPropertyHelper<UnitDef> _defaultUnitOaph;
        private ObservableAsPropertyHelper<UnitDef> _displayedUnitOaph;
        private ObservableAsPropertyHelper<double?> _balanceForDisplayedUnitOaph;
        private ObservableAsPropertyHelper<double?> _priceForDisplayedUnitOaph;
        private ObservableAsPropertyHelper<double?> _priceBeforeDiscountForDisplayedUnitOaph;
        private ObservableAsPropertyHelper<bool> _shouldShowBeforePriceOaph;
        private ObservableAsPropertyHelper<double?> _finalPriceForDisplayedUnitOaph;
        private ObservableAsPropertyHelper<bool> _isThereOtherUnitsOaph;

        /// <summary>
        /// Immutable snapshot of what CalculateUnitsInfo picks out of the Units list, from which
        /// the per-field unit observables are projected.
        /// </summary>
        internal sealed class UnitsInfo : IEquatable<UnitsInfo> {
            public UnitsInfo(UnitDef mainUnit, UnitDef defaultUnit, UnitDef displayedUnit, double? attemptedPriceForMainUnit, double? attemptedPriceForMainUnitBeforeDiscount, double? attemptedFinalPriceForMainUnit, bool isThereOtherUnits) {
                MainUnit = mainUnit;
                DefaultUnit = defaultUnit;
                DisplayedUnit = displayedUnit;
                AttemptedPriceForMainUnit = attemptedPriceForMainUnit;
                AttemptedPriceForMainUnitBeforeDiscount = attemptedPriceForMainUnitBeforeDiscount;
                AttemptedFinalPriceForMainUnit = attemptedFinalPriceForMainUnit;
                IsThereOtherUnits = isThereOtherUnits;
            }

            /// <summary>
            /// The first unit in list order whose IsMainUnit is set, or null.
            /// </summary>
            public UnitDef MainUnit { get; }

            /// <summary>
            /// The first unit in list order whose IsDefaultUnit is set, or null.
            /// </summary>
            public UnitDef DefaultUnit { get; }

            /// <summary>
            /// Chosen as default unit, else main unit, else the first unit in the list.
            /// </summary>
            public UnitDef DisplayedUnit { get; }

            /// <summary>
            /// The first non-null PriceForMainUnit found on the main unit, then the default unit,
            /// then any unit; the item's own price is used instead when this is not above zero.
            /// </summary>
            public double? AttemptedPriceForMainUnit { get; }

            public double? AttemptedPriceForMainUnitBeforeDiscount { get; }

            public double? AttemptedFinalPriceForMainUnit { get; }

            /// <summary>
            /// True only when a displayed unit exists and at least two units were counted.
            /// </summary>
            public bool IsThereOtherUnits { get; }

            #region Equals and GetHashCode implementation

            /// <summary>
            /// Units are compared with their == operator, while the three prices are compared with
            /// a tolerance of 0.01 through MathUtilities.
            /// </summary>
            private bool EqualsInner(UnitsInfo other) {
                return MainUnit == other.MainUnit
                    && DefaultUnit == other.DefaultUnit
                    && DisplayedUnit == other.DisplayedUnit
                    && MathUtilities.EqualWithTolerance(AttemptedPriceForMainUnit, other.AttemptedPriceForMainUnit, 0.01)
                    && MathUtilities.EqualWithTolerance(AttemptedPriceForMainUnitBeforeDiscount, other.AttemptedPriceForMainUnitBeforeDiscount, 0.01)
                    && MathUtilities.EqualWithTolerance(AttemptedFinalPriceForMainUnit, other.AttemptedFinalPriceForMainUnit, 0.01)
                    && IsThereOtherUnits == other.IsThereOtherUnits;
            }

            /// <summary>
            /// Equals pairs with GetHashCode, which hashes only whether each price has a value:
            /// prices equal within tolerance can differ slightly, and hashing their exact values
            /// would break the rule that equal objects share a hash.
            /// </summary>
            public override bool Equals(object other) {
                return ReferenceEquals(this, other) || (other is UnitsInfo objOther && EqualsInner(objOther));
            }

            // ReSharper disable once NonReadonlyMemberInGetHashCode
            public override int GetHashCode() => HashCode.Combine(
                MainUnit,
                DefaultUnit,
                DisplayedUnit,
                AttemptedPriceForMainUnit.HasValue,
                AttemptedPriceForMainUnitBeforeDiscount.HasValue,
                AttemptedFinalPriceForMainUnit.HasValue,
                IsThereOtherUnits);

            /// <summary>
            /// Routes through the static object.Equals, which handles null on either side before
            /// calling the override, so two nulls are equal and one null is not.
            /// </summary>
            public static bool operator ==(UnitsInfo? left, UnitsInfo? right) => Equals(left, right);
            public static bool operator !=(UnitsInfo? left, UnitsInfo? right) => !Equals(left, right);

            #endregion Equals and GetHashCode implementation

            /// <summary>
            /// Typed equality for IEquatable; a null argument gives false and the same instance
            /// gives true without comparing fields.
            /// </summary>
            public bool Equals(UnitsInfo other) {
                return !(other is null) && (ReferenceEquals(this, other) || EqualsInner(other));
            }
        }

        /// <summary>
        /// Tells the compiler that every helper field and every derived observable property is
        /// assigned when this method returns, so constructors that call it satisfy the nullability
        /// checks.
        /// </summary>
        [MemberNotNull(
            nameof(_finalPriceForMainUnitOaph), nameof(FinalPriceForMainUnitObs),
            nameof(_mainUnitOaph), nameof(MainUnitObs),
            nameof(_effectivePriceForMainUnitOaph), nameof(EffectivePriceForMainUnitObs),
            nameof(_effectivePriceForMainUnitBeforeDiscountOaph), nameof(EffectivePriceForMainUnitBeforeDiscountObs),
            nameof(_effectiveFinalPriceForMainUnitOaph), nameof(EffectiveFinalPriceForMainUnitObs),
            nameof(_defaultUnitOaph), nameof(DefaultUnitObs),
            nameof(_displayedUnitOaph), nameof(DisplayedUnitObs),
            nameof(_balanceForDisplayedUnitOaph), nameof(BalanceForDisplayedUnitObs),
            nameof(_priceForDisplayedUnitOaph), nameof(PriceForDisplayedUnitObs),
            nameof(_priceBeforeDiscountForDisplayedUnitOaph), nameof(PriceBeforeDiscountForDisplayedUnitObs),
            nameof(_shouldShowBeforePriceOaph), nameof(ShouldShowBeforePriceObs),
            nameof(_finalPriceForDisplayedUnitOaph), nameof(FinalPriceForDisplayedUnitObs),
            nameof(_isThereOtherUnitsOaph), nameof(IsThereOtherUnitsObs))]
        private void SetUpCalculatedProperties() {
            #region Subscribe to PriceForMainUnit and PriceForMainUnitBeforeDiscount

            // CombineLatest waits until both inputs have emitted; WhenAnyValue emits the current
            // value on subscription, so a value is produced as soon as something subscribes, and
            // again on every change of either price.
            FinalPriceForMainUnitObs = PriceForMainUnitObs
                .CombineLatest(PriceForMainUnitBeforeDiscountObs)
                .Select(CalculateFinalPrice)
                .DistinctUntilChanged();
            // DisposeWith ties the helper's subscription to the view model's Disposal, so it ends
            // when the view model is disposed; the same pattern repeats for every helper below.
            _finalPriceForMainUnitOaph = FinalPriceForMainUnitObs
                .ToProperty(this, vm => vm.FinalPriceForMainUnit, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            #endregion

            #region Subscribe to Units lookups

            // Use the units info to run calculations
            IObservable<UnitsInfo> unitsInfoObs =
                UnitsObs
                    .Select(units => units == null
                        ? Observable.Return((IReadOnlyCollection<UnitDef>?)null)
                        : units.ToObservableChangeSet()
                            .AutoRefresh(x => x.IsMainUnit)
                            .AutoRefresh(x => x.IsDefaultUnit)
                            .AutoRefresh(x => x.PriceForMainUnit)
                            .AutoRefresh(x => x.PriceForMainUnitBeforeDiscount)
                            .AutoRefresh(x => x.FinalPriceForMainUnit)
                            .ToCollection()
                            .StartWith(units))
                    .Switch()
                    .Select(CalculateUnitsInfo);

            // unitsInfoObs uses Switch, so replacing the Units collection drops the old
            // collection's change stream. For a non-null collection, AutoRefresh re-emits when a
            // unit's main or default flag or any of its three prices changes. StartWith seeds the
            // current contents, so a snapshot arrives before any change. A null collection yields
            // one all-null UnitsInfo. No sharing operator is applied, so each projection below
            // runs its own subscription of this pipeline.
            MainUnitObs = unitsInfoObs
                .Select(unitsInfo => unitsInfo.MainUnit)
                .DistinctUntilChanged();
            _mainUnitOaph = MainUnitObs
                .ToProperty(this, vm => vm.MainUnit, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            // Only the attempted main-unit price is projected here, and DistinctUntilChanged stops
            // unit changes that leave it the same from re-running the effective-price calculation.
            IObservable<double?> attemptedPriceForMainUnitObs = unitsInfoObs
                .Select(unitsInfo => unitsInfo.AttemptedPriceForMainUnit)
                .DistinctUntilChanged();
            // Prefers the price found on the units and falls back to the item's own
            // PriceForMainUnit; see CalculateEffectivePriceForMainUnit for the rule.
            EffectivePriceForMainUnitObs = attemptedPriceForMainUnitObs
                .CombineLatest(PriceForMainUnitObs)
                .Select(CalculateEffectivePriceForMainUnit)
                .DistinctUntilChanged();
            _effectivePriceForMainUnitOaph = EffectivePriceForMainUnitObs
                .ToProperty(this, vm => vm.EffectivePriceForMainUnit, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            // Same projection as above for the price before discount taken from the units.
            IObservable<double?> attemptedpPriceForMainUnitBeforeDiscountObs = unitsInfoObs
                .Select(unitsInfo => unitsInfo.AttemptedPriceForMainUnitBeforeDiscount)
                .DistinctUntilChanged();
            // Reuses CalculateEffectivePriceForMainUnit, so a unit-level price before discount
            // above zero wins over the item's own PriceForMainUnitBeforeDiscount.
            EffectivePriceForMainUnitBeforeDiscountObs = attemptedpPriceForMainUnitBeforeDiscountObs
                .CombineLatest(PriceForMainUnitBeforeDiscountObs)
                .Select(CalculateEffectivePriceForMainUnit)
                .DistinctUntilChanged();
            _effectivePriceForMainUnitBeforeDiscountOaph = EffectivePriceForMainUnitBeforeDiscountObs
                .ToProperty(this, vm => vm.EffectivePriceForMainUnitBeforeDiscount, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            // Combines the two effective values through the nullable CalculateFinalPrice overload,
            // mirroring FinalPriceForMainUnitObs but using unit-derived prices when they exist.
            EffectiveFinalPriceForMainUnitObs = EffectivePriceForMainUnitObs
                .CombineLatest(EffectivePriceForMainUnitBeforeDiscountObs)
                .Select(CalculateFinalPrice)
                .DistinctUntilChanged();
            _effectiveFinalPriceForMainUnitOaph = EffectiveFinalPriceForMainUnitObs
                .ToProperty(this, vm => vm.EffectiveFinalPriceForMainUnit, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            // Projected from the same snapshot as MainUnitObs, so it re-emits only when a
            // different unit becomes the default.
            DefaultUnitObs = unitsInfoObs
                .Select(unitsInfo => unitsInfo.DefaultUnit)
                .DistinctUntilChanged();
            _defaultUnitOaph = DefaultUnitObs
                .ToProperty(this, vm => vm.DefaultUnit, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            // DisplayedUnitObs drives all the displayed-unit calculations below, so a change of
            // default unit also changes the displayed balance and prices.
            DisplayedUnitObs = unitsInfoObs
                .Select(unitsInfo => unitsInfo.DisplayedUnit)
                .DistinctUntilChanged();
            _displayedUnitOaph = DisplayedUnitObs
                .ToProperty(this, vm => vm.DisplayedUnit, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            #endregion Subscribe to Units lookups

            #region Calculate displayed unit info

            // Follows the converter of whichever unit is currently displayed; Switch drops the
            // previous unit's stream when the displayed unit changes, and a null displayed unit
            // yields a single null factor.
            IObservable<double?> unitUpConverterObs = DisplayedUnitObs.Select(displayedUnit => displayedUnit is null
                    ? Observable.Return((double?)null)
                    : displayedUnit.UpConverterObs.Select(x => (double?)x))
                .Switch();
            // Same as the up converter, but for the displayed unit's down converter.
            IObservable<double?> unitDownConverterObs = DisplayedUnitObs.Select(displayedUnit => displayedUnit is null
                    ? Observable.Return((double?)null)
                    : displayedUnit.DownConverterObs.Select(x => (double?)x))
                .Switch();

            // The balance is always held for the main unit; here it is converted to the displayed
            // unit through BalanceCalculator with both converter factors, and nothing is emitted
            // until all three inputs have produced a value.
            BalanceForDisplayedUnitObs = BalanceForMainUnitObs
                .CombineLatest(unitUpConverterObs, unitDownConverterObs)
                .Select(CalculateBalanceForDisplayedUnit)
                .DistinctUntilChanged();
            _balanceForDisplayedUnitOaph = BalanceForDisplayedUnitObs
                .ToProperty(this, vm => vm.BalanceForDisplayedUnit, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);


            // Despite its name, this stream carries the displayed unit's own PriceObs, switched
            // like the converters so only the current displayed unit counts.
            IObservable<double?> unitPriceForMainUnit = DisplayedUnitObs.Select(displayedUnit => displayedUnit is null
                    ? Observable.Return((double?)null)
                    : displayedUnit.PriceObs.Select(x => (double?)x))
                .Switch();
            // The displayed-unit price is worked out by PriceCalculator.GetUnitPrice from the
            // effective main-unit price, the displayed unit's own price and its two converter
            // factors.
            PriceForDisplayedUnitObs = EffectivePriceForMainUnitObs
                .CombineLatest(unitPriceForMainUnit, unitUpConverterObs, unitDownConverterObs)
                .Select(CalculatePriceForDisplayedUnit)
                .DistinctUntilChanged();
            _priceForDisplayedUnitOaph = PriceForDisplayedUnitObs
                .ToProperty(this, vm => vm.PriceForDisplayedUnit, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            // Same switch as above, but over the displayed unit's PriceBeforeDiscountObs.
            IObservable<double?> unitPriceBeforeDiscountForMainUnit = DisplayedUnitObs.Select(displayedUnit => displayedUnit is null
                    ? Observable.Return((double?)null)
                    : displayedUnit.PriceBeforeDiscountObs.Select(x => (double?)x))
                .Switch();
            // Mirrors PriceForDisplayedUnitObs, starting from the effective before-discount price
            // instead of the effective price.
            PriceBeforeDiscountForDisplayedUnitObs = EffectivePriceForMainUnitBeforeDiscountObs
                .CombineLatest(unitPriceBeforeDiscountForMainUnit, unitUpConverterObs, unitDownConverterObs)
                .Select(CalculatePriceForDisplayedUnit)
                .DistinctUntilChanged();
            _priceBeforeDiscountForDisplayedUnitOaph = PriceBeforeDiscountForDisplayedUnitObs
                .ToProperty(this, vm => vm.PriceBeforeDiscountForDisplayedUnit, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            // Both ShouldShowBeforePriceObs and FinalPriceForDisplayedUnitObs read this pair, so
            // the before price is shown exactly when the pair returned by GetEffectivePrices
            // carries a PriceBeforeDiscount.
            IObservable<(double? Price, double? PriceBeforeDiscount)> displayedUnitPriceDataObs = PriceForDisplayedUnitObs
                .CombineLatest(PriceBeforeDiscountForDisplayedUnitObs)
                .Select(changed => PriceCalculator.GetEffectivePrices(changed.Item1, changed.Item2));
            // Only whether a before-discount price survives matters here, so DistinctUntilChanged
            // keeps price changes that keep that fact from re-notifying the flag.
            ShouldShowBeforePriceObs = displayedUnitPriceDataObs
                .Select(displayedPriceData => displayedPriceData.PriceBeforeDiscount.HasValue)
                .DistinctUntilChanged();
            _shouldShowBeforePriceOaph = ShouldShowBeforePriceObs
                .ToProperty(this, vm => vm.ShouldShowBeforePrice, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            // The final displayed price is the Price half of the same pair, which keeps it
            // consistent with the before-price flag.
            FinalPriceForDisplayedUnitObs = displayedUnitPriceDataObs
                .Select(displayedPriceData => displayedPriceData.Price)
                .DistinctUntilChanged();
            _finalPriceForDisplayedUnitOaph = FinalPriceForDisplayedUnitObs
                .ToProperty(this, vm => vm.FinalPriceForDisplayedUnit, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            // Taken straight from the snapshot, so it changes only when units are added, removed
            // or a displayed unit appears or disappears.
            IsThereOtherUnitsObs = unitsInfoObs
                .Select(unitsInfo => unitsInfo.IsThereOtherUnits)
                .DistinctUntilChanged();
            _isThereOtherUnitsOaph = IsThereOtherUnitsObs
                .ToProperty(this, vm => vm.IsThereOtherUnits, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            #endregion Calculate displayed unit info
        }

        #region Calculations

        /// <summary>
        /// One pass over the units, keeping the first match in list order for each role. Example: A
        /// is default with no prices, B is main with price 10, C has price 12. First is A, default
        /// is A and main is B, and the attempted price is B's 10. The displayed unit is A and
        /// IsThereOtherUnits is true. An empty list leaves everything null and gives false, the
        /// same result as a null list.
        /// </summary>
        internal static UnitsInfo CalculateUnitsInfo(IEnumerable<UnitDef?>? units) {
            if (units == null) {
                return new UnitsInfo(null, null, null, null, null, null, false);
            }
            UnitDef? firstUnit = null;
            UnitDef? defaultUnit = null;
            UnitDef? mainUnit = null;
            UnitDef? unitWithPrice = null;
            UnitDef? unitWithPriceBeforeDiscount = null;
            UnitDef? unitWithFinalPrice = null;
            var unitsAvailableCount = 0;
            foreach (UnitDef? unit in units) {
                // Stops early only once every role is filled and more than one unit was counted,
                // so the later check that more than one unit exists still gives the right answer
                // after an early exit.
                if (firstUnit != null && defaultUnit != null && mainUnit != null && unitWithPrice != null && unitWithPriceBeforeDiscount != null && unitWithFinalPrice != null && unitsAvailableCount > 1) {
                    break;
                }
                // The counter is zero only on the first iteration, so this captures the first
                // unit; later iterations assign null, which ??= ignores.
                firstUnit ??= unitsAvailableCount == 0 ? unit : null;
                // Because of ??=, a later unit with the same flag never replaces the first one
                // found.
                defaultUnit ??= unit.IsDefaultUnit ? unit : null;
                mainUnit ??= unit.IsMainUnit ? unit : null;
                // The three unitWith… fallbacks record the first unit carrying each kind of price,
                // used only when neither the main nor the default unit has one.
                unitWithPrice ??= unit?.PriceForMainUnit != null ? unit : null;
                unitWithPriceBeforeDiscount ??= unit?.PriceForMainUnitBeforeDiscount != null ? unit : null;
                unitWithFinalPrice ??= unit?.FinalPriceForMainUnit != null ? unit : null;
                unitsAvailableCount += 1;
            }

            // Fallback order is main unit, then default unit, then the first unit with a price;
            // for example, a main unit with no price and a default unit priced 8 gives 8.
            double? defaultPriceForMainUnit = mainUnit?.PriceForMainUnit
                ?? defaultUnit?.PriceForMainUnit
                ?? unitWithPrice?.PriceForMainUnit;
            double? defaultPriceForMainUnitBeforeDiscount = mainUnit?.PriceForMainUnitBeforeDiscount
                ?? defaultUnit?.PriceForMainUnitBeforeDiscount
                ?? unitWithPriceBeforeDiscount?.PriceForMainUnitBeforeDiscount;
            double? defaultFinalPriceForMainUnit = mainUnit?.FinalPriceForMainUnit
                ?? defaultUnit?.FinalPriceForMainUnit
                ?? unitWithFinalPrice?.FinalPriceForMainUnit;

            // The default unit is preferred for display over the main unit, and the first unit is
            // used only when neither flag is set anywhere.
            UnitDef? displayedUnit = defaultUnit ?? mainUnit ?? firstUnit;

            return new UnitsInfo(
                mainUnit,
                defaultUnit,
                displayedUnit,
                defaultPriceForMainUnit,
                defaultPriceForMainUnitBeforeDiscount,
                defaultFinalPriceForMainUnit,
                displayedUnit is not null && unitsAvailableCount > 1);
        }

        /// <summary>
        /// The lifted comparison is false when Attempted is null, so null, zero or negative
        /// attempted values fall back to Default: (12, 15) gives 12, (0, 15) gives 15, and (null,
        /// null) gives null.
        /// </summary>
        internal static double? CalculateEffectivePriceForMainUnit((double? Attempted, double? Default) data) {
            return data.Attempted > 0
                ? data.Attempted
                : data.Default;
        }

        private static double? CalculateFinalPrice((double Price, double PriceBeforeDiscount) data) {
            return PriceCalculator.GetEffectivePrice(data.Price, data.PriceBeforeDiscount);
        }

        /// <summary>
        /// This nullable overload is the one the Select calls above bind to, because their
        /// CombineLatest inputs are tuples of double?.
        /// </summary>
        internal static double? CalculateFinalPrice((double? Price, double? PriceBeforeDiscount) data) {
            return PriceCalculator.GetEffectivePrice(data.Price, data.PriceBeforeDiscount);
        }

        /// <summary>
        /// The tuple shape matches CombineLatest of the main-unit balance and the two converter
        /// factors, so it can be passed to Select as a method group.
        /// </summary>
        private static double? CalculateBalanceForDisplayedUnit((double Balance, double? UpConverterFactor, double? DownConverterFactor) input) {
            return BalanceCalculator.GetQuantityForUnit(input.Balance, input.UpConverterFactor, input.DownConverterFactor);
        }

        /// <summary>
        /// The tuple order matches CombineLatest of the main-unit price, the displayed unit's price
        /// and the two converter factors.
        /// </summary>
        private static double? CalculatePriceForDisplayedUnit((double? Price, double? UnitPrice, double? UpConverterFactor, double? DownConverterFactor) input) {
            return PriceCalculator.GetUnitPrice(input.Price, input.UnitPrice, input.UpConverterFactor, input.DownConverterFactor);
        }

        /// <summary>
        /// Reading Value on a deferred helper starts its subscription for good, so an unsubscribed
        /// helper is bypassed. Instead the observable is awaited for its first element through
        /// Take(1). When the helper is already subscribed, its cached value is returned at once.
        /// </summary>
        public async Task<UnitDef?> GetDisplayedUnitValue() {
            return _displayedUnitOaph.IsSubscribed switch {
                true => _displayedUnitOaph.Value,
                false => await DisplayedUnitObs.Take(1)
            };
        }

        /// <summary>
        /// Same pattern as GetDisplayedUnitValue, for the before-price flag.
        /// </summary>
        public async Task<bool> GetShouldShowBeforePriceValue() {
            return _shouldShowBeforePriceOaph.IsSubscribed switch {
                true => _shouldShowBeforePriceOaph.Value,
                false => await ShouldShowBeforePriceObs.Take(1)
            };
        }

        /// <summary>
        /// Same pattern as GetDisplayedUnitValue, for the final displayed-unit price.
        /// </summary>
        public async Task<double?> GetFinalPriceForDisplayedUnitValue() {
            return _finalPriceForDisplayedUnitOaph.IsSubscribed switch {
                true => _finalPriceForDisplayedUnitOaph.Value,
                false => await FinalPriceForDisplayedUnitObs.Take(1)
            };
        }

        #endregion

        /// <summary>
        /// Every derived property is JsonIgnore'd so only server fields round-trip through JSON;
        /// the first read of each one starts its deferred subscription.
        /// </summary>
        [JsonIgnore]
        public double? FinalPriceForMainUnit => _finalPriceForMainUnitOaph.Value;
        [JsonIgnore]
        public UnitDef MainUnit => _mainUnitOaph.Value;
        [JsonIgnore]
        public double? EffectivePriceForMainUnit => _effectivePriceForMainUnitOaph.Value;
        [JsonIgnore]
        public double? EffectivePriceForMainUnitBeforeDiscount => _effectivePriceForMainUnitBeforeDiscountOaph.Value;
        [JsonIgnore]
        public double? EffectiveFinalPriceForMainUnit => _effectiveFinalPriceForMainUnitOaph.Value;
        [JsonIgnore]
        public UnitDef DefaultUnit => _defaultUnitOaph.Value;
        /// <summary>
        /// The displayed unit is the default unit when one is flagged, otherwise the main unit,
        /// otherwise the first unit.
        /// </summary>
        [JsonIgnore]
        public UnitDef DisplayedUnit => _displayedUnitOaph.Value;
        [JsonIgnore]
        public double? BalanceForDisplayedUnit => _balanceForDisplayedUnitOaph.Value;
        [JsonIgnore]
        public double? PriceForDisplayedUnit => _priceForDisplayedUnitOaph.Value;
        [JsonIgnore]
        public double? PriceBeforeDiscountForDisplayedUnit => _priceBeforeDiscountForDisplayedUnitOaph.Value;
        [JsonIgnore]
        public bool ShouldShowBeforePrice => _shouldShowBeforePriceOaph.Value;
        [JsonIgnore]
        public double? FinalPriceForDisplayedUnit => _finalPriceForDisplayedUnitOaph.Value;

        /// <summary>
        /// Allows the user to pick another unit to use for the orders in the app
        /// </summary>
        /// <see cref="DefaultUnit"/>
        [JsonIgnore]
        public bool IsThereOtherUnits => _isThereOtherUnitsOaph.Value;

        #region Properties from server

        /// <summary>
        /// The Fody Reactive attribute weaves change notification into the setter, which is what
        /// lets the WhenAnyValue-based observables see later assignments to these server fields.
        /// </summary>
        [ReactiveUI.Fody.Helpers.Reactive]
        [JsonProperty("CategoryType", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 1)]
        public CategoryType CategoryType { get; set; }

        [ReactiveUI.Fody.Helpers.Reactive]
        [JsonProperty("BrandId", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 2)]
        public string? BrandId { get; set; }

        [ReactiveUI.Fody.Helpers.Reactive]
        [JsonProperty("SecondClassificationId", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 3)]
        public string? SecondClassificationId { get; set; }

        [ReactiveUI.Fody.Helpers.Reactive]
        [JsonProperty("Name", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 4)]
        public string? Name { get; set; }

        [ReactiveUI.Fody.Helpers.Reactive]
        [JsonProperty("EName", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 5)]
        public string? EnglishName { get; set; }

        /// <summary>
        /// Maps to the JSON name "Price"; the JSON constructor stores zero or negative values as
        /// null.
        /// </summary>
        [ReactiveUI.Fody.Helpers.Reactive]
        [JsonProperty("Price", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 7)]
        public double? PriceForMainUnit { get; set; }

        /// <summary>
        /// Like PriceForMainUnit, zero or negative values become null in the JSON constructor.
        /// </summary>
        [ReactiveUI.Fody.Helpers.Reactive]
        [JsonProperty("PriceBeforeDiscount", Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 8)]
        public double? PriceForMainUnitBeforeDiscount { get; set; }

        #region ########################## Balance for Main Unit ########################## 

        /// <summary>
        /// Maps to "Balance"; the JSON constructor clamps negative values to 0.0.
        /// </summary>
        [ReactiveUI.Fody.Helpers.Reactive]
        [JsonProperty("Balance", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 6)]
        public double BalanceForMainUnit { get; set; }

        /// <summary>
        /// Emits the current balance on subscription and again on every assignment, feeding
        /// BalanceForDisplayedUnitObs.
        /// </summary>
        [JsonIgnore]
        public IObservable<double> BalanceForMainUnitObs => this.WhenAnyValue(vm => vm.BalanceForMainUnit);

        #endregion ########################## Balance for Main Unit ########################## 

        /// <summary>
        /// Null rather than empty when the server sends no usable URLs; the JSON constructor drops
        /// null and blank entries.
        /// </summary>
        [ReactiveUI.Fody.Helpers.Reactive]
        [JsonProperty("ImageURL", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 14)]
        public ObservableCollectionExtended<Uri>? ImageUrls { get; set; }

        [ReactiveUI.Fody.Helpers.Reactive]
        [JsonProperty("DfImageURL", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 15)]
        public Uri? DefaultImageUrl { get; set; }

        [ReactiveUI.Fody.Helpers.Reactive]
        [JsonProperty("Detail", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 10)]
        public string? Detail { get; set; }

        /// <summary>
        /// Null when the server sends none or an empty dictionary.
        /// </summary>
        [ReactiveUI.Fody.Helpers.Reactive]
        [JsonProperty("FilterValues", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 13)]
        public Dictionary<CategoryType, string>? FilterValues { get; set; }

        [ReactiveUI.Fody.Helpers.Reactive]
        [JsonProperty("IsFavorite", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 11)]
        public bool IsFavorite { get; set; }

        [ReactiveUI.Fody.Helpers.Reactive]
        [JsonProperty("UnitName", Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 9)]
        public string? UnitName { get; set; }

        /// <summary>
        /// Replacing this collection re-drives the unit calculations through Switch, while adding
        /// or removing units in the current collection is picked up through its change set.
        /// </summary>
        [ReactiveUI.Fody.Helpers.Reactive]
        [JsonProperty("Units", Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 12)]
        public ObservableCollectionExtended<UnitDef>? Units { get; set; }

        #endregion

        #region ########################## Code ##########################

        /// <summary>
        /// Get-only and assigned only in the constructors, so an item's key cannot change after
        /// construction.
        /// </summary>
        [JsonProperty("Code", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 0)]
        public string Code { get; }

        #endregion ########################## Code ########################## 

        #region ########################## Main Unit Observables ########################## 

        /// <summary>
        /// Emits the current price on subscription and on every later assignment; it feeds both the
        /// final-price and effective-price calculations.
        /// </summary>
        [JsonIgnore]
        public IObservable<double?> PriceForMainUnitObs => this.WhenAnyValue(vm => vm.PriceForMainUnit);

        [JsonIgnore]
        public IObservable<double?> PriceForMainUnitBeforeDiscountObs => this.WhenAnyValue(vm => vm.PriceForMainUnitBeforeDiscount);

        /// <summary>
        /// Assigned in SetUpCalculatedProperties; the private setters on these observable
        /// properties keep them fixed after construction.
        /// </summary>
        [JsonIgnore]
        public IObservable<double?> FinalPriceForMainUnitObs { get; private set; }

        /// <summary>
        /// A change to the Units reference emits here, which is what makes unitsInfoObs switch to
        /// the new collection.
        /// </summary>
        [JsonIgnore]
        public IObservable<ObservableCollectionExtended<UnitDef>?> UnitsObs => this.WhenAnyValue(vm => vm.Units);

        [JsonIgnore]
        public IObservable<UnitDef> MainUnitObs { get; private set; }
        [JsonIgnore]
        public IObservable<double?> EffectivePriceForMainUnitObs { get; private set; }

        [JsonIgnore]
        public IObservable<double?> EffectivePriceForMainUnitBeforeDiscountObs { get; private set; }

        [JsonIgnore]
        public IObservable<double?> EffectiveFinalPriceForMainUnitObs { get; private set; }

        [JsonIgnore]
        public IObservable<UnitDef> DefaultUnitObs { get; private set; }

        [JsonIgnore]
        public IObservable<UnitDef> DisplayedUnitObs { get; private set; }

        [JsonIgnore]
        public IObservable<double?> BalanceForDisplayedUnitObs { get; private set; }

        [JsonIgnore]
        public IObservable<double?> PriceForDisplayedUnitObs { get; private set; }
        [JsonIgnore]
        public IObservable<double?> PriceBeforeDiscountForDisplayedUnitObs { get; private set; }

        [JsonIgnore]
        public IObservable<bool> ShouldShowBeforePriceObs { get; private set; }

        [JsonIgnore]
        public IObservable<double?> FinalPriceForDisplayedUnitObs { get; private set; }

        [JsonIgnore]
        public IObservable<bool> IsThereOtherUnitsObs { get; private set; }

        #endregion

        #region ########################## Constructors ########################## 

        /// <summary>
        /// Compares filter entries by key and by ordinal value; the hash uses the same ordinal
        /// rules, so entries that compare equal also hash equal.
        /// </summary>
        private static readonly GenericEqualityComparer<KeyValuePair<CategoryType, string>> _filterValuesEqualityComparer
            = new((f, s) => f.Key == s.Key && string.Equals(f.Value, s.Value, StringComparison.Ordinal),
                  kvp => HashCode.Combine(kvp.Key.GetHashCode(), StringComparer.Ordinal.GetHashCode(kvp.Value)));

        /// <summary>
        /// Null URIs hash to 0 so a null entry can take part in order-independent comparisons.
        /// </summary>
        private static readonly GenericEqualityComparer<Uri> _uriEqualityComparer
            = new((f, s) => Equals(f, s), x => x is not null ? x.GetHashCode() : 0);

        /// <summary>
        /// Server JSON is deserialized through this constructor, which normalizes each field before
        /// the derived pipelines are built.
        /// </summary>
        [JsonConstructor]
        public ItemDef(
            [JsonProperty("Code", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 0)] string code,
            [JsonProperty("CategoryType", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 1)] CategoryType categoryType,
            [JsonProperty("BrandId", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 2)] string? brandId,
            [JsonProperty("SecondClassificationId", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 3)] string? secondClassificationId,
            [JsonProperty("Name", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 4)] string? name,
            [JsonProperty("EName", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 5)] string? englishName,
            [JsonProperty("Price", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 7)] double? priceForMainUnit,
            [JsonProperty("PriceBeforeDiscount", Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 8)] double? priceForMainUnitBeforeDiscount,
            [JsonProperty("Balance", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 6)] double balanceForMainUnit,
            [JsonProperty("ImageURL", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 14)] Uri?[]? imageUrls,
            [JsonProperty("DfImageURL", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 15)] Uri? defaultImageUrl,
            [JsonProperty("Detail", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 10)] string? detail,
            [JsonProperty("FilterValues", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 13)] Dictionary<CategoryType, string>? filterValues,
            [JsonProperty("IsFavorite", Required = Required.Always, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 11)] bool isFavorite,
            [JsonProperty("UnitName", Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 9)] string? unitName,
            [JsonProperty("Units", Required = Required.Default, NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 12)] UnitDef?[]? units)
        {
            // A null, empty or whitespace code throws ArgumentNullException; unlike the other
            // strings, a valid code is stored without trimming.
            string assertedCode = (string.IsNullOrWhiteSpace(code) ? null : code) ?? throw new ArgumentNullException(nameof(code));
            Code = assertedCode;
            CategoryType = categoryType;
            // Blank strings become null and others are trimmed, so " " and null end up the same;
            // Name, EnglishName and Detail follow the same rule.
            BrandId = string.IsNullOrWhiteSpace(brandId) ? null : brandId.Trim();
            SecondClassificationId = string.IsNullOrWhiteSpace(secondClassificationId) ? null : secondClassificationId.Trim();
            Name = string.IsNullOrWhiteSpace(name) ? null : name.Trim();
            EnglishName = string.IsNullOrWhiteSpace(englishName) ? null : englishName.Trim();
            // A lifted > is false for null, so null, 0 and -5 all become null, while 12.5 is kept.
            PriceForMainUnit = priceForMainUnit > 0 ? priceForMainUnit : (double?)null;
            PriceForMainUnitBeforeDiscount = priceForMainUnitBeforeDiscount > 0 ? priceForMainUnitBeforeDiscount : (double?)null;
            // Negative balances are stored as 0.0, so BalanceForMainUnit is never below zero after
            // this constructor.
            BalanceForMainUnit = balanceForMainUnit >= 0 ? balanceForMainUnit : 0.0;

            Uri?[]? legitImageUrls;
            // Keeps only entries that are not null and whose OriginalString is not blank; if
            // nothing survives, ImageUrls becomes null rather than an empty collection.
            if (imageUrls is not null && imageUrls.Length > 0 && (legitImageUrls = imageUrls.Where(imageUrl => imageUrl is not null && !string.IsNullOrWhiteSpace(imageUrl.OriginalString)).ToArray()) is not null and { Length: > 0 }) {
                ImageUrls = new ObservableCollectionExtended<Uri>(legitImageUrls!);
            } else {
                ImageUrls = null;
            }

            // A default image with a blank OriginalString is treated as absent.
            DefaultImageUrl = defaultImageUrl is not null && !string.IsNullOrWhiteSpace(defaultImageUrl.OriginalString) ? defaultImageUrl : null;
            Detail = string.IsNullOrWhiteSpace(detail) ? null : detail.Trim();
            // An empty dictionary becomes null; a non-empty one is stored as the same instance
            // that was passed in.
            FilterValues = filterValues is not null && filterValues.Count > 0 ? filterValues : null;
            IsFavorite = isFavorite;
            // Stored exactly as received, with no trimming or blank-to-null conversion.
            UnitName = unitName;
            // The array's entries are placed into a new observable collection in their original
            // order, which CalculateUnitsInfo relies on for its first-match choices.
            Units = units != null ? new ObservableCollectionExtended<UnitDef>(units!) : null;

            // Builds every derived observable and helper; without this call every derived property
            // read would hit an unassigned helper.
            SetUpCalculatedProperties();
        }

        /// <summary>
        /// Copy constructor used by Clone; the source's values are already normalized, so they are
        /// copied without cleaning them again.
        /// </summary>
        public ItemDef(in ItemDef itemDef)
        {
            if (itemDef is null) throw new ArgumentNullException(nameof(itemDef));

            Code = itemDef.Code;
            CategoryType = itemDef.CategoryType;
            BrandId = itemDef.BrandId;
            SecondClassificationId = itemDef.SecondClassificationId;
            Name = itemDef.Name;
            EnglishName = itemDef.EnglishName;
            PriceForMainUnit = itemDef.PriceForMainUnit;
            PriceForMainUnitBeforeDiscount = itemDef.PriceForMainUnitBeforeDiscount;
            BalanceForMainUnit = itemDef.BalanceForMainUnit;
            // Each URI is rebuilt from its OriginalString, so the clone's list holds new Uri
            // instances rather than the source's.
            ImageUrls = itemDef.ImageUrls is not null ? new ObservableCollectionExtended<Uri>(itemDef.ImageUrls.Select(iu => new Uri(iu.OriginalString, UriKind.RelativeOrAbsolute))) : null;
            DefaultImageUrl = itemDef.DefaultImageUrl is not null ? new Uri(itemDef.DefaultImageUrl.OriginalString, UriKind.RelativeOrAbsolute) : null;
            Detail = itemDef.Detail;
            // A new dictionary with the same pairs, so later changes to either item's filters do
            // not affect the other.
            FilterValues = itemDef.FilterValues is not null ? itemDef.FilterValues.ToDictionary(kvp => kvp.Key, kvp => kvp.Value) : null;
            IsFavorite = itemDef.IsFavorite;
            UnitName = itemDef.UnitName;
            // Each unit is cloned, so the clone's unit pipelines react to its own units and not to
            // the source's.
            Units = itemDef.Units is not null ? new ObservableCollectionExtended<UnitDef>(itemDef.Units.Select(u => u.Clone())) : null;

            // The clone gets its own observables and helpers; no subscriptions are shared with the
            // source item.
            SetUpCalculatedProperties();
        }
        #endregion ########################## Constructors ########################## 

        #region ########################## ToString ##########################

        /// <summary>
        /// Used by the DebuggerDisplay attribute on the class to show the item's fields in the
        /// debugger.
        /// </summary>
        public string ToInitializedObjectPropertiesString() => string.Join(", ", GetToStringProperties());

        /// <summary>
        /// Wraps the property list in braces, the form ToString and the Units entries use for
        /// nesting.
        /// </summary>
        public string ToObjectInitializerString() => "{ " + this.ToInitializedObjectPropertiesString() + " }";

        /// <summary>
        /// Virtual so a derived type can change the list; each entry is written as "Name = value"
        /// in C# initializer style, with strings quoted, nulls spelled as null and numbers in
        /// invariant culture.
        /// </summary>
        public virtual string[] GetToStringProperties() {
            return new[] {
                    $"Code = \"{Code.ToString(CultureInfo.InvariantCulture)}\"",
                    $"CategoryType = {this.CategoryType.AsString(EnumFormat.Name)}",
                    $"BrandId = {(BrandId == null ? "null" : $"\"{BrandId.ToString(CultureInfo.InvariantCulture)}\"")}",
                    $"SecondClassificationId = {(SecondClassificationId == null ? "null" : $"\"{SecondClassificationId.ToString(CultureInfo.InvariantCulture)}\"")}",
                    $"Name = {(Name == null ? "null" : $"\"{Name.ToString(CultureInfo.InvariantCulture)}\"")}",
                    $"EnglishName = {(EnglishName == null ? "null" : $"\"{EnglishName.ToString(CultureInfo.InvariantCulture)}\"")}",
                    $"PriceForMainUnit = {PriceForMainUnit?.ToString(CultureInfo.InvariantCulture) ?? "null"}",
                    $"PriceForMainUnitBeforeDiscount = {PriceForMainUnitBeforeDiscount?.ToString(CultureInfo.InvariantCulture) ?? "null"}",
                    $"BalanceForMainUnit = {BalanceForMainUnit.ToString(CultureInfo.InvariantCulture)}",
                    $"ImageUrls = {(ImageUrls == null ? "null" : $"new []{{ {string.Join(", ", ImageUrls.Select(x => $"new {typeof(Uri).FullName}(\"{x.OriginalString}\")"))} }}")}",
                    $"DefaultImageUrl = {(DefaultImageUrl == null ? "null" : $"new {typeof(Uri).FullName}(\"{DefaultImageUrl.OriginalString}\")")}",
                    $"Detail = {(Detail == null ? "null" : $"\"{Detail.ToString(CultureInfo.InvariantCulture)}\"")}",
                    $"FilterValues = {(FilterValues == null ? "null" : $"{{ {string.Join(", ", FilterValues.Select(kvp => $"{{ {kvp.Key.AsString(EnumFormat.Name)}, {kvp.Value} }}"))} }}")}",
                    $"IsFavorite = {IsFavorite.ToString(CultureInfo.InvariantCulture)}",
                    $"Units = {(Units == null ? "null" : $"{{ {string.Join(", ", Units.Select(u => u.ToObjectInitializerString()))} }}")}",
            };
        }

        /// <summary>
        /// Produces text such as "new global::PrinoTec.Shared.Models.Inventory.OnlineStore.ItemDef
        /// { Code = \"A1\", ... }".
        /// </summary>
        public override string ToString() => "new global::" + typeof(ItemDef).FullName + " " + ToObjectInitializerString();

        #endregion ########################## ToString ########################## 

        #region Equals and GetHashCode implementation

        /// <summary>
        /// Formats one comparison for logging: EqualsErrorLog("Name", false, "a", "b") gives
        /// "this.Name=a != other.Name=b".
        /// </summary>
        internal static string EqualsErrorLog<T>(string propertyName, bool isEqual, T thisValue, T otherValue) {
            return $"this.{propertyName}={thisValue} {EqualsErrorLog(isEqual)} other.{propertyName}={otherValue}";
        }

        internal static string EqualsErrorLog(bool isEqual) {
            return $"{(isEqual ? "==" : "!=")}";
        }

        /// <summary>
        /// Requires the same runtime type, so a derived instance is never equal to a plain ItemDef.
        /// </summary>
        private bool EqualsInnerWithTypeCheck(ItemDef other) {
            return other.GetType() == GetType() && EqualsInner(other);
        }

        /// <summary>
        /// Strings are compared ordinally, prices with a tolerance of 0.01 and balance with 0.001.
        /// The image, filter and unit collections are compared without regard to order. Private
        /// protected lets derived classes in this assembly reuse the field comparison.
        /// </summary>
        private protected bool EqualsInner(ItemDef other) {
            // ReSharper disable once PossibleInvalidOperationException
            return string.Equals(Code, other.Code, StringComparison.Ordinal)
                && CategoryType == other.CategoryType
                && string.Equals(BrandId, other.BrandId, StringComparison.Ordinal)
                && string.Equals(Name, other.Name, StringComparison.Ordinal)
                && string.Equals(EnglishName, other.EnglishName, StringComparison.Ordinal)
                && MathUtilities.EqualWithTolerance(PriceForMainUnit, other.PriceForMainUnit, 0.01)
                && MathUtilities.EqualWithTolerance(PriceForMainUnitBeforeDiscount, other.PriceForMainUnitBeforeDiscount, 0.01)
                && MathUtilities.EqualWithTolerance(BalanceForMainUnit, other.BalanceForMainUnit, 0.001)
                && ImageUrls.IsOrderIndependentEqualTo(other.ImageUrls, _uriEqualityComparer)
                && _uriEqualityComparer.Equals(DefaultImageUrl, other.DefaultImageUrl)
                && string.Equals(Detail, other.Detail, StringComparison.Ordinal)
                && FilterValues.IsOrderIndependentEqualTo(other.FilterValues, _filterValuesEqualityComparer)
                && IsFavorite == other.IsFavorite
                && Units.IsOrderIndependentEqualTo(other.Units)
                ;
        }

        /// <summary>
        /// The other object's runtime type must be exactly ItemDef, not a type derived from it.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other) || (other is ItemDef obj && obj.GetType() == typeof(ItemDef) && EqualsInner(obj));

        // ReSharper disable NonReadonlyMemberInGetHashCode
        public override int GetHashCode() {
            // Prices contribute only whether they have a value and the balance is left out,
            // because values compared with a tolerance could otherwise hash differently while
            // comparing equal; collections use order-independent hashes to match their equality.
            var combiner = new HashCode();
            combiner.Add(StringComparer.Ordinal.GetHashCode(Code));
            combiner.Add(CategoryType);
            combiner.Add(BrandId is null ? 0 : StringComparer.Ordinal.GetHashCode(BrandId));
            combiner.Add(Name is null ? 0 : StringComparer.Ordinal.GetHashCode(Name));
            combiner.Add(EnglishName is null ? 0 : StringComparer.Ordinal.GetHashCode(EnglishName));
            combiner.Add(PriceForMainUnit.HasValue);
            combiner.Add(PriceForMainUnitBeforeDiscount.HasValue);
            combiner.Add(ImageUrls.GetOrderIndependentHashCode(_uriEqualityComparer));
            combiner.Add(DefaultImageUrl is null ? 0 : DefaultImageUrl.GetHashCode());
            combiner.Add(Detail is null ? 0 : StringComparer.Ordinal.GetHashCode(Detail));
            combiner.Add(FilterValues.GetOrderIndependentHashCode(_filterValuesEqualityComparer));
            combiner.Add(IsFavorite);
            combiner.Add(Units.GetOrderIndependentHashCode());
            return combiner.ToHashCode();
        }

        // ReSharper restore NonReadonlyMemberInGetHashCode

        #region Operator overloads and other syntactic sugar

        public static bool operator ==(ItemDef? left, ItemDef? right) => Equals(left, right);
        /// <summary>
        /// Both operators delegate to the static object.Equals, so null operands are handled before
        /// the Equals override runs.
        /// </summary>
        public static bool operator !=(ItemDef? left, ItemDef? right) => !Equals(left, right);

        /// <summary>
        /// Deep copy through the copy constructor, with new collections, cloned units and fresh
        /// pipelines.
        /// </summary>
        public ItemDef Clone() => new(this);

        /// <summary>
        /// Explicit ICloneable implementation that returns the typed clone as object.
        /// </summary>
        object ICloneable.Clone() {
            return Clone();
        }

        /// <summary>
        /// A null argument gives false; otherwise the runtime types must match before the fields
        /// are compared.
        /// </summary>
        public bool Equals(ItemDef other) {
            return !ReferenceEquals(other, null) && (ReferenceEquals(this, other) || EqualsInnerWithTypeCheck(other));
        }

        #endregion Operator overloads and other syntactic sugar

        #endregion Equals and GetHashCode implementation
    }
}
