/*
 * Builds the data template for side-menu section items on the main sections page. Each item is a
 * horizontal row with a 35x35 cached image bound to DefaultImageUrl and a bold label bound to
 * Name. Tapping the row runs the page view model's GoToSideMenuSectionItemCommand with the item
 * itself as the parameter. The label colour follows the app theme, with colours looked up in page
 * resources first and then in application resources.
 */
using StoreApp.Forms.ViewModels.Pages;
using FFImageLoading.Forms;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class MainSectionsPage : Core.FE.XAM.Prism.Pages.Reactive.ReactiveContentPage<MainPageViewModel>
    {
        private DataTemplate CreateSideMenuSectionItemTemplate()
        {
            // The factory runs once for each realized item, so every row gets its own views and
            // binds to its own item.
            return new DataTemplate(() =>
            {
                var itemLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    Padding = new Thickness(20, 0, 0, 0),
                    Spacing = 10,
                    Orientation = StackOrientation.Horizontal
                };
                // The command lives on MainPageViewModel rather than on the item, so the binding
                // climbs to the ancestor whose binding context is that type instead of resolving
                // against the item.
                itemLayout.SetBinding(
                    TouchEffect.CommandProperty,
                    new Binding(
                        "GoToSideMenuSectionItemCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(MainPageViewModel))));
                // The path "." passes the whole bound section item to the command.
                itemLayout.SetBinding(TouchEffect.CommandParameterProperty, new Binding("."));
                TouchEffect.SetNativeAnimation(itemLayout, true);

                var image = new CachedImage
                {
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Aspect = Aspect.AspectFill,
                    InvalidateLayoutAfterLoaded = true
                };
                image.SetBinding(CachedImage.SourceProperty, "DefaultImageUrl");

                // The fixed 35x35 container bounds the AspectFill image, which then fills and
                // crops to that square.
                var imageContainer = new ContentView
                {
                    WidthRequest = 35,
                    HeightRequest = 35,
                    Margin = new Thickness(0, 10),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Content = image
                };
                itemLayout.Children.Add(imageContainer);

                var nameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = "AF-BK",
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 16
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                // The first colour applies in the light theme and the second in the dark theme.
                nameLabel.SetOnAppTheme<object>(
                    Label.TextColorProperty,
                    FindStaticResource("TextColor100Gray"),
                    FindStaticResource("TextColor0Gray"));
                itemLayout.Children.Add(nameLabel);

                return itemLayout;
            });
        }

        /// <summary>
        /// A key found on the page takes precedence over the application-wide one, and the result
        /// is null when there is no current application.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current?.Resources[key];
        }
    }
}
