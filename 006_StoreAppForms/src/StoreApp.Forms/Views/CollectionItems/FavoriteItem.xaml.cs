/*
 * Code-behind for a content view typed to ItemDef, with its XAML layout compiled at build time.
 */
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using Core.FE.XAM.Prism.Pages.Reactive;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.CollectionItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class FavoriteItem : ReactiveContentView<ItemDef>
    {
        public FavoriteItem()
        {
            // Builds the controls declared in the XAML; without this call the view has no content.
            InitializeComponent();
        }
    }
}
