/*
 * Models an online-store item chosen in a given unit and quantity, and keeps its unit-dependent
 * balances and prices up to date reactively. Both constructors settle the selected unit and
 * quantity, then call SetUpCalculatedProperties. That method builds one observable per derived
 * value and binds each to an ObservableAsPropertyHelper, so the read-only properties follow
 * changes to SelectedQuantity, SelectedUnit, the unit converters and the item's main-unit balance
 * and price. The same method swaps SelectedUnit for the matching entry whenever the Units
 * collection or its contents change. Equality, hashing, cloning and initializer-style ToString
 * output all build on the ItemDef base members.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using PrinoTec.Shared.Calculators;
using PrinoTec.Shared.Enums;
using Core.Utilities;
using DynamicData;
using DynamicData.Binding;
using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace PrinoTec.Shared.Models.Inventory.OnlineStore
{
    [DebuggerDisplay(@"{" + nameof(ToInitializedObjectPropertiesString) +  @"(),nq}")]
    public partial class ItemTrans : ItemDef, IEquatable<ItemTrans>, ICloneable
    {
        /// <summary>
        /// Builds the key from Code and the effective unit code, formatted with the invariant
        /// culture, so one item in two units gives two keys; for example Code "A1" in unit 3 gives
        /// "A1:3".
        /// </summary>
        public static readonly Func<ItemTrans, string> KeyGetter = itemTrans => itemTrans.Code + ":" + itemTrans.EffectiveSelectedUnitCode.ToString(System.Globalization.CultureInfo.InvariantCulture);
        /// <summary>
        /// Goes through the overloaded == operator, which ends in the overridden Equals(object), so
        /// two distinct instances with equal content compare as equal.
        /// </summary>
        public static readonly Func<ItemTrans, ItemTrans, bool> EqualityComparer = (left, right) => left == right;

        [JsonIgnore]
        public int EffectiveSelectedUnitCode
        {
            // Prefers the code of the live SelectedUnit object, which the Units pipeline can
            // replace, over the code stored at construction. Returns 0 only when neither is
            // positive.
            get
            {
                if (SelectedUnit.Code > 0)
                    return SelectedUnit.Code;
                if (SelectedUnitCode > 0)
                    return SelectedUnitCode;
                return 0;
            }
        }

        /// <summary>
        /// Read-only after construction, so it fixes which entry of Units the Units pipeline looks
        /// for.
        /// </summary>
        [JsonProperty("UnitCode")]
        public int SelectedUnitCode { get; }

        /// <summary>
        /// Each derived property here reads its helper, which holds 0 until its pipeline first
        /// emits and then gets updates delivered on RxApp.MainThreadScheduler.
        /// </summary>
        [JsonIgnore]
        public double SelectedQuantityInMainUnitFractions => _selectedQuantityInMainUnitFractionsOaph.Value;

        [JsonIgnore]
        public double RemainingBalanceInMainUnitFractions => _remainingBalanceInMainUnitFractionsOaph.Value;

        [JsonIgnore]
        public double BalanceForSelectedUnit => _balanceForSelectedUnitOaph.Value;

        [JsonIgnore]
        public double RemainingBalanceForSelectedUnit => _remainingBalanceForSelectedUnitOaph.Value;

        [JsonIgnore]
        public double PriceForSelectedUnit => _priceForSelectedUnitOaph.Value;

        [JsonIgnore]
        public double TotalPriceForSelectedUnit => _totalPriceForSelectedUnitOaph.Value;

        [JsonIgnore]
        public double TotalPriceAsIfMainUnit => _totalPriceAsIfMainUnitOaph.Value;

        /// <summary>
        /// Serialized as "Unit". Set by the constructors, then replaced by the Units pipeline
        /// whenever a unit with SelectedUnitCode is found.
        /// </summary>
        [JsonProperty("Unit")]
        [Reactive]
        public UnitDef SelectedUnit { get; private set; }

        [JsonProperty("Quantity")]
        [Reactive]
        public double SelectedQuantity { get; set; }

        /// <summary>
        /// Created on first use and then cached, so every pipeline shares one WhenAnyValue stream.
        /// </summary>
        private IObservable<double>? _selectedQuantityObs;

        [JsonIgnore]
        public IObservable<double> SelectedQuantityObs => _selectedQuantityObs ??= this.WhenAnyValue(vm => vm.SelectedQuantity);

        [JsonIgnore]
        public IObservable<double> SelectedQuantityInMainUnitFractionsObs { get; private set; }

        /// <summary>
        /// Passed to every ToProperty call; false makes each helper subscribe at once rather than
        /// on first read of its value.
        /// </summary>
        private const bool DeferReactiveSubs = false;

        private ObservableAsPropertyHelper<double> _selectedQuantityInMainUnitFractionsOaph;

        [JsonIgnore]
        public IObservable<double> RemainingBalanceInMainUnitFractionsObs { get; private set; }

        private ObservableAsPropertyHelper<double> _remainingBalanceInMainUnitFractionsOaph;

        [JsonIgnore]
        public IObservable<double> BalanceForSelectedUnitObs { get; private set; }

        private ObservableAsPropertyHelper<double> _balanceForSelectedUnitOaph;

        [JsonIgnore]
        public IObservable<double> RemainingBalanceForSelectedUnitObs { get; private set; }

        private ObservableAsPropertyHelper<double> _remainingBalanceForSelectedUnitOaph;

        [JsonIgnore]
        public IObservable<double> PriceForSelectedUnitObs { get; private set; }

        private ObservableAsPropertyHelper<double> _priceForSelectedUnitOaph;

        [JsonIgnore]
        public IObservable<double> TotalPriceForSelectedUnitObs { get; private set; }

        private ObservableAsPropertyHelper<double> _totalPriceForSelectedUnitOaph;

        [JsonIgnore] public IObservable<double> TotalPriceAsIfMainUnitObs { get; private set; }

        private ObservableAsPropertyHelper<double> _totalPriceAsIfMainUnitOaph;

        [JsonConstructor]
        public ItemTrans(
            [JsonProperty("Code", DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.Always, NullValueHandling = NullValueHandling.Include, Order = 0)] string code,
            [JsonProperty("CategoryType", DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.Always, NullValueHandling = NullValueHandling.Include, Order = 1)] CategoryType categoryType,
            [JsonProperty("BrandId", DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, Order = 2)] string? brandId,
            [JsonProperty("SecondClassificationId", DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, Order = 3)] string? secondClassificationId,
            [JsonProperty("Name", DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, Order = 4)] string name,
            [JsonProperty("EName", DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, Order = 5)] string? englishName,
            [JsonProperty("Price", DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.Always, NullValueHandling = NullValueHandling.Include, Order = 7)] double? priceForMainUnit,
            [JsonProperty("PriceBeforeDiscount", DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.Default, NullValueHandling = NullValueHandling.Include, Order = 8)] double? priceForMainUnitBeforeDiscount,
            [JsonProperty("Balance", DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.Always, NullValueHandling = NullValueHandling.Include, Order = 6)] double balanceForMainUnit,
            [JsonProperty("ImageURL", DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, Order = 14)] Uri[]? imageUrls,
            [JsonProperty("DfImageURL", DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, Order = 15)] Uri? defaultImageUrl,
            [JsonProperty("Detail", DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, Order = 10)] string? detail,
            [JsonProperty("FilterValues", DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include, Order = 13)] Dictionary<CategoryType, string?>? filterValues,
            [JsonProperty("IsFavorite", DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.Always, NullValueHandling = NullValueHandling.Include, Order = 11)] bool isFavorite,
            [JsonProperty("UnitName", DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.Default, NullValueHandling = NullValueHandling.Include, Order = 9)] string? unitName,
            [JsonProperty("Units", DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.Default, NullValueHandling = NullValueHandling.Include, Order = 12)] UnitDef[]? units,
            [JsonProperty("Quantity")] double selectedQuantity,
            [JsonProperty("UnitCode")] int selectedUnitCode,
            [JsonProperty("Unit")] UnitDef selectedUnit
        )
            : base(code, categoryType, brandId, secondClassificationId, name, englishName, priceForMainUnit, priceForMainUnitBeforeDiscount, balanceForMainUnit, imageUrls, defaultImageUrl, detail, filterValues, isFavorite, unitName, units)
        {
            // Resolves the unit code. With code 5 and unit code 5 or 0, the result is 5. With code
            // 5 and unit code 7 it throws. With code 0 and unit code 7 the result is 7. With both
            // 0 it throws.
            var effectiveSelectedUnitCode = selectedUnitCode > 0
                ? selectedUnitCode > 0 && selectedUnit.Code > 0 && selectedUnitCode != selectedUnit.Code
                    ? throw new ArgumentOutOfRangeException(nameof(selectedUnitCode), selectedUnitCode, "Parameter \"" + nameof(selectedUnitCode) + "\" must be a number and greater than 0.")
                    : selectedUnitCode
                : selectedUnit.Code > 0
                    ? selectedUnit.Code
                    : throw new ArgumentOutOfRangeException(nameof(selectedUnitCode), selectedUnitCode, "Parameter \"" + nameof(selectedUnitCode) + "\" must be a number and greater than 0.");

            SelectedUnitCode = effectiveSelectedUnitCode;
            SelectedUnit = selectedUnit ?? throw new ArgumentNullException(nameof(selectedUnit));
            // Zero is accepted; only NaN and negative quantities are rejected.
            if (double.IsNaN(selectedQuantity) || selectedQuantity is < 0)
                throw new ArgumentOutOfRangeException(nameof(selectedQuantity), selectedQuantity, $"Parameter \"{selectedQuantity}\" must be a number and greater than 0.");
            SelectedQuantity = selectedQuantity;
            // Must run last, because the pipelines read SelectedQuantity, SelectedUnit and
            // SelectedUnitCode as they are subscribed.
            SetUpCalculatedProperties();
        }

        /// <summary>
        /// Builds a selection from an existing ItemDef. The unit code is taken as given from
        /// unit.Code, with no positive check.
        /// </summary>
        public ItemTrans(ItemDef item, UnitDef unit, double selectedQuantity)
            : base(item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (unit == null)
                throw new ArgumentNullException(nameof(unit));
            if (double.IsNaN(selectedQuantity) || selectedQuantity < 0)
                throw new ArgumentOutOfRangeException(nameof(selectedQuantity), selectedQuantity, $"Parameter \"{selectedQuantity}\" must be a number and greater than 0.");
            SelectedQuantity = selectedQuantity;
            SelectedUnitCode = unit.Code;
            SelectedUnit = unit;
            SetUpCalculatedProperties();
        }

        /// <summary>
        /// Computes the selected-unit price in one call from current values, without the reactive
        /// pipelines. It takes the final main-unit price from the effective current and
        /// pre-discount prices, adds the selected unit's own final price and converters, and passes
        /// them to PriceCalculator.GetUnitPrice. A null result becomes 0.
        /// </summary>
        internal static double CalculatePriceForSelectedUnit(ItemTrans item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            var itemBaseUnitsInfo = CalculateUnitsInfo(item.Units);
            var unitDef = item.SelectedUnit;
            var upConverter = unitDef.UpConverter;
            var downConverter = unitDef.DownConverter;
            var price = unitDef.Price;
            var priceBeforeDiscount = unitDef.PriceBeforeDiscount;

            var itemPriceForMainUnit = item.PriceForMainUnit;
            var itemPriceForMainUnitBeforeDiscount = item.PriceForMainUnitBeforeDiscount;
            var itemBaseAttemptedPriceForMainUnit = itemBaseUnitsInfo.AttemptedPriceForMainUnit;
            var itemBaseAttemptedPriceForMainUnitBeforeDiscount = itemBaseUnitsInfo.AttemptedPriceForMainUnitBeforeDiscount;
            var unitFinalPrice = UnitDef.CalculateFinalPrice((price, priceBeforeDiscount));
            // Each CalculateEffectivePriceForMainUnit call pairs the Units-derived attempted price
            // with the item's own price, once for the current price and once for the pre-discount
            // price, before CalculateFinalPrice combines the two.
            var itemFinalPriceForMainUnit =
                CalculateFinalPrice((CalculateEffectivePriceForMainUnit((itemBaseAttemptedPriceForMainUnit, itemPriceForMainUnit)), CalculateEffectivePriceForMainUnit((itemBaseAttemptedPriceForMainUnitBeforeDiscount, itemPriceForMainUnitBeforeDiscount))));
            return PriceCalculator.GetUnitPrice(itemFinalPriceForMainUnit, unitFinalPrice, upConverter, downConverter) ?? 0;
        }

        /// <summary>
        /// Returns null when Units is null or holds no unit with the code, and otherwise the first
        /// match. The caller drops null results, so SelectedUnit stays as it was.
        /// </summary>
        private static UnitDef? CalculateSelectedUnit(IEnumerable<UnitDef>? selectedItemUnits, int selectedUnitCode) => selectedItemUnits is not {} nonNullSelectedItemUnits
            ? null
            : nonNullSelectedItemUnits.FirstOrDefault(potentialSelectedItemUnit => potentialSelectedItemUnit.Code == selectedUnitCode);

        /// <summary>
        /// Delegates to the copy constructor, which clones SelectedUnit but passes this instance as
        /// the ItemDef for base(item) to copy.
        /// </summary>
        public ItemTrans Clone() => new(this);

        /// <summary>
        /// Reuses the ItemDef-based constructor, so the copy gets fresh pipelines of its own rather
        /// than sharing subscriptions with the source.
        /// </summary>
        public ItemTrans(in ItemTrans itemTrans) : this(itemTrans, itemTrans.SelectedUnit.Clone(), itemTrans.SelectedQuantity)
        {
        }

        public string ToInitializedObjectPropertiesString() => string.Join(", ", GetToStringProperties());

        public string ToObjectInitializerString() => "{ " + ToInitializedObjectPropertiesString() + " }";

        /// <summary>
        /// Two items are equal when the base fields match, the quantities agree within the 0.001
        /// tolerance given to MathUtilities.EqualWithTolerance, and the effective unit codes match.
        /// Other SelectedUnit fields are not compared here.
        /// </summary>
        protected bool EqualsInner(ItemTrans other)
        {
            if (base.EqualsInner(other) == false)
                return false;
            if (MathUtilities.EqualWithTolerance(SelectedQuantity, other.SelectedQuantity, 0.001) == false)
                return false;
            if (EffectiveSelectedUnitCode != other.EffectiveSelectedUnitCode)
                return false;

            return true;
        }

        /// <summary>
        /// Produces diagnostic text such as "this.Price=2 != other.Price=3" for one compared
        /// property.
        /// </summary>
        internal static string GetIsEqualityToken<T>(string propertyName, bool isEqual, T thisValue, T otherValue) => $"this.{propertyName}={thisValue} {GetIsEqualityToken(isEqual)} other.{propertyName}={otherValue}";

        internal static string GetIsEqualityToken(bool isEqual) => isEqual ? "==" : "!=";

        /// <summary>
        /// Caps SelectedQuantity at the main-unit balance expressed in the selected unit. If the
        /// conversion gives 2.5 and the quantity is 4, the quantity becomes 2.5 and true is
        /// returned. A null, negative or NaN conversion, or a quantity already within the limit,
        /// changes nothing and returns false.
        /// </summary>
        internal bool CoerceSelectedQuantity()
        {
            if (BalanceCalculator.GetQuantityForUnit(BalanceForMainUnit, SelectedUnit.UpConverter, SelectedUnit.DownConverter) is { } coercedQuantity and (>= 0 and not double.NaN))
            {
                if (SelectedQuantity > coercedQuantity)
                {
                    SelectedQuantity = coercedQuantity;
                    return true;
                }
            }

            return false;
        }

        [MemberNotNull(nameof(SelectedQuantityInMainUnitFractionsObs), nameof(_selectedQuantityInMainUnitFractionsOaph), nameof(RemainingBalanceInMainUnitFractionsObs), nameof(_remainingBalanceInMainUnitFractionsOaph), nameof(BalanceForSelectedUnitObs), nameof(_balanceForSelectedUnitOaph), nameof(RemainingBalanceForSelectedUnitObs), nameof(_remainingBalanceForSelectedUnitOaph), nameof(PriceForSelectedUnitObs), nameof(_priceForSelectedUnitOaph), nameof(TotalPriceForSelectedUnitObs), nameof(_totalPriceForSelectedUnitOaph), nameof(TotalPriceAsIfMainUnitObs), nameof(_totalPriceAsIfMainUnitOaph))]
        private void SetUpCalculatedProperties()
        {
            // Follows both replacement of Units and changes inside it. StartWith emits the current
            // collection at once, and Switch drops the previous collection's subscription when
            // Units is replaced.
            this.WhenAnyValue(vm => vm.Units)
                .Select(units => units is { }
                    ? units.ToObservableChangeSet().ToCollection().StartWith((IReadOnlyCollection<UnitDef>?)units)
                    : Observable.Return<IReadOnlyCollection<UnitDef>?>(null))
                .Switch()
                .Select(selectedItemUnits => CalculateSelectedUnit(selectedItemUnits, SelectedUnitCode))
                .OfType<UnitDef>()
                .Subscribe(finalSelectedUnit => SelectedUnit = finalSelectedUnit)
                .DisposeWith(Disposal);

            // WhenAnyObservable re-subscribes to the new unit's streams each time SelectedUnit is
            // replaced, so the pipelines below always track the current unit.
            var selectedUnitUpConverter = this.WhenAnyObservable(vm1 => vm1.SelectedUnit.UpConverterObs);
            var selectedUnitDownConverter = this.WhenAnyObservable(vm1 => vm1.SelectedUnit.DownConverterObs);
            var selectedUnitFinalPrice = this.WhenAnyObservable(vm1 => vm1.SelectedUnit.FinalPriceObs);

            // CombineLatest emits only after all three sources have emitted once, so until then
            // the helper keeps its initial 0. A null conversion counts as 0.
            SelectedQuantityInMainUnitFractionsObs = SelectedQuantityObs.CombineLatest(selectedUnitUpConverter, selectedUnitDownConverter)
                .Select(changed => BalanceCalculator.GetQuantityForMainUnit(changed.Item1, changed.Item2, changed.Item3) ?? 0)
                .DistinctUntilChanged();
            _selectedQuantityInMainUnitFractionsOaph =
                SelectedQuantityInMainUnitFractionsObs.ToProperty(this, nameof(SelectedQuantityInMainUnitFractions), 0, DeferReactiveSubs, RxApp.MainThreadScheduler).DisposeWith(Disposal);

            // Main-unit balance minus the selected quantity converted to main units; with a
            // balance of 10 and a quantity equal to 6 main units, this is 4. The result can be
            // negative.
            RemainingBalanceInMainUnitFractionsObs = BalanceForMainUnitObs.CombineLatest(SelectedQuantityInMainUnitFractionsObs)
                .Select(changed => changed.Item1 - changed.Item2)
                .DistinctUntilChanged();
            _remainingBalanceInMainUnitFractionsOaph =
                RemainingBalanceInMainUnitFractionsObs.ToProperty(this, nameof(RemainingBalanceInMainUnitFractions), 0, DeferReactiveSubs, RxApp.MainThreadScheduler).DisposeWith(Disposal);

            // Expresses the main-unit balance in the selected unit, with a null conversion counted
            // as 0.
            BalanceForSelectedUnitObs = BalanceForMainUnitObs.CombineLatest(selectedUnitUpConverter, selectedUnitDownConverter)
                .Select(changed => BalanceCalculator.GetQuantityForUnit(changed.Item1, changed.Item2, changed.Item3) ?? 0)
                .DistinctUntilChanged();
            _balanceForSelectedUnitOaph =
                BalanceForSelectedUnitObs.ToProperty(this, nameof(BalanceForSelectedUnit), 0, DeferReactiveSubs, RxApp.MainThreadScheduler)
                    .DisposeWith(Disposal);

            // Subtracts the raw SelectedQuantity, already in the selected unit, from the balance
            // in that unit.
            RemainingBalanceForSelectedUnitObs = BalanceForSelectedUnitObs.CombineLatest(SelectedQuantityObs)
                .Select(changed => changed.Item1 - changed.Item2)
                .DistinctUntilChanged();
            _remainingBalanceForSelectedUnitOaph =
                RemainingBalanceForSelectedUnitObs.ToProperty(this, nameof(RemainingBalanceForSelectedUnit), 0, DeferReactiveSubs, RxApp.MainThreadScheduler).DisposeWith(Disposal);

            // Read once into a local so the two price pipelines below share the same source.
            var effectiveFinalPriceForMainUnitObs = EffectiveFinalPriceForMainUnitObs;
            PriceForSelectedUnitObs = effectiveFinalPriceForMainUnitObs.CombineLatest(selectedUnitFinalPrice, selectedUnitUpConverter, selectedUnitDownConverter)
                .Select(changed => PriceCalculator.GetUnitPrice(changed.Item1, changed.Item2, changed.Item3, changed.Item4) ?? 0)
                .DistinctUntilChanged();
            _priceForSelectedUnitOaph = PriceForSelectedUnitObs
                .ToProperty(this, nameof(PriceForSelectedUnit), 0, DeferReactiveSubs, RxApp.MainThreadScheduler).DisposeWith(Disposal);

            // A unit price of 2.5 and a quantity of 4 give 10. A price of zero or less gives 0
            // whatever the quantity.
            TotalPriceForSelectedUnitObs = PriceForSelectedUnitObs.CombineLatest(SelectedQuantityObs)
                .Select(changed => changed.Item1 > 0 ? changed.Item1 * changed.Item2 : 0)
                .DistinctUntilChanged();
            _totalPriceForSelectedUnitOaph = TotalPriceForSelectedUnitObs.ToProperty(this, nameof(TotalPriceForSelectedUnit), 0, DeferReactiveSubs, RxApp.MainThreadScheduler).DisposeWith(Disposal);

            // Prices the quantity as if it were in main units; a null price or one of zero or less
            // gives 0.
            TotalPriceAsIfMainUnitObs = effectiveFinalPriceForMainUnitObs.CombineLatest(SelectedQuantityObs)
                .Select(changed => changed.Item1 is { } nonNullFinalPrice and > 0
                    ? nonNullFinalPrice * changed.Item2
                    : (0))
                .DistinctUntilChanged();
            _totalPriceAsIfMainUnitOaph = TotalPriceAsIfMainUnitObs.ToProperty(this, nameof(TotalPriceAsIfMainUnit), 0, DeferReactiveSubs, RxApp.MainThreadScheduler).DisposeWith(Disposal);
        }

        /// <summary>
        /// Requires the exact runtime types to match, so a derived instance never equals a plain
        /// ItemTrans.
        /// </summary>
        private bool EqualsInnerWithTypeCheck(ItemTrans other) => other.GetType() == GetType() && EqualsInner(other);

        public override string ToString() => "new global::" + typeof(ItemTrans).FullName + " " + ToObjectInitializerString();

        /// <summary>
        /// Accepts only an argument whose runtime type is exactly ItemTrans. Used by == and !=
        /// through object.Equals.
        /// </summary>
        public override bool Equals(object? other) => ReferenceEquals(this, other) || (other is ItemTrans otherItemTrans && otherItemTrans.GetType() == typeof(ItemTrans) && EqualsInner(otherItemTrans));

        /// <summary>
        /// Mixes the base hash with the quantity, the stored unit code and the SelectedUnit
        /// object's own hash.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(base.GetHashCode());
            hashCode.Add(SelectedQuantity);
            hashCode.Add(SelectedUnitCode);
            hashCode.Add(SelectedUnit);
            return hashCode.ToHashCode();
        }

        /// <summary>
        /// Appends the selection fields to the base list, formatted with the invariant culture so
        /// the output does not depend on locale.
        /// </summary>
        public override string[] GetToStringProperties() => base.GetToStringProperties().Concat(new[]
        {
            $"{nameof(SelectedQuantity)} = {SelectedQuantity.ToString(System.Globalization.CultureInfo.InvariantCulture)}",
            $"{nameof(SelectedUnitCode)} = {SelectedUnitCode.ToString(System.Globalization.CultureInfo.InvariantCulture)}",
            $"{nameof(SelectedUnit)} = {SelectedUnit.ToObjectInitializerString()}"
        }).ToArray();

        /// <summary>
        /// object.Equals treats two nulls as equal, gives false when only one is null, and
        /// otherwise calls the overridden Equals(object).
        /// </summary>
        public static bool operator ==(ItemTrans? left, ItemTrans? right) => object.Equals(left, right);

        public static bool operator !=(ItemTrans? left, ItemTrans? right) => !object.Equals(left, right);

        /// <summary>
        /// Explicit ICloneable form that returns the typed clone boxed as object.
        /// </summary>
        object ICloneable.Clone() => Clone();

        /// <summary>
        /// Returns false for null, true for the same reference, and otherwise needs matching
        /// runtime types and equal content.
        /// </summary>
        public bool Equals(ItemTrans? other) => other is not null && (ReferenceEquals(this, other) || EqualsInnerWithTypeCheck(other));
    }
}
