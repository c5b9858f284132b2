/*
 * Checks, on the one app shared through the app collection, that the main page starts with the
 * sections side menu as its flyout and the home, search and cart tabs as its detail, that the side
 * menu lists the item codes the in-process server's catalogue gives, and that its tab commands
 * switch tabs.
 */
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Prism.Navigation;
using StoreApp.Forms.ViewModels.Pages;
using StoreApp.Forms.Views.Pages;
using Xamarin.Forms;
using Xunit;

namespace StoreApp.Tests.App
{
    [Collection(AppCollection.Name)]
    public sealed class StartTests
    {
        private readonly AppFixture _app;

        public StartTests(AppFixture app) => _app = app;

        [Fact]
        public async Task The_app_opens_its_main_page_with_the_tabs_and_the_servers_side_menu()
        {
            var mainPage = AppFixture.MainPage;
            Assert.IsType<MainSectionsPage>(mainPage.Flyout);
            var tabs = Assert.IsType<MainTabbedPage>(mainPage.Detail).Children;
            // Each tab is read as the page it shows, so a tab wrapped in a navigation page counts
            // by that page; the order must match too.
            Assert.Equal(new[] { typeof(HomePage), typeof(SearchPage), typeof(CartPage) }, tabs.Select(tab => PageUtilities.GetCurrentPage(tab).GetType()));
            Assert.IsType<HomePage>(AppFixture.CurrentPage);

            var viewModel = (MainPageViewModel)mainPage.BindingContext;
            var expected = _app.Server.Store.Catalogue.Sections.Where(section => section.Type == 6).SelectMany(section => section.Items).Select(item => item.Code).ToArray();
            // The menu may fill after the page appears, so the count is polled before the codes
            // are compared.
            await AppFixture.WaitUntil(() => viewModel.SideMenuSectionItems.Count == expected.Length);
            Assert.Equal(expected, viewModel.SideMenuSectionItems.Select(item => item.Code));

            // the side menu's tab commands select the tabs
            await AppFixture.OnUiThread(() => viewModel.GoToCartCommand.Execute().ToTask());
            Assert.IsType<CartPage>(AppFixture.CurrentPage);
            await AppFixture.OnUiThread(() => viewModel.GoToHomeCommand.Execute().ToTask());
            Assert.IsType<HomePage>(AppFixture.CurrentPage);
        }
    }
}
