using Xamarin.Forms;

namespace Core.FE.XAM.Prism.Shared.Views
{
    /// <summary>
    /// A <see cref="CollectionView"/> that tells the platform renderer how many recycled item views to keep per item template type.
    /// </summary>
    public class ItemTypeCacheCollectionView : CollectionView
    {
        public static readonly BindableProperty ItemTypeCacheSizeProperty =
            BindableProperty.Create(nameof(ItemTypeCacheSize), typeof(int), typeof(ItemTypeCacheCollectionView), 0);

        public int ItemTypeCacheSize
        {
            get => (int)GetValue(ItemTypeCacheSizeProperty);
            set => SetValue(ItemTypeCacheSizeProperty, value);
        }
    }
}
