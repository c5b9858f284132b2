/*
 * Content page meant as a tab that swaps its tab icon between two bindable image sources according
 * to its IActiveAware state. Each IsActive assignment raises PropertyChanged and IsActiveChanged.
 * The handler wired in the constructor then sets IconImageSource to SelectedIcon when active and
 * to UnSelectedIcon otherwise.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Prism;
using Xamarin.Forms;

namespace Core.FE.XAM.Prism.Pages
{
    public class TabbedContentPage : ContentPage, IActiveAware
    {
        [NotNull]
        public static readonly BindableProperty SelectedIconProperty = BindableProperty.Create(nameof(SelectedIcon), typeof(ImageSource), typeof(TabbedContentPage), default(ImageSource), BindingMode.OneWay, null);

        [NotNull]
        public static readonly BindableProperty UnSelectedIconProperty = BindableProperty.Create(nameof(UnSelectedIcon), typeof(ImageSource), typeof(TabbedContentPage), default(ImageSource), BindingMode.OneWay, null);

        public ImageSource SelectedIcon
        {
            [return: MaybeNull] get => (ImageSource)GetValue(SelectedIconProperty);
            [param: AllowNull] set => SetValue(SelectedIconProperty, value);
        }

        public ImageSource UnSelectedIcon
        {
            [return: MaybeNull] get => (ImageSource)GetValue(UnSelectedIconProperty);
            [param: AllowNull] set => SetValue(UnSelectedIconProperty, value);
        }

        /// <summary>
        /// The handler is attached at construction so that every later IsActive change updates the
        /// icon; no icon is set from these properties until IsActive is first assigned.
        /// </summary>
        protected TabbedContentPage() => IsActiveChanged += TabbedContentPageView_IsActiveChanged;

        private void TabbedContentPageView_IsActiveChanged([AllowNull] object sender, EventArgs e)
        {
            if (sender is TabbedContentPage tabbedContentPage)
            {
                // Reads IsActive and the icons from this instance, which is the sender, since the
                // event is raised with this.
                tabbedContentPage.IconImageSource = IsActive ? SelectedIcon : UnSelectedIcon;
            }
        }

        #region IsActive IActiveAware implementation 

        private bool _isActive;


        public bool IsActive
        {
            get => _isActive;
            // There is no equality check, so assigning the same value still raises both
            // notifications and reapplies the icon.
            set
            {
                _isActive = value;
                OnPropertyChanged(nameof(IsActive));
                IsActiveChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler IsActiveChanged;

        #endregion
    }
}
