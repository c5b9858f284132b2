/*
 * Runs the store app's catalogue view models end to end against the fixture's server. Each test
 * first calls MainPage to return to the home tab with an emptied cart. It then runs commands on
 * the UI thread through AppFixture.OnUiThread and polls with WaitUntil, Settled or Shown until the
 * page reaches the expected state. Expected codes come from the server's store through ItemsOf, so
 * the assertions follow the store's data rather than fixed lists wherever they can. The class is
 * split over several partial declarations that share the fixture field and the static helpers.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows.Input;
using PrinoTec.Shared.Enums.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using Prism.Ioc;
using StoreApp.Forms.Extensions;
using StoreApp.Forms.ViewModels.Pages;
using StoreApp.Forms.ViewModels.PopUps;
using StoreApp.Forms.Views.Pages;
using StoreApp.Tests.App;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xunit;

namespace StoreApp.Tests.Jobs
{
    // Home, side menu, search, results, item details, add to cart and favourites, run from the app's start against the server.
    [Collection(AppCollection.Name)]
    public sealed partial class CatalogueJobsTests
    {
        /// <summary>
        /// The shared fixture from the xUnit collection; only instance members use it, to read the
        /// server's store, while the static helpers go through AppFixture's static members.
        /// </summary>
        private readonly AppFixture _app;

        public CatalogueJobsTests(AppFixture app) => _app = app;

        /// <summary>Back to a fresh main page (home tab shown), with an empty cart.</summary>
        private static async Task<MainPageViewModel> MainPage()
        {
            // Navigation is started on the UI thread; the wait below needs both conditions, so the
            // returned view model belongs to a home page that is current and has appeared.
            await AppFixture.OnUiThread(() => AppFixture.NavigationService.NavigateToMainPage());
            await AppFixture.WaitUntil(() => AppFixture.CurrentPage is HomePage && AppFixture.MainPage.HasAppeared);
            // The cart is cleared after navigating, so lines added by an earlier test cannot
            // change this test's cart totals or the quantities offered by the add-to-cart popup.
            await ContainerLocator.Container.Resolve<ICartManager>().Clear();
            // The cast throws if the main page is bound to anything other than a
            // MainPageViewModel, which fails the test at its start.
            return (MainPageViewModel)AppFixture.MainPage.BindingContext;
        }

        /// <summary>
        /// Returns the codes of the store's items for a category type and code, passing 0 as the
        /// third argument, sorted with the default string comparer so that callers can compare them
        /// with shown results sorted the same way.
        /// </summary>
        private string[] ItemsOf(int type, string code) => _app.Server.Store.ItemsOf(type, code, 0).Select(i => i.Code).OrderBy(c => c).ToArray();

        /// <summary>
        /// Each row gives the tap, the route of the page it should open, and space-separated codes:
        /// a code starting with G expands to that group's items through ItemsOf with type 2, and
        /// any other code is taken as an item code. For example, "G1 G2 G3" expects the union of
        /// three groups' items, and the criteria section's six item codes are sorted before
        /// comparing, so their listed order does not matter.
        /// </summary>
        [Theory]
        [InlineData("banner category", "Page_Result2", "G1")]
        [InlineData("banner item", "Page_ItemDetails", "I03")]
        [InlineData("category", "Page_Result2", "G2")]
        [InlineData("all categories", "Page_Result2", "G1 G2 G3")]
        [InlineData("criteria section", "Page_Result2", "I01 I05 I06 I07 I02 I10")]
        [InlineData("criteria item", "Page_ItemDetails", "I05")]
        public async Task Home_shows_the_sections_in_order_and_opens_what_is_tapped(string tap, string page, string codes)
        {
            await MainPage();
            var home = await AppFixture.Shown<HomePageViewModel>();
            // Waits for exactly three non-side-menu sections before checking that their ids come
            // in the order 1, 2, 3.
            await AppFixture.Settled(() => home.NonSideMenuSectionsState == LayoutState.Success && home.NonSideMenuSectionItems.Count == 3);
            Assert.Equal(new long[] { 1, 2, 3 }, home.NonSideMenuSectionItems.Select(s => s.SectionId));
            await AppFixture.WaitUntil(() => home.IsCartViewBottom && !home.IsCartViewTop); // the server asks for the bottom (03005 = 2)
            // Single throws unless exactly one section of each type is shown, so a missing or
            // repeated section type fails here.
            var banner = home.NonSideMenuSectionItems.Single(s => s.Type == SectionType.Banner);
            var categories = home.NonSideMenuSectionItems.Single(s => s.Type == SectionType.Categories);
            var criteria = home.NonSideMenuSectionItems.Single(s => s.Type == SectionType.ProductCriteria);
            // The discard arm handles "criteria item". Each command's observable is awaited as a
            // task on the UI thread, so the navigation it starts has been issued before the checks
            // below.
            await AppFixture.OnUiThread(() => (tap switch
            {
                "banner category" => home.GoToResultsFromBannerItemCommand.Execute(banner.Items.Single(i => i.Code == "G1")),
                "banner item" => home.GoToResultsFromBannerItemCommand.Execute(banner.Items.Single(i => i.Code == "I03")),
                "category" => home.GoToResultsFromCategoriesItemCommand.Execute(categories.Items.Single(i => i.Code == "G2")),
                "all categories" => home.GoToResultsFromAllCategoryItemsCommand.Execute(categories),
                "criteria section" => home.GoToResultsFromProductsCriteriaSectionCommand.Execute(criteria),
                _ => home.GoToItemDetailsFromProductCriteriaItemCommand.Execute(criteria.Items.Single(i => i.Code == "I05")),
            }).ToTask());

            // For "G2", the expected list is ItemsOf(2, "G2"). For "I03", it is just ["I03"]. The
            // result is sorted so it can be compared with the sorted shown codes.
            var expected = codes.Split(' ').SelectMany(c => c.StartsWith('G') ? ItemsOf(2, c) : new[] { c }).OrderBy(c => c).ToArray();
            if (page == "Page_Result2")
            {
                // Results load after the page is shown, so the wait holds until the count matches
                // before the codes are compared.
                var results = await AppFixture.Shown<ResultBarePageViewModel>(vm => vm.Results.Count == expected.Length);
                Assert.Equal(expected, results.Results.Select(r => r.Code).OrderBy(c => c));
            }
            else
                Assert.Equal(expected[0], (await AppFixture.Shown<ItemDetailsViewModel>(vm => vm.Item != null)).Item.Code);
            await MainPage();
        }
    }
}

namespace StoreApp.Tests.Jobs
{
    public sealed partial class CatalogueJobsTests
    {
        /// <summary>
        /// Rows with a null page are side-menu item codes expected to open their results. The other
        /// rows name a parameterless command of MainPageViewModel and the type name of the page it
        /// should land on.
        /// </summary>
        [Theory]
        [InlineData("G3", null)]
        [InlineData("B1", null)]
        [InlineData(nameof(MainPageViewModel.GoToFavoritesCommand), "SignInPage")] // a guest signs in first
        [InlineData(nameof(MainPageViewModel.GoToMyOrdersCommand), "SignInPage")]
        [InlineData(nameof(MainPageViewModel.GoToMyAccountCommand), "SignInPage")]
        [InlineData(nameof(MainPageViewModel.GoToAboutCommand), "AboutPage")]
        [InlineData(nameof(MainPageViewModel.GoToSearchCommand), "SearchPage")]
        public async Task Side_menu_items_open_their_results_and_its_commands_their_pages(string tap, string page)
        {
            var menu = await MainPage();
            // Side-menu sections load on their own, so the test waits for at least one item before
            // looking codes up.
            await AppFixture.Settled(() => menu.SideMenuSectionsState == LayoutState.Success && menu.SideMenuSectionItems.Count > 0);
            if (page is null)
            {
                var item = menu.SideMenuSectionItems.Single(i => i.Code == tap);
                await AppFixture.OnUiThread(() => menu.GoToSideMenuSectionItemCommand.Execute(item).ToTask());
                // The store is queried with the tapped item's own CategoryType, so a group entry
                // such as G3 and a brand entry such as B1 each get their matching items.
                var expected = ItemsOf((int)item.CategoryType, tap);
                var results = await AppFixture.Shown<ResultBarePageViewModel>(vm => vm.Results.Count == expected.Length);
                Assert.Equal(expected, results.Results.Select(r => r.Code).OrderBy(c => c));
                // GoToHome is checked right after its task ends, with no wait, so HomePage must
                // already be current when the command completes.
                await AppFixture.OnUiThread(() => menu.GoToHomeCommand.Execute().ToTask());
                Assert.IsType<HomePage>(AppFixture.CurrentPage);
            }
            else
            {
                // The command is read by reflection from the property named in the row. The
                // null-forgiving operators let a wrong name throw, and the cast only fits commands
                // taking and returning Unit.
                await AppFixture.OnUiThread(() => ((ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit>)typeof(MainPageViewModel).GetProperty(tap)!.GetValue(menu)!).Execute().ToTask());
                // The page's runtime type name is compared, so a guest's GoToFavoritesCommand is
                // expected to stop at SignInPage.
                await AppFixture.WaitUntil(() => AppFixture.CurrentPage.GetType().Name == page);
            }
            await MainPage();
        }

        [Fact]
        public async Task Search_opens_results_and_keeps_recent_searches_until_cleared()
        {
            var menu = await MainPage();
            await AppFixture.OnUiThread(() => menu.GoToSearchCommand.Execute().ToTask());
            var search = await AppFixture.Shown<SearchPageViewModel>();
            await AppFixture.Settled(() => ((ICommand)search.ClearRecentItemsCommand).CanExecute(null)); // its recent searches loaded
            // Clearing before searching leaves "juice" as the only recent search, which the later
            // SequenceEqual check relies on.
            await AppFixture.OnUiThread(async () =>
            {
                await search.ClearRecentItemsCommand.Execute();
                await search.PerformSearchCommand.Execute("juice");
            });
            // The results page is expected to hold only I02 for this query.
            var results = await AppFixture.Shown<ResultBarePageViewModel>(vm => vm.Results.Count > 0);
            Assert.Equal(new[] { "I02" }, results.Results.Select(r => r.Code));
            await AppFixture.OnUiThread(() => AppFixture.NavigationService.GoBackAsync());
            // After going back, the search page's recent list must show the search just made and
            // nothing else.
            await AppFixture.WaitUntil(() => search.RecentItems.SequenceEqual(new[] { "juice" }));
            System.Collections.Generic.IEnumerable<string> recent = null;
            // The recent list is cleared and then reloaded through LoadRecentItemsCommand. The
            // captured result is null only if the lambda never assigns it, and it is treated as
            // empty.
            await AppFixture.OnUiThread(async () =>
            {
                await search.ClearRecentItemsCommand.Execute();
                recent = await search.LoadRecentItemsCommand.Execute();
            });
            Assert.Empty(recent ?? Array.Empty<string>());
            await MainPage();
        }
    }
}

namespace StoreApp.Tests.Jobs
{
    public sealed partial class CatalogueJobsTests
    {
        /// <summary>The results of the group G1 (beverages) as home's category opens them.</summary>
        private static async Task<ResultBarePageViewModel> G1Results()
        {
            // Navigates straight to the results route with the same SectionId, CategoryType and
            // CategoryCode parameters that a home category tap passes, skipping the home UI.
            await MainPage();
            await AppFixture.OnUiThread(() => AppFixture.NavigationService.NavigateAsync("Page_Result2", new Prism.Navigation.NavigationParameters
            {
                { "SectionId", 2L }, { "CategoryType", PrinoTec.Shared.Enums.CategoryType.Group }, { "CategoryCode", "G1" }
            }));
            var results = await AppFixture.Shown<ResultBarePageViewModel>();
            // Waits for all five G1 items and for filters and category chips to be available,
            // since the filter, chip and sort tests depend on them.
            await AppFixture.Settled(() => results.ResultsState == LayoutState.Success && results.Results.Count == 5 && results.CanFilter && results.HasCategories);
            return results;
        }

        /// <summary>Starts a command that opens a popup and hands back the popup's view model and the command's end.</summary>
        private static async Task<(T Popup, Task Closed)> Popup<T>(Func<IObservable<System.Reactive.Unit>> opening)
        {
            // The opening command is started but not awaited: its task is what the caller awaits
            // as Closed once the popup has been dismissed. The popup's view model is then awaited
            // as Shown while the command is still running.
            var closed = AppFixture.OnUiThread(() => opening().ToTask());
            return (await AppFixture.Shown<T>(), closed);
        }

        /// <summary>
        /// Keeps the shown order, so sort tests can compare it directly; the other tests sort it
        /// first.
        /// </summary>
        private static string[] Codes(ResultBarePageViewModel results) => results.Results.Select(r => r.Code).ToArray();

        [Fact]
        public async Task Results_narrow_by_category_chip_and_by_filters_until_cleared()
        {
            var results = await G1Results();
            // Chip C1 narrows G1 to I03 and I04. Executing with null afterwards drops the chip, so
            // the filter step starts from all five items.
            await AppFixture.OnUiThread(() => results.CategorySelectedCommandCommand.Execute(results.Categories.Single(c => c.Id == "C1")).ToTask());
            await AppFixture.WaitUntil(() => Codes(results).OrderBy(c => c).SequenceEqual(new[] { "I03", "I04" }));
            await AppFixture.OnUiThread(() => results.CategorySelectedCommandCommand.Execute(null).ToTask());

            var (filters, closed) = await Popup<FiltersSelectorPopUpViewModel>(() => results.OpenFilterCommand.Execute());
            var nile = filters.AllFilterGroups.SelectMany(g => g).Single(f => f.Value == "B1");
            // The filter is marked selected before SelectedFilterChangedCommand is told about it,
            // and only then applied. Applying closes the popup, which ends the opening command's
            // task awaited next.
            await AppFixture.OnUiThread(async () =>
            {
                nile.IsSelected = true;
                await filters.SelectedFilterChangedCommand.Execute(nile);
                await filters.ApplyFiltersCommand.Execute();
            });
            await closed;
            await AppFixture.WaitUntil(() => Codes(results).OrderBy(c => c).SequenceEqual(new[] { "I01", "I03", "I05" }));

            (filters, closed) = await Popup<FiltersSelectorPopUpViewModel>(() => results.OpenFilterCommand.Execute());
            // A reopened popup must still show B1 as selected, so the applied filters are kept
            // between openings.
            await AppFixture.WaitUntil(() => filters.AllFilterGroups.SelectMany(g => g).Single(f => f.Value == "B1").IsSelected);
            // Clearing also closes the popup, and the results return to G1's five items.
            await AppFixture.OnUiThread(() => filters.ClearFiltersCommand.Execute().ToTask());
            await closed;
            await AppFixture.WaitUntil(() => results.Results.Count == 5);
            await MainPage();
        }

        [Theory] // two filters with one label in different groups both apply
        [InlineData("B1", "I01 I03 I05")]
        [InlineData("B2", "I02 I04")]
        [InlineData("B1 B2", "I01 I02 I03 I04 I05")]
        public async Task Filters_match_items_by_type_and_value_even_under_one_label(string brands, string codes)
        {
            // B2's entry in the server's catalogue is replaced by a copy carrying B1's name, so
            // two filters in different groups share one label. The finally block puts the original
            // back even when an assertion fails.
            var categories = _app.Server.Store.Catalogue.Categories;
            var delta = categories.FindIndex(c => c.Code == "B2");
            var original = categories[delta];
            categories[delta] = original with { Name = categories.Single(c => c.Code == "B1").Name };
            try
            {
                var results = await G1Results();
                var (filters, closed) = await Popup<FiltersSelectorPopUpViewModel>(() => results.OpenFilterCommand.Execute());
                await AppFixture.OnUiThread(async () =>
                {
                    // brands.Contains is a substring test on the row's string, so "B1 B2" selects
                    // the filters whose values are B1 and B2.
                    foreach (var filter in filters.AllFilterGroups.SelectMany(g => g).Where(f => brands.Contains(f.Value)))
                    {
                        filter.IsSelected = true;
                        await filters.SelectedFilterChangedCommand.Execute(filter);
                    }
                    await filters.ApplyFiltersCommand.Execute();
                });
                await closed;
                await AppFixture.WaitUntil(() => string.Join(" ", Codes(results).OrderBy(c => c)) == codes);
            }
            finally
            {
                categories[delta] = original;
            }
            await MainPage();
        }

        /// <summary>
        /// Price rows list the expected shown order. For the name row, the order is computed from
        /// the store's G1 items sorted by name with the default string comparer.
        /// </summary>
        [Theory]
        [InlineData(ResultBarePageViewModel.SortingType.PriceLowToHigh, "I01 I05 I02 I03 I04")]
        [InlineData(ResultBarePageViewModel.SortingType.PriceHighToLow, "I04 I03 I02 I05 I01")]
        [InlineData(ResultBarePageViewModel.SortingType.Name, null)]
        public async Task Results_sort_by_price_up_price_down_and_name(ResultBarePageViewModel.SortingType sort, string codes)
        {
            var results = await G1Results();
            var (choices, closed) = await Popup<GenericChoiceSelectorPopUpViewModel>(() => results.OpenSortCommand.Execute());
            // Choices are matched by their boxed Data against the enum value. Choosing one closes
            // the popup, so the closed task ends.
            await AppFixture.OnUiThread(() => choices.SelectedItemChangedCommand.Execute(choices.Items.Single(i => Equals(i.Data, sort))).ToTask());
            await closed;
            codes ??= string.Join(" ", _app.Server.Store.ItemsOf(2, "G1", 0).OrderBy(i => i.Name, System.Collections.Generic.Comparer<string>.Default).Select(i => i.Code));
            // The shown order is compared unsorted, since that order is what the sort sets.
            await AppFixture.WaitUntil(() => string.Join(" ", Codes(results)) == codes);
            await MainPage();
        }
    }
}

namespace StoreApp.Tests.Jobs
{
    public sealed partial class CatalogueJobsTests
    {
        private static async Task<ItemDetailsViewModel> Details(string code)
        {
            await MainPage();
            // Opens item details straight by route, with the item code as the only parameter.
            await AppFixture.OnUiThread(() => AppFixture.NavigationService.NavigateAsync("Page_ItemDetails", new Prism.Navigation.NavigationParameters { { "ItemCode", code } }));
            // Waits for the item and a non-empty balance text, since both load after the page is
            // shown.
            var details = await AppFixture.Shown<ItemDetailsViewModel>(vm => vm.Item != null && vm.Balance is { Length: > 0 });
            await AppFixture.Settled(() => ((ICommand)details.AddToCartCommand).CanExecute(null)); // the item and its cart loaded
            return details;
        }

        /// <summary>Adds through the quantity popup; returns the popup as it was offered.</summary>
        internal static async Task<(CartQuantitySelectorPopUpViewModel Popup, int? OfferedUnit, double? OfferedQuantity)> AddToCart(ItemDetailsViewModel details, int unitCode, double quantity)
        {
            // The popup is opened from the details page's command. Its Closed task ends only after
            // the popup's own Add command has run.
            var (popup, closed) = await Popup<CartQuantitySelectorPopUpViewModel>(() => details.AddToCartCommand.Execute());
            await AppFixture.Settled(() => popup.Units.Count == details.Item.Units.Count && ((ICommand)popup.CancelCommand).CanExecute(null)); // its configurations loaded
            // The unit and quantity the popup offers are recorded before they are overwritten, so
            // callers can check what was preselected from the cart.
            var offered = (popup.SelectedUnit?.Code, popup.SelectedQuantity);
            Assert.Equal(offered.Code is not null, await popup.AddToCartCommand.CanExecute.FirstAsync()); // Add only for a valid choice
            // Single throws if the requested unit code is not among the popup's units. Unit and
            // quantity are set together on the UI thread.
            await AppFixture.OnUiThread(async () => (popup.SelectedUnit, popup.SelectedQuantity) = (popup.Units.Single(u => u.Unit.Code == unitCode).Unit, quantity));
            // Waits until the first CanExecute value turns true for the new choice before
            // executing Add.
            await AppFixture.WaitUntil(() => popup.AddToCartCommand.CanExecute.FirstAsync().Wait());
            await AppFixture.OnUiThread(() => popup.AddToCartCommand.Execute().ToTask());
            await closed;
            return (popup, offered.Code, offered.SelectedQuantity);
        }

        [Fact]
        public async Task Item_details_show_the_item_and_add_to_cart_in_the_chosen_unit_and_quantity()
        {
            var details = await Details("I01");
            // The server's item is looked up with type 1 to compare its English name with the
            // shown one.
            var item = _app.Server.Store.Find(1, "I01");
            Assert.Equal(item.EName, details.Item.EnglishName);
            // the balance policy (02001 = 1) shows the quantity in the displayed unit, in the culture's digits
            await AppFixture.WaitUntil(() => details.Balance.EndsWith(" Bottle", StringComparison.Ordinal));
            // Each digit goes through char.GetNumericValue, so digits of any culture's script read
            // as 2, 4 and 0.
            Assert.Equal("240", string.Concat(details.Balance.Where(char.IsDigit).Select(c => char.GetNumericValue(c))));
            await AppFixture.WaitUntil(() => details.IsCartViewBottom && !details.IsCartViewTop); // the cart total where the configuration puts it
            var cart = ContainerLocator.Container.Resolve<ICartManager>();

            // The cart is empty here, so the popup offers no unit, and it must list units 1 and 2
            // in that order. Adding 2 in unit 2 gives a single cart line.
            var added = await AddToCart(details, 2, 2);
            Assert.Equal(new[] { 1, 2 }, added.Popup.Units.Select(u => u.Unit.Code));
            Assert.Null(added.OfferedUnit);
            var line = Assert.Single(await cart.GetAll());
            Assert.Equal((2, 2.0), (line.SelectedUnitCode, line.SelectedQuantity));

            added = await AddToCart(details, 2, 3); // the same item and unit again: offered as the cart holds it, its quantity changes
            Assert.Equal((2, 2.0), (added.OfferedUnit, added.OfferedQuantity));
            line = Assert.Single(await cart.GetAll());
            Assert.Equal(3.0, line.SelectedQuantity);
            // After the second add, the single line holds 3 in unit 2, so the total shown is 3 ×
            // 55 = 165.
            await AppFixture.WaitUntil(() => details.CartHasItems && details.CartTotalPrice == 3 * 55);
            await MainPage();
        }

        [Theory] // an item in the cart in two units counts twice, on every page that shows the cart total
        [InlineData("Page_ItemDetails")]
        [InlineData("Page_Result2")]
        [InlineData("Page_Home")]
        public async Task Cart_totals_count_each_item_in_each_unit(string page)
        {
            await MainPage();
            var cart = ContainerLocator.Container.Resolve<ICartManager>();
            // Adds I01 straight through the cart manager, without the popup, as two lines: 3 in
            // unit 1 and 2 in unit 2.
            var water = await ContainerLocator.Container.Resolve<ISectionsManager>().GetItemByCode("I01");
            await cart.AddItem(water, 1, 3);
            await cart.AddItem(water, 2, 2);
            // 3 × 5 + 2 × 55 = 125, so a total that counted the item only once, in either unit,
            // would not match.
            const double expected = 3 * 5 + 2 * 55;
            if (page == "Page_Home")
            {
                var home = await AppFixture.Shown<HomePageViewModel>();
                await AppFixture.WaitUntil(() => home.CartHasItems && home.CartTotalPrice == expected);
            }
            else
            {
                // Both parameters are passed in one call so the same navigation serves either
                // page: item details reads ItemCode, and results reads SearchQuery.
                await AppFixture.OnUiThread(() => AppFixture.NavigationService.NavigateAsync(page, new Prism.Navigation.NavigationParameters { { "ItemCode", "I01" }, { "SearchQuery", "water" } }));
                // The page's view model is awaited through the shared cart-total interface, so one
                // check covers either page.
                var total = await AppFixture.Shown<StoreApp.Forms.ViewModels.Abstractions.Interfaces.ICartTotalViewModel>();
                await AppFixture.WaitUntil(() => total.CartHasItems && total.CartTotalPrice == expected);
            }
            await MainPage();
        }
    }
}

namespace StoreApp.Tests.Jobs
{
    public sealed partial class CatalogueJobsTests
    {
        [Fact]
        public async Task Favourites_of_the_signed_in_user_are_listed_opened_and_removed()
        {
            var login = ContainerLocator.Container.Resolve<PrinoTec.Shared.Managers.Abstractions.Interfaces.ILoginManager>();
            var demo = _app.Server.Store.UserOf("demo@store.example");
            // Signs in the store's demo user with the user's password and null as the second
            // argument. The finally block logs out even if a step fails.
            await login.Login(demo.Email, null, demo.Password);
            try
            {
                var details = await Details("I06");
                await AppFixture.OnUiThread(() => details.ToggleFavoriteStatusCommand.Execute().ToTask());
                // The server's own favourites list for the user is checked right after the toggle
                // command ends.
                Assert.Contains("I06", demo.Favorites);

                var menu = await MainPage();
                await AppFixture.OnUiThread(() => menu.GoToFavoritesCommand.Execute().ToTask());
                var favorites = await AppFixture.Shown<FavoritesPageViewModel>();
                // Waits until I06 is listed and the open command is enabled before tapping it.
                await AppFixture.Settled(() => favorites.Favorites.Any(f => f.Code == "I06") && ((ICommand)favorites.OpenFavoriteItemDetailsCommand).CanExecute(null));
                await AppFixture.OnUiThread(() => favorites.OpenFavoriteItemDetailsCommand.Execute(favorites.Favorites.Single(f => f.Code == "I06")).ToTask());
                Assert.Equal("I06", (await AppFixture.Shown<ItemDetailsViewModel>(vm => vm.Item != null)).Item.Code);
                // Returning to the favourites page lets the same view model be used for the delete
                // below.
                await AppFixture.OnUiThread(() => AppFixture.NavigationService.GoBackAsync());
                await AppFixture.OnUiThread(() => favorites.DeleteFavoriteItemDetailsCommand.Execute(favorites.Favorites.Single(f => f.Code == "I06")).ToTask());
                Assert.DoesNotContain("I06", demo.Favorites);
                await AppFixture.WaitUntil(() => favorites.Favorites.Count == 0);
            }
            finally
            {
                // Logs out by the user's id, formatted with the invariant culture, then returns to
                // the main page for the next test.
                await login.LogoutUsingId(demo.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
                await MainPage();
            }
        }
    }
}
