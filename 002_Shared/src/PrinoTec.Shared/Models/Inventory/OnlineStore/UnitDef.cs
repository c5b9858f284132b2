/*
 * Represents one selling unit of an online-store inventory item as a reactive view model, holding
 * a code, a display name, up and down converter factors, two prices and three flags. Both
 * constructors set or copy these raw values and then call SetCalculatedProperties. That method
 * chains change streams of the raw properties through PriceCalculator and FractionsCalculator into
 * read-only derived values: final price, main-unit prices, smallest quantity fraction and step.
 * Each derived value is exposed both as a property and as an observable. Equality, hashing and the
 * string forms use only the raw properties, never the derived ones.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using PrinoTec.Shared.Calculators;
using Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;
using Core.Utilities;
using EnumsNET;
using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using static PrinoTec.Shared.Calculators.FractionsCalculator;
using static PrinoTec.Shared.Calculators.PriceCalculator;
using static System.Int32;
using static System.StringComparer;

namespace PrinoTec.Shared.Models.Inventory.OnlineStore;

[DebuggerDisplay($"{{{nameof(ToInitializedObjectPropertiesString)}(),nq}}")]
public sealed partial class UnitDef : BaseReactiveViewModel, IEquatable<UnitDef>, ICloneable
{
    /// <summary>
    /// Uses Code as the lookup key, so collections keyed by it treat two units with the same code
    /// as one entry even when their other properties differ.
    /// </summary>
    public static readonly Func<UnitDef, int> KeyGetter = (UnitDef unitDef) => unitDef.Code;

    /// <summary>
    /// Goes through operator ==, which handles null on either side and otherwise compares the raw
    /// properties via EqualsInner.
    /// </summary>
    public static readonly Func<UnitDef, UnitDef, bool> EqualityComparer = (left, right) => left == right;

    /// <summary>
    /// Placeholder unit: Int32.MaxValue passes the code &gt; 0 check, converters of 1 pass the
    /// non-negative checks, and the default (null) prices are stored as 0 by the constructor.
    /// </summary>
    public static readonly UnitDef EmptyItemUnit =
        new(MaxValue, "-", 1, 1, false, false, default, default, false);

    /// <summary>
    /// Used by Newtonsoft.Json, which requires Code and Name (Required.Always). Throws
    /// ArgumentOutOfRangeException for code &lt;= 0 or a negative or NaN converter, and
    /// ArgumentNullException for a null, empty or whitespace name; SetCalculatedProperties runs
    /// last so the pipelines start from the validated values.
    /// </summary>
    [JsonConstructor]
    public UnitDef(
        [JsonProperty(nameof(Code), Required = Required.Always, NullValueHandling = NullValueHandling.Include,
             DefaultValueHandling = DefaultValueHandling.Populate, Order = 0)]
        int code,
        [JsonProperty(nameof(Name), Required = Required.Always, NullValueHandling = NullValueHandling.Include,
             DefaultValueHandling = DefaultValueHandling.Populate, Order = 1)]
        string name,
        [JsonProperty(nameof(UpConverter), Required = Required.Default, NullValueHandling = NullValueHandling.Include,
             DefaultValueHandling = DefaultValueHandling.Populate, Order = 2)]
        double upConverter,
        [JsonProperty(nameof(DownConverter), Required = Required.Default,
             NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 3)]
        double downConverter,
        [JsonProperty(nameof(IsMainUnit), Required = Required.Default, NullValueHandling = NullValueHandling.Include,
             DefaultValueHandling = DefaultValueHandling.Populate, Order = 4)]
        bool isMainUnit,
        [JsonProperty(nameof(IsDefaultUnit), Required = Required.Default,
             NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 7)]
        bool isDefaultUnit,
        [JsonProperty(nameof(Price), Required = Required.Default, NullValueHandling = NullValueHandling.Include,
             DefaultValueHandling = DefaultValueHandling.Populate, Order = 5)]
        double? price,
        [JsonProperty(nameof(PriceBeforeDiscount), Required = Required.Default,
             NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 6)]
        double? priceBeforeDiscount,
        [JsonProperty(nameof(IsUseFractions), Required = Required.Default,
             NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 8)]
        bool isUseFractions)
    {
        // Extract specific property arguments


        if (code <= 0)
            throw new ArgumentOutOfRangeException(nameof(code));

        Code = code;


        // Trims surrounding whitespace, so " Box " is stored as "Box"; null or whitespace-only
        // input becomes null and triggers the throw below.
        var name_trimmed = !string.IsNullOrWhiteSpace(name) ? name.Trim() : default;

        Name = name_trimmed ?? throw new ArgumentNullException(nameof(name));


        // The negated >= also rejects NaN: NaN >= 0 is false, so !(NaN >= 0) throws, whereas a
        // plain upConverter < 0 test would let NaN through. Zero is accepted.
        if (!(upConverter >= 0))
            throw new ArgumentOutOfRangeException(nameof(upConverter));

        UpConverter = upConverter;


        if (!(downConverter >= 0))
            throw new ArgumentOutOfRangeException(nameof(downConverter));

        DownConverter = downConverter;


        // Other property arguments


        IsMainUnit = isMainUnit;
        IsDefaultUnit = isDefaultUnit;
        // Any price that is not strictly positive is stored as 0: null, -5, 0 and NaN all give 0,
        // while 12.5 stays 12.5. PriceBeforeDiscount below follows the same rule.
        Price = price is not > 0 ? 0 : price.GetValueOrDefault();
        PriceBeforeDiscount = priceBeforeDiscount is not > 0 ? 0 : priceBeforeDiscount.GetValueOrDefault();
        IsUseFractions = isUseFractions;


        // Set auto calculated properties


        SetCalculatedProperties();
    }

    /// <summary>
    /// Used by Clone. Copies the nine raw values without re-running the constructor's checks and
    /// builds fresh derived pipelines on the new instance, so the copy shares no cached observables
    /// or subscriptions with the source.
    /// </summary>
    public UnitDef(in UnitDef unitDef)
    {
        // The overloaded == reduces to object.Equals, which is true here only when the argument is
        // a null reference.
        if (unitDef == null)
            throw new ArgumentNullException(nameof(unitDef));

        Code = unitDef.Code;
        Name = unitDef.Name;
        UpConverter = unitDef.UpConverter;
        DownConverter = unitDef.DownConverter;
        IsMainUnit = unitDef.IsMainUnit;
        IsDefaultUnit = unitDef.IsDefaultUnit;
        Price = unitDef.Price;
        PriceBeforeDiscount = unitDef.PriceBeforeDiscount;
        IsUseFractions = unitDef.IsUseFractions;

        // Must come after every raw property is assigned, because each derived stream reads the
        // current values when it subscribes.
        SetCalculatedProperties();
    }

    /// <summary>
    /// Passed as deferSubscription for every derived property except FinalPrice. Those pipelines
    /// subscribe only when their value is first read, while FinalPrice subscribes during
    /// construction.
    /// </summary>
    private const bool DeferReactiveSubs = true;

    /// <summary>
    /// Created lazily in UpConverterObs and then reused, so every pipeline combining the up
    /// converter shares one WhenAnyValue stream.
    /// </summary>
    private IObservable<double> _upConverterObs;


    /// <summary>
    /// Has no setter and is assigned only by the constructors, so it stays stable as a key, unlike
    /// the settable reactive properties.
    /// </summary>
    [JsonProperty(nameof(Code), Required = Required.Always, NullValueHandling = NullValueHandling.Include,
         DefaultValueHandling = DefaultValueHandling.Populate, Order = 0)]
    public int Code { get; }


    /// <summary>
    /// [Reactive] makes ReactiveUI.Fody raise change notifications on set. The setters do no
    /// validation; the constructor's checks apply only at creation.
    /// </summary>
    [Reactive,
     JsonProperty(nameof(Name), Required = Required.Always, NullValueHandling = NullValueHandling.Include,
         DefaultValueHandling = DefaultValueHandling.Populate, Order = 1)]
    public string Name { get; set; }

    [Reactive,
     JsonProperty(nameof(UpConverter), Required = Required.Default, NullValueHandling = NullValueHandling.Include,
         DefaultValueHandling = DefaultValueHandling.Populate, Order = 2)]
    public double UpConverter { get; set; }

    /// <summary>
    /// WhenAnyValue emits the current UpConverter on subscription and again on each change, which
    /// lets the CombineLatest pipelines produce a value right away.
    /// </summary>
    [JsonIgnore]
    public IObservable<double> UpConverterObs
        => _upConverterObs ??= this.WhenAnyValue(vm => vm.UpConverter);

    private IObservable<double> _downConverterObs;

    [Reactive,
     JsonProperty(nameof(DownConverter), Required = Required.Default, NullValueHandling = NullValueHandling.Include,
         DefaultValueHandling = DefaultValueHandling.Populate, Order = 3)]
    public double DownConverter { get; set; }

    [JsonIgnore]
    public IObservable<double> DownConverterObs => _downConverterObs ??= this.WhenAnyValue(vm => vm.DownConverter);

    [Reactive,
     JsonProperty(nameof(IsMainUnit), Required = Required.Default, NullValueHandling = NullValueHandling.Include,
         DefaultValueHandling = DefaultValueHandling.Populate, Order = 4)]
    public bool IsMainUnit { get; set; }

    [Reactive,
     JsonProperty(nameof(Price), Required = Required.Default, NullValueHandling = NullValueHandling.Include,
         DefaultValueHandling = DefaultValueHandling.Populate, Order = 5)]
    public double Price { get; set; }

    private IObservable<bool> _isUseFractionsObs;

    [Reactive,
     JsonProperty(nameof(PriceBeforeDiscount), Required = Required.Default,
         NullValueHandling = NullValueHandling.Include, DefaultValueHandling = DefaultValueHandling.Populate, Order = 6)]
    public double PriceBeforeDiscount { get; set; }

    [Reactive,
     JsonProperty(nameof(IsDefaultUnit), Required = Required.Default, NullValueHandling = NullValueHandling.Include,
         DefaultValueHandling = DefaultValueHandling.Populate, Order = 7)]
    public bool IsDefaultUnit { get; set; }

    [Reactive,
     JsonProperty(nameof(IsUseFractions), Required = Required.Default, NullValueHandling = NullValueHandling.Include,
         DefaultValueHandling = DefaultValueHandling.Populate, Order = 8)]
    public bool IsUseFractions { get; set; }

    [JsonIgnore]
    public IObservable<bool> IsUseFractionsObs => _isUseFractionsObs ??= this.WhenAnyValue(vm => vm.IsUseFractions);

    private IObservable<double> _priceObs;

    private IObservable<double> _priceBeforeDiscountObs;

    [JsonIgnore] internal IObservable<double> PriceObs => _priceObs ??= this.WhenAnyValue(vm => vm.Price);

    [JsonIgnore]
    internal IObservable<double> PriceBeforeDiscountObs
        => _priceBeforeDiscountObs ??= this.WhenAnyValue(vm => vm.PriceBeforeDiscount);

    /// <summary>
    /// Backing helper for FinalPrice, created in SetCalculatedProperties and disposed together with
    /// the base Disposal container.
    /// </summary>
    private ObservableAsPropertyHelper<double?> _finalPriceOaph;

    /// <summary>
    /// Returns the latest value pushed by FinalPriceObs, or null until the pipeline has emitted.
    /// </summary>
    [JsonIgnore]
    public double? FinalPrice => _finalPriceOaph.Value;

    /// <summary>
    /// Holds the pipeline itself so other code can subscribe to it; like the other *Obs properties,
    /// it is assigned once in SetCalculatedProperties.
    /// </summary>
    [JsonIgnore] public IObservable<double?> FinalPriceObs { get; private set; }

    private ObservableAsPropertyHelper<double?> _priceForMainUnitOaph;

    [JsonIgnore]
    public double? PriceForMainUnit => _priceForMainUnitOaph.Value;

    [JsonIgnore] public IObservable<double?> PriceForMainUnitObs { get; private set; }

    private ObservableAsPropertyHelper<double?> _priceForMainUnitBeforeDiscountOaph;

    [JsonIgnore]
    public double? PriceForMainUnitBeforeDiscount => _priceForMainUnitBeforeDiscountOaph.Value;

    [JsonIgnore] public IObservable<double?> PriceForMainUnitBeforeDiscountObs { get; private set; }

    private ObservableAsPropertyHelper<double?> _finalPriceForMainUnitOaph;

    [JsonIgnore]
    public double? FinalPriceForMainUnit => _finalPriceForMainUnitOaph.Value;

    [JsonIgnore] public IObservable<double?> FinalPriceForMainUnitObs { get; private set; }

    private ObservableAsPropertyHelper<double?> _smallestQuantityFractionOaph;

    [JsonIgnore]
    public double? SmallestQuantityFraction
        => _smallestQuantityFractionOaph.Value;

    [JsonIgnore] public IObservable<double?> SmallestQuantityFractionObs { get; private set; }

    private ObservableAsPropertyHelper<double> _stepOaph;

    /// <summary>
    /// Starts at 1 rather than null, because it is the only derived value that is not nullable.
    /// </summary>
    [JsonIgnore]
    public double Step => _stepOaph.Value;

    [JsonIgnore] public IObservable<double> StepObs { get; private set; }

    /// <summary>
    /// MemberNotNull tells the compiler that each listed helper and observable is assigned here, so
    /// both constructors satisfy nullability for them. Every pipeline ends in DistinctUntilChanged,
    /// so a recalculation with the same result raises no change notification.
    /// </summary>
    [MemberNotNull(
        nameof(_finalPriceOaph), nameof(FinalPriceObs),
        nameof(_priceForMainUnitOaph), nameof(PriceForMainUnitObs),
        nameof(_priceForMainUnitBeforeDiscountOaph), nameof(PriceForMainUnitBeforeDiscountObs),
        nameof(_finalPriceForMainUnitOaph), nameof(FinalPriceForMainUnitObs),
        nameof(_smallestQuantityFractionOaph), nameof(SmallestQuantityFractionObs),
        nameof(_stepOaph), nameof(StepObs))]
    private void SetCalculatedProperties()
    {
        // CombineLatest recalculates when either price changes, but only after both sources have
        // emitted once; the cached WhenAnyValue streams satisfy this on subscription.
        FinalPriceObs =
            PriceObs
                .CombineLatest(PriceBeforeDiscountObs)
                .Select(CalculateFinalPrice)
                .DistinctUntilChanged();

        _finalPriceOaph =
            FinalPriceObs
                .ToProperty(source: this,
                    property: nameof(FinalPrice),
                    initialValue: null,
                    deferSubscription: false)
                .DisposeWith(Disposal);

        // Recalculates on any change to Price, UpConverter or DownConverter.
        PriceForMainUnitObs =
            PriceObs
                .CombineLatest(UpConverterObs,
                    DownConverterObs)
                .Select(CalculatePriceForMainUnit)
                .DistinctUntilChanged();

        _priceForMainUnitOaph =
            PriceForMainUnitObs
                .ToProperty(source: this,
                    property: nameof(PriceForMainUnit),
                    initialValue: null,
                    deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

        // Same calculation as the discounted main-unit price, but fed by the price before
        // discount.
        PriceForMainUnitBeforeDiscountObs =
            PriceBeforeDiscountObs
                .CombineLatest(UpConverterObs,
                    DownConverterObs)
                .Select(CalculatePriceForMainUnit)
                .DistinctUntilChanged();

        _priceForMainUnitBeforeDiscountOaph =
            PriceForMainUnitBeforeDiscountObs
                .ToProperty(source: this,
                    property: nameof(PriceForMainUnitBeforeDiscount),
                    initialValue: null,
                    deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

        // Combines the two nullable main-unit streams, so Select binds to the double? overload of
        // CalculateFinalPrice. It subscribes to those streams directly, so it does not depend on
        // the deferred PriceForMainUnit helpers ever being read.
        FinalPriceForMainUnitObs =
            PriceForMainUnitObs
                .CombineLatest(PriceForMainUnitBeforeDiscountObs)
                .Select(CalculateFinalPrice)
                .DistinctUntilChanged();

        _finalPriceForMainUnitOaph =
            FinalPriceForMainUnitObs
                .ToProperty(source: this,
                    property: nameof(FinalPriceForMainUnit),
                    initialValue: null,
                    deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

        // Depends only on the two converters, and its output also feeds StepObs, so changing
        // either converter can change Step.
        SmallestQuantityFractionObs =
            UpConverterObs
                .CombineLatest(DownConverterObs)
                .Select(CalculateSmallestQuantityFraction)
                .DistinctUntilChanged();

        _smallestQuantityFractionOaph =
            SmallestQuantityFractionObs
                .ToProperty(source: this,
                    property: nameof(SmallestQuantityFraction),
                    initialValue: null,
                    deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

        // Toggling IsUseFractions recalculates Step without touching any price pipeline.
        StepObs =
            IsUseFractionsObs
                .CombineLatest(SmallestQuantityFractionObs)
                .Select(CalculateStep)
                .DistinctUntilChanged();

        _stepOaph =
            StepObs
                .ToProperty(source: this,
                    property: nameof(Step),
                    initialValue: 1,
                    deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);
    }

    /// <summary>
    /// Nullable overload, chosen by Select for FinalPriceForMainUnitObs, whose sources are double?.
    /// </summary>
    internal static double? CalculateFinalPrice((double? Price, double? PriceBeforeDiscount) e) =>
        GetEffectivePrice(e.Price, e.PriceBeforeDiscount);

    /// <summary>
    /// Non-nullable overload, chosen for FinalPriceObs from the raw Price pair; both overloads
    /// delegate to GetEffectivePrice.
    /// </summary>
    internal static double? CalculateFinalPrice((double Price, double PriceBeforeDiscount) e) =>
        GetEffectivePrice(e.Price, e.PriceBeforeDiscount);

    /// <summary>
    /// Unpacks the CombineLatest tuple; shared by the discounted and the before-discount main-unit
    /// pipelines.
    /// </summary>
    private static double? CalculatePriceForMainUnit((double Price, double UpConverter, double DownConverter) e) =>
        GetMainUnitPrice(e.Price, e.UpConverter, e.DownConverter);

    /// <summary>
    /// Qualified with the class name because, inside this class, the bare name resolves to this
    /// wrapper and hides the method brought in by using static.
    /// </summary>
    private static double? CalculateSmallestQuantityFraction((double UpConverter, double DownConverter) e) =>
        FractionsCalculator.CalculateSmallestQuantityFraction(e.UpConverter, e.DownConverter);

    private static double CalculateStep((bool IsUseFractions, double? SmallestQuantityFraction) e) =>
        FractionsCalculator.CalculateStep(e.IsUseFractions, e.SmallestQuantityFraction);

    /// <summary>
    /// Lists only the nine raw properties and formats them with the invariant culture, so a price
    /// renders as "Price = 12.5" under any locale; Name is wrapped in quotes.
    /// </summary>
    public string[] GetToStringProperties() =>
        new[]
        {
            $"{nameof(Code)} = {Code.ToString(CultureInfo.InvariantCulture)}",
            $"{nameof(Name)} = \"{Name.ToString(CultureInfo.InvariantCulture)}\"",
            $"{nameof(UpConverter)} = {UpConverter.ToString(CultureInfo.InvariantCulture)}",
            $"{nameof(DownConverter)} = {DownConverter.ToString(CultureInfo.InvariantCulture)}",
            $"{nameof(IsMainUnit)} = {IsMainUnit.ToString(CultureInfo.InvariantCulture)}",
            $"{nameof(IsDefaultUnit)} = {IsDefaultUnit.ToString(CultureInfo.InvariantCulture)}",
            $"{nameof(Price)} = {Price.ToString(CultureInfo.InvariantCulture)}",
            $"{nameof(PriceBeforeDiscount)} = {PriceBeforeDiscount.ToString(CultureInfo.InvariantCulture)}",
            $"{nameof(IsUseFractions)} = {IsUseFractions.ToString(CultureInfo.InvariantCulture)}"
        };

    /// <summary>
    /// Backs the DebuggerDisplay, for example: Code = 3, Name = "Box", UpConverter = 1, ...
    /// </summary>
    public string ToInitializedObjectPropertiesString() =>
        string.Join(", ", GetToStringProperties());

    /// <summary>
    /// In a $$ raw string only double braces interpolate, so the single braces are literal and the
    /// result reads { Code = 3, ... }.
    /// </summary>
    public string ToObjectInitializerString() =>
        $$"""{ {{ToInitializedObjectPropertiesString()}} }""";

    /// <summary>
    /// Builds a one-line comparison text, for example PropertyCompare("Code", false, 3, 4) gives
    /// "this.Code=3 != other.Code=4".
    /// </summary>
    internal static string PropertyCompare<T>(string propertyName, bool isEqual, T thisValue, T otherValue) =>
        $"this.{propertyName}={thisValue} {GetEqualityOperatorString(isEqual)} other.{propertyName}={otherValue}";

    internal static string GetEqualityOperatorString(bool isEqual) =>
        isEqual ? "==" : "!=";

    /// <summary>
    /// Compares the raw properties in a fixed order and returns false at the first mismatch. Code,
    /// Name (ordinal, case-sensitive), the converters and the flags must match exactly.
    /// </summary>
    private bool EqualsInner(UnitDef other)
    {
        var isCodeEqual = Code == other.Code;
        if (!isCodeEqual) return false;
        var isNameEqual = string.Equals(Name, other.Name, StringComparison.Ordinal);
        if (!isNameEqual) return false;
        var isUpConverterEqual = UpConverter == other.UpConverter;
        if (!isUpConverterEqual) return false;
        var isDownConverterEqual = DownConverter == other.DownConverter;
        if (!isDownConverterEqual) return false;
        var isIsMainUnitEqual = IsMainUnit == other.IsMainUnit;
        if (!isIsMainUnitEqual) return false;
        var isIsDefaultUnitEqual = IsDefaultUnit == other.IsDefaultUnit;
        if (!isIsDefaultUnitEqual) return false;
        // Prices go through MathUtilities.EqualWithTolerance with 0.01 instead of exact equality,
        // which is why GetHashCode leaves both prices out.
        var isPriceEqual = MathUtilities.EqualWithTolerance(Price, other.Price, 0.01);
        if (!isPriceEqual) return false;
        var isPriceBeforeDiscountEqual = MathUtilities.EqualWithTolerance(PriceBeforeDiscount, other.PriceBeforeDiscount, 0.01);
        if (!isPriceBeforeDiscountEqual) return false;
        var isIsUseFractionsEqual = IsUseFractions == other.IsUseFractions;
        if (!isIsUseFractionsEqual)
            return false;
        return true;
    }

    /// <summary>
    /// Renders an object-creation expression, for example new
    /// global::PrinoTec.Shared.Models.Inventory.OnlineStore.UnitDef { Code = 3, Name = "Box", ...
    /// }.
    /// </summary>
    public override string ToString() =>
        $$"""new global::{{typeof(UnitDef).FullName}} {{ToObjectInitializerString()}}""";

    /// <summary>
    /// The same instance is equal without comparing properties; null or any non-UnitDef is unequal.
    /// </summary>
    public override bool Equals(object other) =>
        ReferenceEquals(this, other) || other is UnitDef otherTyped && EqualsInner(otherTyped);

    /// <summary>
    /// Hashes exactly the properties EqualsInner compares without tolerance, so units whose prices
    /// differ within tolerance still hash alike. Every hashed property except Code is settable, so
    /// changing one while the unit is in a hash-based collection changes its hash.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(Code);
        hash.Add(Ordinal.GetHashCode(Name));
        hash.Add(UpConverter);
        hash.Add(DownConverter);
        hash.Add(IsMainUnit);
        hash.Add(IsDefaultUnit);
        hash.Add(IsUseFractions);
        return hash.ToHashCode();
    }

    /// <summary>
    /// Calls the static object.Equals, which is true for two nulls, false when only one side is
    /// null, and otherwise dispatches to the Equals(object) override.
    /// </summary>
    public static bool operator ==(UnitDef left, UnitDef right) =>
        Equals(left, right);

    public static bool operator !=(UnitDef left, UnitDef right) =>
        !Equals(left, right);

    /// <summary>
    /// Returns the typed copy; the explicit ICloneable.Clone below returns the same copy as object.
    /// </summary>
    public UnitDef Clone() => new(this);

    object ICloneable.Clone() => Clone();

    /// <summary>
    /// Typed IEquatable path: null is unequal, and the same reference is equal without comparing
    /// properties.
    /// </summary>
    public bool Equals(UnitDef other) =>
        (!ReferenceEquals(other, null)) && (ReferenceEquals(this, other) || EqualsInner(other));
}
