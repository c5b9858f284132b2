using System.Collections.Generic;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using Xunit;

namespace StoreApp.Tests.Shared
{
    // Units compare their prices within a cent: units that are equal so are one key in a set.
    public class EqualityTests
    {
        [Fact]
        public void Units_whose_prices_differ_by_less_than_a_cent_are_one_key()
        {
            var units = new HashSet<UnitDef> { new(1, "Piece", 1, 1, true, true, 10, 12, false), new(1, "Piece", 1, 1, true, true, 10.004, 12.004, false) };
            var bareUnits = new HashSet<UnitDefDtoBare> { new(1, "Piece", 1, 1, true, true, 10, 12, false), new(1, "Piece", 1, 1, true, true, 10.004, 12.004, false) };

            Assert.Equal((1, 1), (units.Count, bareUnits.Count));
        }
    }
}
