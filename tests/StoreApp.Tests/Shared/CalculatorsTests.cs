using PrinoTec.Shared.Calculators;
using PrinoTec.Shared.Enums;
using Xunit;

namespace StoreApp.Tests.Shared
{
    // Unit prices, unit quantities and quantity limits that the catalogue and the cart show and enforce.
    public class CalculatorsTests
    {
        /// <summary>
        /// A unit's price is the main price × up / down, unless the unit has its own non-zero
        /// price. For example 10 × 12 / 1 = 120, and 10 × 1 / 4 = 2.5 because a price of 0 counts
        /// as none.
        /// </summary>
        [Theory]
        [InlineData(10.0, null, 12.0, 1.0, 120.0)] // a dozen of a 10 item
        [InlineData(10.0, 0.0, 1.0, 4.0, 2.5)] // a quarter
        [InlineData(10.0, 95.0, 12.0, 1.0, 95.0)] // the unit's own price wins
        [InlineData(10.0, null, null, null, 10.0)] // no converters: main unit price
        [InlineData(null, null, 12.0, 1.0, null)] // no price at all
        public void Unit_price(double? mainUnitPrice, double? unitPrice, double? up, double? down, double? expected)
            => Assert.Equal(expected, PriceCalculator.GetUnitPrice(mainUnitPrice, unitPrice, up, down));

        /// <summary>
        /// No before-discount price is shown when it equals the price. A zero price falls back to
        /// the before-discount price, and when both are zero there is nothing to show.
        /// </summary>
        [Theory]
        [InlineData(8.0, 10.0, 8.0, 10.0)]
        [InlineData(10.0, 10.0, 10.0, null)] // no discount shown when both are the same
        [InlineData(0.0, 10.0, 10.0, null)]
        [InlineData(0.0, 0.0, null, null)]
        public void Effective_prices(double price, double beforeDiscount, double? expectedPrice, double? expectedBeforeDiscount)
            => Assert.Equal((expectedPrice, expectedBeforeDiscount), PriceCalculator.GetEffectivePrices(price, beforeDiscount));

        /// <summary>
        /// Unit quantity = main quantity × down / up, and back again: 24 × 1 / 12 = 2 and 3 × 4 / 1
        /// = 12. A negative quantity gives null.
        /// </summary>
        [Theory]
        [InlineData(24.0, 12.0, 1.0, 2.0, 24.0)] // 24 pieces are 2 dozens
        [InlineData(3.0, 1.0, 4.0, 12.0, 3.0)] // 3 main units are 12 quarters
        [InlineData(-1.0, 12.0, 1.0, null, null)]
        public void Quantities_between_main_unit_and_unit(double mainQuantity, double up, double down, double? unitQuantity, double? backToMain)
        {
            Assert.Equal(unitQuantity, BalanceCalculator.GetQuantityForUnit(mainQuantity, up, down));
            if (unitQuantity is { } quantity)
                Assert.Equal(backToMain, BalanceCalculator.GetQuantityForMainUnit(quantity, up, down));
        }

        /// <summary>
        /// Without fractions the step is rounded up to a whole number of at least 1. With fractions
        /// and no smallest fraction given, it is 0.001.
        /// </summary>
        [Theory]
        [InlineData(false, 0.5, 1.0)]
        [InlineData(false, 2.0, 2.0)]
        [InlineData(false, 2.5, 3.0)]
        [InlineData(true, 0.25, 0.25)]
        [InlineData(true, null, 0.001)]
        public void Quantity_step(bool fractionsAllowed, double? smallestFraction, double expected)
            => Assert.Equal(expected, FractionsCalculator.CalculateStep(fractionsAllowed, smallestFraction));

        /// <summary>
        /// Without fractions the stock is floored (7.6 gives 7), and a negative stock gives 0. A
        /// condition's maximum is used when it is lower, or when stock is not kept.
        /// </summary>
        [Theory]
        [InlineData(false, 7.6, BalancePolicy.AvailableBalance, null, 7.0)]
        [InlineData(true, 7.6, BalancePolicy.AvailableBalance, 5.0, 5.0)] // a condition's maximum caps the stock
        [InlineData(true, -3.0, BalancePolicy.AvailableBalance, null, 0.0)]
        [InlineData(false, null, BalancePolicy.WithoutBalance, 20.0, 20.0)] // stock not kept: only the condition limits
        public void Maximum_quantity(bool fractionsAllowed, double? balance, BalancePolicy policy, double? maxFromCondition, double expected)
            => Assert.Equal(expected, FractionsCalculator.CalculateMaximumBalance(fractionsAllowed, balance, policy, maxFromCondition));

        /// <summary>
        /// Without fractions the minimum is the step rounded up (2.5 gives 3) or the condition's
        /// minimum. With fractions it stays 0.001 even for a step of 0.25.
        /// </summary>
        [Theory]
        [InlineData(false, 2.5, null, 3.0)]
        [InlineData(false, null, 4.0, 4.0)]
        [InlineData(true, 0.25, null, 0.001)]
        public void Minimum_quantity(bool fractionsAllowed, double? step, double? minFromCondition, double expected)
            => Assert.Equal(expected, FractionsCalculator.CalculateMinimumBalance(fractionsAllowed, step, minFromCondition));
    }
}
