/*
 * Keeps the horizontal categories scroller at its leading edge. When the category count or the
 * inner stack's size changes, the page waits briefly on the main thread, then scrolls so the first
 * category shows in either flow direction. Errors go to the injected handler.
 */
using System;
using System.Threading.Tasks;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Core.FE.XAM;
using Core.FE.XAM.Extensions;
using Core.FE.XAM.Prism.Pages.Reactive;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Core.Utilities.Abstractions.Interfaces;
using Prism.Ioc;
using StoreApp.Forms.ViewModels.Pages;

namespace StoreApp.Forms.Views.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public sealed partial class ResultBarePage : ReactiveContentPage<ResultBarePageViewModel>
	{
		public ResultBarePage(IExceptionHandler exceptionHandler)
		{
			if (exceptionHandler == null)
			{
				throw new ArgumentNullException(nameof(exceptionHandler));
			}
			InitializeComponent();
			// CombineLatest first emits once both sources have a value, then on every change of
			// either. The subscription is disposed with ViewBindings.
			_ = this.WhenAnyValue(x => x.ViewModel!.Categories.Count)
				.CombineLatest(ScrollViewMainChild.Events().SizeChanged)
				.Select(x => Unit.Default)
				.Delay(TimeSpan.FromMilliseconds(100), RxApp.MainThreadScheduler)
				.SelectMany(async unit =>
				{
					double? scrollX = default;
					if (CategoriesScrollView.GetAppliedFlowDirection() == FlowDirection.RightToLeft)
					{
						double width = CategoriesScrollView.Width;
						if (width > 0)
						{
							double contextSizeWidth = CategoriesScrollView.ContentSize.Width;
							if (contextSizeWidth > 0)
							{
								// In right-to-left layout the start is at the far end: content 900
								// wide in a 300-wide view gives scrollX 600.
								scrollX = contextSizeWidth - width;
							}
						}
					} 
					else
					{
						scrollX = 0;
					}
					// This stays null while either width is not yet positive, so no scroll happens
					// before layout.
					if (scrollX.HasValue)
					{
						double tmpScrollX = scrollX.GetValueOrDefault();
						if (tmpScrollX >= 0)
						{
							await CategoriesScrollView.ScrollToAsync(tmpScrollX, 0, false).ConfigureAwait(true);
						}
					}
					return Unit.Default;
				})
				.Subscribe(_ => { }, exceptionHandler.Handle)
				.DisposeWith(ViewBindings);
		}
        
        private Xamarin.Forms.ScrollView CategoriesScrollView;
        private Xamarin.Forms.StackLayout ScrollViewMainChild;
        private Xamarin.Forms.StackLayout CategoriesStack;
        private Sharpnado.CollectionView.RenderedViews.CollectionView MainList;
	}
}
