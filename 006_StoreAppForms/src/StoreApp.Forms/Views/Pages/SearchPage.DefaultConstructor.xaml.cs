/*
 * Gives the search page, a reactive tabbed page typed to SearchPageViewModel, a parameterless
 * constructor that loads its XAML layout.
 */
using Core.FE.XAM.Prism.Pages.Reactive;
using StoreApp.Forms.ViewModels.Pages;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages
{
    /// <summary>
    /// code-behind for <see cref="SearchPage"/>.
    /// </summary>
    public sealed partial class SearchPage : ReactiveTabbedContentPage<SearchPageViewModel>
    {
        /// <summary>
        /// InitializeComponent builds the elements declared in the page's XAML; without this call
        /// the page has none of them.
        /// </summary>
        public SearchPage() => this.InitializeComponent();
    }
}
