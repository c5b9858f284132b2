using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows.Input;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Models.Orders;
using PrinoTec.Shared.Models.Profile.OnlineStore;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using Prism.Ioc;
using Prism.Navigation;
using ReactiveUI;
using StoreApp.Forms.Extensions;
using StoreApp.Forms.ViewModels.Pages;
using StoreApp.Forms.ViewModels.PopUps;
using StoreApp.Forms.ViewModels.ResultPages;
using StoreApp.Forms.Views.Pages;
using StoreApp.Tests.App;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms.Maps;
using Xunit;

namespace StoreApp.Tests.Jobs
{
    // The checkout jobs from the app's start: cart, shipping, new address, delivery date, payment, tracked orders.
    [Collection(AppCollection.Name)]
    public sealed class CheckoutJobsTests
    {
        private readonly AppFixture _app;

        public CheckoutJobsTests(AppFixture app) => _app = app;

        private StoreServer.Store Store => _app.Server.Store;

        /// <summary>A user of the server (phone only, new unless signed in before), signed in through the app's login manager.</summary>
        internal static async Task SignIn(StoreServer.Store store, long id)
        {
            // The lock is there because the server reads its users from other threads. The user is
            // added only once, so the same id can sign in again. The phone is "0100000" plus the
            // id, for example 2201 gives "01000002201".
            lock (store) if (store.User(id) is null) store.Users.Add(new StoreServer.User { Id = id, OnlineID = id, PhoneNumber = $"0100000{id}", Password = "Pass@1234", FirstName = "New", AccountStatus = 1, Verified = true });
            Assert.Equal(PrinoTec.Shared.Managers.Abstractions.Enums.OnlineStore.LoginStatus.LoggedIn, await AppFixture.Resolve<ILoginManager>().Login(null, $"0100000{id}", "Pass@1234"));
            await AppFixture.OnUiThread(() => AppFixture.NavigationService.NavigateToMainPage()); // as the sign-in page does once signed in
            // Waits until the main page itself reports the user signed in.
            await AppFixture.WaitUntil(() => AppFixture.CurrentPage is HomePage && ((MainPageViewModel)AppFixture.MainPage.BindingContext).IsLoggedIn);
        }

        /// <summary>Signs out and shows the main page again, for the next test.</summary>
        internal static async Task Leave(long id)
        {
            await AppFixture.Resolve<ILoginManager>().LogoutUsingId(id.ToString());
            await AppFixture.OnUiThread(() => AppFixture.NavigationService.NavigateToMainPage());
            await AppFixture.WaitUntil(() => AppFixture.CurrentPage is HomePage);
        }

        internal static async Task FillCart(params (string Code, int Unit, double Quantity)[] lines)
        {
            // All codes are fetched in one call. Each AddItem must report success.
            var items = await AppFixture.Resolve<ICartItemsService>().GetItemsByCodes(lines.Select(l => l.Code).ToArray());
            foreach (var line in lines)
                Assert.True(await AppFixture.Resolve<ICartManager>().AddItem(items.Single(i => i.Code == line.Code), line.Unit, line.Quantity));
        }

        internal static async Task<CartPageViewModel> OpenCart()
        {
            await AppFixture.OnUiThread(() => ((MainPageViewModel)AppFixture.MainPage.BindingContext).GoToCartCommand.Execute().ToTask());
            // Read straight after the command, with no wait for the page.
            return AppFixture.ViewModel<CartPageViewModel>();
        }

        /// <summary>
        /// Waits, as a person waits before changing the cart, until it shows <paramref name="lines"/> lines to a signed-in user and has
        /// settled: no reload of it running (the page's items are shown, not loading). A reload's result read before a change would put the
        /// old lines back.
        /// </summary>
        internal static Task Settled(CartPageViewModel cart, int lines) =>
            AppFixture.Settled(() => cart.CartItemsState == LayoutState.Success && cart.CartItems.Count == lines && cart.IsLoggedIn);

        private static async Task<T> Continue<T>(ReactiveCommand<Unit, Unit> continueCommand)
        {
            // Continue often stays disabled until the page has loaded its data.
            await AppFixture.Settled(() => ((ICommand)continueCommand).CanExecute(null));
            await AppFixture.OnUiThread(() => continueCommand.Execute().ToTask());
            return await AppFixture.Shown<T>();
        }

        internal static async Task Pick(ReactiveCommand<Unit, Unit> open, string name)
        {
            // The open command ends only once a choice closes the chooser, so it is awaited after
            // the pick.
            var picked = AppFixture.OnUiThread(() => open.Execute().ToTask());
            // The chooser shows before its items load, so the test waits for the wanted name.
            var chooser = await AppFixture.Shown<GenericChoiceSelectorPopUpViewModel>(vm => vm.Items?.Any(item => item.Name == name) == true);
            await AppFixture.OnUiThread(() => chooser.SelectedItemChangedCommand.Execute(chooser.Items.Single(item => item.Name == name)).ToTask());
            await picked;
        }

        [Fact(Timeout = 120000)]
        public async Task Cart_shows_items_and_totals_changes_and_deletes_them_and_sends_a_guest_to_sign_in()
        {
            // As a guest, Continue must lead to sign-in, not to shipping.
            await FillCart(("I05", 1, 1));
            var cart = await OpenCart();
            await AppFixture.OnUiThread(() => cart.ContinueCommand.Execute().ToTask());
            await AppFixture.WaitUntil(() => AppFixture.CurrentPage is SignInPage);

            await SignIn(Store, 2101);
            try
            {
                // With the guest's I05 still there, the signed-in cart shows three lines.
                await FillCart(("I01", 2, 1), ("I02", 1, 2));
                cart = await OpenCart();
                await Settled(cart, 3);
                // 55 + 2 × 18 + 12 = 103.
                Assert.Equal(55 + 2 * 18 + 12, cart.CartTotalPrice);
                Assert.Equal(AppFixture.Resolve<global::Core.FE.Managers.Abstractions.Interfaces.ICultureManager>().RegionInfo.CurrencySymbol, cart.Currency);

                var (juice, cola) = (cart.CartItems.Single(item => item.Code == "I02"), cart.CartItems.Single(item => item.Code == "I05"));
                await AppFixture.OnUiThread(async () =>
                {
                    // Both changes are made in one UI-thread step, and the total must reflect
                    // both.
                    juice.SelectedQuantity = 3;
                    await cart.DeleteCartItemCommand.Execute(cola);
                });
                // 55 + 3 × 18 = 109.
                await AppFixture.WaitUntil(() => cart.CartItems.Count == 2 && cart.CartTotalPrice == 55 + 3 * 18);

                await AppFixture.OnUiThread(() => cart.OpenCartItemDetailsCommand.Execute(cart.CartItems.Single(item => item.Code == "I01")).ToTask()); // a dozen becomes 4 bottles
                var details = await AppFixture.Shown<ItemDetailsViewModel>();
                await AppFixture.Settled(() => ((ICommand)details.AddToCartCommand).CanExecute(null)); // its cart loaded
                Assert.Equal(2, (await CatalogueJobsTests.AddToCart(details, 1, 4)).OfferedUnit); // the line offered as the cart holds it
                await AppFixture.OnUiThread(() => AppFixture.NavigationService.GoBackAsync());
                // 4 × 5 + 3 × 18 = 74. I01 now holds one line in unit 1, not a second line.
                await AppFixture.WaitUntil(() => AppFixture.CurrentPage.BindingContext == cart && cart.CartTotalPrice == 4 * 5 + 3 * 18);
                Assert.Equal(new[] { ("I01", 1, 4.0), ("I02", 1, 3.0) },
                    (await AppFixture.Resolve<ICartManager>().GetAll()).Select(item => (item.Code, item.SelectedUnit.Code, item.SelectedQuantity)).OrderBy(x => x.Item1));

                await Continue<ShippingPageViewModel>(cart.ContinueCommand);
            }
            finally { await Leave(2101); }
        }

        [Fact(Timeout = 120000)]
        public async Task A_cart_line_set_to_quantity_0_goes_when_its_removal_is_answered_yes()
        {
            await SignIn(Store, 2151);
            try
            {
                await FillCart(("I01", 1, 1), ("I03", 1, 1));
                var cart = await OpenCart();
                await Settled(cart, 2);

                Xamarin.Forms.Page.AnswerNextAlert(true); // "Do you want to remove this item from the cart?" Yes
                // The answer is queued before the change because the question is asked while
                // setting quantity 0.
                await AppFixture.OnUiThread(async () => cart.CartItems.Single(item => item.Code == "I03").SelectedQuantity = 0);

                // 5 is the one I01 in unit 1 that is left.
                await AppFixture.WaitUntil(() => cart.CartItems.Count == 1 && cart.CartTotalPrice == 5);
                Assert.Equal("I01", Assert.Single(await AppFixture.Resolve<ICartManager>().GetAll()).Code);
            }
            finally { await Leave(2151); }
        }

        [Fact(Timeout = 120000)]
        public async Task A_guests_line_of_an_item_in_the_users_cart_still_opens_the_cart_on_sign_in()
        {
            await SignIn(Store, 2171);
            // The signed-in user's cart keeps I05 × 2. After signing out, the guest adds I05 again
            // in the same unit.
            await FillCart(("I05", 1, 2));
            await Leave(2171);
            await FillCart(("I05", 1, 1)); // as a guest
            await SignIn(Store, 2171);
            try
            {
                var cart = await OpenCart();
                await Settled(cart, 1); // the lines of one item and unit are shown as one
                Assert.Equal("I05", cart.CartItems[0].Code);
            }
            finally { await Leave(2171); }
        }

        [Fact(Timeout = 120000)]
        public async Task A_filled_cart_becomes_one_placed_order_through_shipping_delivery_date_and_payment()
        {
            await SignIn(Store, 2201);
            try
            {
                await FillCart(("I01", 1, 6), ("I03", 1, 1));
                var cart = await OpenCart();
                await Settled(cart, 2);

                var shipping = await Continue<ShippingPageViewModel>(cart.ContinueCommand);
                // The phone comes from SignIn's pattern for 2201.
                await AppFixture.WaitUntil(() => shipping.ProfilePhoneNumber == "01000002201");
                Assert.False(shipping.IsAddressSelectionVisible); // IXVANO's users are commercial: their address is the account's
                var deliveryDate = await Continue<DeliveryDatePageViewModel>(shipping.ContinueCommand);
                // Yesterday.
                await AppFixture.OnUiThread(async () => deliveryDate.SelectedDate = DateTime.Today.AddDays(-1)); // a past date: its message on the page, no Continue
                await AppFixture.WaitUntil(() => ((Xamarin.Forms.Label)AppFixture.CurrentPage.FindByName("SelectedDateValidationLabel")).Text == PrinoTec.Shared.Resources.AppResources._189);
                Assert.False(await deliveryDate.ContinueCommand.CanExecute.FirstAsync());
                // Two days ahead at 10:00, which must also be the order's SendDate.
                var wanted = DateTime.Today.AddDays(2) + TimeSpan.FromHours(10);
                await AppFixture.OnUiThread(async () => (deliveryDate.SelectedDate, deliveryDate.SelectedTime) = (wanted.Date, wanted.TimeOfDay));
                var payment = await Continue<PaymentOptionsPageViewModel>(deliveryDate.ContinueCommand);
                await AppFixture.OnUiThread(() => AppFixture.NavigationService.GoBackAsync()); // back from the payment, the date can go on again
                // The page it returns is new, and the later steps use it.
                payment = await Continue<PaymentOptionsPageViewModel>(deliveryDate.ContinueCommand);
                Assert.DoesNotContain(Store.Orders, o => o.AccountId == 2201); // not sent before the payment is chosen

                await AppFixture.WaitUntil(() => payment.PaymentOptions.Count == 2); // cash on delivery and card
                await AppFixture.OnUiThread(() => payment.PaymentOptionSelectedCommand.Execute(payment.PaymentOptions[1]).ToTask());
                var tracked = await Continue<TrackedOrdersPageViewModel>(payment.ContinueCommand);

                var order = Assert.Single(Store.Orders, o => o.AccountId == 2201);
                // 6 × 5 + 35 = 65.
                Assert.Equal((2, wanted, "01000002201", 6 * 5 + 35.0), (order.PaymnetType, order.SendDate, order.PhoneNo, order.TotalValue));
                Assert.Equal(new[] { ("I01", 6.0, 1), ("I03", 1.0, 1) }, order.Items.Select(l => (l.Code, l.Quantity, l.UnitCode)));
                // Placing the order empties the cart.
                Assert.Empty(await AppFixture.Resolve<ICartManager>().GetAll());
                await AppFixture.WaitUntil(() => tracked.TrackedOrders.Count == 1 && tracked.TrackedOrders[0].OrderId == order.OrderId);
            }
            finally { await Leave(2201); }
        }

        [Fact(Timeout = 120000)]
        public async Task A_new_address_takes_the_servers_locations_and_a_picked_location_back_to_its_caller()
        {
            (bool, object)? added = null;
            // The popup task ends only when the page closes, which happens after AddNewAddress
            // below. A null Address asks for a new one.
            var adding = AppFixture.OnUiThread(async () => added = await AppFixture.Resolve<IPopUpService>().ShowResultPopUpAsync<(bool, object)?>("ResultPage_AddNewAddress", new NavigationParameters { { "Address", null } }));
            await AppFixture.WaitUntil(() => AppFixture.CurrentPage.BindingContext is AddNewAddressResultPageViewModel);
            var address = AppFixture.ViewModel<AddNewAddressResultPageViewModel>();
            await AppFixture.WaitUntil(() => address.Governorates.Count == 2);
            await Pick(address.GoToGovernoratesSelectorCommand, "Giza");
            await AppFixture.WaitUntil(() => address.Cities.Count == 2);
            await Pick(address.GoToCitiesSelectorCommand, "6th of October");
            await AppFixture.WaitUntil(() => address.Regions.Count == 1);
            await Pick(address.GoToRegionsSelectorCommand, "District 1");
            await AppFixture.OnUiThread(async () =>
            {
                address.Street = "26th of July St";
                // Typing and then clearing the street must raise its validation message.
                address.Street = "";
            });
            Assert.Contains(PrinoTec.Shared.Resources.AppResources._73, address.ValidationContext.Text);
            Assert.False(await address.AddNewAddressCommand.CanExecute.FirstAsync());
            await AppFixture.OnUiThread(async () => address.Street = "26th of July St");

            var located = AppFixture.OnUiThread(() => address.GoToLocationSelectorCommand.Execute(true).ToTask());
            await AppFixture.WaitUntil(() => AppFixture.CurrentPage.BindingContext is LocationSelectorPopUpViewModel);
            var map = AppFixture.ViewModel<LocationSelectorPopUpViewModel>();
            // It opens at the device's position once found; until then the map shows the default place, which cannot be saved, and the
            // position found would replace a place picked meanwhile.
            await AppFixture.Settled(() => ((ICommand)map.SaveLocationCommand).CanExecute(null));
            // The default place from the app's resources must not be savable.
            await AppFixture.OnUiThread(async () => map.SelectedLocation = (Position)Xamarin.Forms.Application.Current.Resources["DefaultLocation"]);
            Assert.False(await map.SaveLocationCommand.CanExecute.FirstAsync());
            await AppFixture.OnUiThread(async () =>
            {
                map.SelectedLocation = new Position(29.97, 30.95);
                await map.SaveLocationCommand.Execute();
            });
            await located;

            await AppFixture.OnUiThread(() => address.AddNewAddressCommand.Execute().ToTask());
            await adding;
            // The popup's result must carry the new address as a CustomerAddress.
            var result = Assert.IsType<CustomerAddress>(added?.Item2);
            Assert.Equal(("GV2", "CT3", "R4", "26th of July St", 29.97, 30.95),
                (result.GovernorateCode, result.CityCode, result.AreaCode, result.Street, result.Latitude, result.Longitude));
        }

        [Fact(Timeout = 120000)]
        public async Task Tracked_orders_page_by_ten_and_open_with_details_for_modifying_and_cancelling()
        {
            var main = (MainPageViewModel)AppFixture.MainPage.BindingContext;
            await AppFixture.OnUiThread(() => main.GoToMyOrdersCommand.Execute().ToTask());
            await AppFixture.WaitUntil(() => AppFixture.CurrentPage is SignInPage);

            await SignIn(Store, 2301);
            try
            {
                // The lock is there because the server reads its orders from other threads. There
                // are eleven orders: 9001 is dated yesterday and 9011 eleven days ago, and they
                // are added oldest first.
                lock (Store)
                    for (var day = 11; day >= 1; day--)
                        Store.Orders.Add(new StoreServer.Order { OrderId = 9000 + day, AccountId = 2301, Status = 1, TotalValue = 10, OrderDate = DateTime.Today.AddDays(-day), Items = new() { new("I05", 2, 1) } });
                main = (MainPageViewModel)AppFixture.MainPage.BindingContext;
                await AppFixture.OnUiThread(() => main.GoToMyOrdersCommand.Execute().ToTask());
                await AppFixture.WaitUntil(() => AppFixture.CurrentPage.BindingContext is TrackedOrdersPageViewModel);
                var tracked = AppFixture.ViewModel<TrackedOrdersPageViewModel>();
                await AppFixture.Settled(() => tracked.TrackedOrdersState == LayoutState.Success && tracked.TrackedOrders.Count == 10);
                // The first page holds ten orders, newest first (9001 to 9010), whatever order
                // they were added in.
                Assert.Equal(Enumerable.Range(9001, 10).Select(id => (long)id), tracked.TrackedOrders.Select(o => o.OrderId));
                await AppFixture.OnUiThread(() => tracked.LoadMoreCommand.Execute().ToTask());
                // Load more brings in the eleventh, 9011.
                await AppFixture.WaitUntil(() => tracked.TrackedOrders.Count == 11);

                await AppFixture.OnUiThread(() => tracked.GoToTrackedOrderDetailsCommand.Execute(tracked.TrackedOrders[0]).ToTask());
                var details = AppFixture.ViewModel<TrackedOrderDetailsPageViewModel>();
                await AppFixture.Settled(() => details.OrderItems.Count == 1 && ((ICommand)details.GoToModifyOrderCommand).CanExecute(null));
                // 2 × 12 = 24.
                Assert.Equal(("I05", 2.0, 24.0), (details.OrderItems[0].Code, details.OrderItems[0].SelectedQuantity, details.OrderItems[0].TotalPriceForSelectedUnit));

                await AppFixture.OnUiThread(() => details.GoToModifyOrderCommand.Execute().ToTask());
                var cart = AppFixture.ViewModel<CartPageViewModel>();
                Assert.True(cart.IsEditingCart);
                await Settled(cart, 1);
                await AppFixture.OnUiThread(async () => cart.CartItems[0].SelectedQuantity = 4);
                // 4 × 12 = 48.
                await AppFixture.WaitUntil(() => cart.CartTotalPrice == 48);
                await Continue<TrackedOrderDetailsPageViewModel>(cart.ContinueCommand); // saved, back to the order
                await AppFixture.Settled(() => ((ICommand)details.CancelOrderCommand).CanExecute(null)); // its items loaded again
                Assert.Equal(4.0, Store.Orders.Single(o => o.OrderId == 9001).Items.Single().Quantity);

                // The status is changed on the server after the details loaded, so the page still
                // offers Cancel.
                lock (Store) Store.Orders.Single(o => o.OrderId == 9001).Status = 4; // the store finished it meanwhile
                var alerts = await AppFixture.Output(() => AppFixture.OnUiThread(() => details.CancelOrderCommand.Execute().ToTask()));
                Assert.Contains("This order can no longer be cancelled", alerts);
                await AppFixture.OnUiThread(() => AppFixture.NavigationService.GoBackAsync());

                await AppFixture.OnUiThread(() => tracked.GoToTrackedOrderDetailsCommand.Execute(tracked.TrackedOrders[1]).ToTask());
                details = AppFixture.ViewModel<TrackedOrderDetailsPageViewModel>();
                await AppFixture.Settled(() => ((ICommand)details.CancelOrderCommand).CanExecute(null));
                await AppFixture.OnUiThread(() => details.CancelOrderCommand.Execute().ToTask());
                await AppFixture.WaitUntil(() => AppFixture.CurrentPage.BindingContext is TrackedOrdersPageViewModel
                    && tracked.TrackedOrders.Single(o => o.OrderId == 9002).OrderStatus == OrderStatus.Cancelled);
                // Cancelling stores status 5 on the server.
                Assert.Equal(5, Store.Orders.Single(o => o.OrderId == 9002).Status);
            }
            finally { await Leave(2301); }
        }
    }
}
