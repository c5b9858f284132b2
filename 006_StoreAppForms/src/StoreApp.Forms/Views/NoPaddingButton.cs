/*
 * A Xamarin.Forms button that turns off the default padding Android gives buttons.
 */
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace StoreApp.Forms.Views
{
    public class NoPaddingButton : Xamarin.Forms.Button
    {
        public NoPaddingButton()
        {
            // Only the Android configuration is changed, so other platforms keep their usual
            // padding.
            Button.SetUseDefaultPadding(On<Xamarin.Forms.PlatformConfiguration.Android>(), false);
        }
    }
}
