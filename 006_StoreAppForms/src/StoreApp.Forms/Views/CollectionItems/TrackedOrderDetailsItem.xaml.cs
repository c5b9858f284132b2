/*
 * Code-behind for a content view typed on ItemTrans, whose layout is declared in XAML that is
 * compiled at build time.
 */
using Core.FE.XAM.Prism.Pages.Reactive;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace StoreApp.Forms.Views.CollectionItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class TrackedOrderDetailsItem : ReactiveContentView<ItemTrans>
    {
        public TrackedOrderDetailsItem()
        {
            // Builds the XAML-declared elements, so named elements are only usable after this
            // call.
            InitializeComponent();
        }
    }
}
