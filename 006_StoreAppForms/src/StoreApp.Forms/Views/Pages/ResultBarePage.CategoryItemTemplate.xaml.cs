/*
 * Builds one category cell in code: a grid with a circular cached image in its top row and the
 * category name in its bottom row. Tapping the grid runs a command on the nearest ancestor binding
 * context of type ResultBarePageViewModel, with the cell's item as the parameter. Two data
 * triggers bound to that view model's SelectedCategory set the background to green or transparent.
 * PassBindingContextToDataTriggers rebuilds those triggers with the item as their converter
 * parameter whenever the grid's binding context changes. Resources are read from the application
 * dictionary through FindResource.
 */
using Core.FE.XAM.Prism.Pages.Reactive;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using StoreApp.Forms.Behaviors;
using StoreApp.Forms.Extensions;
using StoreApp.Forms.ViewModels.Pages;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;

namespace StoreApp.Forms.Views.Pages
{
    public sealed partial class ResultBarePage : ReactiveContentPage<ResultBarePageViewModel>
    {
        private sealed partial class CategoryItemTemplate
        {
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(10d, 10d, 10d, 15d),
                    RowSpacing = 10d,
                    ColumnSpacing = 10d,
                };

                // The command belongs to the page's view model, not to the item, so this binding
                // walks up to that view model. The parameter binding "." passes the item the grid
                // is bound to.
                grid.SetBinding(TouchEffect.CommandProperty, new Binding(
                    "CategorySelectedCommandCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ResultBarePageViewModel))));
                grid.SetBinding(TouchEffect.CommandParameterProperty, new Binding("."));
                grid.SetValue(TouchEffect.NativeAnimationProperty, true);

                // If the key is missing, FindResource returns null, and unboxing that null to
                // GridLength throws NullReferenceException.
                grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)FindResource("ImageMinimumDimensions") });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // This converter parameter is a Binding object that is never evaluated. It only
                // holds the place until PassBindingContextToDataTriggers copies the trigger with
                // the grid's binding context as the parameter. Until the first context change, the
                // converter receives the Binding object itself.
                grid.Triggers.Add(new DataTrigger(typeof(VisualElement))
                {
                    Binding = new Binding(
                        "SelectedCategory",
                        converter: (IValueConverter)FindResource("EqualConverter"),
                        converterParameter: new Binding("."),
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ResultBarePageViewModel))),
                    Value = "True",
                    Setters =
                    {
                        new Setter
                        {
                            Property = VisualElement.BackgroundColorProperty,
                            Value = Color.Green,
                        },
                    },
                });
                // This trigger is the opposite case: when the converter's result matches "False",
                // the background becomes transparent.
                grid.Triggers.Add(new DataTrigger(typeof(VisualElement))
                {
                    Binding = new Binding(
                        "SelectedCategory",
                        converter: (IValueConverter)FindResource("EqualConverter"),
                        converterParameter: new Binding("."),
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ResultBarePageViewModel))),
                    Value = "False",
                    Setters =
                    {
                        new Setter
                        {
                            Property = VisualElement.BackgroundColorProperty,
                            Value = Color.Transparent,
                        },
                    },
                });
                // On each binding context change, the handler registered here replaces every data
                // trigger the grid holds at that moment with a copy at the same index. The two
                // triggers above are therefore rebuilt for each item the grid is bound to.
                grid.PassBindingContextToDataTriggers();

                var image = new CachedImage
                {
                    LoadingPlaceholder = "loading.gif",
                    ErrorPlaceholder = "error.png",
                    InvalidateLayoutAfterLoaded = true,
                    Aspect = Aspect.AspectFit,
                };
                image.SetBinding(CachedImage.SourceProperty, new Binding("DefaultImageUrl"));
                image.Transformations.Add(new CircleTransformation
                {
                    BorderSize = 3d,
                    BorderHexColor = "#808080",
                });
                image.Behaviors.Add(new CachedImageRerenderBehavior());

                var pancakeView = new PancakeView
                {
                    Content = image,
                };
                Grid.SetRow(pancakeView, 0);
                Grid.SetColumn(pancakeView, 0);
                grid.Children.Add(pancakeView);

                var stackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0d, 0d, 0d, 5d),
                    Spacing = 0d,
                };
                Grid.SetRow(stackLayout, 1);
                Grid.SetColumn(stackLayout, 0);

                var label = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontFamily = "AF-BK",
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 12d,
                    LineBreakMode = LineBreakMode.NoWrap,
                    MaxLines = 1,
                };
                label.SetBinding(Label.TextProperty, new Binding("Name"));
                // The first color applies in the light theme and the second in the dark theme. A
                // missing key makes the Color unboxing throw.
                label.SetAppThemeColor(
                    Label.TextColorProperty,
                    (Color)FindResource("TextColor70Gray"),
                    (Color)FindResource("TextColor30Gray"));

                stackLayout.Children.Add(label);
                grid.Children.Add(stackLayout);

                return grid;
            }

            /// <summary>
            /// Looks only in Application.Current.Resources. A missing key yields null instead of
            /// throwing. The casts above turn that null into a null converter, or into an exception
            /// for GridLength and Color.
            /// </summary>
            private static object FindResource(string key) =>
                Application.Current.Resources.TryGetValue(key, out var value) ? value : null;
        }
    }
}
