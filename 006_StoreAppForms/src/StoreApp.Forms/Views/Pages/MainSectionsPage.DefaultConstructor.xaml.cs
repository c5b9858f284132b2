/*
 * The page's parameterless constructor, tied to MainPageViewModel. It only loads the page's XAML.
 */
using Core.FE.XAM.Prism.Pages.Reactive;
using StoreApp.Forms.ViewModels.Pages;

namespace StoreApp.Forms.Views.Pages
{
    public sealed partial class MainSectionsPage : ReactiveContentPage<MainPageViewModel>
    {
        public MainSectionsPage()
        {
            InitializeComponent();
        }
    }
}
