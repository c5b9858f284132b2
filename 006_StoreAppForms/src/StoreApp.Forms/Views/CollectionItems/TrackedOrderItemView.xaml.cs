/*
 * Code-behind for a compiled XAML view that shows one TrackedOrderModel item through the reactive
 * content view base.
 */
using Core.FE.XAM;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Core.FE.XAM.Prism.Pages.Reactive;
using StoreApp.Forms.Helpers;
using StoreApp.Forms.ViewModels.CollectionItems;

namespace StoreApp.Forms.Views.CollectionItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class TrackedOrderItemView : ReactiveContentView<TrackedOrderModel>
    {
        public TrackedOrderItemView()
        {
            // Builds the controls declared in the paired XAML; without this call the view would
            // render nothing.
            InitializeComponent();
        }
    }    
}
