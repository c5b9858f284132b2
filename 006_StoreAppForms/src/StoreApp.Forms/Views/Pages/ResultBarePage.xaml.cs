/*
 * Scrolls the categories scroll view back to its start edge without animation and passes its Unit
 * argument through unchanged. In right-to-left layout the start edge is offset content width minus
 * viewport width; otherwise it is 0.
 */
using Core.FE.XAM.Extensions;
using Core.FE.XAM.Prism.Pages.Reactive;
using ReactiveUI;
using Splat;
using StoreApp.Forms.Constants;
using StoreApp.Forms.ViewModels.Pages;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages
{
    public sealed partial class ResultBarePage : ReactiveContentPage<ResultBarePageViewModel>
    {
        private async Task<Unit> ResetCategoriesScrollAsync(Unit unit)
        {
            // Stays null before layout, when either width is not yet positive, so no scroll
            // happens.
            double? scrollSize = null;

            if (CategoriesScrollView.GetAppliedFlowDirection() == FlowDirection.RightToLeft)
            {
                var viewportWidth = CategoriesScrollView.Width;
                if (viewportWidth > 0)
                {
                    var scrollWidth = CategoriesScrollView.ContentSize.Width;
                    if (scrollWidth > 0)
                    {
                        // For example, content 900 and viewport 300 give offset 600.
                        scrollSize = scrollWidth - viewportWidth;
                    }
                }
            }
            else
            {
                scrollSize = 0;
            }

            // Content narrower than the viewport gives a negative offset, such as 200 − 300 =
            // −100, which is skipped.
            if (scrollSize.HasValue && scrollSize >= 0)
            {
                // ConfigureAwait(true) resumes on the captured context.
                await CategoriesScrollView.ScrollToAsync(scrollSize.Value, 0, false).ConfigureAwait(true);
            }

            return unit;
        }
    }
}
