using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using PrinoTec.Shared.Enums.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using Prism.Ioc;
using StoreApp.Forms.Extensions;
using StoreApp.Forms.ViewModels.Pages;
using StoreApp.Forms.ViewModels.PopUps;
using StoreApp.Forms.Views.Pages;
using StoreApp.Tests.App;
using Xamarin.Forms;
using Xunit;

namespace StoreApp.Tests.Jobs
{
    // Home, side menu, search, results, item details, add to cart and favourites, run from the app's start against the server.
    [Collection(AppCollection.Name)]
    public sealed partial class CatalogueJobsTests
    {
        private readonly AppFixture _app;

        public CatalogueJobsTests(AppFixture app) => _app = app;

        /// <summary>Back to a fresh main page (home tab shown), with an empty cart.</summary>
        private static async Task<MainPageViewModel> MainPage()
        {
            await AppFixture.NavigationService.NavigateToMainPage();
            await AppFixture.WaitUntil(() => AppFixture.CurrentPage is HomePage && AppFixture.MainPage.HasAppeared);
            await ContainerLocator.Container.Resolve<ICartManager>().Clear();
            return (MainPageViewModel)AppFixture.MainPage.BindingContext;
        }

        private static async Task<T> Shown<T>(Func<T, bool> ready = null)
        {
            await AppFixture.WaitUntil(() => AppFixture.CurrentPage.BindingContext is T vm && (ready?.Invoke(vm) ?? true));
            return AppFixture.ViewModel<T>();
        }

        private string[] ItemsOf(int type, string code) => _app.Server.Store.ItemsOf(type, code, 0).Select(i => i.Code).OrderBy(c => c).ToArray();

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
            var home = await Shown<HomePageViewModel>(vm => vm.NonSideMenuSectionItems.Count == 3);
            Assert.Equal(new long[] { 1, 2, 3 }, home.NonSideMenuSectionItems.Select(s => s.SectionId));
            await AppFixture.WaitUntil(() => home.IsCartViewBottom && !home.IsCartViewTop); // the server asks for the bottom (03005 = 2)
            var banner = home.NonSideMenuSectionItems.Single(s => s.Type == SectionType.Banner);
            var categories = home.NonSideMenuSectionItems.Single(s => s.Type == SectionType.Categories);
            var criteria = home.NonSideMenuSectionItems.Single(s => s.Type == SectionType.ProductCriteria);
            await (tap switch
            {
                "banner category" => home.GoToResultsFromBannerItemCommand.Execute(banner.Items.Single(i => i.Code == "G1")),
                "banner item" => home.GoToResultsFromBannerItemCommand.Execute(banner.Items.Single(i => i.Code == "I03")),
                "category" => home.GoToResultsFromCategoriesItemCommand.Execute(categories.Items.Single(i => i.Code == "G2")),
                "all categories" => home.GoToResultsFromAllCategoryItemsCommand.Execute(categories),
                "criteria section" => home.GoToResultsFromProductsCriteriaSectionCommand.Execute(criteria),
                _ => home.GoToItemDetailsFromProductCriteriaItemCommand.Execute(criteria.Items.Single(i => i.Code == "I05")),
            }).ToTask();

            var expected = codes.Split(' ').SelectMany(c => c.StartsWith('G') ? ItemsOf(2, c) : new[] { c }).OrderBy(c => c).ToArray();
            if (page == "Page_Result2")
            {
                var results = await Shown<ResultBarePageViewModel>(vm => vm.Results.Count == expected.Length);
                Assert.Equal(expected, results.Results.Select(r => r.Code).OrderBy(c => c));
            }
            else
                Assert.Equal(expected[0], (await Shown<ItemDetailsViewModel>(vm => vm.Item != null)).Item.Code);
            await MainPage();
        }
    }
}

namespace StoreApp.Tests.Jobs
{
    public sealed partial class CatalogueJobsTests
    {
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
            await AppFixture.WaitUntil(() => menu.SideMenuSectionItems.Count > 0);
            if (page is null)
            {
                var item = menu.SideMenuSectionItems.Single(i => i.Code == tap);
                await menu.GoToSideMenuSectionItemCommand.Execute(item).ToTask();
                var expected = ItemsOf((int)item.CategoryType, tap);
                var results = await Shown<ResultBarePageViewModel>(vm => vm.Results.Count == expected.Length);
                Assert.Equal(expected, results.Results.Select(r => r.Code).OrderBy(c => c));
                await menu.GoToHomeCommand.Execute().ToTask();
                Assert.IsType<HomePage>(AppFixture.CurrentPage);
            }
            else
            {
                await ((ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit>)typeof(MainPageViewModel).GetProperty(tap)!.GetValue(menu)!).Execute().ToTask();
                await AppFixture.WaitUntil(() => AppFixture.CurrentPage.GetType().Name == page);
            }
            await MainPage();
        }

        [Fact]
        public async Task Search_opens_results_and_keeps_recent_searches_until_cleared()
        {
            var menu = await MainPage();
            await menu.GoToSearchCommand.Execute().ToTask();
            var search = await Shown<SearchPageViewModel>();
            await search.ClearRecentItemsCommand.Execute().ToTask();
            await search.PerformSearchCommand.Execute("juice").ToTask();
            var results = await Shown<ResultBarePageViewModel>(vm => vm.Results.Count > 0);
            Assert.Equal(new[] { "I02" }, results.Results.Select(r => r.Code));
            await AppFixture.NavigationService.GoBackAsync();
            await AppFixture.WaitUntil(() => search.RecentItems.SequenceEqual(new[] { "juice" }));
            await search.ClearRecentItemsCommand.Execute().ToTask();
            Assert.Empty(await search.LoadRecentItemsCommand.Execute().ToTask() ?? Array.Empty<string>());
            await MainPage();
        }
    }
}
