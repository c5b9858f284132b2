/*
 * Supplies the result page with a template for classification items, drawing each one as an image
 * from its default image URL above its name. The paths are resolved against whichever item becomes
 * the view's binding context.
 */
using System.Reactive.Disposables;
using PrinoTec.Shared.Models;
using Core.FE.XAM.Prism.Pages.Reactive;
using FFImageLoading.Transformations;
using ReactiveUI;
using StoreApp.Forms.ViewModels.Pages;
using StoreApp.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Orientation = PrinoTec.Shared.Orientation;
using Size = Xamarin.Forms.Size;

// ReSharper disable Ca1053
// ReSharper disable CA1822

namespace StoreApp.Forms.Views.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public sealed partial class ResultPage : ReactiveContentPage<ResultPageViewModel> {
    /// <summary>
    /// The factory lambda runs once for each instantiated view, so every item gets its own image
    /// and label.
    /// </summary>
    private static DataTemplate CreateClassificationTemplate() => new DataTemplate(() => {
        var image = new Image();
        image.SetBinding(Image.SourceProperty, nameof(Classification.DefaultImageUrl));

        var name = new Label();
        // The binding is two-way, but a label has no user input, so the name normally only flows
        // to the view.
        name.SetBinding(Label.TextProperty, nameof(Classification.Name), BindingMode.TwoWay);

        return new StackLayout {
            Children = { image, name }
        };
    });
}
