/*
 * Shows an item's images in a carousel and keeps the indicator and looping in step with how many
 * images it holds. The constructor builds the page and then subscribes to the carousel's
 * ItemsSource, so each new source is recounted and both settings are applied together.
 */
using System;

using Xamarin.Forms.Xaml;

using Core.Utilities.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Pages.Reactive;

using StoreApp.Forms.ViewModels.Pages;

using ReactiveUI;
using System.Linq;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Disposables;

namespace StoreApp.Forms.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class ItemDetailsPage : ReactiveContentPage<ItemDetailsViewModel>
    {
        public ItemDetailsPage(IExceptionHandler exceptionHandler)
        {
            // The handler is checked first because the subscription below passes its errors to it.
            if (exceptionHandler is null)
            {
                throw new ArgumentNullException(nameof(exceptionHandler));
            }

            InitializeComponent();

            // A null source, or one that is not an IEnumerable<SliderContent>, counts as 0. The
            // subscription's lifetime is tied to ViewBindings.
            this.WhenAnyValue(vm => vm.ItemImagesCarouselView.ItemsSource)
                .Select(itemImagesCarouselViewItemsSource => (itemImagesCarouselViewItemsSource is IEnumerable<Models.SliderContent> sliderContingIEnumerable) ? sliderContingIEnumerable.Count() : 0)
                .Select(itemImagesCarouselViewItemsSourceCount => itemImagesCarouselViewItemsSourceCount > 1)
                .Subscribe(isMoreThanOneItemImagesCarouselViewItem =>
                {
                    // For example, 3 images gives a count of 3, which is above 1, so the indicator
                    // shows and the carousel loops; 1 or 0 images hides the indicator and stops
                    // looping.
                    if (isMoreThanOneItemImagesCarouselViewItem)
                    {
                        ItemImagesIndicatorView.IsVisible = true;
                        ItemImagesCarouselView.Loop = true;
                    }
                    else
                    {
                        ItemImagesCarouselView.Loop = false;
                        ItemImagesIndicatorView.IsVisible = false;
                    }
                },
                exceptionHandler.Handle)
                .DisposeWith(ViewBindings);
        }
    }
}
