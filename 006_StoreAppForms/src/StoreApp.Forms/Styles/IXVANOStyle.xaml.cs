/*
 * Code-behind for a resource dictionary whose entries are defined in XAML.
 */
using Xamarin.Forms;

namespace StoreApp.Forms.Styles
{
    public sealed partial class IXVANOStyle : ResourceDictionary
    {
        public IXVANOStyle()
        {
            // Loads the XAML-declared resources; without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
