/*
 * Checks the order rules against view models resolved from the app's container. Cart conditions
 * come from a substituted configurations manager, and an item's own purchase conditions are passed
 * into the quantity popup. The tests also cover stock limits on cart lines, the order statuses
 * that enable cancelling and modifying, and the status of a tracking step. Tests that need a
 * signed-in user go through CheckoutJobsTests' SignIn, FillCart and OpenCart helpers and call
 * Leave in a finally block. Most checks poll with AppFixture.WaitUntil and read a command's
 * availability as the first value of its CanExecute.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using NSubstitute;
using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Models.Orders;
using PrinoTec.Shared.Models.Orders.OnlineStore;
using Prism.Ioc;
using Prism.Navigation;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using StoreApp.Forms.Models;
using StoreApp.Forms.ViewModels.CollectionItems;
using StoreApp.Forms.ViewModels.Pages;
using StoreApp.Tests.App;
using Syncfusion.XForms.ProgressBar;
using Xunit;

namespace StoreApp.Tests.Jobs
{
    // The rules the order jobs rest on: which statuses allow cancelling and modifying, and the tracking steps' states.
    [Collection(AppCollection.Name)]
    public sealed class CheckoutRulesTests
    {
        private readonly AppFixture _app;

        public CheckoutRulesTests(AppFixture app) => _app = app;

        // A cart of 6 I01 (5 each, brand B1) and 1 I03 (35, brand B1): 65 in all, 2 items, 1 brand.
        [Theory]
        [InlineData(2401, OrderConditionType.OrderValue, ConditionType.MinLimit, null, null, null, 100.0)]
        [InlineData(2402, OrderConditionType.OrderValue, ConditionType.MaxLimit, null, null, null, 50.0)]
        [InlineData(2403, OrderConditionType.OrderCategoryCount, ConditionType.MinLimit, null, null, null, 2.0)]
        [InlineData(2404, OrderConditionType.OrderItemCount, ConditionType.MaxLimit, null, null, null, 1.0)]
        [InlineData(2405, OrderConditionType.SpecificItemCount, ConditionType.MinLimit, CategoryType.Item, null, "I01", 10.0)]
        [InlineData(2406, OrderConditionType.SpecificCategoryCount, ConditionType.MaxLimit, CategoryType.Brand, "B1", null, 5.0)]
        [InlineData(2407, OrderConditionType.OrderValue, ConditionType.MinLimit, null, null, null, 60.0)] // followed
        public async Task Each_order_condition_blocks_continue_with_its_message(long user, OrderConditionType condition, ConditionType type, CategoryType? categoryType, string? categoryCode, string? itemCode, double value)
        {
            var configurations = Substitute.For<IConfigurationsManager>();
            // The substitute returns this single condition, so any violation message comes from it
            // alone.
            configurations.CartConditions.Returns(new[] { new CartCondition(1, type, condition, categoryType, categoryCode, itemCode, value) });
            var items = await AppFixture.Resolve<ICartItemsService>().GetItemsByCodes(new[] { "I01", "I03" });
            await CheckoutJobsTests.SignIn(_app.Server.Store, user);
            try
            {
                // The cart view model is resolved with the substitute passed in for
                // IConfigurationsManager, so only its conditions apply.
                var cart = (CartPageViewModel)ContainerLocator.Container.Resolve(typeof(CartPageViewModel), (typeof(IConfigurationsManager), configurations));
                // The cart is filled from ExternalItems rather than the stored cart: every line
                // uses unit 1, with 6 of I01 and 1 of I03.
                await AppFixture.OnUiThread(async () => cart.Initialize(new NavigationParameters { { "IsEditingCart", true },
                    { "ExternalItems", items.Select(item => new ItemTrans(item, item.Units!.Single(u => u.Code == 1), item.Code == "I01" ? 6 : 1)).ToArray() } }));
                var blocked = user != 2407;
                // Continue must be disabled and messages present exactly when the row is blocked,
                // and both must be checked once the total has reached 65.
                await AppFixture.WaitUntil(() => cart.IsLoggedIn && cart.CartTotalPrice == 65
                    && cart.ContinueCommand.CanExecute.FirstAsync().Wait() != blocked && (cart.ViolatedConditionsErrorMessages is null) != blocked);
                // Exactly one message is expected, and it contains the limit formatted with the
                // current culture.
                if (blocked) Assert.Contains(value.ToString(), Assert.Single(cart.ViolatedConditionsErrorMessages));
            }
            finally { await CheckoutJobsTests.Leave(user); }
        }

        // An item's own minimum and maximum purchase conditions, in the add-to-cart popup (I01 has 240 in stock).
        [Theory]
        [InlineData(ConditionType.MinLimit, 3.0, 2.0, false)]
        [InlineData(ConditionType.MaxLimit, 5.0, 6.0, false)]
        [InlineData(ConditionType.MaxLimit, 5.0, 4.0, true)]
        public async Task An_items_own_purchase_conditions_give_their_messages_in_the_popup(ConditionType type, double value, double quantity, bool valid)
        {
            var item = (await AppFixture.Resolve<ICartItemsService>().GetItemsByCodes(new[] { "I01" })).Single();
            var popup = AppFixture.Resolve<StoreApp.Forms.ViewModels.PopUps.CartQuantitySelectorPopUpViewModel>();
            // The popup is initialized directly with I01's units, a main-unit balance of 240, unit
            // 1 preselected, the row's quantity, and an observable holding one SpecificItemCount
            // condition for I01.
            await AppFixture.OnUiThread(async () => popup.Initialize(new NavigationParameters { { "AllUnits", item.Units }, { "BalanceForMainUnit", (double?)240 }, { "SelectedUnit", item.Units!.Single(u => u.Code == 1) }, { "SelectedQuantity", (double?)quantity },
                { "CartConditionsObs", Observable.Return<System.Collections.Generic.IReadOnlyCollection<CartCondition>>(new[] { new CartCondition(1, type, OrderConditionType.SpecificItemCount, CategoryType.Item, null, "I01", value) }) } }));
            // 2 is below a minimum of 3 and 6 is above a maximum of 5, so both are invalid, while
            // 4 passes. The limit appears in the text only when the quantity is invalid, and Add
            // follows validity.
            await AppFixture.WaitUntil(() => popup.Units.Count == 2 && popup.Units[0].IsValid == valid && popup.Units[0].ValidationText.Contains(value.ToString()) != valid
                && popup.AddToCartCommand.CanExecute.FirstAsync().Wait() == valid);
        }

        // A cart line's quantity raised over the stock (I03 has 30) gives the line's maximum and blocks Continue; set back,
        // the cart follows again (on the thread-pool main scheduler this froze the cart).
        [Fact(Timeout = 120000)]
        public async Task A_cart_lines_quantity_over_the_stock_gives_its_maximum_and_set_back_the_cart_follows()
        {
            await CheckoutJobsTests.SignIn(_app.Server.Store, 2501);
            try
            {
                await CheckoutJobsTests.FillCart(("I03", 1, 2));
                var cart = await CheckoutJobsTests.OpenCart();
                CartItemViewModel Tea() => cart.CartItems.Single(item => item.Code == "I03"); // the line shown (the cart's change makes it anew)
                await CheckoutJobsTests.Settled(cart, 1);
                await AppFixture.WaitUntil(() => Tea().IsValid && cart.ContinueCommand.CanExecute.FirstAsync().Wait());
                // The valid total is kept, so the checks below can measure the change from the
                // quantity alone.
                var total = cart.CartTotalPrice;

                // 31 is one over I03's stock of 30.
                await AppFixture.OnUiThread(async () => Tea().SelectedQuantity = 31);
                // The expected text is the maximum message formatted with the app's current
                // culture and 30.
                var maximum = string.Format(AppFixture.Resolve<global::Core.FE.Managers.Abstractions.Interfaces.ICultureManager>().CurrentCulture, PrinoTec.Shared.Resources.AppResources.MaximumOrderIsAllowed, 30.0);
                // Moving from 2 to 31 adds 29 × 35 = 1015 to the total, and Continue must be
                // disabled while the line is invalid.
                await AppFixture.WaitUntil(() => Tea().ValidationText == maximum && cart.CartTotalPrice == total + 29 * 35 && !cart.ContinueCommand.CanExecute.FirstAsync().Wait());

                // Setting the quantity back to 2 must restore validity, the first total and
                // Continue.
                await AppFixture.OnUiThread(async () => Tea().SelectedQuantity = 2);
                await AppFixture.WaitUntil(() => Tea().IsValid && cart.CartTotalPrice == total && cart.ContinueCommand.CanExecute.FirstAsync().Wait());
            }
            finally { await CheckoutJobsTests.Leave(2501); }
        }

        [Fact(Timeout = 120000)]
        public async Task A_cart_line_out_of_stock_says_so_and_blocks_continue()
        {
            await CheckoutJobsTests.SignIn(_app.Server.Store, 2511);
            try
            {
                await CheckoutJobsTests.FillCart(("I04", 1, 1));
                var cart = await CheckoutJobsTests.OpenCart();
                await CheckoutJobsTests.Settled(cart, 1);
                // The only line, I04, must show the out-of-stock message. Its invalid state and
                // the disabled Continue are then read once, without polling.
                await AppFixture.WaitUntil(() => cart.CartItems[0].ValidationText == PrinoTec.Shared.Resources.AppResources.OutOfStock);
                Assert.False(cart.CartItems[0].IsValid);
                Assert.False(await cart.ContinueCommand.CanExecute.FirstAsync());
            }
            finally { await CheckoutJobsTests.Leave(2511); }
        }

        /// <summary>
        /// New allows both cancelling and modifying, and Accepted allows cancelling only.
        /// OnProcess, Finished, Cancelled and Rejected allow neither.
        /// </summary>
        [Theory]
        [InlineData(OrderStatus.New, true, true)]
        [InlineData(OrderStatus.Accepted, true, false)]
        [InlineData(OrderStatus.OnProcess, false, false)]
        [InlineData(OrderStatus.Finished, false, false)]
        [InlineData(OrderStatus.Cancelled, false, false)]
        [InlineData(OrderStatus.Rejected, false, false)]
        public async Task An_order_is_cancelled_while_new_or_accepted_and_modified_while_new(OrderStatus status, bool cancel, bool modify)
        {
            var details = AppFixture.Resolve<TrackedOrderDetailsPageViewModel>();
            // Only the status varies between rows, while the other fields of the tracked order are
            // zero, null or the current time.
            await AppFixture.OnUiThread(async () => details.Initialize(new NavigationParameters { { "TrackedOrder", new TrackedOrder(0, 0, DateTime.Now, 0, status, null, null, null) } }));
            await AppFixture.WaitUntil(() => details.CancelOrderCommand.CanExecute.FirstAsync().Wait() == cancel
                && details.GoToModifyOrderCommand.CanExecute.FirstAsync().Wait() == modify);
        }

        /// <summary>
        /// A completed step counts as Completed whatever its times. A step that started an hour ago
        /// and is due in two, or that started three hours ago and was due an hour ago, is
        /// InProgress. A step without times is NotStarted.
        /// </summary>
        [Theory]
        [InlineData(true, null, null, StepStatus.Completed)]
        [InlineData(false, -1.0, 2.0, StepStatus.InProgress)]
        [InlineData(false, -3.0, -1.0, StepStatus.InProgress)]
        [InlineData(false, null, null, StepStatus.NotStarted)]
        public async Task A_tracking_step_is_done_running_or_not_started(bool isComplete, double? startOffsetHours, double? dueOffsetHours, StepStatus expected)
        {
            // Start and due times are offsets in hours from the current time, and null leaves them
            // unset.
            var step = new OrderTrackingStepModel(new OrderTrackingStep(2, "Confirmation", isComplete, 2, null,
                startOffsetHours is { } start ? DateTime.Now.AddHours(start) : null, dueOffsetHours is { } due ? DateTime.Now.AddHours(due) : null));
            await AppFixture.WaitUntil(() => step.CompleteStatusValue == expected && step.ProgressValue >= 0, 5);
        }
    }
}
