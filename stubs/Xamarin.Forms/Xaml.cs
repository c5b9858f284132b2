// Stand-in for Xamarin.Forms.Xaml: the XAML-facing API (markup extensions, name scopes, service providers, attributes).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml.Internals;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2014/forms", "Xamarin.Forms")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2014/forms", "Xamarin.Forms.Xaml")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2009/xaml", "Xamarin.Forms.Xaml")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml", "Xamarin.Forms.Xaml")]

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
        void UnregisterName(string name);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);

        readonly Dictionary<string, object> _names = new Dictionary<string, object>();

        public object FindByName(string name) => _names.TryGetValue(name, out var element) ? element : null;

        public void RegisterName(string name, object scopedElement)
        {
            if (_names.ContainsKey(name))
                throw new ArgumentException($"An element with the key '{name}' already exists in NameScope", nameof(name));
            _names[name] = scopedElement;
        }

        public void UnregisterName(string name) => _names.Remove(name);

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);

        public static void SetNameScope(BindableObject bindable, INameScope value)
        {
            if (bindable.GetValue(NameScopeProperty) == null)
                bindable.SetValue(NameScopeProperty, value);
        }
    }
}

namespace Xamarin.Forms.Xaml
{
    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IMarkupExtension<out T> : IMarkupExtension
    {
        new T ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IValueProvider
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IProvideValueTarget
    {
        object TargetObject { get; }
        object TargetProperty { get; }
    }

    public interface IRootObjectProvider
    {
        object RootObject { get; }
    }

    public interface IXamlTypeResolver
    {
        Type Resolve(string qualifiedTypeName, IServiceProvider serviceProvider = null);
        bool TryResolve(string qualifiedTypeName, out Type type);
    }

    public interface IReferenceProvider
    {
        object FindByName(string name);
    }

    public interface IXmlLineInfoProvider
    {
        IXmlLineInfo XmlLineInfo { get; }
    }

    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) => XamlCompilationOptions = xamlCompilationOptions;
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    /// <summary>Ties an embedded .xaml (resource id and project path) to its x:Class type; written by the XAML build step.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class XamlResourceIdAttribute : Attribute
    {
        public XamlResourceIdAttribute(string resourceId, string path, Type type)
        {
            ResourceId = resourceId;
            Path = path;
            Type = type;
        }

        public string ResourceId { get; set; }
        public string Path { get; set; }
        public Type Type { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath = null) => FilePath = filePath;
        public string FilePath { get; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }

        public XamlParseException(string message, IXmlLineInfo xmlInfo, Exception innerException = null)
            : base(FormatMessage(message, xmlInfo), innerException) => XmlInfo = xmlInfo ?? new XmlLineInfo();

        public IXmlLineInfo XmlInfo { get; } = new XmlLineInfo();

        static string FormatMessage(string message, IXmlLineInfo xmlInfo)
            => xmlInfo == null || !xmlInfo.HasLineInfo() ? message : $"Position {xmlInfo.LineNumber}:{xmlInfo.LinePosition}. {message}";
    }

    public class XmlLineInfo : IXmlLineInfo
    {
        public XmlLineInfo() { }

        public XmlLineInfo(int linenumber, int lineposition)
        {
            LineNumber = linenumber;
            LinePosition = lineposition;
        }

        public int LineNumber { get; }
        public int LinePosition { get; }
        public bool HasLineInfo() => LineNumber > 0;
    }

    public static class Extensions
    {
        /// <summary>Builds the element tree of the .xaml embedded for <paramref name="callingType"/> into <paramref name="view"/>.</summary>
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            XamlLoader.Load(view, callingType);
            return view;
        }

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            XamlLoader.Load(view, xaml, view.GetType().Assembly, null);
            return view;
        }
    }

    [ContentProperty(nameof(Key))]
    public sealed class StaticResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == null)
                throw new XamlParseException("you must specify a key in {StaticResource}", null);
            var parents = (serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideParentValues)?.ParentObjects ?? Enumerable.Empty<object>();
            foreach (var parent in parents)
            {
                if (parent is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(Key, out var value))
                    return value;
                if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(Key, out value))
                    return value;
            }
            if (Application.Current != null && Application.Current.IsResourcesCreated && Application.Current.Resources.TryGetValue(Key, out var appValue))
                return appValue;
            var lineInfo = (serviceProvider?.GetService(typeof(IXmlLineInfoProvider)) as IXmlLineInfoProvider)?.XmlLineInfo;
            throw new XamlParseException($"StaticResource not found for key {Key}", lineInfo);
        }
    }

    [ContentProperty(nameof(Key))]
    public sealed class DynamicResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }

        /// <summary>
        /// Looks the key up once, as StaticResource does, and throws when it is missing.
        /// Xamarin.Forms returns a dynamic resource marker instead, so the property is updated
        /// later when the resource changes.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider) => new StaticResourceExtension { Key = Key }.ProvideValue(serviceProvider);
    }

    [ContentProperty(nameof(Path))]
    public sealed class BindingExtension : IMarkupExtension<BindingBase>
    {
        public string Path { get; set; } = ".";
        public BindingMode Mode { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string StringFormat { get; set; }
        public object Source { get; set; }
        public string UpdateSourceEventName { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
            => new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source)
            {
                UpdateSourceEventName = UpdateSourceEventName,
                TargetNullValue = TargetNullValue,
                FallbackValue = FallbackValue,
            };

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    [ContentProperty(nameof(Path))]
    public sealed class TemplateBindingExtension : IMarkupExtension<BindingBase>
    {
        public string Path { get; set; } = ".";
        public BindingMode Mode { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string StringFormat { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider) => new TemplateBinding(Path, Mode, Converter, ConverterParameter, StringFormat);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    [ContentProperty(nameof(Mode))]
    public sealed class RelativeSourceExtension : IMarkupExtension<RelativeBindingSource>
    {
        public RelativeBindingSourceMode Mode { get; set; }
        public Type AncestorType { get; set; }
        public int AncestorLevel { get; set; } = 1;

        public RelativeBindingSource ProvideValue(IServiceProvider serviceProvider)
        {
            var mode = Mode;
            if (mode == RelativeBindingSourceMode.TemplatedParent && AncestorType != null)
                mode = typeof(Element).IsAssignableFrom(AncestorType) ? RelativeBindingSourceMode.FindAncestor : RelativeBindingSourceMode.FindAncestorBindingContext;
            return new RelativeBindingSource(mode, AncestorType, AncestorLevel);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    [ContentProperty(nameof(Member))]
    public sealed class StaticExtension : IMarkupExtension
    {
        public string Member { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var resolver = serviceProvider?.GetService(typeof(IXamlTypeResolver)) as IXamlTypeResolver
                ?? throw new ArgumentException("No IXamlTypeResolver in IServiceProvider");
            var dot = Member?.LastIndexOf('.') ?? -1;
            if (dot < 0)
                throw new XamlParseException($"Syntax for x:Static is [Member=][prefix:]typeName.staticMemberName", null);
            var type = resolver.Resolve(Member.Substring(0, dot));
            var name = Member.Substring(dot + 1);
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            var field = type.GetField(name, flags);
            if (field != null)
                return field.GetValue(null);
            var property = type.GetProperty(name, flags);
            if (property != null)
                return property.GetValue(null);
            throw new XamlParseException($"No static member found for {Member}", null);
        }
    }

    [ContentProperty(nameof(TypeName))]
    public sealed class TypeExtension : IMarkupExtension<Type>
    {
        public string TypeName { get; set; }

        public Type ProvideValue(IServiceProvider serviceProvider)
            => ((IXamlTypeResolver)serviceProvider.GetService(typeof(IXamlTypeResolver))).Resolve(TypeName, serviceProvider);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    public sealed class NullExtension : IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider) => null;
    }

    [ContentProperty(nameof(Name))]
    public sealed class ReferenceExtension : IMarkupExtension
    {
        public string Name { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
            => (serviceProvider?.GetService(typeof(IReferenceProvider)) as IReferenceProvider)?.FindByName(Name)
               ?? throw new XamlParseException($"Can not find the object referenced by `{Name}`", null);
    }

    [ContentProperty(nameof(Default))]
    public sealed class OnPlatformExtension : IMarkupExtension
    {
        public object Default { get; set; }
        public object Android { get; set; }
        public object iOS { get; set; }
        public object UWP { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }

        /// <summary>
        /// Always gives Android, else Default. iOS and UWP are never chosen, and Converter and
        /// ConverterParameter are not applied. Xamarin.Forms picks the value for the running
        /// platform and converts it.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider) => Android ?? Default;
    }

    [ContentProperty(nameof(Default))]
    public sealed class OnIdiomExtension : IMarkupExtension
    {
        public object Default { get; set; }
        public object Phone { get; set; }
        public object Tablet { get; set; }
        public object Desktop { get; set; }

        /// <summary>
        /// Always gives Phone, else Default, whatever the device. Xamarin.Forms picks Phone, Tablet
        /// or Desktop by the running device's idiom.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider) => Phone ?? Default;
    }

    /// <summary>The app runs in the light theme: the value is <see cref="Light"/> (or <see cref="Default"/>).</summary>
    [ContentProperty(nameof(Default))]
    public sealed class AppThemeBindingExtension : IMarkupExtension
    {
        public object Default { get; set; }
        public object Light { get; set; }
        public object Dark { get; set; }

        /// <summary>
        /// Returns a plain value, so nothing follows a later theme change. Xamarin.Forms returns an
        /// AppThemeBinding that switches between Light and Dark when the system theme changes.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider) => Light ?? Default;
    }

    [ContentProperty(nameof(Items))]
    public sealed class ArrayExtension : IMarkupExtension<Array>
    {
        public IList<object> Items { get; } = new List<object>();
        public Type Type { get; set; }

        public Array ProvideValue(IServiceProvider serviceProvider)
        {
            var array = Array.CreateInstance(Type ?? typeof(object), Items.Count);
            for (var i = 0; i < Items.Count; i++)
                array.SetValue(XamlConverter.ConvertTo(Items[i], Type ?? typeof(object)), i);
            return array;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}

namespace Xamarin.Forms.Xaml.Internals
{
    public interface IProvideParentValues : IProvideValueTarget
    {
        IEnumerable<object> ParentObjects { get; }
    }

    public class XamlServiceProvider : IServiceProvider
    {
        readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public object GetService(Type serviceType) => _services.TryGetValue(serviceType, out var service) ? service : null;

        public void Add(Type type, object service) => _services[type] = service;
    }

    public class SimpleValueTargetProvider : IProvideParentValues, IReferenceProvider
    {
        readonly object[] _objectAndParents;
        readonly INameScope[] _scopes;

        public SimpleValueTargetProvider(object[] objectAndParents, object targetProperty, INameScope scope)
            : this(objectAndParents, targetProperty, new[] { scope }) { }

        public SimpleValueTargetProvider(object[] objectAndParents, object targetProperty, INameScope[] scopes, bool notused = false)
        {
            if (objectAndParents == null || objectAndParents.Length == 0)
                throw new ArgumentException(nameof(objectAndParents));
            _objectAndParents = objectAndParents;
            TargetProperty = targetProperty;
            _scopes = scopes ?? new INameScope[0];
        }

        public IEnumerable<object> ParentObjects => _objectAndParents;
        public object TargetObject => _objectAndParents[0];
        public object TargetProperty { get; }

        public object FindByName(string name)
        {
            foreach (var scope in _scopes)
            {
                var value = scope?.FindByName(name);
                if (value != null)
                    return value;
            }
            return null;
        }
    }
}
