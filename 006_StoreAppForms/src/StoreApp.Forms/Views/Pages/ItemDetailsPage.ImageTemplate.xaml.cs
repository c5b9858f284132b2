/*
 * Builds the view for one image entry on the item details page: a cached image, bound to the
 * binding context's Content, inside a shadowed, rounded frame.
 */
using Core.FE.XAM.Prism.Pages.Reactive;
using StoreApp.Forms.Behaviors;
using StoreApp.Forms.ViewModels.Pages;
using Xamarin.Forms;

namespace StoreApp.Forms.Views.Pages;

public sealed partial class ItemDetailsPage
    : ReactiveContentPage<ItemDetailsViewModel>
{
    /// <summary>
    /// Each call creates a new image and frame, so views are not shared.
    /// </summary>
    private object LoadDataTemplate()
    {
        // AspectFit scales the whole picture to fit the fixed 200 height; placeholders cover
        // loading and failure.
        var image = new FFImageLoading.Forms.CachedImage
        {
            HeightRequest = 200d,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Aspect = Xamarin.Forms.Aspect.AspectFit,
            LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("loading.gif"),
            ErrorPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("error.png"),
            InvalidateLayoutAfterLoaded = true,
            Behaviors =
            {
                new CachedImageRerenderBehavior()
            }
        };
        // The path is resolved against the inherited BindingContext, since no explicit Source is
        // set.
        image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "Content");

        // The transparent background keeps only the shadow and the 3-unit rounded corners visible.
        return new Frame
        {
            BackgroundColor = Color.Transparent,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HasShadow = true,
            CornerRadius = 3,
            Content = image
        };
    }
}
