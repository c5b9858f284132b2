// Stand-in for Rg.Plugins.Popup (its Android part): the platform init; nothing is drawn, so nothing to set up.
namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(Android.Content.Context context)
        {
        }
    }
}
