/*
 * Builds the search tab in code: themed tab icons, a centred logo title, a search bar that sends
 * its own text to the view model's search command, and a bound recent-searches list.
 */
using PrinoTec.Shared.Resources;
using Core.FE.XAM.Prism.Extensions.Markup;
using Core.FE.XAM.Prism.Pages;
using StoreApp.Forms.ViewModels.Pages;
using System;
using System.Linq;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages
{
    public sealed partial class SearchPage : Core.FE.XAM.Prism.Pages.Reactive.ReactiveTabbedContentPage<SearchPageViewModel>
    {
        private SearchBar ItemsSearchBar;
        private CollectionView RecentSearchesCollectionView;

        /// <summary>
        /// Looks up application-wide resources, so every colour and flag key used below must be
        /// defined there.
        /// </summary>
        private static object GetResource(string key) => Application.Current.Resources[key];

        private void InitializeComponent()
        {
            Title = AppResources._84;
            FlowDirection = (FlowDirection)((IMarkupExtension)new FlowDirectionExtension()).ProvideValue(null);
            this.SetAppThemeColor(BackgroundColorProperty, (Color)GetResource("LightBackground"), (Color)GetResource("DarkBackground"));
            this.SetBinding(IsBusyProperty, nameof(SearchPageViewModel.IsBusy));
            NavigationPage.SetHasNavigationBar(this, true);

            bool isSecondaryColor1Light = (bool)GetResource("IsSecondaryColor1Light");

            IconImageSource = new FontImageSource
            {
                FontFamily = "FAS",
                Glyph = "\uF002",
                Size = 20,
                Color = isSecondaryColor1Light ? (Color)GetResource("DarkBackground") : (Color)GetResource("LightBackground")
            };
            SetValue(TabbedContentPage.SelectedIconProperty, new FontImageSource
            {
                FontFamily = "FAS",
                Glyph = "\uF002",
                Size = 20,
                Color = isSecondaryColor1Light ? (Color)GetResource("PrimaryColorDark1") : (Color)GetResource("PrimaryColorLight1")
            });
            SetValue(TabbedContentPage.UnSelectedIconProperty, new FontImageSource
            {
                FontFamily = "FAS",
                Glyph = "\uF002",
                Size = 20,
                Color = isSecondaryColor1Light ? (Color)GetResource("DarkBackground") : (Color)GetResource("LightBackground")
            });

            var titleView = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = { new RowDefinition { Height = GridLength.Star } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) }
                },
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            var logo = new Image
            {
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                Source = "logo.png"
            };
            Grid.SetRow(logo, 0);
            Grid.SetColumn(logo, 1);
            titleView.Children.Add(logo);
            NavigationPage.SetTitleView(this, titleView);

            var content = new StackLayout { Spacing = 0 };

            var searchFrame = new Frame
            {
                BackgroundColor = (Color)GetResource("PrimaryColor"),
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(5),
                CornerRadius = 0
            };

            ItemsSearchBar = new SearchBar
            {
                StyleId = "ItemsSearchBar",
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Placeholder = AppResources._60
            };
            ItemsSearchBar.SetAppThemeColor(BackgroundColorProperty, (Color)GetResource("LightBackground"), (Color)GetResource("DarkBackground"));
            ItemsSearchBar.SetAppThemeColor(SearchBar.TextColorProperty, (Color)GetResource("TextColor100Gray"), (Color)GetResource("TextColor0Gray"));
            ItemsSearchBar.SetBinding(SearchBar.SearchCommandProperty, nameof(SearchPageViewModel.PerformSearchCommand));
            ItemsSearchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding(nameof(SearchBar.Text), source: ItemsSearchBar));
            ItemsSearchBar.SetAppThemeColor(SearchBar.PlaceholderColorProperty, (Color)GetResource("TextColor50Gray"), (Color)GetResource("TextColor50Gray"));
            searchFrame.Content = ItemsSearchBar;
            content.Children.Add(searchFrame);

            var recentHeader = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(12),
                Spacing = 0,
                Orientation = StackOrientation.Horizontal
            };
            recentHeader.SetBinding(IsVisibleProperty, nameof(SearchPageViewModel.HasRecentItems));

            var recentTitle = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources._85,
                FontSize = 17
            };
            recentTitle.SetAppThemeColor(Label.TextColorProperty, (Color)GetResource("PrimaryColorDark1"), (Color)GetResource("PrimaryColorLight1"));
            recentHeader.Children.Add(recentTitle);

            var clearRecentLabel = new Label
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources._83,
                FontSize = 16
            };
            clearRecentLabel.SetAppThemeColor(Label.TextColorProperty, (Color)GetResource("PrimaryColorDark1"), (Color)GetResource("PrimaryColorLight1"));
            clearRecentLabel.SetBinding(TouchEffect.CommandProperty, nameof(SearchPageViewModel.ClearRecentItemsCommand));
            TouchEffect.SetNativeAnimation(clearRecentLabel, true);
            recentHeader.Children.Add(clearRecentLabel);
            content.Children.Add(recentHeader);

            RecentSearchesCollectionView = new CollectionView
            {
                StyleId = "RecentSearchesCollectionView",
                SelectionMode = SelectionMode.Single,
                ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 10 },
                ItemTemplate = new DataTemplate(new RecentItemTemplate { root = this }.LoadDataTemplate)
            };
            RecentSearchesCollectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(SearchPageViewModel.RecentItems));
            content.Children.Add(RecentSearchesCollectionView);

            Content = content;
        }
    }
}
