/*
 * Wraps an ItemTrans cart line and derives from observables the reactive state the cart UI binds
 * to: the quantity range and step, the balance text, and the validation result. The constructor
 * copies the base item, records the starting quantity, then builds every pipeline in
 * SetCalculatedProperties; the OAPH-backed properties only read those pipelines. A drop of
 * SelectedQuantity from positive to zero is published through ZeroedOut, and CopyFrom refreshes
 * the line from a newer model. Equality and hashing defer entirely to the base item.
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
using Core.Extensions;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Utilities;
using Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;
using Core.Utilities;
using PrinoTec.Shared.Calculators;
using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Resources;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.States;
using Splat;

namespace StoreApp.Forms.ViewModels.CollectionItems
{
    /// <summary>
    /// The debugger shows the joined property list without surrounding quotes.
    /// </summary>
    [DebuggerDisplay("{ToInitializedObjectPropertiesString(),nq}")]
    public sealed class CartItemViewModel : ItemTrans, IEquatable<CartItemViewModel>
    {
        /// <summary>
        /// Resolved from the container on first use and then shared by every instance of this type.
        /// </summary>
        static readonly Lazy<ICultureManager> _cultureManager = new Lazy<ICultureManager>(ContainerResolver.Resolve<ICultureManager>);

        /// <summary>
        /// Value Minimum reports until the minimum pipeline first emits.
        /// </summary>
        const double InitialMinimumQuantity = 0d;

        /// <summary>
        /// Quantity at construction; while isEditingCartItemObs reports true it is added to the
        /// balance used for Maximum and for the remaining-balance text.
        /// </summary>
        readonly double _initialQuantity;

        /// <summary>
        /// Receives the previous quantity when SelectedQuantity goes from a positive value to
        /// exactly zero.
        /// </summary>
        readonly Subject<double> _zeroedOutSubject = new Subject<double>();

        /// <summary>
        /// These helpers are assigned only by SetCalculatedProperties, which the constructor calls,
        /// so the null-forgiving reads in the properties below hold once construction finishes.
        /// </summary>
        ObservableAsPropertyHelper<bool>? _effectiveIsFractionsAllowedOaph;
        ObservableAsPropertyHelper<double>? _minimumOaph;
        ObservableAsPropertyHelper<double>? _maximumOaph;
        ObservableAsPropertyHelper<double>? _stepOaph;
        ObservableAsPropertyHelper<string>? _balanceDescriptionOaph;
        ObservableAsPropertyHelper<bool>? _shouldViewBalanceOaph;
        ObservableAsPropertyHelper<bool>? _isValidOaph;
        ObservableAsPropertyHelper<string>? _validationTextOaph;

        public bool EffectiveIsFractionsAllowed => _effectiveIsFractionsAllowedOaph!.Value;

        public double Minimum => _minimumOaph!.Value;

        public double Maximum => _maximumOaph!.Value;

        public double Step => _stepOaph!.Value;

        public string BalanceDescription => _balanceDescriptionOaph!.Value;

        public bool ShouldViewBalance => _shouldViewBalanceOaph!.Value;

        public bool IsValid => _isValidOaph!.Value;

        public string ValidationText => _validationTextOaph!.Value;

        /// <summary>
        /// Starts as NoIssues; only the cart-conditions pipeline changes it, and only to
        /// AllowedQuantityViolated, so nothing in this class sets it back.
        /// </summary>
        [Reactive]
        public CartItemStatus Status { get; set; }

        public CartItemViewModel(
            ItemTrans itemTrans,
            IObservable<BalancePolicy?> balancePolicyObs,
            bool isFractionsAllowedInUnitQuantity,
            IObservable<bool?> isEditingCartItemObs,
            IObservable<IReadOnlyCollection<CartCondition>?> cartConditionsObs)
            : base(itemTrans)
        {
            // The base constructor has already been handed itemTrans by this point; the check
            // still throws ArgumentNullException before any pipeline is built.
            if (itemTrans is null)
            {
                throw new ArgumentNullException(nameof(itemTrans));
            }

            Status = CartItemStatus.NoIssues;
            _initialQuantity = itemTrans.SelectedQuantity;

            // Must follow the _initialQuantity assignment, because the Maximum helper subscribes
            // immediately and its selector reads that field as soon as its sources emit.
            SetCalculatedProperties(balancePolicyObs, isFractionsAllowedInUnitQuantity, isEditingCartItemObs, cartConditionsObs);

        }

        /// <summary>
        /// Subscribers see only transitions that happen after they subscribe, since nothing here
        /// replays earlier values.
        /// </summary>
        public IObservable<double> ZeroedOut => _zeroedOutSubject;

        /// <summary>
        /// Debugging-purposes
        /// </summary>
        public string ToInitializedObjectPropertiesString()
        {
            return string.Join(", ", GetToStringProperties());
        }

        public string ToObjectInitializerString()
        {
            return "{ " + ToInitializedObjectPropertiesString() + " }";
        }

        /// <summary>
        /// Doubles are compared with tolerances (0.01 for prices, 0.001 for balance and quantity),
        /// so a near-equal value leaves the current property untouched; for example, 2.0 against
        /// 2.0004 does not reassign SelectedQuantity.
        /// </summary>
        internal void CopyFrom(ItemTrans cartItemModel)
        {
            CategoryType = cartItemModel.CategoryType;
            BrandId = cartItemModel.BrandId;
            SecondClassificationId = cartItemModel.SecondClassificationId;
            Name = cartItemModel.Name;
            EnglishName = cartItemModel.EnglishName;
            if (!MathUtilities.EqualWithTolerance(PriceForMainUnit, cartItemModel.PriceForMainUnit, 0.01))
            {
                PriceForMainUnit = cartItemModel.PriceForMainUnit;
            }

            if (!MathUtilities.EqualWithTolerance(PriceForMainUnitBeforeDiscount, cartItemModel.PriceForMainUnitBeforeDiscount, 0.01))
            {
                PriceForMainUnitBeforeDiscount = cartItemModel.PriceForMainUnitBeforeDiscount;
            }

            if (!MathUtilities.EqualWithTolerance(BalanceForMainUnit, cartItemModel.BalanceForMainUnit, 0.001))
            {
                BalanceForMainUnit = cartItemModel.BalanceForMainUnit;
            }

            // Both collections are compared without regard to order, so a reordered but otherwise
            // equal list is not reassigned.
            if (!ImageUrls.IsOrderIndependentEqualTo(cartItemModel.ImageUrls, EqualityComparer<Uri>.Default))
            {
                ImageUrls = cartItemModel.ImageUrls;
            }

            DefaultImageUrl = cartItemModel.DefaultImageUrl;
            Detail = cartItemModel.Detail;
            FilterValues = cartItemModel.FilterValues;
            IsFavorite = cartItemModel.IsFavorite;
            if (!Units.IsOrderIndependentEqualTo(cartItemModel.Units))
            {
                Units = cartItemModel.Units;
            }

            if (!MathUtilities.EqualWithTolerance(SelectedQuantity, cartItemModel.SelectedQuantity, 0.001))
            {
                SelectedQuantity = cartItemModel.SelectedQuantity;
            }
        }

        [MemberNotNull(nameof(_effectiveIsFractionsAllowedOaph), nameof(_minimumOaph), nameof(_maximumOaph), nameof(_stepOaph), nameof(_balanceDescriptionOaph), nameof(_shouldViewBalanceOaph), nameof(_isValidOaph), nameof(_validationTextOaph))]
        void SetCalculatedProperties(
            IObservable<BalancePolicy?> balancePolicyObs,
            bool isFractionsAllowedInUnitQuantity,
            IObservable<bool?> isEditingCartItemObs,
            IObservable<IReadOnlyCollection<CartCondition>?> cartConditionsObs)
        {
            // WhenAnyObservable switches to the new unit's observables whenever SelectedUnit
            // changes.
            var selectedUnitSmallestQuantityFractionObs = this.WhenAnyObservable(v => v.SelectedUnit.SmallestQuantityFractionObs);

            var selectedUnitIsUseFractionsObs = this.WhenAnyObservable(v => v.SelectedUnit.IsUseFractionsObs);

            // Buffer(2, 1) produces sliding pairs of consecutive quantities; for 3 then 0 the
            // window [3, 0] publishes 3, while [0, 0] publishes nothing.
            SelectedQuantityObs
                .Buffer(2, 1)
                .Subscribe(buffered =>
                {
                    if (buffered is not null)
                    {
                        var count = buffered.Count;
                        // A window can hold a single value, for example the trailing window when
                        // the source completes, so pairs are checked before indexing.
                        if (count >= 2)
                        {
                            var previousValue = buffered[count - 2];
                            var currentValue = buffered[count - 1];
                            // Only an exact zero counts; a change from 3 to 0.0001 is not
                            // reported.
                            if (previousValue > 0 && currentValue is 0)
                            {
                                _zeroedOutSubject.OnNext(previousValue);
                            }
                        }
                    }
                })
                .DisposeWith(Disposal);

            // Null or empty lists are skipped, and Skip(1) also drops the first non-empty list;
            // for the sequence null, [min 2], [min 3], only [min 3] is checked against the
            // quantity.
            cartConditionsObs
                .SkipWhile(cartConditions => cartConditions is null || cartConditions.Count == 0)
                .Skip(1)
                .Select(cartConditions =>
                {
                    foreach (var cartCondition in cartConditions!)
                    {
                        // The first violated limit returns true at once; the quantity is compared
                        // in main-unit fractions against each condition's Value.
                        if (cartCondition.Type == ConditionType.MinLimit && SelectedQuantityInMainUnitFractions < cartCondition.Value)
                        {
                            return true;
                        }
                        if (cartCondition.Type == ConditionType.MaxLimit && SelectedQuantityInMainUnitFractions > cartCondition.Value)
                        {
                            return true;
                        }
                    }

                    return false;
                })
                .Subscribe(isViolated =>
                {
                    if (isViolated)
                    {
                        Status = CartItemStatus.AllowedQuantityViolated;
                    }
                })
                .DisposeWith(Disposal);

            // Combines the caller's unit-quantity flag with the selected unit's flag;
            // DistinctUntilChanged stops repeated values from reaching dependent pipelines.
            var effectiveIsFractionsAllowedObs = selectedUnitIsUseFractionsObs
                .Select(selectedUnitIsUseFractions =>
                {
                    return FractionsCalculator.GetEffectiveIsFractionsAllowed(isFractionsAllowedInUnitQuantity, selectedUnitIsUseFractions);
                })
                .DistinctUntilChanged();

            // Starts as false, subscribes lazily on first read, and delivers updates on the
            // main-thread scheduler.
            _effectiveIsFractionsAllowedOaph = effectiveIsFractionsAllowedObs
                .ToProperty(this, nameof(EffectiveIsFractionsAllowed), false, true, RxApp.MainThreadScheduler)
                .DisposeWith(Disposal);

            var stepObs = effectiveIsFractionsAllowedObs
                .CombineLatest(selectedUnitSmallestQuantityFractionObs)
                .Select(changed =>
                {
                    // With fractions allowed, the step is the unit's smallest fraction, or 1 if
                    // that is null; otherwise it is 1, so 0.25 gives a step of 0.25 only when
                    // fractions are allowed.
                    return changed.Item1 ? changed.Item2 ?? 1 : 1;
                })
                .DistinctUntilChanged();

            _stepOaph = stepObs
                .ToProperty(this, nameof(Step), 1)
                .DisposeWith(Disposal);

            var cartConditionMinimumValueObs = cartConditionsObs
                .Select(cartConditions =>
                {
                    // Only the first MinLimit condition is used; a null list or one without
                    // MinLimit yields null.
                    return cartConditions?.FirstOrDefault(cartCondition => cartCondition.Type == ConditionType.MinLimit)?.Value;
                });

            // CombineLatest waits until all three sources have emitted, so Minimum keeps its
            // initial value until then.
            var effectiveMinimumObs = effectiveIsFractionsAllowedObs
                .CombineLatest(stepObs, cartConditionMinimumValueObs)
                .Select(changed =>
                {
                    return FractionsCalculator.CalculateMinimumBalance(changed.Item1, changed.Item2, changed.Item3);
                })
                .DistinctUntilChanged();

            _minimumOaph = effectiveMinimumObs
                .ToProperty(this, nameof(Minimum), InitialMinimumQuantity)
                .DisposeWith(Disposal);

            var cartConditionMaximumValueObs = cartConditionsObs
                .Select(cartConditions =>
                {
                    return cartConditions?.FirstOrDefault(cartCondition => cartCondition.Type == ConditionType.MaxLimit)?.Value;
                });

            var effectiveMaximumObs = BalanceForSelectedUnitObs
                .CombineLatest(effectiveIsFractionsAllowedObs, balancePolicyObs, isEditingCartItemObs, cartConditionMaximumValueObs)
                .Select(changed =>
                {
                    // A null editing flag counts as false; with a balance of 5, an initial
                    // quantity of 2 and editing true, 7 is passed to the calculator.
                    var totalBalance = changed.Item4.GetValueOrDefault() is true ? changed.Item1 + _initialQuantity : changed.Item1;
                    return FractionsCalculator.CalculateMaximumBalance(changed.Item2, totalBalance, changed.Item3, changed.Item5);
                })
                .DistinctUntilChanged();

            // Until the first emission Maximum reports decimal.MaxValue converted to double.
            _maximumOaph = effectiveMaximumObs
                .ToProperty(this, nameof(Maximum), (double)decimal.MaxValue)
                .DisposeWith(Disposal);

            var balanceDescriptionObs = balancePolicyObs
                .CombineLatest(effectiveIsFractionsAllowedObs, RemainingBalanceForSelectedUnitObs, isEditingCartItemObs)
                .Select(changed =>
                {
                    // The remaining balance is increased by the starting quantity while editing,
                    // then negatives are shown as 0; for example, -1 when not editing becomes 0.
                    double totalRemainingBalance = changed.Item3 + (changed.Item4.GetValueOrDefault() is true ? _initialQuantity : 0);
                    var totalDisplayRemainingBalance = totalRemainingBalance >= 0 ? totalRemainingBalance : 0;

                    var totalPossibleRemainingBalance = FractionsCalculator.CalculateMaximumBalance(
                        changed.Item2,
                        totalDisplayRemainingBalance,
                        changed.Item4.GetValueOrDefault() is true ? BalancePolicy.AvailableBalance : changed.Item1);

                    CultureInfo? currentCulture = null;

                    // AvailableBalance shows the number with up to four decimals,
                    // AvailableOrNotAvailable shows Available when above zero and PreOrder
                    // otherwise, QuantityIsNotAvailable shows the infinity symbol, and
                    // WithoutBalance, a null policy or any other value gives null.
                    return changed.Item1 switch
                    {
                        BalancePolicy.AvailableBalance => totalPossibleRemainingBalance.ToString("0.####", GetCurrentCulture()).ConvertToCulture(GetCurrentCulture()),
                        BalancePolicy.AvailableOrNotAvailable => totalPossibleRemainingBalance > 0 ? AppResources.Available : AppResources.PreOrder,
                        BalancePolicy.QuantityIsNotAvailable => GetCurrentCulture().NumberFormat.PositiveInfinitySymbol,
                        BalancePolicy.WithoutBalance => null,
                        _ => null
                    };

                    // Caches the culture in the closure so the manager is asked at most once per
                    // evaluation.
                    CultureInfo GetCurrentCulture() => currentCulture ??= _cultureManager.Value.CurrentCulture;
                })
                .DistinctUntilChanged();

            _balanceDescriptionOaph = balanceDescriptionObs
                .ToProperty(this, nameof(BalanceDescription), string.Empty, true, RxApp.MainThreadScheduler)
                .DisposeWith(Disposal);

            var shouldViewBalanceObs = balancePolicyObs
                .Select(balancePolicy =>
                {
                    // Null and every other policy give false; the property starts as true until
                    // the first policy arrives.
                    return balancePolicy is BalancePolicy.AvailableBalance or BalancePolicy.AvailableOrNotAvailable;
                });

            _shouldViewBalanceOaph = shouldViewBalanceObs
                .ToProperty(this, nameof(ShouldViewBalance), true, true, RxApp.MainThreadScheduler)
                .DisposeWith(Disposal);

            // Leading emissions whose quantity is exactly 0 are skipped, but once a nonzero
            // quantity has passed, later zeros are validated; StartWith makes the item invalid
            // with empty text until then.
            var cartItemValidationObs = SelectedQuantityObs
                .CombineLatest(effectiveMinimumObs, effectiveMaximumObs, effectiveIsFractionsAllowedObs)
                .SkipWhile(changed => changed.Item1 is 0)
                .Select(changed =>
                {
                    bool isStateValid = true;
                    var errors = new List<string>(3);

                    // A maximum of exactly 0 reports only OutOfStock and skips the minimum and
                    // maximum comparisons.
                    if (changed.Item3 is 0)
                    {
                        errors.Add(AppResources.OutOfStock);
                        isStateValid = false;
                    }
                    else
                    {
                        if (changed.Item1 < changed.Item2)
                        {
                            // A minimum treated as zero within the given tolerances yields
                            // NotAllowedToOrder; otherwise the message is formatted with the
                            // minimum in the current culture.
                            errors.Add(changed.Item2.EqualWithTolerance(0.001, 0.001) ? AppResources.NotAllowedToOrder : string.Format(_cultureManager.Value.CurrentCulture, AppResources.MinimumOrderIsAllowed, changed.Item2));
                            isStateValid = false;
                        }
                        if (changed.Item1 > changed.Item3)
                        {
                            errors.Add(string.Format(_cultureManager.Value.CurrentCulture, AppResources.MaximumOrderIsAllowed, changed.Item3));
                            isStateValid = false;
                        }
                    }
                    // When fractions are not allowed, the quantity must lie within 0.001 of its
                    // rounded value, so 2.5 (rounded to 3) fails and 2.0004 passes; this check
                    // runs even when the item is out of stock.
                    if (!changed.Item4 && !changed.Item1.EqualWithTolerance(Math.Round(changed.Item1, MidpointRounding.AwayFromZero), 0.001))
                    {
                        errors.Add(AppResources.OnlyWholeNumbersAreAllowed);
                        isStateValid = false;
                    }

                    // Errors are joined with new lines here, and ValidationText later flattens
                    // them with ", ".
                    return new ValidationState(isStateValid, string.Join(Environment.NewLine, errors));
                })
                .StartWith(new ValidationState(false, ReactiveUI.Validation.Collections.ValidationText.Empty));

            // IsValid and ValidationText subscribe to the validation chain separately, so its
            // selector runs once for each of them.
            _isValidOaph = cartItemValidationObs
                .Select(quantityValidationState =>
                {
                    return quantityValidationState.IsValid;
                })
                .ToProperty(this, nameof(IsValid), false, true, RxApp.MainThreadScheduler)
                .DisposeWith(Disposal);

            _validationTextOaph = cartItemValidationObs
                .Select(quantityValidationState =>
                {
                    return quantityValidationState.Text.ToSingleLine(", ");
                })
                .ToProperty(this, nameof(ValidationText), string.Empty, true, RxApp.MainThreadScheduler)
                .DisposeWith(Disposal);
        }

        /// <summary>
        /// Compares only the base item, so Status and the derived properties never affect equality.
        /// </summary>
        bool EqualsInner(CartItemViewModel other)
        {
            if (!base.EqualsInner(other))
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            // Produces text shaped like C# object-creation syntax, for example "new
            // global::StoreApp.Forms.ViewModels.CollectionItems.CartItemViewModel { ... }".
            return "new global::" + GetType().FullName + " " + ToObjectInitializerString();
        }

        public override bool Equals(object? other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return other is CartItemViewModel customerType && EqualsInner(customerType);
        }

        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            // Wraps only the base hash, keeping hashing consistent with the base-only equality.
            hashCode.Add(base.GetHashCode());
            return hashCode.ToHashCode();
        }

        public override string[] GetToStringProperties()
        {
            // No properties are added beyond those of the base item.
            var thisTypeProperties = new string[]
            {
            };
            return base.GetToStringProperties().Concat(thisTypeProperties).ToArray();
        }

        public static bool operator ==(CartItemViewModel left, CartItemViewModel right)
        {
            // The static object.Equals treats two nulls as equal and one null as unequal before
            // calling the overridden Equals.
            return Equals(left, right);
        }

        public static bool operator !=(CartItemViewModel left, CartItemViewModel right)
        {
            return !Equals(left, right);
        }

        public bool Equals(CartItemViewModel? other)
        {
            // Null is never equal; the same reference short-circuits before the base comparison.
            return other is not null && (ReferenceEquals(this, other) || EqualsInner(other));
        }
    }
}
