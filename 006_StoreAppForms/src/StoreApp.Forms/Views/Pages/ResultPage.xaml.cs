/*
 * Keeps the categories scroll view at its start edge whenever the page content changes: offset 0
 * for left-to-right layouts, and the largest horizontal offset for right-to-left ones. The
 * constructor builds one reactive pipeline that reacts to the view model's category count and to
 * size changes of the main scroll child. It waits briefly on the main thread, then scrolls without
 * animation. Errors go to the injected exception handler, and the subscription is disposed with
 * the page's view bindings.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Core.FE.XAM.Extensions;
using Core.Utilities.Abstractions.Interfaces;
using StoreApp.Forms.ViewModels.Pages;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class ResultPage : Core.FE.XAM.Prism.Pages.Reactive.ReactiveContentPage<ResultPageViewModel>
    {
        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        public ResultPage(IExceptionHandler exceptionHandler)
        {
            if (exceptionHandler is null)
                throw new ArgumentNullException(nameof(exceptionHandler));

            InitializeComponent();

            // CombineLatest emits only after both sources have produced a value; after that, each
            // change of either source triggers another scroll.
            _ = this
                .WhenAnyValue(v => v.ViewModel.Categories.Count)
                .CombineLatest(this.ScrollViewMainChild.Events().SizeChanged)
                .Select(x => Unit.Default)
                // Device is already finished with last rendering on this timespan time
                .Delay(TimeSpan.FromMilliseconds(100), RxApp.MainThreadScheduler)
                .SelectMany(async (Unit unit) =>
                    {
                        double? pos = default;
                        if (this.CategoriesScrollView.GetAppliedFlowDirection() == FlowDirection.RightToLeft)
                        {
                            // For example, content 900 wide in a view 300 wide gives pos 600, the
                            // rightmost offset; a zero width leaves pos null, so no scroll
                            // happens.
                            var viewWidth = this.CategoriesScrollView.Width;
                            if (viewWidth > 0)
                            {
                                var contentWidth = this.CategoriesScrollView.ContentSize.Width;
                                if (contentWidth > 0)
                                    pos = contentWidth - viewWidth;
                            }
                        }
                        else
                        {
                            pos = 0;
                        }

                        // Check of negative position required to avoid potentially another crash
                        if (pos.HasValue == true && pos.GetValueOrDefault() >= 0)
                            await this.CategoriesScrollView.ScrollToAsync(pos.GetValueOrDefault(), 0, animated: false)
                                .ConfigureAwait(true);

                        // The unit is passed on unchanged because only the scroll's side effect
                        // matters downstream.
                        return unit;
                    })
                .Subscribe(_ => { }, ex => exceptionHandler.Handle(ex))
                .DisposeWith(base.ViewBindings);
        }
    }
}
