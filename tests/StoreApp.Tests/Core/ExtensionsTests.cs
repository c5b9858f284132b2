/*
 * Pins the order-independent sequence equality and hash, the tolerant integer check on double and
 * decimal, and a string hash that stays the same across processes.
 */
using Core.Extensions;
using Xunit;

namespace StoreApp.Tests.Core
{
    // The comparisons that cart and catalogue models and the quantity calculator rest on.
    public class ExtensionsTests
    {
        /// <summary>
        /// Counts matter, order does not: {1,2,2} and {1,1,2} differ; two nulls are equal.
        /// </summary>
        [Theory]
        [InlineData(new[] { 1, 2, 2 }, new[] { 2, 1, 2 }, true)]
        [InlineData(new[] { 1, 2, 2 }, new[] { 1, 1, 2 }, false)]
        [InlineData(new[] { 1, 2 }, new[] { 1, 2, 3 }, false)]
        [InlineData(null, null, true)]
        [InlineData(new[] { 1 }, null, false)]
        public void Order_independent_equality_and_hash(int[]? first, int[]? second, bool equal)
        {
            Assert.Equal(equal, first.IsOrderIndependentEqualTo(second));
            // Unequal pairs may share a hash, so only equal ones are checked.
            if (equal)
                Assert.Equal(first.GetOrderIndependentHashCode(), second.GetOrderIndependentHashCode());
        }

        [Theory]
        [InlineData(3.0, true)]
        [InlineData(3.0004, true)]
        [InlineData(3.25, false)]
        [InlineData(2.9999, false)]
        public void IsInteger_within_tolerance(double value, bool expected)
        {
            Assert.Equal(expected, value.IsInteger(0.001));
            Assert.Equal(expected, ((decimal)value).IsInteger(0.001m));
        }

        [Fact]
        public void Deterministic_hash_is_the_same_in_every_process()
            => Assert.Equal(-1526740673, "Page=1".GetDeterministicHashCode());
    }
}
