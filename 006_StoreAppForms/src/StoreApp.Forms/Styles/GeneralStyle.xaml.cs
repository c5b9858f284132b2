/*
 * Resource dictionary whose constructor loads its resources from the paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Styles
{
    public sealed partial class GeneralStyle : ResourceDictionary
    {
        public GeneralStyle()
        {
            InitializeComponent();
        }
    }
}
