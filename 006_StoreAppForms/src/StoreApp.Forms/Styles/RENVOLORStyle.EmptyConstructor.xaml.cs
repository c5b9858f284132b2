/*
 * Supplies the public parameterless constructor for the style dictionary, which is compiled from
 * XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class RENVOLORStyle : ResourceDictionary
    {
        public RENVOLORStyle()
        {
        }
    }
}
