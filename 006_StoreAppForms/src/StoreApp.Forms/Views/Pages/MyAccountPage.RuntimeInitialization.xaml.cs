/*
 * Builds the page at runtime by parsing its XAML, then looks up the named toolbar item and switch
 * and stores them in fields for code to use.
 */
using Core.FE.XAM.Prism.Pages.Reactive;
using StoreApp.Forms.ViewModels.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages
{
    public sealed partial class MyAccountPage : ReactiveContentPage<MyAccountPageViewModel>,
                                                Prism.Navigation.IFlyoutPageOptions
    {
        void __InitComponentRuntime()
        {
            // This must run before the lookups, because the named elements exist only once the
            // XAML is loaded.
            this.LoadFromXaml(typeof(MyAccountPage));
            LogInOrOutToolbarItem = (ToolbarItem)this.FindByName("LogInOrOutToolbarItem");
            CommercialCustomerSwitch = (Switch)this.FindByName("CommercialCustomerSwitch");
        }
    }
}
