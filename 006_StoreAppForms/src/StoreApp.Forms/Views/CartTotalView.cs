/*
 * Reusable Xamarin.Forms view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class CartTotalView : ContentView
    {
        public CartTotalView() 
        {
            // Without this call, the XAML content is never built.
            InitializeComponent();
        }
    }
}
