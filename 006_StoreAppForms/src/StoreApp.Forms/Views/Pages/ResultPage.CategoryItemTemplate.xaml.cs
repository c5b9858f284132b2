/*
 * Builds one category cell in code and returns it: a grid with a circular cached image in row 0
 * and the category name in row 1. Tapping the grid runs CategorySelectedCommandCommand on the
 * nearest ancestor binding context of type ResultPageViewModel, with the item as the parameter.
 * Two data triggers on that view model's SelectedCategory paint the background green or
 * transparent. PassBindingContextToDataTriggers makes those triggers see the item by rebuilding
 * them whenever the grid's binding context changes. Every resource is read by key from the
 * application-wide dictionary.
 */
using Xamarin.Forms;
using Xamarin.CommunityToolkit.Effects;
using FFImageLoading.Transformations;
using StoreApp.Forms.ViewModels.Pages;
using StoreApp.Forms.Behaviors;
using StoreApp.Forms.Extensions;

namespace StoreApp.Forms.Views.Pages {

	public sealed partial class ResultPage : Core.FE.XAM.Prism.Pages.Reactive.ReactiveContentPage<ResultPageViewModel> {

		private sealed partial class CategoryItemTemplate {

			internal object LoadDataTemplate()
			{
				// Indexing this dictionary throws KeyNotFoundException for an absent key.
				// ImageMinimumDimensions, EqualConverter, TextColor70Gray and TextColor30Gray must
				// therefore all be defined at application level before the first cell is built.
				ResourceDictionary resources = Application.Current.Resources;

				Grid grid = new Grid();
				grid.HorizontalOptions = LayoutOptions.Start;
				grid.VerticalOptions = LayoutOptions.Center;
				grid.Padding = new Thickness(10.0, 10.0, 10.0, 15.0);

				// The command and both triggers look past the cell's own context to the page's
				// view model. The "." parameter binding hands the command the item itself.
				RelativeBindingSource relativeSource = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ResultPageViewModel));
				grid.SetBinding(TouchEffect.CommandProperty, new Binding("CategorySelectedCommandCommand", source: relativeSource));
				grid.SetBinding(TouchEffect.CommandParameterProperty, new Binding("."));

				grid.RowSpacing = 10.0;
				grid.ColumnSpacing = 10.0;
				grid.SetValue(TouchEffect.NativeAnimationProperty, true);

				RowDefinition rowDefinition = new RowDefinition();
				// Row 0 takes its height from the resource, while row 1 and the single column size
				// to their content.
				rowDefinition.Height = (GridLength)resources["ImageMinimumDimensions"];
				grid.RowDefinitions.Add(rowDefinition);
				RowDefinition rowDefinition2 = new RowDefinition();
				rowDefinition2.Height = GridLength.Auto;
				grid.RowDefinitions.Add(rowDefinition2);
				ColumnDefinition columnDefinition = new ColumnDefinition();
				columnDefinition.Width = GridLength.Auto;
				grid.ColumnDefinitions.Add(columnDefinition);

				RelativeBindingSource relativeSource2 = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ResultPageViewModel));
				DataTrigger dataTrigger = new DataTrigger(typeof(VisualElement));
				// The Binding passed as converter parameter is held as a plain object and is not
				// evaluated. PassBindingContextToDataTriggers later swaps this trigger for a copy
				// whose parameter is the grid's binding context, so the converter receives
				// SelectedCategory together with the item.
				dataTrigger.Binding = new Binding("SelectedCategory", converter: (IValueConverter)resources["EqualConverter"], converterParameter: new Binding("."), source: relativeSource2);
				dataTrigger.Value = "True";
				Setter setter = new Setter();
				setter.Property = VisualElement.BackgroundColorProperty;
				setter.Value = Color.Green;
				dataTrigger.Setters.Add(setter);
				grid.Triggers.Add(dataTrigger);

				RelativeBindingSource relativeSource3 = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ResultPageViewModel));
				DataTrigger dataTrigger2 = new DataTrigger(typeof(VisualElement));
				dataTrigger2.Binding = new Binding("SelectedCategory", converter: (IValueConverter)resources["EqualConverter"], converterParameter: new Binding("."), source: relativeSource3);
				// Paired with the trigger above: when the converter's result matches "False", the
				// background becomes transparent.
				dataTrigger2.Value = "False";
				Setter setter2 = new Setter();
				setter2.Property = VisualElement.BackgroundColorProperty;
				setter2.Value = Color.Transparent;
				dataTrigger2.Setters.Add(setter2);
				grid.Triggers.Add(dataTrigger2);
				// This is registered after both triggers exist. On each binding context change,
				// the handler replaces every data trigger then on the grid with a copy that
				// carries the new context, keeping each at its index.
				grid.PassBindingContextToDataTriggers();

				Xamarin.Forms.PancakeView.PancakeView pancakeView = new Xamarin.Forms.PancakeView.PancakeView();
				// Grid.Row and Grid.Column are attached properties, so they can be set before the
				// view joins the grid's children.
				pancakeView.SetValue(Grid.RowProperty, 0);
				pancakeView.SetValue(Grid.ColumnProperty, 0);

				FFImageLoading.Forms.CachedImage cachedImage = new FFImageLoading.Forms.CachedImage();
				cachedImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("DefaultImageUrl"));
				// The converter turns the file names into image sources: one placeholder shows
				// while the image loads and the other shows on failure.
				cachedImage.SetValue(FFImageLoading.Forms.CachedImage.LoadingPlaceholderProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("loading.gif"));
				cachedImage.SetValue(FFImageLoading.Forms.CachedImage.ErrorPlaceholderProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("error.png"));
				cachedImage.SetValue(FFImageLoading.Forms.CachedImage.InvalidateLayoutAfterLoadedProperty, true);
				cachedImage.SetValue(FFImageLoading.Forms.CachedImage.AspectProperty, Aspect.AspectFit);
				CircleTransformation circleTransformation = new CircleTransformation();
				circleTransformation.BorderSize = 3.0;
				circleTransformation.BorderHexColor = "#808080";
				cachedImage.Transformations.Add(circleTransformation);
				CachedImageRerenderBehavior cachedImageRerenderBehavior = new CachedImageRerenderBehavior();
				cachedImage.Behaviors.Add(cachedImageRerenderBehavior);
				pancakeView.SetValue(Xamarin.Forms.PancakeView.PancakeView.ContentProperty, cachedImage);
				grid.Children.Add(pancakeView);

				StackLayout stackLayout = new StackLayout();
				stackLayout.SetValue(Grid.RowProperty, 1);
				stackLayout.SetValue(Grid.ColumnProperty, 0);
				stackLayout.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
				stackLayout.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
				stackLayout.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0.0, 0.0, 0.0, 5.0));
				stackLayout.SetValue(StackLayout.SpacingProperty, 0.0);

				Label label = new Label();
				label.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
				label.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
				label.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
				label.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
				label.SetBinding(Label.TextProperty, new Binding("Name"));
				// The first value applies under the light theme and the second under the dark
				// theme. The resource values are passed in untyped, as object.
				label.SetOnAppTheme<object>(Label.TextColorProperty, resources["TextColor70Gray"], resources["TextColor30Gray"]);
				label.SetValue(Label.FontFamilyProperty, "AF-BK");
				label.SetValue(Label.FontAttributesProperty, new FontAttributesConverter().ConvertFromInvariantString("Bold"));
				label.SetValue(Label.FontSizeProperty, 12.0);
				label.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
				label.SetValue(Label.MaxLinesProperty, 1);

				stackLayout.Children.Add(label);
				grid.Children.Add(stackLayout);

				return grid;
			}
		}
	}
}
