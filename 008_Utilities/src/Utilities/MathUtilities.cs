using JetBrains.Annotations;
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace Core.Utilities
{
    /// <summary>
    /// Utility methods related for numeric calculations.
    /// </summary>
    public static class MathUtilities
    {
        #region For Floats

        /// <summary>
        /// Round to a multiple of a number.
        /// </summary>
        public static float Round(float toRound, float multipleOf)
            => MathF.Round(toRound / multipleOf, MidpointRounding.AwayFromZero) * multipleOf;

        /// <summary>
        /// Ceiling to a multiple of a number.
        /// </summary>
        public static float Ceiling(float toRound, float multipleOf)
            => MathF.Ceiling(toRound / multipleOf) * multipleOf;

        /// <summary>
        /// Floor to a multiple of a number.
        /// </summary>
        public static float Floor(float toRound, float multipleOf)
            => MathF.Floor(toRound / multipleOf) * multipleOf;

        /// <summary>
        /// Check if equal with tolerance.
        /// </summary>
        [Pure]
        public static bool EqualWithTolerance([AllowNull] float? left, [AllowNull] float? right, float tolerance)
        => left is null
            ? right is null
            : right is not null
                ? EqualWithTolerance(left.GetValueOrDefault(), right.GetValueOrDefault(), tolerance)
                : false;

        /// <summary>
        /// Check if equal with tolerance.
        /// </summary>
        [Pure]
        public static bool EqualWithTolerance(float left, float right, float tolerance)
            => Math.Abs(left - right) < tolerance;

        #endregion For Floats

        #region For Doubles

        /// <summary>
        /// Round to a multiple of a number.
        /// </summary>
        public static double Round(double toRound, double multipleOf)
            => Math.Round(toRound / multipleOf, MidpointRounding.AwayFromZero) * multipleOf;

        /// <summary>
        /// Ceiling to a multiple of a number.
        /// </summary>
        public static double Ceiling(double toRound, double multipleOf)
            => Math.Ceiling(toRound / multipleOf) * multipleOf;

        /// <summary>
        /// Floor to a multiple of a number.
        /// </summary>
        public static double Floor(double toRound, double multipleOf)
            => Math.Floor(toRound / multipleOf) * multipleOf;

        /// <summary>
        /// Check if equal with tolerance.
        /// </summary>
        [Pure]
        public static bool EqualWithTolerance([AllowNull] double? left, [AllowNull] double? right, double tolerance)
            => left.HasValue
                ? right.HasValue
                    ? EqualWithTolerance(left!.Value, right!.Value, tolerance)
                    : false
                : right.HasValue
                    ? false
                    : true;

        /// <summary>
        /// Check if equal with tolerance.
        /// </summary>
        [Pure]
        public static bool EqualWithTolerance(this double left, double right, double tolerance)
            => Math.Abs(left - right) < tolerance;

        #endregion For Doubles

        #region For Decimals

        /// <summary>
        /// Calculate a number raised to the power of an exponent.
        /// </summary>
        [Pure]
        public static decimal Pow(decimal @base, uint exponent)
        {
            var power = Decimal.One;
            var bits = new BitArray(BitConverter.GetBytes(exponent));
            for (int i = bits.Count - 1; i >= 0; i--)
            {
                power *= power;
                if (bits[i])
                    power *= @base;
            }
            return power;
        }

        /// <summary>
        /// Round to a multiple of a number.
        /// </summary>
        /// <exception cref="DivideByZeroException"></exception>
        /// <exception cref="OverflowException"></exception>
        public static decimal Round(decimal toRound, decimal multipleOf)
            => decimal.Round(toRound / multipleOf, MidpointRounding.AwayFromZero) * multipleOf;

        /// <summary>
        /// Ceiling to a multiple of a number.
        /// </summary>
        /// <exception cref="DivideByZeroException"></exception>
        /// <exception cref="OverflowException"></exception>
        public static decimal Ceiling(decimal toRound, decimal multipleOf)
            => decimal.Ceiling(toRound / multipleOf) * multipleOf;

        /// <summary>
        /// Floor to a multiple of a number.
        /// </summary>
        /// <exception cref="DivideByZeroException"></exception>
        /// <exception cref="OverflowException"></exception>
        public static decimal Floor(decimal toRound, decimal multipleOf)
            => decimal.Floor(toRound / multipleOf) * multipleOf;

        /// <summary>
        /// Check if equal with tolerance.
        /// </summary>
        [Pure]
        public static bool EqualWithTolerance([AllowNull] decimal? left, [AllowNull] decimal? right, decimal tolerance)
            => left is null
                ? right is null
                : right is not null
                    ? EqualWithTolerance(left.GetValueOrDefault(), right.GetValueOrDefault(), tolerance)
                    : false;

        /// <summary>
        /// Check if equal with tolerance.
        /// </summary>
        [Pure]
        public static bool EqualWithTolerance(decimal left, decimal right, decimal tolerance)
            => Math.Abs(left - right) < tolerance;

        #endregion For Decimals
    }
}
