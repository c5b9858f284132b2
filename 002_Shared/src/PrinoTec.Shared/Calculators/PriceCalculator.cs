/*
 * Converts prices between a unit and the main unit using an up and a down converter, and resolves
 * which of a current price and a before-discount price to show. Each operation comes as four
 * overloads: nullable and plain, double and decimal. The nullable ones treat null like a
 * non-positive value. Only strictly positive values count as prices or converters, so zero,
 * negative and, for double, NaN input fall through to a fallback or to null and never reach a
 * division. The private Internal helpers do the arithmetic. The discount methods compare prices
 * with a tolerance of MinimumPossibleMoneyAmount.
 */
using Core.Utilities;

namespace PrinoTec.Shared.Calculators;

public static class PriceCalculator
{
    /// <summary>
    /// Smallest money amount. The discount methods below use it as the tolerance when deciding
    /// whether two prices are the same.
    /// </summary>
    public const double MinimumPossibleMoneyAmount = 0.01;
    public const decimal MinimumPossibleMoneyAmountM = 0.01m;
    /// <summary>
    /// Double counterpart of decimal.MaxValue (about 7.92E+28), so the double and decimal limits
    /// describe the same range.
    /// </summary>
    public const double MaximumPossibleMoneyAmount = 7.922816251426433E+28;
    public const decimal MaximumPossibleMoneyAmountM = decimal.MaxValue;

    /// <summary>
    /// Percentage limits 0.01 and 100, given once as double and once as decimal (the M suffix).
    /// </summary>
    public const double MinimumPossiblePercentageAmount = 0.01;
    public const decimal MinimumPossiblePercentageAmountM=0.01m;
    public const double MaximumPossiblePercentageAmount = 100;
    public const decimal MaximumPossiblePercentageAmountM=100m;

    #region GetMainUnitPrice & GetMainUnitPriceInternal
    /// <summary>
    /// All three values must be present. A null in any of them gives null; otherwise the plain
    /// overload applies its positivity checks.
    /// </summary>
    public static double? GetMainUnitPrice(double? unitPrice, double? unitUpConverter, double? unitDownConverter)
    {
        if (unitPrice != null && unitUpConverter != null && unitDownConverter != null)
            return GetMainUnitPrice(unitPrice.Value, unitUpConverter.Value, unitDownConverter.Value);
        else
            return null;
    }

    /// <summary>
    /// Every input must be strictly positive, which keeps a zero unitUpConverter out of the
    /// division. NaN fails the comparison and also yields null. Example: unitPrice 12,
    /// unitUpConverter 6, unitDownConverter 1 gives 12 * (1 / 6) = 2.
    /// </summary>
    public static double? GetMainUnitPrice(double unitPrice, double unitUpConverter, double unitDownConverter)
    {
        if (unitPrice > 0 && unitUpConverter > 0 && unitDownConverter > 0)
            return GetMainUnitPriceInternal(unitPrice, unitUpConverter, unitDownConverter);
        else
            return null;
    }

    /// <summary>
    /// Same null rule as the nullable double version, forwarding to the plain decimal overload.
    /// </summary>
    public static decimal? GetMainUnitPrice(decimal? unitPrice, decimal? unitUpConverter, decimal? unitDownConverter)
    {
        if (unitPrice != null && unitUpConverter != null && unitDownConverter != null)
            return GetMainUnitPrice(unitPrice.Value, unitUpConverter.Value, unitDownConverter.Value);
        else
            return null;
    }

    /// <summary>
    /// Decimal version of the positivity gate. The decimal helper it calls skips a rounding step
    /// when the down converter is 1.
    /// </summary>
    public static decimal? GetMainUnitPrice(decimal unitPrice, decimal unitUpConverter, decimal unitDownConverter)
    {
        if (unitPrice > 0m && unitUpConverter > 0m && unitDownConverter > 0m)
            return GetMainUnitPriceInternal(unitPrice, unitUpConverter, unitDownConverter);
        else
            return null;
    }
    #endregion

    #region GetUnitPrice & GetUnitPriceInternal

    /// <summary>
    /// Priority order: a positive unitPrice is returned unchanged. Otherwise a positive
    /// priceForMainUnit is converted when both converters are present and positive, or returned as
    /// is when they are not, as if the unit were the main unit. Otherwise the result is null. A NaN
    /// unitPrice is neither &gt; 0 nor &lt;= 0, so it skips both branches and the call returns
    /// null.
    /// </summary>
    public static double? GetUnitPrice(double? priceForMainUnit, double? unitPrice, double? unitUpConverter, double? unitDownConverter)
    {
        if (unitPrice != null && unitPrice > 0)
            //seems like a manually specified unit price => use this
            return unitPrice;
        else
        {
            if (priceForMainUnit != null && priceForMainUnit > 0 && (unitPrice == null || unitPrice <= 0))
            {
                //auto-calculate unit price?
                if (unitUpConverter != null && unitUpConverter > 0 && unitDownConverter != null && unitDownConverter > 0)
                    return GetUnitPriceInternal(priceForMainUnit.Value, unitUpConverter.Value, unitDownConverter.Value);
                else
                    return priceForMainUnit;
            }
            else
                return null;
        }
    }

    /// <summary>
    /// Same order as the nullable overload. Example: priceForMainUnit 2, unitPrice 0, converters 6
    /// and 1 gives 2 * (6 / 1) = 12. With unitPrice 15 the result is 15 whatever the converters
    /// are.
    /// </summary>
    public static double? GetUnitPrice(double priceForMainUnit, double unitPrice, double unitUpConverter, double unitDownConverter)
    {
        if (unitPrice > 0)
            //seems like a manually specified unit price => use this
            return unitPrice;
        else
        {
            if (priceForMainUnit > 0 && unitPrice <= 0)
            {
                //auto-calculate unit price?
                if (unitUpConverter > 0 && unitDownConverter > 0)
                    return GetUnitPriceInternal(priceForMainUnit, unitUpConverter, unitDownConverter);
                else
                    return priceForMainUnit;
            }
            else
                return null;
        }
    }

    ///<summary>Get unit price from unit (or package size) to main unit (or piece)</summary>
    public static decimal? GetUnitPrice(decimal? priceForMainUnit, decimal? unitPrice, decimal? unitUpConverter, decimal? unitDownConverter)
    {
        // Decimal has no NaN, so the second branch only needs priceForMainUnit to be present and
        // positive. A null or non-positive converter returns the main price unconverted.
        if (unitPrice != null && unitPrice > 0)
            //seems like a manually specified unit price => use this
            return unitPrice;
        else
        {
            if (priceForMainUnit != null && priceForMainUnit > 0)
            {
                //auto-calculate unit price?
                if (unitUpConverter != null && unitUpConverter > 0 && unitDownConverter != null && unitDownConverter > 0)
                    return GetUnitPriceInternal(priceForMainUnit.Value, unitUpConverter.Value, unitDownConverter.Value);
                else
                    return priceForMainUnit;
            }
            else
                return null;
        }
    }

    ///<summary>Get unit price from unit (or package size) to main unit (or piece)</summary>
    public static decimal? GetUnitPrice(decimal priceForMainUnit, decimal unitPrice, decimal unitUpConverter, decimal unitDownConverter)
    {
        // Plain decimals cannot be null, so zero or a negative value plays the role of "not given"
        // for every argument.
        if (unitPrice > 0)
            //seems like a manually specified unit price => use this
            return unitPrice;
        else
        {
            if (priceForMainUnit > 0)
            {
                //auto-calculate unit price?
                if (unitUpConverter > 0 && unitDownConverter > 0)
                    return GetUnitPriceInternal(priceForMainUnit, unitUpConverter, unitDownConverter);
                else
                    return priceForMainUnit;
            }
            else
                return null;
        }
    }
    #endregion

    #region GetEffectivePrice & GetEffectivePrices

    /// <summary>
    /// Prefers the current price and falls back to the before-discount price. Each is accepted only
    /// if non-null, not NaN and above zero. Example: (null, 10) gives 10; (0, 0) gives null.
    /// </summary>
    public static double? GetEffectivePrice(double? price, double? priceBeforeDiscount)
    {
        if (price != null && !double.IsNaN(price.Value) && price.Value>0)
            return price.Value;
        else if (priceBeforeDiscount != null && !double.IsNaN(priceBeforeDiscount.Value) && priceBeforeDiscount.Value>0)
            return priceBeforeDiscount.Value;
        else
            return null;
    }

    /// <summary>
    /// Plain double form of the same fallback: (8, 10) gives 8; (-1, 10) gives 10.
    /// </summary>
    public static double? GetEffectivePrice(double price, double priceBeforeDiscount)
    {
        if (!double.IsNaN(price) && price > 0)
            return price;
        else if (!double.IsNaN(priceBeforeDiscount) && priceBeforeDiscount > 0)
            return priceBeforeDiscount;
        else
            return null;
    }

    public static decimal? GetEffectivePrice(decimal? price, decimal? priceBeforeDiscount)
    {
        if (price != null && price.Value > 0)
            return price.Value;
        else if (priceBeforeDiscount != null && priceBeforeDiscount.Value>0)
            return priceBeforeDiscount.Value;
        else
            return null;
    }

    /// <summary>
    /// The decimal forms apply only the positivity test, as decimal has no NaN.
    /// </summary>
    public static decimal? GetEffectivePrice(decimal price, decimal priceBeforeDiscount)
    {
        if (price > 0)
            return price;
        else if (priceBeforeDiscount > 0)
            return priceBeforeDiscount;
        else
            return null;
    }

    /// <summary>
    /// Evaluates a price reduction from an old price (before "discount") to a new price (effective)
    /// </summary>
    /// <param name="price">New effective price</param>
    /// <param name="priceBeforeDiscount">The price before the new effective price</param>
    /// <returns>A tuple of "new effective price" and "priceBeforeDiscount", produces "nulls" in all cases without any positiv price</returns>
    public static (double? price, double? priceBeforeDiscount) GetEffectivePrices(double? price, double? priceBeforeDiscount)
    {
        // There are four outcomes. Both prices positive and different gives (price,
        // priceBeforeDiscount). Both positive and equal within MinimumPossibleMoneyAmount drops
        // the before price. Only one positive puts it in the first slot with a null second. None
        // positive gives (null, null). Example: (8, 10) gives (8, 10), (10, 10) gives (10, null),
        // and (0, 10) gives (10, null).
        if (price != null && !double.IsNaN(price.Value) && price.Value > 0)
        {
            if (priceBeforeDiscount != null && !double.IsNaN(priceBeforeDiscount.Value) && priceBeforeDiscount.Value > 0)
            {
                double priceO = price.Value;
                double priceBeforeDiscountO = priceBeforeDiscount.Value;
                // Equal prices mean no real reduction, so the second element is cleared. Callers
                // can then test it for null instead of comparing the two prices again.
                if (MathUtilities.EqualWithTolerance(priceO, priceBeforeDiscountO, MinimumPossibleMoneyAmount))
                {
                    return (priceO, null);
                }
                else
                {
                    return (priceO, priceBeforeDiscountO);
                }
            }
            else
            {
                return (price, null);
            }
        }
        else
        {
            // With no usable current price, the before-discount price becomes the effective one
            // and no reduction is reported.
            if (priceBeforeDiscount != null && !double.IsNaN(priceBeforeDiscount.Value) && priceBeforeDiscount.Value > 0)
            {
                return (priceBeforeDiscount, null);
            }
            else
            {
                return (null, null);
            }
        }
    }

    /// <summary>
    /// Evaluates a price reduction from an old price (before "discount") to a new price (effective)
    /// </summary>
    /// <param name="price">New effective price</param>
    /// <param name="priceBeforeDiscount">The price before the new effective price</param>
    /// <returns>A tuple of "new effective price" and "priceBeforeDiscount", produces "nulls" in all cases without any positiv price</returns>
    public static (double? price, double? priceBeforeDiscount) GetEffectivePrices(double price, double priceBeforeDiscount)
    {
        // Same decision table as the nullable overload, treating NaN as missing.
        if(!double.IsNaN(price) && price > 0)
        {
            if (!double.IsNaN(priceBeforeDiscount) && priceBeforeDiscount > 0)
            {
                if (MathUtilities.EqualWithTolerance(price, priceBeforeDiscount, MinimumPossibleMoneyAmount))
                {
                    return (price, null);
                }
                else
                {
                    return (price, priceBeforeDiscount);
                }
            }
            else
            {
                return (price, null);
            }
        }
        else
        {
            if (!double.IsNaN(priceBeforeDiscount) && priceBeforeDiscount > 0)
            {
                return (priceBeforeDiscount, null);
            }
            else
            {
                return (null, null);
            }
        }
    }

    /// <summary>
    /// Evaluates a price reduction from an old price (before "discount") to a new price (effective)
    /// </summary>
    /// <param name="price">New effective price</param>
    /// <param name="priceBeforeDiscount">The price before the new effective price</param>
    /// <returns>A tuple of "new effective price" and "priceBeforeDiscount", produces "nulls" in all cases without any positiv price</returns>
    public static (decimal? price, decimal? priceBeforeDiscount) GetEffectivePrices(decimal? price, decimal? priceBeforeDiscount)
    { 
        // Decimal decision table, comparing with MinimumPossibleMoneyAmountM. Without NaN, only
        // null and non-positive values count as missing.
        if (price != null && price.Value>0)
        {
            if (priceBeforeDiscount != null && priceBeforeDiscount.Value > 0)
            {
                decimal priceO = price.Value;
                decimal priceBeforeDiscountO = priceBeforeDiscount.Value;
                if (MathUtilities.EqualWithTolerance(priceO, priceBeforeDiscountO, MinimumPossibleMoneyAmountM))
                {
                    return (priceO, null);
                }
                else
                {
                    return (priceO, priceBeforeDiscountO);
                }
            }
            else
            {
                return (price, null);
            }
        }
        else
        {
            if (priceBeforeDiscount != null && priceBeforeDiscount.Value > 0)
            {
                return (priceBeforeDiscount, null);
            }
            else
            {
                return (null, null);
            }
        }
    }

    /// <summary>
    /// Evaluates a price reduction from an old price (before "discount") to a new price (effective)
    /// </summary>
    /// <param name="price">New effective price</param>
    /// <param name="priceBeforeDiscount">The price before the new effective price</param>
    /// <returns>A tuple of "new effective price" and "priceBeforeDiscount", produces "nulls" in all cases without any positiv price</returns>
    public static (decimal? price, decimal? priceBeforeDiscount) GetEffectivePrices(decimal price, decimal priceBeforeDiscount)
    {
        // Plain decimal form. Zero or a negative value stands for a missing price, because the
        // parameters cannot be null.
        if(price > 0)
        {
            if (priceBeforeDiscount > 0)
            {
                if (MathUtilities.EqualWithTolerance(price, priceBeforeDiscount, MinimumPossibleMoneyAmountM))
                {
                    return (price, null);
                }
                else
                {
                    return (price, priceBeforeDiscount);
                }
            }
            else
            {
                return (price, null);
            }
        }
        else
        {
            if (priceBeforeDiscount > 0)
            {
                return (priceBeforeDiscount, null);
            }
            else
            {
                return (null, null);
            }
        }
    }
    #endregion

    #region IsThereBeforeAndAfterPrice

    /// <summary>
    /// True only when both prices are positive and EqualWithTolerance does not find them equal
    /// within MinimumPossibleMoneyAmount. This mirrors the test GetEffectivePrices uses to decide
    /// whether to keep the before-discount price.
    /// </summary>
    public static bool IsThereBeforeAndAfterPrice(double? price, double? priceBeforeDiscount)
    {
        if (price != null && price.Value>0 && priceBeforeDiscount != null && priceBeforeDiscount.Value>0)
            return !MathUtilities.EqualWithTolerance(priceBeforeDiscount.Value, price.Value, MinimumPossibleMoneyAmount);
        else
            return false;
    }

    /// <summary>
    /// A NaN argument fails the &gt; 0 test, so it gives false without a separate NaN check.
    /// </summary>
    public static bool IsThereBeforeAndAfterPrice(double price, double priceBeforeDiscount)
    {
        if (price > 0 && priceBeforeDiscount > 0)
            return !MathUtilities.EqualWithTolerance(priceBeforeDiscount, price, MinimumPossibleMoneyAmount);
        else
            return false;
    }

    /// <summary>
    /// Decimal variant using MinimumPossibleMoneyAmountM as the tolerance. A null in either
    /// argument gives false.
    /// </summary>
    public static bool IsThereBeforeAndAfterPrice(decimal? price, decimal? priceBeforeDiscount)
    {
        if (price != null && price.Value>0m && priceBeforeDiscount != null && priceBeforeDiscount.Value>0m)
            return !MathUtilities.EqualWithTolerance(priceBeforeDiscount.Value, price.Value, MinimumPossibleMoneyAmountM);
        else
            return false;
    }

    /// <summary>
    /// Non-positive values give false before any comparison is made.
    /// </summary>
    public static bool IsThereBeforeAndAfterPrice(decimal price, decimal priceBeforeDiscount)
    {
        if (price > 0m && priceBeforeDiscount > 0m)
            return !MathUtilities.EqualWithTolerance(priceBeforeDiscount, price, MinimumPossibleMoneyAmountM);
        else
            return false;
    }
    #endregion

    #region Private sub routines

    /// <summary>
    /// Converts a unit price to the main unit as unitPrice * down / up. Example: 12 with up 6 and
    /// down 1 gives 2. Callers only reach it with both converters positive, so the division cannot
    /// be by zero.
    /// </summary>
    private static double GetMainUnitPriceInternal(double unitPrice, double unitUpConverter, double unitDownConverter)
    {
        return unitPrice * (unitDownConverter / unitUpConverter);
    }

    private static decimal GetMainUnitPriceInternal(decimal unitPrice, decimal unitUpConverter, decimal unitDownConverter)
    {
        // When the down converter is 1, the price is divided directly, which avoids rounding 1 /
        // up first. For example, 3m * (1m / 3m) yields 0.9999999999999999999999999999, while 3m /
        // 3m yields exactly 1.
        if (unitDownConverter != 1m)
            return unitPrice * (unitDownConverter / unitUpConverter);
        else
            return unitPrice / unitUpConverter;
    }

    /// <summary>
    /// Inverse of GetMainUnitPriceInternal: mainUnitPrice * up / down. So 2 with up 6 and down 1
    /// gives 12, and converting 12 back gives 2.
    /// </summary>
    private static double GetUnitPriceInternal(double mainUnitPrice, double unitUpConverter, double unitDownConverter)
    {
        return mainUnitPrice * (unitUpConverter / unitDownConverter);
    }

    private static decimal GetUnitPriceInternal(decimal mainUnitPrice, decimal unitUpConverter, decimal unitDownConverter)
    {
        // Mirror of the shortcut above: with up equal to 1 the result is mainUnitPrice / down. So
        // 10 with down 3 is one division instead of a multiplication by a rounded 1/3.
        if (unitUpConverter != 1m)
            return mainUnitPrice * (unitUpConverter / unitDownConverter);
        else
            return mainUnitPrice / unitDownConverter;
    }
    #endregion
}
