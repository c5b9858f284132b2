/*
 * Scrolls the categories strip to its starting edge without animation, picking the offset from the
 * applied flow direction, and hands back its Unit input so it can sit in a reactive pipeline.
 */
using System.Reactive;
using System.Threading.Tasks;
using Core.FE.XAM.Extensions;
using Core.FE.XAM.Prism.Pages.Reactive;
using StoreApp.Forms.ViewModels.Pages;

namespace StoreApp.Forms.Views.Pages
{
    public sealed partial class ResultPage : ReactiveContentPage<ResultPageViewModel>
    {
        // Scroll horizontal categories to their start, which is the right end in RTL
        private async Task<Unit> ScrollCategoriesToStartAsync(Unit unit)
        {
            double? offset = null;

            if (this.CategoriesScrollView.GetAppliedFlowDirection() == Xamarin.Forms.FlowDirection.RightToLeft)
            {
                var width = this.CategoriesScrollView.Width;
                // An unmeasured view (zero width) leaves offset null, so no scroll happens.
                if (width > 0)
                {
                    var contentWidth = this.CategoriesScrollView.ContentSize.Width;
                    if (contentWidth > 0)
                    {
                        // Content 900 wide in a 360 viewport gives 540, the rightmost position.
                        offset = contentWidth - width;
                    }
                }
            }
            else
            {
                offset = 0;
            }

            // Content narrower than the viewport gives a negative offset, which is skipped.
            if (offset.HasValue && offset.Value >= 0)
            {
                await this.CategoriesScrollView.ScrollToAsync(offset.Value, 0, false).ConfigureAwait(true);
            }

            return unit;
        }
    }
}
