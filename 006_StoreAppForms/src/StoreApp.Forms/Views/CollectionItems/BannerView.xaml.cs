/*
 * Auto-scrolls the banner carousel on a timer and switches looping and the page indicator on only
 * when there is more than one banner. The constructor builds two subscriptions from the carousel's
 * item count, and both are disposed with ViewBindings.
 */
using PrinoTec.Shared.Models.OnlineStore;
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.CollectionItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class BannerView : Core.FE.XAM.Prism.Pages.Reactive.ReactiveContentView<PrinoTec.Shared.Models.OnlineStore.SectionDto>
    {
        public BannerView()
        {
            InitializeComponent();

            // The count is null when ItemsSource is null or is not a sequence of ItemDef, and it
            // is recounted each time ItemsSource is replaced.
            var bannerCarouselViewItemsSourceCount = this.WhenAnyValue(vm => vm.BannerCarouselView.ItemsSource)
                .Select(bannerCarouselViewItemsSource => bannerCarouselViewItemsSource as IEnumerable<PrinoTec.Shared.Models.Inventory.OnlineStore.ItemDef>)
                .Select(bannerCarouselViewItemsSource => bannerCarouselViewItemsSource?.Count());

            // Switch drops the previous interval whenever SlidingTime changes. A value of zero or
            // less starts no timer. Ticks arrive on a pool thread and are moved to the main thread
            // because ScrollTo updates the UI.
            ObservableEx.CombineLatest(this.WhenAnyValue(v => v.ViewModel.SlidingTime)
                    .Where(slidingTime => slidingTime > 0)
                    .Select(slidingTime => Observable.Interval(TimeSpan.FromSeconds(slidingTime), RxApp.TaskpoolScheduler))
                    .Switch()
                    .ObserveOn(RxApp.MainThreadScheduler),
                        bannerCarouselViewItemsSourceCount)
                .Subscribe(changed =>
                {
                    if (changed.Item2 is int bannerCarouselViewItemsSourceCount)
                    {
                        // The zero-based tick number wraps over the item count: with 3 items, tick
                        // 7 scrolls to index 1.
                        if (bannerCarouselViewItemsSourceCount > 0)
                            this.BannerCarouselView.ScrollTo((int)(changed.Item1 % bannerCarouselViewItemsSourceCount), position: ScrollToPosition.Center, animate: true);
                    }
                })
                .DisposeWith(ViewBindings);

            // A null count compares as not greater than 1, so it hides the indicator and turns
            // looping off.
            bannerCarouselViewItemsSourceCount
                .Select(bannerCarouselViewItemsSourceCount => bannerCarouselViewItemsSourceCount > 1)
                .Subscribe(isMoreThanOneBannerCarouselViewItem =>
                {
                    if (isMoreThanOneBannerCarouselViewItem)
                    {
                        this.BannerIndicatorView.IsVisible = true;
                        this.BannerCarouselView.Loop = true;
                    }
                    else
                    {
                        this.BannerCarouselView.Loop = false;
                        this.BannerIndicatorView.IsVisible = false;
                    }
                })
                .DisposeWith(ViewBindings);
        }
    }
}
