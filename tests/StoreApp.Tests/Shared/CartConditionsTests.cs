/*
 * Checks that ConfigurationsManager, built over a substituted event aggregator and configurations
 * service, fills its cart conditions and order value limits from the service's key/value map once
 * EnsureConfigurationsLoaded has finished. Each case puts different text under "03008", while
 * "03001" and "03002" stay fixed, so the minimum and maximum order values are checked in every
 * case.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NSubstitute;
using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Events;
using PrinoTec.Shared.Managers.OnlineStore;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using Prism.Events;
using Xunit;

namespace StoreApp.Tests.Shared
{
    // The cart conditions and order limits that the cart checks, as the server's configuration sets them.
    public class CartConditionsTests
    {
        /// <summary>
        /// The JSON's numeric Type 1 and 2 are expected as MinLimit and MaxLimit, and Condition 1
        /// and 4 as OrderValue and SpecificItemCount; text that is not JSON, or is empty, is
        /// expected to leave CartConditions null.
        /// </summary>
        [Theory]
        [InlineData("[{\"AutoId\":1,\"Type\":1,\"Condition\":1,\"CategoryType\":null,\"CategoryCode\":null,\"ItemCode\":null,\"Value\":20}]",
            ConditionType.MinLimit, OrderConditionType.OrderValue, null, 20.0)]
        [InlineData("[{\"AutoId\":2,\"Type\":2,\"Condition\":4,\"CategoryType\":null,\"CategoryCode\":null,\"ItemCode\":\"I7\",\"Value\":3}]",
            ConditionType.MaxLimit, OrderConditionType.SpecificItemCount, "I7", 3.0)]
        [InlineData("not json", null, null, null, null)]
        [InlineData("", null, null, null, null)]
        public async Task Conditions_come_from_the_configuration(string json, ConditionType? type, OrderConditionType? condition, string? itemCode, double? value)
        {
            var events = Substitute.For<IEventAggregator>();
            // Hands the manager a real ConfigurationsUpdated object for that event type.
            events.GetEvent<ConfigurationsUpdated>().Returns(new ConfigurationsUpdated());
            var service = Substitute.For<IConfigurationsService>();
            // Every value is a string, so "100" and "5000" must be parsed into the doubles checked
            // below.
            service.GetConfigurations().Returns(new Dictionary<string, string> { ["03008"] = json, ["03001"] = "100", ["03002"] = "5000" });
            var manager = new ConfigurationsManager(events, service);

            await manager.EnsureConfigurationsLoaded();

            // Checked before the branch, so the limits must load even when the conditions text
            // cannot be read.
            Assert.Equal((100.0, 5000.0), (manager.MinimumOrderValue, manager.MaximumOrderValue));
            if (type is null)
            {
                // Unreadable text gives null, not an empty list.
                Assert.Null(manager.CartConditions);
                return;
            }
            // Assert.Single fails on zero or several conditions and returns the one condition for
            // the field check.
            var cartCondition = Assert.Single(manager.CartConditions!);
            Assert.Equal((type, condition, itemCode, value), (cartCondition.Type, cartCondition.Condition, cartCondition.ItemCode, cartCondition.Value));
        }
    }
}
