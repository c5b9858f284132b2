/*
 * Code-behind for a XAML content page with no logic beyond loading its compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class BlankPage
        : ContentPage
    {
        public BlankPage()
        {
            InitializeComponent();
        }
    }
}
