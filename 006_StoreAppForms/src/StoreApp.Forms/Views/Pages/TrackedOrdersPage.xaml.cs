/*
 * Shows tracked orders and asks the view model to load more once the user scrolls to the last item
 * of a list longer than nine items. The constructor subscribes to the list's scroll events, sends
 * errors from both the subscription and the command to the exception handler, and ties the
 * subscription's lifetime to the page's view bindings.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Core.FE.XAM.Prism.Pages.Reactive;
using Core.Utilities.Abstractions.Interfaces;
using Prism.Navigation;
using StoreApp.Forms.ViewModels.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class TrackedOrdersPage : ReactiveContentPage<TrackedOrdersPageViewModel>, IFlyoutPageOptions
    {
        public TrackedOrdersPage(IExceptionHandler exceptionHandler)
        {
            if (exceptionHandler is null)
            {
                throw new ArgumentNullException(nameof(exceptionHandler));
            }
            this.InitializeComponent();

            this.TrackedOrdersCollectionView.Events()
                .Scrolled
                .Subscribe((e) =>
                {
                    var estimateCollection = this.TrackedOrdersCollectionView.ItemsSource;
                    // Scroll events before items are bound are ignored.
                    if (estimateCollection is null) return;
                    var arr = estimateCollection.Cast<object>().ToArray();
                    // With ten items, reaching visible index 9 triggers loading; nine or fewer
                    // never do.
                    if (arr.Length <= 9) return;
                    if (e.LastVisibleItemIndex != arr.Length - 1) return;

                    this.ViewModel?.LoadMoreCommand
                                    .Execute()
                                    .Subscribe(_ => { }, exceptionHandler.Handle);
                }, exceptionHandler.Handle)
                .DisposeWith(this.ViewBindings);
        }

        /// <summary>
        /// Tells Prism not to open the flyout after navigating to this page.
        /// </summary>
        public bool IsPresentedAfterNavigation => false;
    }
}
