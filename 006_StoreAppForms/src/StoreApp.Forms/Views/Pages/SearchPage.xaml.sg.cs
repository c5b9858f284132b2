/*
 * Builds the visual tree for one recent-item row in code: a horizontal stack holding a themed icon
 * glyph label and a text label bound to the item. Colors come from FindResource, which searches
 * the new elements, then parentValues, then the application resources, so a key defined closer to
 * the row wins.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StoreApp.Forms.Views.Pages {
    public sealed partial class SearchPage : global::Core.FE.XAM.Prism.Pages.Reactive.ReactiveTabbedContentPage<global::StoreApp.Forms.ViewModels.Pages.SearchPageViewModel> {
        private sealed partial class RecentItemTemplate {
            internal object LoadDataTemplate() {
                var layout = new StackLayout {
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(10),
                    Spacing = 10,
                    Orientation = StackOrientation.Horizontal
                };

                var iconLabel = new Label {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = "\uF1DA"
                };
                // The light theme takes the first color and the dark theme the second; each key
                // must resolve, since casting a null result to Color throws.
                iconLabel.SetOnAppTheme(
                    Label.TextColorProperty,
                    (Color)FindResource("TextColor60Gray", iconLabel, layout),
                    (Color)FindResource("TextColor40Gray", iconLabel, layout));
                iconLabel.FontFamily = "FAR";
                iconLabel.FontSize = 20;
                layout.Children.Add(iconLabel);

                var textLabel = new Label {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Binds Text through the typed getter aqf with no setter and no handlers, so the
                // label only reads the value.
                textLabel.SetBinding(Label.TextProperty, new TypedBinding<string, string>(aqf, null, null));
                textLabel.SetOnAppTheme(
                    Label.TextColorProperty,
                    (Color)FindResource("TextColor100Gray", textLabel, layout),
                    (Color)FindResource("TextColor0Gray", textLabel, layout));
                textLabel.FontSize = 18;
                layout.Children.Add(textLabel);

                return layout;
            }

            private object FindResource(string key, params object[] elements) {
                // The first match wins: the label is checked first, then the layout, then
                // parentValues in their stored order.
                foreach (var element in elements.Concat(parentValues)) {
                    // Checking IsResourcesCreated first avoids reading Resources, which would
                    // create an empty dictionary on the element.
                    if (element is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out var value))
                        return value;
                    if (element is ResourceDictionary dictionary && dictionary.TryGetValue(key, out value))
                        return value;
                }

                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;

                // A key found nowhere yields null.
                return null;
            }
        }
    }
}
