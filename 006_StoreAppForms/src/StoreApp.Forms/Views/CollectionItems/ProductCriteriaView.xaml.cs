/*
 * Code-behind for a compiled XAML content view whose base class is typed to SectionDto.
 */
namespace StoreApp.Forms.Views.CollectionItems;

[Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
public sealed partial class ProductCriteriaView : Core.FE.XAM.Prism.Pages.Reactive.ReactiveContentView<PrinoTec.Shared.Models.OnlineStore.SectionDto>
{
    public ProductCriteriaView()
    {
        // Builds the elements declared in the XAML; without it the view stays empty.
        InitializeComponent();
    }
}
