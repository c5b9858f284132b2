/*
 * Converts a quantity between a main unit and another unit, using a pair of up and down
 * converters, with overloads for double and decimal. Each nullable overload returns null when any
 * input is missing; otherwise it hands the values to the matching non-nullable overload. That
 * overload returns null for a negative value or a zero divisor, and then calls a private Internal
 * method that does the arithmetic. Converting to the main unit multiplies by up/down. Converting
 * from the main unit multiplies by down/up, which is the inverse.
 */
using System.Collections.Generic;

#nullable enable annotations

namespace PrinoTec.Shared.Calculators
{
    public static class BalanceCalculator
    {
        public static double? GetQuantityForMainUnit(double? quantityForNonMainUnit, double? nonMainUnitUpConverter, double? nonMainUnitDownConverter)
        {
            // Null in any of the three arguments gives null, so callers never get a partial
            // conversion.
            if (quantityForNonMainUnit.HasValue && nonMainUnitUpConverter.HasValue && nonMainUnitDownConverter.HasValue)
                return GetQuantityForMainUnit(quantityForNonMainUnit.GetValueOrDefault(), nonMainUnitUpConverter.GetValueOrDefault(), nonMainUnitDownConverter.GetValueOrDefault());
            else
                return null;
        }

        public static double? GetQuantityForMainUnit(double quantityForNonMainUnit, double nonMainUnitUpConverter, double nonMainUnitDownConverter)
        {
            // The down converter is the divisor here, so zero is rejected. A zero up converter is
            // allowed and gives a result of 0.
            if (quantityForNonMainUnit < 0 || nonMainUnitUpConverter < 0 || nonMainUnitDownConverter <= 0)
                return null;
            return GetQuantityForMainUnitInternal(quantityForNonMainUnit, nonMainUnitUpConverter, nonMainUnitDownConverter);
        }

        public static decimal? GetQuantityForMainUnit(decimal? quantityForNonMainUnit, decimal? nonMainUnitUpConverter, decimal? nonMainUnitDownConverter)
        {
            if (quantityForNonMainUnit.HasValue && nonMainUnitUpConverter.HasValue && nonMainUnitDownConverter.HasValue)
                return GetQuantityForMainUnit(quantityForNonMainUnit.GetValueOrDefault(), nonMainUnitUpConverter.GetValueOrDefault(), nonMainUnitDownConverter.GetValueOrDefault());
            else
                return null;
        }

        /// <summary>
        /// Same range rules as the double overload. Only the arithmetic in the Internal method
        /// differs.
        /// </summary>
        public static decimal? GetQuantityForMainUnit(decimal quantityForNonMainUnit, decimal nonMainUnitUpConverter, decimal nonMainUnitDownConverter)
        {
            if (quantityForNonMainUnit < 0m || nonMainUnitUpConverter < 0m || nonMainUnitDownConverter <= 0m)
                return null;
            return GetQuantityForMainUnitInternal(quantityForNonMainUnit, nonMainUnitUpConverter, nonMainUnitDownConverter);
        }

        public static double? GetQuantityForUnit(double? quantityForMainUnit, double? unitUpConverter, double? unitDownConverter)
        {
            if (quantityForMainUnit.HasValue && unitUpConverter.HasValue && unitDownConverter.HasValue)
                return GetQuantityForUnit(quantityForMainUnit.GetValueOrDefault(), unitUpConverter.GetValueOrDefault(), unitDownConverter.GetValueOrDefault());
            else
                return null;
        }

        public static double? GetQuantityForUnit(double quantityForMainUnit, double unitUpConverter, double unitDownConverter)
        {
            // This mirrors the main-unit check with the roles swapped. The up converter is now the
            // divisor and must be positive, while a zero down converter yields 0.
            if (quantityForMainUnit < 0 || unitUpConverter <= 0 || unitDownConverter < 0)
                return null;
            return GetQuantityForUnitInternal(quantityForMainUnit, unitUpConverter, unitDownConverter);
        }


        public static decimal? GetQuantityForUnit(decimal? quantityForMainUnit, decimal? unitUpConverter, decimal? unitDownConverter)
        {
            if (quantityForMainUnit.HasValue && unitUpConverter.HasValue && unitDownConverter.HasValue)
                return GetQuantityForUnit(quantityForMainUnit.GetValueOrDefault(), unitUpConverter.GetValueOrDefault(), unitDownConverter.GetValueOrDefault());
            else
                return null;
        }

        public static decimal? GetQuantityForUnit(decimal quantityForMainUnit, decimal unitUpConverter, decimal unitDownConverter)
        {
            if (quantityForMainUnit < 0m || unitUpConverter <= 0m || unitDownConverter < 0m)
                return null;
            return GetQuantityForUnitInternal(quantityForMainUnit, unitUpConverter, unitDownConverter);
        }

        private static double GetQuantityForMainUnitInternal(double quantityForNonMainUnit, double nonMainUnitUpConverter, double nonMainUnitDownConverter)
        {
            // Example: 6 units with up 1 and down 12 gives 6 * (1 / 12) = 0.5 in the main unit.
            return (quantityForNonMainUnit * (nonMainUnitUpConverter / nonMainUnitDownConverter));
        }

        private static decimal GetQuantityForMainUnitInternal(decimal quantityForNonMainUnit, decimal nonMainUnitUpConverter, decimal nonMainUnitDownConverter)
        {
            // With up equal to 1, dividing directly avoids rounding 1/down first. In decimal, 3 /
            // 3 gives exactly 1, whereas 3 * (1 / 3) gives 0.9999999999999999999999999999.
            if (nonMainUnitUpConverter == 1)
                return (quantityForNonMainUnit / nonMainUnitDownConverter);
            else
                return (quantityForNonMainUnit * (nonMainUnitUpConverter / nonMainUnitDownConverter));
        }

        private static double GetQuantityForUnitInternal(double quantityForMainUnit, double unitUpConverter, double unitDownConverter)
        {
            // Inverse of the main-unit conversion. Example: 0.5 in the main unit with up 1 and
            // down 12 gives 0.5 * (12 / 1) = 6.
            return (quantityForMainUnit * (unitDownConverter / unitUpConverter));
        }

        private static decimal GetQuantityForUnitInternal(decimal quantityForMainUnit, decimal unitUpConverter, decimal unitDownConverter)
        {
            // Same reasoning as the main-unit decimal path, with the roles swapped. When down is
            // 1, dividing by up directly keeps an exact result, where down / up would be rounded
            // first.
            if (unitDownConverter == 1)
                return (quantityForMainUnit / unitUpConverter);
            else
                return (quantityForMainUnit * (unitDownConverter / unitUpConverter));
        }

    }
}
