/*
 * Code-behind for a XAML page tied to PaymentOptionsPageViewModel through the reactive base page,
 * with its XAML compiled at build time.
 */
using System.Reactive;
using System.Reactive.Linq;
using Core.FE.XAM.Prism.Pages.Reactive;
using StoreApp.Forms.ViewModels.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class PaymentOptionsPage : ReactiveContentPage<PaymentOptionsPageViewModel>
    {
        public PaymentOptionsPage()
        {
            // Builds the controls declared in the XAML, so named elements exist only after this
            // call.
            InitializeComponent();
        }
    }
}
