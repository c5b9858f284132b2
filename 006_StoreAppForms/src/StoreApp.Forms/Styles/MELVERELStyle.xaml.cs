/*
 * Backs a XAML-defined resource dictionary, filling it when constructed.
 */
using Xamarin.Forms;

namespace StoreApp.Forms.Styles
{
    public sealed partial class MELVERELStyle : ResourceDictionary
    {
        public MELVERELStyle()
        {
            // Without this call the dictionary holds none of its XAML resources.
            InitializeComponent();
        }
    }
}
