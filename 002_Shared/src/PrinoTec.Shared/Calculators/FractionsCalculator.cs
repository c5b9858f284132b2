/*
 * Works out quantity rules for a unit in base units: whether fractions are allowed, the step a
 * quantity moves by, and the lowest and highest balance allowed, each in a double and a decimal
 * form. The effective fractions flag combines the app and unit settings. The step comes from the
 * ratio of the down and up converters. The minimum and maximum balance methods take that flag with
 * a step or balance plus optional limits from a condition. All methods are static and share only
 * the constants below.
 */
using System;
using System.Collections.Generic;
using Core.Extensions;
using PrinoTec.Shared.Enums;

#nullable enable annotations

namespace PrinoTec.Shared.Calculators
{
    /// <summary>
    /// Calculator for default fractions
    /// </summary>
    /// <remarks>
    /// <para>This calculator works only in base units, not in non-base units</para>
    /// </remarks>
    public static class FractionsCalculator
    {
        /// <summary>
        /// Stands in for a missing app or unit setting, so a null setting counts as allowing
        /// fractions.
        /// </summary>
        public const bool DefaultIsFractionsAllowed = true;
        public const double DefaultStepIfFractionsNotAllowed = 1;
        public const double DefaultStepIfFractionsAllowed = 0.001;
        public const decimal DefaultStepIfFractionsNotAllowedM = 1;
        public const decimal DefaultStepIfFractionsAllowedM = 0.001m;

        /// <summary>
        /// Smallest quantity when fractions are allowed; also the fallback step and the floor for
        /// the minimum balance in that case.
        /// </summary>
        public const double MinimumPossibleQuantity = 0.001;
        /// <summary>
        /// Decimal.MaxValue cast to double, about 7.9e28, so both forms share the same upper limit.
        /// </summary>
        public const double MaximumPossibleQuantity = (double)MaximumPossibleQuantityM;
        public const decimal MinimumPossibleQuantityM = 0.001m;
        public const decimal MaximumPossibleQuantityM = Decimal.MaxValue;

        /// <summary>
        /// A null on either side becomes true, so only an explicit false turns fractions off; e.g.
        /// (null, false) gives false and (null, null) gives true.
        /// </summary>
        public static bool GetEffectiveIsFractionsAllowed(bool? isFractionsAllowedInUnitQuantityInApp, bool? isFractionsAllowedInUnitQuantityInUnit)
        {
            return GetEffectiveIsFractionsAllowed(isFractionsAllowedInUnitQuantityInApp.GetValueOrDefault(DefaultIsFractionsAllowed), isFractionsAllowedInUnitQuantityInUnit.GetValueOrDefault(DefaultIsFractionsAllowed));
        }

        public static bool GetEffectiveIsFractionsAllowed(bool isFractionsAllowedInUnitQuantityInApp, bool isFractionsAllowedInUnitQuantityInUnit)
        {
            return isFractionsAllowedInUnitQuantityInApp && isFractionsAllowedInUnitQuantityInUnit;
        }


        /// <summary>
        /// Yields null unless both converters are present, and then defers to the non-nullable
        /// overload.
        /// </summary>
        public static double? CalculateSmallestQuantityFraction(double? upConverter, double? downConverter)
        {
            if (upConverter.HasValue && downConverter.HasValue)
                return CalculateSmallestQuantityFraction(upConverter.GetValueOrDefault(), downConverter.GetValueOrDefault());
            else
                return null;
        }

        /// <summary>
        /// The smallest fraction is down divided by up; e.g. up 1000 and down 1 give 0.001. Zero or
        /// negative converters give null, which also keeps the division away from zero. A NaN
        /// passes the check because comparisons with NaN are false, so CalculateStep tests for NaN
        /// again.
        /// </summary>
        public static double? CalculateSmallestQuantityFraction(double upConverter, double downConverter)
        {
            if (upConverter <= 0 || downConverter <= 0)
                return null;
            return downConverter / upConverter;
        }

        public static decimal? CalculateSmallestQuantityFraction(decimal? upConverter, decimal? downConverter)
        {
            if (upConverter.HasValue && downConverter.HasValue)
                return CalculateSmallestQuantityFraction(upConverter.GetValueOrDefault(), downConverter.GetValueOrDefault());
            else
                return null;
        }

        public static decimal? CalculateSmallestQuantityFraction(decimal upConverter, decimal downConverter)
        {
            if (upConverter <= 0 || downConverter <= 0)
                return null;
            return downConverter / upConverter;
        }

        /// <summary>
        /// Without fractions the step must be a whole number. A missing, NaN or non-positive
        /// fraction gives 1. A fraction that IsInteger accepts, given MinimumPossibleQuantity, is
        /// rounded to the nearest whole number. Any other fraction is rounded up; e.g. 2.5 gives 3
        /// and 0.001 gives 1.
        /// </summary>
        public static double CalculateStep(bool isFractionsAllowed, double? smallestQuantityFraction)
        {
            if (isFractionsAllowed == false)
            {
                if (smallestQuantityFraction.HasValue == false || Double.IsNaN(smallestQuantityFraction.GetValueOrDefault()) || smallestQuantityFraction.GetValueOrDefault() <= 0)
                    return DefaultStepIfFractionsNotAllowed;
                else if (smallestQuantityFraction.GetValueOrDefault().IsInteger(MinimumPossibleQuantity))
                    return Math.Round(smallestQuantityFraction.GetValueOrDefault());
                else
                    return Math.Ceiling(smallestQuantityFraction.GetValueOrDefault());
            }
            else
            {
                // With fractions the valid fraction is the step as is; e.g. 0.25 stays 0.25, while
                // a missing one gives 0.001.
                if (smallestQuantityFraction.HasValue == false || Double.IsNaN(smallestQuantityFraction.GetValueOrDefault()) || smallestQuantityFraction.GetValueOrDefault() <= 0)
                    return MinimumPossibleQuantity;
                else
                    return smallestQuantityFraction.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Decimal has no NaN, so only missing or non-positive values fall back. A fraction that
        /// IsInteger accepts is truncated here rather than rounded.
        /// </summary>
        public static decimal CalculateStep(bool isFractionsAllowed, decimal? smallestQuantityFraction)
        {
            if (isFractionsAllowed == false)
            {
                if (smallestQuantityFraction.HasValue == false || smallestQuantityFraction.GetValueOrDefault() <= 0)
                    return DefaultStepIfFractionsNotAllowedM;
                else if (smallestQuantityFraction.GetValueOrDefault().IsInteger(MinimumPossibleQuantityM))
                    return Math.Truncate(smallestQuantityFraction.GetValueOrDefault());
                else
                    return Math.Ceiling(smallestQuantityFraction.GetValueOrDefault());
            }
            else
            {
                if (smallestQuantityFraction.HasValue == false || smallestQuantityFraction.GetValueOrDefault() <= 0)
                    return MinimumPossibleQuantityM;
                else
                    return smallestQuantityFraction.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Goes from converters to fraction to step in one call. Invalid or missing converters give
        /// a null fraction, so the result is the default step for the given flag.
        /// </summary>
        public static double CalculateStep(bool isFractionsAllowed, double? upConverter, double? downConverter)
        {
            return CalculateStep(isFractionsAllowed, CalculateSmallestQuantityFraction(upConverter, downConverter));
        }
        public static double CalculateStep(bool isFractionsAllowed, double upConverter, double downConverter)
        {
            return CalculateStep(isFractionsAllowed, CalculateSmallestQuantityFraction(upConverter, downConverter));
        }

        public static decimal CalculateStep(bool isFractionsAllowed, decimal? upConverter, decimal? downConverter)
        {
            return CalculateStep(isFractionsAllowed, CalculateSmallestQuantityFraction(upConverter, downConverter));
        }
        public static decimal CalculateStep(bool isFractionsAllowed, decimal upConverter, decimal downConverter)
        {
            return CalculateStep(isFractionsAllowed, CalculateSmallestQuantityFraction(upConverter, downConverter));
        }

        /// <summary>
        /// A missing minFromCondition reads as 0, so it only raises the result and never lowers it.
        /// </summary>
        public static double CalculateMinimumBalance(bool isFractionsAllowed, double? step, double? minFromCondition = default(double?))
        {

            if (isFractionsAllowed == false)
            {
                // Without fractions the minimum follows the step made whole, or 1 if the step is
                // unusable. E.g. step 2.5 with condition minimum 2 gives max(3, 2) = 3.
                if (step.HasValue == false || Double.IsNaN(step.GetValueOrDefault()) || step.GetValueOrDefault() <= 0)
                    return Math.Max(1, minFromCondition.GetValueOrDefault());
                else if (step.GetValueOrDefault().IsInteger(MinimumPossibleQuantity))
                    return Math.Max(Math.Truncate(step.GetValueOrDefault()), minFromCondition.GetValueOrDefault());
                else
                    return Math.Max(Math.Ceiling(step.GetValueOrDefault()), minFromCondition.GetValueOrDefault());
            }
            else
            {
                // With fractions the result is MinimumPossibleQuantity or the condition minimum,
                // whichever is larger; e.g. condition 0.5 gives 0.5, and none gives 0.001.
                if (step.HasValue == false || Double.IsNaN(step.GetValueOrDefault()) || step.GetValueOrDefault() <= 0)
                    return Math.Max(MinimumPossibleQuantity, minFromCondition.GetValueOrDefault());
                else
                    return Math.Max(MinimumPossibleQuantity, minFromCondition.GetValueOrDefault());
            }
        }

        /// <summary>
        /// Same rules as the double form, minus the NaN checks, which decimal does not need.
        /// </summary>
        public static decimal CalculateMinimumBalance(bool isFractionsAllowed, decimal? step, decimal? minFromCondition = default(decimal?))
        {

            if (isFractionsAllowed == false)
            {
                if (step.HasValue == false || step.GetValueOrDefault() <= 0)
                    return Math.Max(1, minFromCondition.GetValueOrDefault());
                else if (step.GetValueOrDefault().IsInteger(MinimumPossibleQuantityM))
                    return Math.Max(Math.Truncate(step.GetValueOrDefault()), minFromCondition.GetValueOrDefault());
                else
                    return Math.Max(Math.Ceiling(step.GetValueOrDefault()), minFromCondition.GetValueOrDefault());
            }
            else
            {
                if (step.HasValue == false || step.GetValueOrDefault() <= 0)
                    return Math.Max(MinimumPossibleQuantityM, minFromCondition.GetValueOrDefault());
                else
                    return Math.Max(MinimumPossibleQuantityM, minFromCondition.GetValueOrDefault());
            }
        }

        /// <summary>
        /// A missing maxFromCondition reads as the type's maximum, so it caps nothing. Balances
        /// below zero are lifted to zero before the cap.
        /// </summary>
        public static double CalculateMaximumBalance(bool isFractionsAllowed, double? balance, BalancePolicy? balancePolicy = default(BalancePolicy?), double? maxFromCondition = default(double?))
        {
            if (isFractionsAllowed == false)
            {
                // WithoutBalance ignores the balance and allows up to the largest possible
                // quantity, floored when only whole quantities are allowed.
                if (balancePolicy.HasValue && balancePolicy.GetValueOrDefault() == BalancePolicy.WithoutBalance)
                    return Math.Min(Math.Floor(MaximumPossibleQuantity), maxFromCondition.GetValueOrDefault(Double.MaxValue));
                else if (balance.HasValue == false || Double.IsNaN(balance.GetValueOrDefault()))
                    return Math.Min(0, maxFromCondition.GetValueOrDefault(Double.MaxValue));
                else
                    return Math.Min(Math.Floor(Math.Max(0, balance.GetValueOrDefault())), maxFromCondition.GetValueOrDefault(Double.MaxValue));
            }
            else
            {
                // With fractions the balance is not floored, so 7.6 with no condition stays 7.6.
                if (balancePolicy.HasValue && balancePolicy.GetValueOrDefault() == BalancePolicy.WithoutBalance)
                    return Math.Min(MaximumPossibleQuantity, maxFromCondition.GetValueOrDefault(Double.MaxValue));
                else if (balance.HasValue == false || Double.IsNaN(balance.GetValueOrDefault()))
                    return Math.Min(0, maxFromCondition.GetValueOrDefault(Double.MaxValue));
                else
                    return Math.Min(Math.Max(0, balance.GetValueOrDefault()), maxFromCondition.GetValueOrDefault(Double.MaxValue));
            }
        }
        /// <summary>
        /// Same rules as the double form, with the decimal maximum as the default cap and only a
        /// null check on the balance.
        /// </summary>
        public static decimal CalculateMaximumBalance(bool isFractionsAllowed, decimal? balance, BalancePolicy? balancePolicy = default(BalancePolicy?), decimal? maxFromCondition = default(decimal?))
        {
            if (isFractionsAllowed == false)
            {
                if (balancePolicy.HasValue && balancePolicy.GetValueOrDefault() == BalancePolicy.WithoutBalance)
                    return Math.Min(Math.Floor(MaximumPossibleQuantityM), maxFromCondition.GetValueOrDefault(Decimal.MaxValue));
                else if (balance.HasValue == false)
                    return Math.Min(0, maxFromCondition.GetValueOrDefault(Decimal.MaxValue));
                else
                    return Math.Min(Math.Floor(Math.Max(0, balance.GetValueOrDefault())), maxFromCondition.GetValueOrDefault(Decimal.MaxValue));
            }
            else
            {
                if (balancePolicy.HasValue && balancePolicy.GetValueOrDefault() == BalancePolicy.WithoutBalance)
                    return Math.Min(MaximumPossibleQuantityM, maxFromCondition.GetValueOrDefault(Decimal.MaxValue));
                else if (balance.HasValue == false)
                    return Math.Min(0, maxFromCondition.GetValueOrDefault(Decimal.MaxValue));
                else
                    return Math.Min(Math.Max(0, balance.GetValueOrDefault()), maxFromCondition.GetValueOrDefault(Decimal.MaxValue));
            }
        }
    }
}
