/*
 * XAML markup extension that supplies RightToLeft or LeftToRight flow direction, based on whether
 * the current culture's text runs right to left.
 */
using Xamarin.Forms;
using Core.FE.Managers.Abstractions.Interfaces;

using Prism.Ioc;

namespace Core.FE.XAM.Prism.Extensions.Markup;
public sealed class FlowDirectionExtension : IMarkupExtension
{
    /// <summary>
    /// Resolved lazily from the Prism container on first use and shared by all instances.
    /// </summary>
    [NotNull]
    private static readonly Lazy<ICultureManager?> _cultureManager = new(() => ContainerLocator.Container.Resolve<ICultureManager>());

    [return: NotNull]
    public object ProvideValue([DisallowNull] IServiceProvider serviceProvider)
    {
        return _cultureManager.Value!.CurrentCulture.TextInfo.IsRightToLeft
            ? FlowDirection.RightToLeft
            : FlowDirection.LeftToRight;
    }
}
