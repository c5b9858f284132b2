/*
 * Implements IPerformanceProvider with Start and Stop methods that do nothing, so Performance
 * markers record nothing.
 */
using Xamarin.Forms.Internals;

namespace StoreApp.Forms.Helpers
{
    internal sealed class DummyPerformanceProvider : IPerformanceProvider
    {
        #region Implementation of IPerformanceProvider

        public void Stop(string reference, string tag, string path, string member)
        {
            // do nothing
        }

        public void Start(string reference, string tag, string path, string member)
        {
            // do nothing
        }

        #endregion
    }
}
