/*
 * Binds the page's controls by path to its binding context: busy state, the search bar's command,
 * and a header button that clears recent items, with the recent-items list shown only while the
 * view model reports it has any.
 */
#nullable disable
using Core.FE.XAM.Prism.Pages.Reactive;
using StoreApp.Forms.ViewModels.Pages;
using Xamarin.Forms;

namespace StoreApp.Forms.Views.Pages
{
    public sealed partial class SearchPage : ReactiveTabbedContentPage<SearchPageViewModel>
    {
        private void SetUpBindings()
        {
            this.SetBinding(IsBusyProperty, nameof(SearchPageViewModel.IsBusy));

            ItemsSearchBar.SetBinding(SearchBar.SearchCommandProperty, nameof(SearchPageViewModel.PerformSearchCommand));
            // The binding source is the search bar, not the binding context, so the command
            // receives the bar's current text as its argument.
            ItemsSearchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding(nameof(SearchBar.Text), source: ItemsSearchBar));

            var clearButton = new Button { Text = "Clear" };
            clearButton.SetBinding(Button.CommandProperty, nameof(SearchPageViewModel.ClearRecentItemsCommand));
            RecentSearchesCollectionView.Header = clearButton;

            RecentSearchesCollectionView.SetBinding(IsVisibleProperty, nameof(SearchPageViewModel.HasRecentItems));
            RecentSearchesCollectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(SearchPageViewModel.RecentItems));
        }
    }
}
