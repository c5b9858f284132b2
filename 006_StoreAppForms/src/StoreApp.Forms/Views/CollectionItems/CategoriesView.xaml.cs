/*
 * Code-behind for a compiled XAML view typed to a SectionDto through its reactive base; the
 * constructor only loads the markup.
 */
using System.Reactive;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Core.FE.XAM.Prism.Pages.Reactive;
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Resources;
using Splat;

namespace StoreApp.Forms.Views.CollectionItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class CategoriesView : ReactiveContentView<SectionDto>
    {
        public CategoriesView()
        {
            // Creates the controls declared in the XAML, so code that uses them must run after
            // this call.
            InitializeComponent();
        }
    }
}
