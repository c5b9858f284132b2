/*
 * A resource dictionary whose entries are filled by InitializeComponent during construction.
 */
using PrinoTec.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Styles
{
    public sealed partial class ZALVETIAStyle : ResourceDictionary
    {
        public ZALVETIAStyle()
        {
            InitializeComponent();
        }
    }
}
