/*
 * A navigation page that copies its root page's title and icon, and its flow direction unless that
 * is MatchParent, onto itself, following the root as it changes. The copying subscriptions live in
 * one CompositeDisposable released through either Prism's Destroy or Dispose.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Prism.Navigation;
using ReactiveUI;
using Xamarin.Forms;

namespace StoreApp.Forms.Views.Pages
{
    public class CustomNavigationPage : NavigationPage, IDestructible, IDisposable, INavigationPageOptions
    {
        private readonly CompositeDisposable _disposal = new();

        public CustomNavigationPage(Page root) : base(root)
        {
            SetInitialState();
        }

        public CustomNavigationPage()
        {
            SetInitialState();
        }


        /// <summary>
        /// Dispose(false) skips managed release, so a finalized page does not touch the
        /// subscription container.
        /// </summary>
        ~CustomNavigationPage()
        {
            Dispose(false);
        }
        
        


        private void SetInitialState()
        {
            // Switch drops the old root's title stream when RootPage changes; a null root sets
            // Title to null.
            this.WhenAnyValue(p => p.RootPage)
                .Select(rootPage => rootPage?.WhenAnyValue(v => v.Title) ?? Observable.Return<string>(null))
                .Switch()
                .Subscribe(rootPageTitle => { Title = rootPageTitle; })
                .DisposeWith(_disposal);
            this.WhenAnyValue(p => p.RootPage)
                .Select(rootPage => rootPage?.WhenAnyValue(v => v.IconImageSource) ?? Observable.Return<ImageSource>(null))
                .Switch()
                .Subscribe(rootPageIconImageSource => { IconImageSource = rootPageIconImageSource; })
                .DisposeWith(_disposal);
            // Null and MatchParent values are filtered out, so the page keeps its last concrete
            // flow direction.
            this.WhenAnyValue(p => p.RootPage)
                .Select(rootPage => rootPage?.WhenAnyValue(v => v.FlowDirection).Select(x => (FlowDirection?)x) ?? Observable.Return<FlowDirection?>(null))
                .Switch()
                .Where(rootPageFlowDirection => rootPageFlowDirection.HasValue && rootPageFlowDirection != FlowDirection.MatchParent)
                .Subscribe(rootPageFlowDirection => { FlowDirection = rootPageFlowDirection.GetValueOrDefault(); })
                .DisposeWith(_disposal);
        }

        protected virtual void ReleaseUnmanagedResources()
        {
        }

        protected virtual void ReleaseManagedResources()
        {
            _disposal.Dispose();
        }

        protected virtual void Dispose(bool disposing)
        {
            ReleaseUnmanagedResources();
            if (disposing)
            {
                ReleaseManagedResources();
            }
        }

        /// <summary>
        /// Releases the same subscriptions as Dispose(true) but does not suppress finalization.
        /// </summary>
        public void Destroy()
        {
            ReleaseManagedResources();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// True only when the stack is non-empty and holds a page whose exact runtime type is Page
        /// or ContentPage; a stack of only ContentPage subclasses gives false.
        /// </summary>
        public bool ClearNavigationStackOnNavigation => Navigation.NavigationStack is { Count: > 0 }
                                                        && Navigation.NavigationStack.Any(page => page.GetType() == typeof(Page) || page.GetType() == typeof(ContentPage));
    }
}
