using FFImageLoading.Forms;
using Xamarin.Forms;

namespace StoreApp.Forms.Behaviors
{
    /// <summary>
    /// Has a recycled <see cref="CachedImage"/> render again when its item changes. Only the platform renderer acts on it;
    /// the image's source and bindings stay as they are.
    /// </summary>
    public sealed class CachedImageRerenderBehavior : Behavior<CachedImage>
    {
    }
}
