/*
 * Builds the quantity-entry state for one unit of an item. It takes streams for balance policy,
 * main-unit balance, cart conditions and main-unit price, and converts them through the unit's up
 * and down converters into bindable per-unit balance, step, minimum, maximum and price. The
 * user-set Quantity is then checked against minimum, maximum, the whole-number rule and Enabled to
 * produce IsValid and ValidationText. Every pipeline is wired once in the constructor and held in
 * an ObservableAsPropertyHelper tied to Disposal.
 */
namespace StoreApp.Forms.ViewModels.CollectionItems
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using Core.Utilities;
    using Core.FE.Managers.Abstractions.Interfaces;
    using PrinoTec.Shared.Calculators;
    using PrinoTec.Shared.Enums;
    using PrinoTec.Shared.Models.Inventory.OnlineStore;
    using PrinoTec.Shared.Models.OnlineStore;
    using PrinoTec.Shared.Resources;
    using Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;
    using ReactiveUI.Fody.Helpers;
    using ReactiveUI;

    public sealed class ItemUnitViewModel : BaseReactiveViewModel
    {
        /// <summary>
        /// Value Minimum reports until minimumObs first emits.
        /// </summary>
        public const double InitialMinimumQuantity = 0;

        /// <summary>
        /// Passed as deferSubscription, so each helper using it subscribes to its source only on
        /// the first read of its property. Minimum and Maximum pass false instead and subscribe
        /// during construction.
        /// </summary>
        private const bool DeferReactiveSubs = true;

        /// <summary>
        /// Static and lazy, so the container is resolved once, on first use, and the result is
        /// shared by every instance.
        /// </summary>
        private static readonly Lazy<ICultureManager> _cultureManager = new Lazy<ICultureManager>(ContainerResolver.Resolve<ICultureManager>);

        private readonly ObservableAsPropertyHelper<bool> _effectiveIsFractionsAllowedOaph;
        private readonly ObservableAsPropertyHelper<double?> _balanceForUnitOaph;
        private readonly ObservableAsPropertyHelper<double> _stepOaph;
        private readonly ObservableAsPropertyHelper<double> _minimumOaph;
        private readonly ObservableAsPropertyHelper<double> _maximumOaph;
        private readonly ObservableAsPropertyHelper<double?> _remainingBalanceForUnitOaph;
        private readonly ObservableAsPropertyHelper<string> _balanceDescriptionOaph;
        private readonly ObservableAsPropertyHelper<bool> _shouldViewBalanceOaph;
        private readonly ObservableAsPropertyHelper<double?> _priceForUnitOaph;
        private readonly ObservableAsPropertyHelper<bool> _isValidOaph;
        private readonly ObservableAsPropertyHelper<string> _validationTextOaph;

        /// <summary>
        /// When false, IsValid is true and ValidationText is null whatever Quantity holds.
        /// </summary>
        [Reactive]
        public bool Enabled { get; set; } = true;
        [Reactive]
        public double? Quantity { get; internal set; }
        [Reactive]
        public bool IsEditing { get; set; }

        public ItemUnitViewModel(
            UnitDef unit,
            IObservable<BalancePolicy> balancePolicyObs,
            bool isFractionsAllowedInUnitQuantity,
            IObservable<double?> balanceForMainUnitObs,
            IObservable<IReadOnlyCollection<CartCondition>> cartConditionsObs,
            IObservable<double?> priceForMainUnitObs)
        {
            Unit = unit;

            IObservable<bool> enabledObs = this.WhenAnyValue(vm => vm.Enabled);
            IObservable<double?> quantityObs = this.WhenAnyValue(vm => vm.Quantity);

            IObservable<double> upconverterObs = Unit.UpConverterObs;
            IObservable<double> downconverterObs = Unit.DownConverterObs;
            IObservable<double?> unitPriceObs = Unit.FinalPriceObs;

            // ShouldViewBalance reads true before the first policy arrives. After that it is true
            // only for AvailableBalance and AvailableOrNotAvailable.
            _shouldViewBalanceOaph = balancePolicyObs
                .Select(balancePolicy => balancePolicy
                    == BalancePolicy.AvailableBalance
                    || balancePolicy
                    == BalancePolicy.AvailableOrNotAvailable)
                .ToProperty(this, nameof(ShouldViewBalance), initialValue: true, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            IObservable<bool> isUseFractionsObs = Unit.IsUseFractionsObs;
            IObservable<double?> smallestQuantityFractionObs = Unit.SmallestQuantityFractionObs;
            // Reused by the step, minimum, maximum, description and validation pipelines, so they
            // all use the same fractions decision.
            IObservable<bool> effectiveIsFractionsAllowedObs = isUseFractionsObs.Select(
                isUseFractions => FractionsCalculator.GetEffectiveIsFractionsAllowed(isFractionsAllowedInUnitQuantity, isUseFractions));
            _effectiveIsFractionsAllowedOaph = effectiveIsFractionsAllowedObs
                .ToProperty(this, nameof(EffectiveIsFractionsAllowed), initialValue: false, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            // CombineLatest emits nothing until all three sources have produced a value, so
            // BalanceForUnit stays null until then.
            IObservable<double?> balanceForUnitObs = balanceForMainUnitObs
                .CombineLatest(upconverterObs, downconverterObs)
                .Select(changed => BalanceCalculator.GetQuantityForUnit(changed.First, changed.Second, changed.Third));
            _balanceForUnitOaph = balanceForUnitObs
                .ToProperty(this, nameof(BalanceForUnit), initialValue: null, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            // Example: fractions allowed with a smallest fraction of 0.25 gives a step of 0.25.
            // Allowed with no smallest fraction, or not allowed, gives 1.0.
            IObservable<double> stepObs = effectiveIsFractionsAllowedObs
                .CombineLatest(smallestQuantityFractionObs)
                .Select(changed => changed.First ? (changed.Second ?? 1.0) : 1.0);
            _stepOaph = stepObs
                .ToProperty(this, nameof(Step), initialValue: 1.0, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            // Takes the value of the first MinLimit condition. It yields null when the collection
            // is null or holds no such condition.
            IObservable<double?> minimumConditionQuantity = cartConditionsObs
                .Select(cartConditions => cartConditions
                    ?.FirstOrDefault(cartCondition => cartCondition.Type == ConditionType.MinLimit)
                    ?.Value);
            IObservable<double> minimumObs = effectiveIsFractionsAllowedObs.CombineLatest(stepObs, minimumConditionQuantity)
                .Select(changed =>
                        FractionsCalculator.CalculateMinimumBalance(changed.First, changed.Second, changed.Third));
            // Subscribes at construction rather than on first read, so Minimum can update before
            // any binding reads it.
            _minimumOaph = minimumObs
                .ToProperty(this, nameof(Minimum), initialValue: InitialMinimumQuantity, deferSubscription: false)
                .DisposeWith(Disposal);

            IObservable<double?> maximumConditionQuantity = cartConditionsObs
                .Select(cartConditions => cartConditions
                    ?.FirstOrDefault(cartCondition => cartCondition.Type == ConditionType.MaxLimit)
                    ?.Value);
            // The tuple order is (balance, fractions flag, policy, limit), but the first two are
            // swapped in the call. This matches the parameter order the named call in the
            // description pipeline shows: isFractionsAllowed, then balance.
            IObservable<double> maximumObs = balanceForUnitObs.CombineLatest(effectiveIsFractionsAllowedObs, balancePolicyObs, maximumConditionQuantity)
                .Select(changed =>
                        FractionsCalculator.CalculateMaximumBalance(changed.Second, changed.First, changed.Third, changed.Fourth));
            // Starts at decimal.MaxValue cast to double, so no upper bound applies until
            // maximumObs emits.
            _maximumOaph = maximumObs
                .ToProperty(this, nameof(Maximum), initialValue: (double)decimal.MaxValue, deferSubscription: false)
                .DisposeWith(Disposal);

            // Example: a balance of 10 with Quantity 3 gives 7. A null balance gives null, and a
            // null Quantity is subtracted as 0.
            IObservable<double?> remainingBalanceForUnitObs = balanceForUnitObs
                .CombineLatest(quantityObs)
                .Select(changed =>
                    {
                        return !changed.First.HasValue ? default : changed.First - (changed.Second ?? 0);
                    });
            _remainingBalanceForUnitOaph = remainingBalanceForUnitObs
                .ToProperty(this, nameof(RemainingBalanceForUnit), initialValue: null, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            // Used only as the initial value of BalanceDescription.
            string balanceDescription = string.Empty;
            IObservable<string> balanceDescriptionObs = balancePolicyObs
                .CombineLatest(effectiveIsFractionsAllowedObs, balanceForUnitObs)
                .Select(
                    changed =>
                    {
                        // A negative balance is clamped to 0, while null passes through unchanged
                        // because null < 0 is false. Unlike maximumObs, no MaxLimit value is
                        // passed here.
                        double maximumBalance = FractionsCalculator.CalculateMaximumBalance(
                            isFractionsAllowed: changed.Second,
                            balance: changed.Third < 0 ? 0.0 : changed.Third,
                            balancePolicy: changed.First);

                        CultureInfo currentCulture = null;
                        // Caches the culture for this emission, so the manager is read at most
                        // once and only by branches that need it.
                        CultureInfo GetCurrentCulture() => currentCulture ??= _cultureManager.Value.CurrentCulture;

                        // Example: with AvailableBalance, a maximum of 2.5 is formatted by "0.###"
                        // as 2.5 with the culture's decimal separator, and 3 becomes 3, before
                        // NumbersHandler converts it. WithoutBalance and unknown policies give
                        // null.
                        return changed.First switch
                        {
                            BalancePolicy.AvailableBalance => Core.FE.XAM.Prism.Utilities.NumbersHandler.ConvertToCulture(maximumBalance.ToString("0.###", GetCurrentCulture()), GetCurrentCulture()),
                            BalancePolicy.AvailableOrNotAvailable => maximumBalance > 0 ? AppResources.InStock : AppResources.OutOfStock,
                            BalancePolicy.QuantityIsNotAvailable => GetCurrentCulture().NumberFormat.PositiveInfinitySymbol,
                            BalancePolicy.WithoutBalance => default,
                            _ => default,
                        };
                    });
            _balanceDescriptionOaph = balanceDescriptionObs
                .ToProperty(this, nameof(BalanceDescription), initialValue: balanceDescription, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            // PriceForUnit reads 0.0 until the main-unit price, the unit's final price and both
            // converters have each emitted.
            IObservable<double?> priceObs = priceForMainUnitObs
                .CombineLatest(unitPriceObs, upconverterObs, downconverterObs)
                .Select(changed => PriceCalculator.GetUnitPrice(changed.First, changed.Second, changed.Third, changed.Fourth));
            _priceForUnitOaph = priceObs
                .ToProperty(this, nameof(PriceForUnit), initialValue: 0.0, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            // Shared by IsValid and ValidationText so both judge the same snapshot. Its changed
            // field holds the quantity.
            IObservable<(double? changed, double minimumBalance, double maximumBalance, bool effectiveIsFractionsAllowed, bool enabled)> isValidChangedObs = quantityObs
                .CombineLatest(minimumObs, maximumObs, effectiveIsFractionsAllowedObs, enabledObs);

            // Checks run in order: disabled is valid, no quantity is invalid, outside the
            // minimum–maximum range is invalid, and fractions allowed is valid. Otherwise the
            // value must lie within 0.001 of its away-from-zero rounding, so 2.0004 passes and 2.5
            // fails.
            IObservable<bool> isValidObs = isValidChangedObs
                .Select(
                    changed =>
                    {
                        if(!changed.enabled) return true;
                        if(!changed.changed.HasValue) return false;
                        if(changed.changed < changed.minimumBalance || changed.changed > changed.maximumBalance) return false;
                        if(changed.effectiveIsFractionsAllowed) return true;
                        if(!MathUtilities.EqualWithTolerance(changed.changed.Value, Math.Round(changed.changed.Value, MidpointRounding.AwayFromZero), 0.001)) return false;
                        return true;
                    });
            _isValidOaph = isValidObs
                .ToProperty(this, nameof(IsValid), initialValue: false, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);

            // SkipWhile holds back text until a quantity has first been entered, and StartWith
            // supplies empty text meanwhile. After that, clearing Quantity yields an empty string.
            IObservable<string> validationTextObs = isValidChangedObs.SkipWhile(changed => !changed.changed.HasValue)
                .Select(
                    changed =>
                    {
                        if(!changed.enabled) return default;

                        if(!changed.changed.HasValue) return string.Empty;

                        List<string> errors = new List<string>();
                        // A maximum of 0 replaces both range messages with the out-of-stock
                        // message. The whole-number check below still runs.
                        if(changed.maximumBalance == 0)
                            errors.Add(AppResources.ItemCurrentlyOutOfStock);
                        else
                        {
                            if(changed.changed < changed.minimumBalance)
                            {
                                // A minimum within 0.001 of 0.001 uses the message without a
                                // number. Any other minimum is formatted into the message with the
                                // current culture.
                                errors.Add(MathUtilities.EqualWithTolerance(changed.minimumBalance, 0.001, 0.001)
                                    ? AppResources.PurchaseAmountError2
                                    : string.Format(_cultureManager.Value.CurrentCulture, AppResources.PurchaseAmountError, changed.minimumBalance));
                            }
                            if(changed.changed > changed.maximumBalance)
                                errors.Add(string.Format(_cultureManager.Value.CurrentCulture, AppResources.PurchaseAmountRangeError, changed.maximumBalance));
                        }

                        // Matches the last check in isValidObs, so invalid fractional input gets
                        // its own message.
                        if(!changed.effectiveIsFractionsAllowed)
                        {
                            if(!MathUtilities.EqualWithTolerance(changed.changed.Value, Math.Round(changed.changed.Value, MidpointRounding.AwayFromZero), 0.001))
                                errors.Add(AppResources.PurchaseAmountWholeNumberError);
                        }

                        // Several errors appear one per line. An in-range whole number produces no
                        // errors and so an empty string.
                        return string.Join(Environment.NewLine, errors);
                    })
                .StartWith(string.Empty);
            _validationTextOaph = validationTextObs
                .ToProperty(this, nameof(ValidationText), initialValue: string.Empty, deferSubscription: DeferReactiveSubs)
                .DisposeWith(Disposal);
        }
        /// <summary>
        /// Fixed at construction, and the source of the converter, fraction and price streams used
        /// above.
        /// </summary>
        public UnitDef Unit { get; }
        /// <summary>
        /// These getters return the latest helper values. The deferred ones subscribe to their
        /// pipelines the first time they are read.
        /// </summary>
        public bool EffectiveIsFractionsAllowed => _effectiveIsFractionsAllowedOaph.Value;
        public double? BalanceForUnit => _balanceForUnitOaph.Value;
        public double Step => _stepOaph.Value;
        public double Minimum => _minimumOaph.Value;
        public double Maximum => _maximumOaph.Value;
        public double? RemainingBalanceForUnit => _remainingBalanceForUnitOaph.Value;
        public string BalanceDescription => _balanceDescriptionOaph.Value;
        public bool ShouldViewBalance => _shouldViewBalanceOaph.Value;
        public double? PriceForUnit => _priceForUnitOaph.Value;
        public bool IsValid => _isValidOaph.Value;
        public string ValidationText => _validationTextOaph.Value;
    }
}
