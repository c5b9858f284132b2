using Core.FE.XAM.Prism.Pages.Reactive;
using PrinoTec.Shared.Models.OnlineStore;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.CollectionItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class ProductCriteriaView : ReactiveContentView<SectionDto>
    {
    }
}
