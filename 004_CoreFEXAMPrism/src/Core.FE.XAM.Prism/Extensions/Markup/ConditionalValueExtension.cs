/*
 * XAML markup extension that yields one of two objects depending on a boolean. Condition,
 * TrueObject and FalseObject are bindable properties, so they can be set through bindings before
 * the value is requested.
 */
namespace Core.FE.XAM.Prism.Extensions.Markup;
public sealed class ConditionalValueExtension : BindableObject, IMarkupExtension
{
    [NotNull]
    public static readonly BindableProperty ConditionProperty = BindableProperty.Create(nameof(Condition), typeof(bool), typeof(ConditionalValueExtension));

    [NotNull]
    public static readonly BindableProperty TrueObjectProperty = BindableProperty.Create(nameof(TrueObject), typeof(object), typeof(ConditionalValueExtension));

    [NotNull]
    public static readonly BindableProperty FalseObjectProperty = BindableProperty.Create(nameof(FalseObject), typeof(object), typeof(ConditionalValueExtension));

    [NotNull]
    public bool Condition { get => (bool)GetValue(ConditionProperty); set => SetValue(ConditionProperty, value); }

    [MaybeNull, AllowNull]
    public object TrueObject { get => GetValue(TrueObjectProperty); set => SetValue(TrueObjectProperty, value); }

    [MaybeNull, AllowNull]
    public object FalseObject { get => GetValue(FalseObjectProperty); set => SetValue(FalseObjectProperty, value); }

    [return: MaybeNull]
    public object ProvideValue([DisallowNull] IServiceProvider serviceProvider)
    {
        // The choice is made when ProvideValue is called. The returned object is a plain value,
        // not a binding, so later changes to Condition do not alter what was already provided.
        return !Condition ? FalseObject : TrueObject;
    }
}
