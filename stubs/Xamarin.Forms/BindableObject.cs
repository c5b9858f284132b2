// Stand-in for Xamarin.Forms: BindableObject, BindableProperty and the binding types (bindings are stored, not evaluated).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);

        public static readonly object UnsetValue = new object();

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        public bool IsReadOnly { get; private set; }
        internal ValidateValueDelegate ValidateValue;
        internal BindingPropertyChangedDelegate PropertyChanged;
        internal BindingPropertyChangingDelegate PropertyChanging;
        internal CoerceValueDelegate CoerceValue;
        internal CreateDefaultValueDelegate DefaultValueCreator;

        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
            CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator)
        {
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            PropertyName = propertyName;
            ReturnType = returnType;
            DeclaringType = declaringType;
            DefaultValue = defaultValue;
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            ValidateValue = validateValue;
            PropertyChanged = propertyChanged;
            PropertyChanging = propertyChanging;
            CoerceValue = coerceValue;
            DefaultValueCreator = defaultValueCreator;
        }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);

        public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWayToSource, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            var property = Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);
            property.IsReadOnly = true;
            return new BindablePropertyKey(property);
        }

        internal object Convert(object value)
        {
            if (value == null || ReturnType.IsInstanceOfType(value))
                return value;
            var target = Nullable.GetUnderlyingType(ReturnType) ?? ReturnType;
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target) && !target.IsEnum)
                return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            if (value is string text)
                return Xaml.XamlConverter.FromString(text, target);
            return value;
        }
    }

    public sealed class BindablePropertyKey
    {
        internal BindablePropertyKey(BindableProperty property) => BindableProperty = property;
        public BindableProperty BindableProperty { get; }
    }

    public abstract class BindableObject : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public static readonly BindableProperty BindingContextProperty =
            BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null, BindingMode.OneWay, null, BindingContextPropertyChanged);

        readonly Dictionary<BindableProperty, object> _values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, BindingBase> _bindings = new Dictionary<BindableProperty, BindingBase>();
        bool _bindingContextSetByInheritance;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            if (_values.TryGetValue(property, out var value))
                return value;
            if (property.DefaultValueCreator == null)
                return property.DefaultValue;
            value = property.DefaultValueCreator(this);
            _values[property] = value;
            return value;
        }

        /// <summary>
        /// Does not check IsReadOnly, so a read-only property can be set here without its key,
        /// where Xamarin.Forms throws InvalidOperationException; ClearValue on such a property
        /// likewise goes through without a check.
        /// </summary>
        public void SetValue(BindableProperty property, object value)
        {
            if (property == BindingContextProperty)
                _bindingContextSetByInheritance = false;
            SetValueCore(property, value);
        }

        public void SetValue(BindablePropertyKey propertyKey, object value) => SetValueCore(propertyKey.BindableProperty, value);

        public bool IsSet(BindableProperty targetProperty) => _values.ContainsKey(targetProperty);

        public void ClearValue(BindableProperty property)
        {
            var old = GetValue(property);
            _values.Remove(property);
            var now = GetValue(property);
            if (!Equals(old, now))
                RaiseChanged(property, old, now);
        }

        public void ClearValue(BindablePropertyKey propertyKey) => ClearValue(propertyKey.BindableProperty);

        void SetValueCore(BindableProperty property, object value)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            if (value is BindingBase binding && !typeof(BindingBase).IsAssignableFrom(property.ReturnType))
            {
                SetBinding(property, binding);
                return;
            }
            value = property.Convert(value);
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            if (property.CoerceValue != null)
                value = property.CoerceValue(this, value);
            var original = GetValue(property);
            if (Equals(original, value) && _values.ContainsKey(property))
                return;
            property.PropertyChanging?.Invoke(this, original, value);
            OnPropertyChanging(property.PropertyName);
            _values[property] = value;
            if (!Equals(original, value))
                RaiseChanged(property, original, value);
        }

        void RaiseChanged(BindableProperty property, object original, object value)
        {
            OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, original, value);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null)
                throw new ArgumentNullException(nameof(targetProperty));
            // A null binding removes the stored one in this stub, where Xamarin.Forms throws
            // ArgumentNullException.
            if (binding == null)
                _bindings.Remove(targetProperty);
            else
                _bindings[targetProperty] = binding;
        }

        public void RemoveBinding(BindableProperty property) => _bindings.Remove(property);

        /// <summary>The binding stored for a property (bindings are only kept, never evaluated).</summary>
        public BindingBase GetBinding(BindableProperty property) => _bindings.TryGetValue(property, out var binding) ? binding : null;

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (bindable.IsSet(BindingContextProperty) && !bindable._bindingContextSetByInheritance)
                return;
            if (Equals(bindable.GetValue(BindingContextProperty), value) && bindable.IsSet(BindingContextProperty))
                return;
            bindable.SetValueCore(BindingContextProperty, value);
            bindable._bindingContextSetByInheritance = true;
        }

        /// <summary>
        /// Empty in this stub, where Xamarin.Forms evaluates each binding against the binding
        /// context and writes the results into the target properties.
        /// </summary>
        protected void ApplyBindings() { }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
            => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

        /// <summary>
        /// Empty in this stub, where Xamarin.Forms detaches each binding from its source.
        /// </summary>
        public void UnapplyBindings() { }

        static void BindingContextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
            => bindable.OnBindingContextChanged();
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));

        /// <summary>
        /// Stores the light color and ignores dark, so the value never follows the theme, unlike
        /// Xamarin.Forms, which picks the color for the current theme and updates it when the theme
        /// changes.
        /// </summary>
        public static void SetAppThemeColor(this BindableObject self, BindableProperty targetProperty, Color light, Color dark)
            => self.SetValue(targetProperty, light);

        /// <summary>
        /// Only light is stored and dark is ignored, unlike Xamarin.Forms, which applies the value
        /// for the current theme and switches it on a theme change.
        /// </summary>
        public static void SetOnAppTheme<T>(this BindableObject self, BindableProperty targetProperty, T light, T dark)
            => self.SetValue(targetProperty, light);
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public interface IMultiValueConverter
    {
        object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);
        object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public static readonly object DoNothing = new object();

        public Binding() { }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            // No argument checks in this stub, where Xamarin.Forms throws for a null path and for
            // an empty or blank one.
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
        public string UpdateSourceEventName { get; set; }
    }

    [ContentProperty(nameof(Bindings))]
    public sealed class MultiBinding : BindingBase
    {
        public IList<BindingBase> Bindings { get; set; } = new List<BindingBase>();
        public IMultiValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
    }

    public enum RelativeBindingSourceMode { TemplatedParent, Self, FindAncestor, FindAncestorBindingContext }

    public sealed class RelativeBindingSource
    {
        public RelativeBindingSource(RelativeBindingSourceMode mode, Type ancestorType = null, int ancestorLevel = 1)
        {
            Mode = mode;
            AncestorType = ancestorType;
            AncestorLevel = ancestorLevel;
        }

        public RelativeBindingSourceMode Mode { get; }
        public Type AncestorType { get; }
        public int AncestorLevel { get; }
        public static RelativeBindingSource Self { get; } = new RelativeBindingSource(RelativeBindingSourceMode.Self);
        public static RelativeBindingSource TemplatedParent { get; } = new RelativeBindingSource(RelativeBindingSourceMode.TemplatedParent);
    }

    public sealed class TemplateBinding : BindingBase
    {
        public TemplateBinding() { }
        public TemplateBinding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) => Name = name;
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class XmlnsDefinitionAttribute : Attribute
    {
        public XmlnsDefinitionAttribute(string xmlNamespace, string clrNamespace)
        {
            XmlNamespace = xmlNamespace;
            ClrNamespace = clrNamespace;
        }

        public string XmlNamespace { get; }
        public string ClrNamespace { get; }
        public string AssemblyName { get; set; }
    }
}

namespace Xamarin.Forms.Internals
{
    public abstract class TypedBindingBase : BindingBase { }

    public sealed class TypedBinding<TSource, TProperty> : TypedBindingBase
    {
        public TypedBinding(Func<TSource, (TProperty value, bool success)> getter, Action<TSource, TProperty> setter,
            Tuple<Func<TSource, object>, string>[] handlers)
        {
            Getter = getter;
            Setter = setter;
            Handlers = handlers;
        }

        public Func<TSource, (TProperty value, bool success)> Getter { get; }
        public Action<TSource, TProperty> Setter { get; }
        public Tuple<Func<TSource, object>, string>[] Handlers { get; }
        public object Source { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
    }
}
