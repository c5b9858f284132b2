// Stand-in for Sharpnado.CollectionView: the collection view only stores its items, template and layout; nothing is drawn.
using System.Collections;
using Xamarin.Forms;

namespace Sharpnado.CollectionView.RenderedViews
{
    public enum CollectionViewLayout { Vertical }

    public class CollectionView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CollectionView));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        /// <summary>
        /// These three are plain properties here; in the library they are bindable properties.
        /// </summary>
        public DataTemplate ItemTemplate { get; set; }
        public double ItemHeight { get; set; }
        public CollectionViewLayout CollectionLayout { get; set; }
    }
}

namespace Sharpnado.CollectionView.Droid
{
    public static class Initializer
    {
        // Nothing to set up without the Android renderers.
        public static void Initialize(bool enableInternalLogger, bool enableInternalDebugLogger) { }
    }
}
