using Core.Utilities;
using Xamarin.Essentials;

namespace StoreApp.Forms
{
    public sealed partial class App
    {
        /// <summary>
        /// Starts the check of the device's Internet access anew (the activity calls it whenever it is created).
        /// </summary>
        public static void UpdateInternetStatus()
        {
            // Each call swaps in a new lazy task, so the next await reads Connectivity again and
            // any earlier result is dropped.
            _internetStatusCheckLazyTask = new AsyncLazy<(bool hasInternet, bool restrictedAccess)>(() =>
            {
                var networkAccess = Connectivity.NetworkAccess;
                // Constrained access counts as having Internet; the second flag marks that case
                // alone.
                return (networkAccess is NetworkAccess.Internet or NetworkAccess.ConstrainedInternet, networkAccess == NetworkAccess.ConstrainedInternet);
            });
        }
    }
}
