using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Managers.Abstractions.Models;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Models.Profile.OnlineStore;
using System.Reactive.Linq;
using Xunit;

namespace StoreApp.Tests.Shared
{
    // The cart hands out copies of its lines and the settings manager copies of the settings: changing a copy leaves the original alone.
    public class CloneTests
    {
        [Fact]
        public void Cart_line_copy_is_independent()
        {
            var piece = new UnitDef(1, "Piece", 1, 1, true, true, 10, null, false);
            var dozen = new UnitDef(2, "Dozen", 12, 1, false, false, null, null, false);
            // The line has the dozen selected at a quantity of 2, with both units in its list.
            var line = new ItemTrans("I1", CategoryType.Item, null, null, "Item", null, 10, null, 100, null, null, null, null, false, null, new[] { piece, dozen }, 2, 2, dozen);

            var copy = line.Clone();
            copy.SelectedQuantity = 5;

            Assert.Equal((2.0, 5.0), (line.SelectedQuantity, copy.SelectedQuantity));
            Assert.Equal(line.SelectedUnit, copy.SelectedUnit);
            // The copied unit compares equal to the original but is a separate instance.
            Assert.NotSame(line.SelectedUnit, copy.SelectedUnit);
            // The unit list is copied as well, not shared.
            Assert.NotSame(line.Units![1], copy.Units![1]);
            // the price properties follow on RxApp's main-thread scheduler, which the running app owns: read the price streams
            Assert.Equal((line.Code, line.PriceForSelectedUnitObs.FirstAsync().Wait()), (copy.Code, copy.PriceForSelectedUnitObs.FirstAsync().Wait()));
        }

        [Fact]
        public void Settings_copy_is_independent()
        {
            var settings = new UserSettings { UserId = 1001, PhoneNumber = "01000000001", CommercialCustomerInfo = new CommercialCustomerInfo("Shop", "7", 1, new CustomerAddress[0], "1") };

            var copy = settings.Clone();
            copy.PhoneNumber = "01000000002";
            // The nested customer info is copied, so renaming it in the copy leaves the original
            // name in place.
            copy.CommercialCustomerInfo!.Name = "Other";

            Assert.Equal((1001L, "01000000001", "Shop"), (settings.UserId.Value, settings.PhoneNumber, settings.CommercialCustomerInfo.Name));
            Assert.Equal(1001, copy.UserId);
        }
    }
}
