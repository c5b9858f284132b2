using Xamarin.Essentials;

namespace PrinoTec.Shared.Extensions
{
    /// <summary>
    /// AppInfo comes from Xamarin.Essentials and is read at each call.
    /// </summary>
    public static class CustomizationOptionsExtensions
    {
        /// <summary>
        /// The app's package name, under which the store lists it.
        /// </summary>
        public static string AppId => AppInfo.PackageName;
    }
}
