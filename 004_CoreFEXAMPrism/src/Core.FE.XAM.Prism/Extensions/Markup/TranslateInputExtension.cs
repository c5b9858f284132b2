/*
 * XAML markup extension that picks between two bindable objects based on the text direction of the
 * culture manager's current culture. LtrObject is used for left-to-right cultures and RtlObject
 * for right-to-left ones.
 */
using Core.FE.Managers.Abstractions.Interfaces;

using Prism.Ioc;

namespace Core.FE.XAM.Prism.Extensions.Markup;
public sealed class TranslateInputExtension : BindableObject, IMarkupExtension
{
    /// <summary>
    /// The registered names match the property names, which the bindable property system uses to
    /// link them.
    /// </summary>
    [NotNull]
    public static readonly BindableProperty LtrObjectProperty = BindableProperty.Create("LtrObject", typeof(object), typeof(TranslateInputExtension));

    [NotNull]
    public static readonly BindableProperty RtlObjectProperty = BindableProperty.Create("RtlObject", typeof(object), typeof(TranslateInputExtension));

    [NotNull]
    private static readonly Lazy<ICultureManager?> _cultureManager = new(() => ContainerLocator.Container.Resolve<ICultureManager>());

    [MaybeNull, AllowNull]
    public object LtrObject { get => GetValue(LtrObjectProperty); set => SetValue(LtrObjectProperty, value); }

    [MaybeNull, AllowNull]
    public object RtlObject { get => GetValue(RtlObjectProperty); set => SetValue(RtlObjectProperty, value); }

    [return: MaybeNull]
    public object ProvideValue([DisallowNull] IServiceProvider serviceProvider)
    {
        // The direction is read once, when the value is provided, so a later culture change does
        // not swap an already supplied object.
        return !_cultureManager.Value!.CurrentCulture.TextInfo.IsRightToLeft ? LtrObject : RtlObject;
    }
}
