// Stand-in for Xamarin.Forms.Xaml's runtime loader: builds the element tree of an embedded .xaml by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml.Internals;

namespace Xamarin.Forms.Xaml
{
    sealed class XamlLoader
    {
        const string X2009 = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string X2006 = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] IgnoredNamespaces =
        {
            "http://xamarin.com/schemas/2014/forms/design",
            "http://schemas.openxmlformats.org/markup-compatibility/2006",
            "http://schemas.microsoft.com/expression/blend/2008",
        };

        static readonly Dictionary<string, Type> Intrinsics = new Dictionary<string, Type>
        {
            ["String"] = typeof(string), ["Double"] = typeof(double), ["Int32"] = typeof(int), ["Boolean"] = typeof(bool),
            ["Single"] = typeof(float), ["Int64"] = typeof(long), ["Int16"] = typeof(short), ["Byte"] = typeof(byte),
            ["Char"] = typeof(char), ["Decimal"] = typeof(decimal), ["TimeSpan"] = typeof(TimeSpan), ["DateTime"] = typeof(DateTime),
            ["Uri"] = typeof(Uri), ["Object"] = typeof(object),
        };

        readonly Assembly _assembly;
        readonly string _path;
        readonly object _root;
        readonly INameScope _scope;
        readonly object[] _outerParents;
        readonly List<object> _parents = new List<object>();

        XamlLoader(Assembly assembly, string path, object root, INameScope scope, object[] outerParents)
        {
            _assembly = assembly;
            _path = path;
            _root = root;
            _scope = scope;
            _outerParents = outerParents ?? new object[0];
        }

        public static void Load(object view, Type callingType)
        {
            var entry = XamlResources.Find(callingType)
                ?? throw new XamlParseException($"No embeddedresource found for {callingType}", null);
            Load(view, entry.Xaml, callingType.Assembly, entry.Path);
        }

        public static void Load(object view, string xaml, Assembly assembly, string path)
        {
            var document = XDocument.Parse(xaml, LoadOptions.SetLineInfo);
            INameScope scope = new NameScope();
            if (view is BindableObject bindable)
            {
                NameScope.SetNameScope(bindable, scope);
                scope = NameScope.GetNameScope(bindable);
            }
            new XamlLoader(assembly, path, view, scope, null).Fill(view, document.Root);
        }

        public static ResourceDictionary LoadResourceDictionary(string resourcePath, Assembly assembly, IXmlLineInfo lineInfo)
        {
            var entry = XamlResources.FindByPath(assembly, resourcePath)
                ?? throw new XamlParseException($"Resource '{resourcePath}' not found.", lineInfo);
            if (entry.Type != null && typeof(ResourceDictionary).IsAssignableFrom(entry.Type))
            {
                var instance = (ResourceDictionary)Activator.CreateInstance(entry.Type);
                if (instance.Count > 0 || instance.MergedDictionaries.Count > 0)
                    return instance;
                Load(instance, entry.Xaml, assembly, entry.Path);
                return instance;
            }
            var dictionary = new ResourceDictionary();
            Load(dictionary, entry.Xaml, assembly, entry.Path);
            return dictionary;
        }

        void Fill(object target, XElement element, HashSet<string> consumed = null)
        {
            _parents.Add(target);
            try
            {
                var children = element.Elements().ToList();
                foreach (var child in children.Where(c => IsPropertyElement(c) && c.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal)))
                    SetPropertyElement(target, child);
                foreach (var attribute in element.Attributes().Where(a => consumed == null || !consumed.Contains(a.Name.LocalName)).OrderBy(a => a.Name.LocalName == "Property" ? 0 : 1))
                    ApplyAttribute(target, element, attribute);
                var content = new List<XNode>();
                foreach (var node in element.Nodes())
                {
                    if (node is XElement child)
                    {
                        if (IsPropertyElement(child))
                        {
                            if (!child.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal))
                                SetPropertyElement(target, child);
                        }
                        else if (!IsDirective(child))
                            content.Add(child);
                    }
                    else if (node is XText text && !string.IsNullOrWhiteSpace(text.Value))
                        content.Add(text);
                }
                if (content.Count > 0)
                    SetContent(target, element, content);
            }
            finally
            {
                _parents.RemoveAt(_parents.Count - 1);
            }
        }

        static bool IsPropertyElement(XElement element) => element.Name.LocalName.Contains(".");

        static bool IsDirective(XElement element)
            => (element.Name.NamespaceName == X2009 || element.Name.NamespaceName == X2006)
               && (element.Name.LocalName == "Arguments" || element.Name.LocalName == "FactoryMethod");

        object CreateValue(XElement element, out string key)
        {
            key = (string)element.Attribute(XName.Get("Key", X2009)) ?? (string)element.Attribute(XName.Get("Key", X2006));
            var ns = element.Name.NamespaceName;
            var text = string.Concat(element.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
            if ((ns == X2009 || ns == X2006) && Intrinsics.TryGetValue(element.Name.LocalName, out var intrinsic))
                return intrinsic == typeof(object) ? new object() : XamlConverter.FromString(text, intrinsic);
            var type = ResolveType(element.Name, element, (string)element.Attribute(XName.Get("TypeArguments", X2009)), true)
                ?? throw new XamlParseException($"Type {element.Name.LocalName} not found in xmlns {ns}", element);
            if (type == typeof(DataTemplate) || type == typeof(ControlTemplate))
                return CreateTemplate(type, element);

            if (text.Length > 0 && !element.HasElements && type.GetCustomAttribute<ContentPropertyAttribute>(true) == null)
                return XamlConverter.FromString(text, type);
            var consumed = new HashSet<string>();
            var instance = Instantiate(type, element, consumed);
            Fill(instance, element, consumed);
            return instance;
        }

        object Instantiate(Type type, XElement element, HashSet<string> consumed)
        {
            var arguments = element.Elements().FirstOrDefault(e => IsDirective(e) && e.Name.LocalName == "Arguments");
            if (arguments != null)
            {
                var values = arguments.Elements().Select(e => Provide(CreateValue(e, out _), null, null, e)).ToArray();
                foreach (var ctor in type.GetConstructors().Where(c => c.GetParameters().Length == values.Length))
                {
                    try
                    {
                        var parameters = ctor.GetParameters();
                        return ctor.Invoke(values.Select((v, i) => XamlConverter.ConvertTo(v, parameters[i].ParameterType)).ToArray());
                    }
                    catch (Exception e) when (!(e is TargetInvocationException))
                    {
                    }
                }
                throw new XamlParseException($"No constructor of {type} takes these x:Arguments", element);
            }
            if (type.IsAbstract)
                throw new XamlParseException($"Can not create an instance of the abstract {type}", element);
            if (type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null)
                return Activator.CreateInstance(type);
            var attributes = element.Attributes().Where(a => a.Name.Namespace == XNamespace.None).ToDictionary(a => a.Name.LocalName, a => a.Value, StringComparer.OrdinalIgnoreCase);
            foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = ctor.GetParameters();
                if (!parameters.All(p => attributes.ContainsKey(p.Name)))
                    continue;
                var args = parameters.Select(p => ConvertAttributeValue(attributes[p.Name], p.ParameterType, element, null, null)).ToArray();
                foreach (var p in parameters)
                    consumed.Add(attributes.Keys.First(k => string.Equals(k, p.Name, StringComparison.OrdinalIgnoreCase)));
                return ctor.Invoke(args);
            }
            throw new XamlParseException($"No parameterless constructor for {type}", element);
        }

        object CreateTemplate(Type type, XElement element)
        {
            var parents = ParentObjects().ToArray();
            var content = element.Elements().FirstOrDefault(e => !IsPropertyElement(e));
            Func<object> load = () =>
            {
                if (content == null)
                    return null;
                var loader = new XamlLoader(_assembly, _path, _root, new NameScope(), parents);
                var value = loader.Provide(loader.CreateValue(content, out _), null, null, content);
                if (value is BindableObject bindable)
                    NameScope.SetNameScope(bindable, loader._scope);
                return value;
            };
            return type == typeof(ControlTemplate) ? new ControlTemplate(load) : (object)new DataTemplate(load);
        }

        IEnumerable<object> ParentObjects() => Enumerable.Reverse(_parents).Concat(_outerParents);

        void ApplyAttribute(object target, XElement element, XAttribute attribute)
        {
            var ns = attribute.Name.NamespaceName;
            var name = attribute.Name.LocalName;
            if (attribute.IsNamespaceDeclaration || IgnoredNamespaces.Contains(ns))
                return;
            if (ns == X2009 || ns == X2006)
            {
                if (name == "Name")
                    RegisterName(attribute.Value, target);
                return;
            }
            var member = FindMember(target, name, ns.Length == 0 ? element.GetDefaultNamespace() : attribute.Name.Namespace, element);
            if (member.Event != null)
            {
                var method = _root?.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw new XamlParseException($"No method {attribute.Value} found on type {_root?.GetType()}", element);
                member.Event.AddEventHandler(target, Delegate.CreateDelegate(member.Event.EventHandlerType, _root, method));
                return;
            }
            if (target is ResourceDictionary dictionary && name == "Source")
            {
                var (path, assembly) = ResolveSource(attribute.Value);
                dictionary.SetAndLoadSource(new Uri(attribute.Value, UriKind.RelativeOrAbsolute), path, assembly, element);
                return;
            }
            var value = IsMarkup(attribute.Value)
                ? Provide(ParseMarkupOrSkip(attribute.Value, element), target, member, element)
                : ConvertAttributeValue(attribute.Value, member.Type, element, target, name);
            if (!ReferenceEquals(value, Skip))
                Assign(target, member, value, element);
        }

        void RegisterName(string name, object target)
        {
            _scope.RegisterName(name, target);
            if (target is Element element && element.StyleId == null)
                element.StyleId = name;
        }

        object ConvertAttributeValue(string text, Type type, XElement element, object target, string name)
        {
            if (type == typeof(Type))
                return ResolveTypeName(text, element);
            if (type == typeof(BindableProperty))
                return ResolveBindableProperty(text, element);
            if (target is Setter setter && name == "Value" && setter.Property != null)
                return XamlConverter.FromString(text, setter.Property.ReturnType);
            try
            {
                return XamlConverter.FromString(text, type);
            }
            catch (Exception e) when (!(e is XamlParseException))
            {
                throw new XamlParseException($"Cannot convert \"{text}\" into {type}", element, e);
            }
        }

        BindableProperty ResolveBindableProperty(string text, XElement element)
        {
            Type owner;
            var dot = text.LastIndexOf('.');
            if (dot > 0)
                owner = ResolveTypeName(text.Substring(0, dot), element);
            else
                owner = ParentObjects().Select(p => p.GetType().GetProperty("TargetType")?.GetValue(p) as Type).FirstOrDefault(t => t != null)
                        ?? ParentObjects().OfType<VisualElement>().FirstOrDefault()?.GetType();
            var name = text.Substring(dot + 1);
            return FindBindableProperty(owner, name)
                ?? throw new XamlParseException($"Can not find a BindableProperty {text} on {owner}", element);
        }

        static BindableProperty FindBindableProperty(Type owner, string name)
            => owner?.GetField(name + "Property", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;

        struct Member
        {
            public PropertyInfo Property;
            public BindableProperty Bindable;
            public EventInfo Event;
            public Type Type => Property?.PropertyType ?? Bindable?.ReturnType ?? typeof(object);
        }

        Member FindMember(object target, string name, XNamespace ns, XElement element)
        {
            var type = target.GetType();
            var dot = name.IndexOf('.');
            if (dot > 0)
            {
                var ownerName = name.Substring(0, dot);
                var owner = ResolveType(ns + ownerName, element, null, false);
                for (var t = type; owner == null && t != null; t = t.BaseType)
                    if (t.Name.Split('`')[0] == ownerName)
                        owner = t;
                name = name.Substring(dot + 1);
                var attached = FindBindableProperty(owner, name);
                if (attached != null && !(owner.IsAssignableFrom(type) && FindProperty(type, name) != null))
                    return new Member { Bindable = attached };
                if (owner == null || !owner.IsAssignableFrom(type))
                    throw new XamlParseException($"No attached property {name} found on {ownerName}", element);
            }
            var property = FindProperty(type, name);
            if (property != null)
                return new Member { Property = property, Bindable = FindBindableProperty(type, name) };
            var ev = type.GetEvent(name);
            if (ev != null)
                return new Member { Event = ev };
            var bindable = FindBindableProperty(type, name);
            if (bindable != null)
                return new Member { Bindable = bindable };
            throw new XamlParseException($"No property, bindable property, or event found for '{name}' on {type}", element);
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null)
                    return property;
            }
            return null;
        }

        static readonly object Skip = new object();

        /// <summary>
        /// Any exception that a markup extension throws, such as a StaticResource whose key is
        /// missing, is written to the debug output and turned into Skip here, so the member stays
        /// unset and loading goes on; Xamarin.Forms lets such failures surface as a
        /// XamlParseException.
        /// </summary>
        object Provide(object value, object target, object member, IXmlLineInfo lineInfo)
        {
            if (!(value is IMarkupExtension extension))
                return value;
            var provider = new XamlServiceProvider();
            var targetProperty = member is Member m ? (object)m.Bindable ?? m.Property : member;
            provider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new[] { target ?? _root ?? new object() }.Concat(ParentObjects()).ToArray(), targetProperty, _scope));
            provider.Add(typeof(IReferenceProvider), new SimpleValueTargetProvider(new[] { _root ?? new object() }, null, _scope));
            provider.Add(typeof(IXamlTypeResolver), new TypeResolver(this, lineInfo as XElement));
            provider.Add(typeof(IRootObjectProvider), new RootObjectProvider(_root));
            provider.Add(typeof(IXmlLineInfoProvider), new LineInfoProvider(lineInfo));
            try
            {
                return extension.ProvideValue(provider);
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine($"XAML {_path}: {extension.GetType().Name} skipped: {e.Message}");
                return Skip;
            }
        }

        void Assign(object target, Member member, object value, XElement element)
        {
            // A binding aimed at a member that has no BindableProperty is dropped here without any
            // error; Xamarin.Forms reports that assignment as a XamlParseException.
            if (value is BindingBase binding && !typeof(BindingBase).IsAssignableFrom(member.Type))
            {
                if (member.Bindable != null && target is BindableObject bindableTarget)
                    bindableTarget.SetBinding(member.Bindable, binding);
                return;
            }
            value = XamlConverter.ConvertTo(value, member.Type);
            if (member.Property != null && member.Property.CanWrite && member.Property.SetMethod.IsPublic)
                member.Property.SetValue(target, value);
            else if (member.Bindable != null && target is BindableObject bindable)
                bindable.SetValue(member.Bindable, value);
            else
                throw new XamlParseException($"Property {member.Property?.Name} is read-only", element);
        }

        void SetPropertyElement(object target, XElement propertyElement)
        {
            var member = FindMember(target, propertyElement.Name.LocalName, propertyElement.Name.Namespace, propertyElement);
            var nodes = propertyElement.Nodes().Where(n => n is XElement || n is XText t && !string.IsNullOrWhiteSpace(t.Value)).ToList();
            AssignNodes(target, member, nodes, propertyElement);
        }

        void SetContent(object target, XElement element, List<XNode> nodes)
        {
            if (target is ResourceDictionary dictionary)
            {
                foreach (var child in nodes.OfType<XElement>())
                    AddResource(dictionary, Provide(CreateValue(child, out var key), dictionary, null, child), key, child);
                return;
            }
            var contentName = target.GetType().GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;
            if (contentName == null)
            {
                if (target is IList || target.GetType().GetMethod("Add", new[] { typeof(object) }) != null)
                    foreach (var child in nodes.OfType<XElement>())
                        AddToCollection(target, Provide(CreateValue(child, out _), target, null, child), child);
                return;
            }
            AssignNodes(target, FindMember(target, contentName, element.Name.Namespace, element), nodes, element);
        }

        void AssignNodes(object target, Member member, List<XNode> nodes, XElement element)
        {
            var current = member.Property != null && member.Property.CanRead ? member.Property.GetValue(target)
                : member.Bindable != null && target is BindableObject bindable ? bindable.GetValue(member.Bindable) : null;
            foreach (var node in nodes)
            {
                string key = null;
                var lineInfo = node as XElement ?? element;
                var value = node is XElement child ? CreateValue(child, out key) : ((XText)node).Value.Trim();
                value = Provide(value, target, member, lineInfo);
                if (ReferenceEquals(value, Skip))
                    continue;
                if (current is ResourceDictionary dictionary && !(value is ResourceDictionary && key == null && nodes.Count == 1))
                    AddResource(dictionary, value, key, lineInfo);
                else if (current is ResourceDictionary merged && value is ResourceDictionary replacement && !CanSet(target, member))
                    merged.MergedDictionaries.Add(replacement);
                else if (value is string text && !(current is IList))
                    Assign(target, member, ConvertAttributeValue(text, member.Type, element, target, member.Property?.Name), element);
                else if (current != null && !(current is string) && IsCollection(current) && !(CanSet(target, member) && member.Type.IsInstanceOfType(value)))
                    AddToCollection(current, value, lineInfo);
                else
                    Assign(target, member, value, element);
            }
        }

        static bool CanSet(object target, Member member)
            => member.Property != null ? member.Property.CanWrite && member.Property.SetMethod.IsPublic : member.Bindable != null && target is BindableObject;

        static bool IsCollection(object value) => value is IList || value.GetType().GetMethods().Any(m => m.Name == "Add" && m.GetParameters().Length == 1);

        static void AddToCollection(object collection, object value, IXmlLineInfo lineInfo)
        {
            if (collection is IList list)
            {
                list.Add(value);
                return;
            }
            var add = collection.GetType().GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1
                && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
                ?? throw new XamlParseException($"Can not add {value} to {collection.GetType()}", lineInfo);
            add.Invoke(collection, new[] { value });
        }

        static void AddResource(ResourceDictionary dictionary, object value, string key, IXmlLineInfo lineInfo)
        {
            if (ReferenceEquals(value, Skip))
                return;
            if (key != null)
                dictionary[key] = value;
            else if (value is Style style)
                dictionary.Add(style);
            else if (value is ResourceDictionary merged)
                dictionary.MergedDictionaries.Add(merged);
            else
                throw new XamlParseException("Resources in ResourceDictionary require a x:Key attribute", lineInfo);
        }

        (string Path, Assembly Assembly) ResolveSource(string source)
        {
            var assembly = _assembly;
            var separator = source.IndexOf(";assembly=", StringComparison.Ordinal);
            if (separator >= 0)
            {
                assembly = Assembly.Load(new AssemblyName(source.Substring(separator + 10)));
                source = source.Substring(0, separator);
            }
            if (source.StartsWith("/", StringComparison.Ordinal) || _path == null)
                return (source.TrimStart('/'), assembly);
            var directory = _path.Contains("/") ? _path.Substring(0, _path.LastIndexOf('/') + 1) : string.Empty;
            var parts = new List<string>();
            foreach (var part in (directory + source).Split('/'))
            {
                if (part == "..")
                {
                    if (parts.Count > 0)
                        parts.RemoveAt(parts.Count - 1);
                }
                else if (part != "." && part.Length > 0)
                    parts.Add(part);
            }
            return (string.Join("/", parts), assembly);
        }

        /// <summary>
        /// Text that starts with "{}" is not treated as markup, and this stub then converts it with
        /// the "{}" still in front; Xamarin.Forms strips that escape prefix before it converts the
        /// value.
        /// </summary>
        static bool IsMarkup(string value) => value.StartsWith("{", StringComparison.Ordinal) && !value.StartsWith("{}", StringComparison.Ordinal);

        object ParseMarkup(string text, XElement element)
        {
            var inner = text.Trim();
            inner = inner.Substring(1, inner.Length - 2).Trim();
            var end = 0;
            while (end < inner.Length && !char.IsWhiteSpace(inner[end]) && inner[end] != ',')
                end++;
            var typeName = inner.Substring(0, end);
            var type = ResolveTypeName(typeName, element, true);
            var extension = Activator.CreateInstance(type);
            var contentName = type.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;
            foreach (var part in SplitArguments(inner.Substring(end)))
            {
                var equals = TopLevelIndexOf(part, '=');
                var name = equals < 0 ? contentName : part.Substring(0, equals).Trim();
                var raw = (equals < 0 ? part : part.Substring(equals + 1)).Trim();
                if (name == null)
                    throw new XamlParseException($"{typeName} takes no positional argument", element);
                var member = FindMember(extension, name, element.GetDefaultNamespace(), element);
                object value;
                if (IsMarkup(raw))
                    value = Provide(ParseMarkup(raw, element), extension, member, element);
                else
                {
                    if (raw.Length >= 2 && raw[0] == '\'' && raw[raw.Length - 1] == '\'')
                        raw = raw.Substring(1, raw.Length - 2);
                    value = member.Type == typeof(object) ? raw : ConvertAttributeValue(raw, member.Type, element, extension, name);
                }
                if (!ReferenceEquals(value, Skip))
                    Assign(extension, member, value, element);
            }
            return extension;
        }

        /// <summary>
        /// Malformed markup text, or a markup extension type that cannot be found, is logged and
        /// skipped here; Xamarin.Forms fails the load with a XamlParseException instead.
        /// </summary>
        object ParseMarkupOrSkip(string text, XElement element)
        {
            try
            {
                return ParseMarkup(text, element);
            }
            catch (XamlParseException e)
            {
                System.Diagnostics.Debug.WriteLine($"XAML {_path}: {text} skipped: {e.Message}");
                return Skip;
            }
        }

        static IEnumerable<string> SplitArguments(string text)
        {
            var depth = 0;
            var quoted = false;
            var start = 0;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '\'' && depth == 0)
                    quoted = !quoted;
                else if (!quoted && c == '{')
                    depth++;
                else if (!quoted && c == '}')
                    depth--;
                else if (!quoted && depth == 0 && c == ',')
                {
                    if (text.Substring(start, i - start).Trim().Length > 0)
                        yield return text.Substring(start, i - start).Trim();
                    start = i + 1;
                }
            }
            if (text.Substring(start).Trim().Length > 0)
                yield return text.Substring(start).Trim();
        }

        static int TopLevelIndexOf(string text, char wanted)
        {
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '{' || text[i] == '\'')
                    return -1;
                if (text[i] == wanted)
                    return i;
            }
            return -1;
        }

        Type ResolveTypeName(string qualifiedName, XElement element, bool markupExtension = false)
        {
            var colon = qualifiedName.IndexOf(':');
            var ns = colon < 0 ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(qualifiedName.Substring(0, colon))
                ?? throw new XamlParseException($"Undeclared xmlns prefix in {qualifiedName}", element);
            var name = ns + qualifiedName.Substring(colon + 1);
            if (markupExtension)
                return ResolveType(ns + (qualifiedName.Substring(colon + 1) + "Extension"), element, null, false)
                    ?? ResolveType(name, element, null, false)
                    ?? throw new XamlParseException($"MarkupExtension {qualifiedName} not found", element);
            return ResolveType(name, element, null, false)
                ?? (Intrinsics.TryGetValue(name.LocalName, out var intrinsic) ? intrinsic : null)
                ?? throw new XamlParseException($"Type {qualifiedName} not found", element);
        }

        Type ResolveType(XName name, XElement element, string typeArguments, bool orExtension)
        {
            Type[] arguments = null;
            var typeName = name.LocalName;
            if (!string.IsNullOrEmpty(typeArguments))
            {
                arguments = typeArguments.Split(',').Select(a => ResolveTypeName(a.Trim(), element)).ToArray();
                typeName += "`" + arguments.Length;
            }
            var type = XmlnsTypes.Find(name.NamespaceName, typeName, _assembly)
                ?? (orExtension && arguments == null ? XmlnsTypes.Find(name.NamespaceName, typeName + "Extension", _assembly) : null);
            return type != null && arguments != null ? type.MakeGenericType(arguments) : type;
        }

        sealed class TypeResolver : IXamlTypeResolver
        {
            readonly XamlLoader _loader;
            readonly XElement _element;

            public TypeResolver(XamlLoader loader, XElement element)
            {
                _loader = loader;
                _element = element;
            }

            public Type Resolve(string qualifiedTypeName, IServiceProvider serviceProvider = null) => _loader.ResolveTypeName(qualifiedTypeName, _element);

            public bool TryResolve(string qualifiedTypeName, out Type type)
            {
                try
                {
                    type = Resolve(qualifiedTypeName);
                    return true;
                }
                catch (XamlParseException)
                {
                    type = null;
                    return false;
                }
            }
        }

        sealed class RootObjectProvider : IRootObjectProvider
        {
            public RootObjectProvider(object root) => RootObject = root;
            public object RootObject { get; }
        }

        sealed class LineInfoProvider : IXmlLineInfoProvider
        {
            public LineInfoProvider(IXmlLineInfo lineInfo) => XmlLineInfo = lineInfo;
            public IXmlLineInfo XmlLineInfo { get; }
        }
    }

    /// <summary>Maps an XML namespace (XmlnsDefinition uri or clr-namespace) and a name to a loaded type.</summary>
    static class XmlnsTypes
    {
        public static Type Find(string xmlns, string name, Assembly local)
        {
            var assemblies = Assemblies(local);
            if (xmlns.StartsWith("clr-namespace:", StringComparison.Ordinal) || xmlns.StartsWith("using:", StringComparison.Ordinal))
            {
                var clr = xmlns.Substring(xmlns.IndexOf(':') + 1).Split(';')[0];
                if (clr == "System")
                    return Type.GetType("System." + name);
                return assemblies.Select(a => a.GetType(clr + "." + name)).FirstOrDefault(t => t != null);
            }
            foreach (var assembly in assemblies)
                foreach (var definition in assembly.GetCustomAttributes().Where(a => a.GetType().Name == "XmlnsDefinitionAttribute"))
                {
                    var props = definition.GetType();
                    if ((string)props.GetProperty("XmlNamespace")?.GetValue(definition) != xmlns)
                        continue;
                    var clr = (string)props.GetProperty("ClrNamespace")?.GetValue(definition);
                    var type = assembly.GetType(clr + "." + name);
                    if (type != null)
                        return type;
                }
            return null;
        }

        static readonly HashSet<Assembly> Loaded = new HashSet<Assembly>();

        static IEnumerable<Assembly> Assemblies(Assembly local)
        {
            lock (Loaded)
            {
                if (local != null && Loaded.Add(local))
                    foreach (var reference in local.GetReferencedAssemblies())
                    {
                        try
                        {
                            Assembly.Load(reference);
                        }
                        catch (Exception)
                        {
                        }
                    }
            }
            return new[] { local }.Where(a => a != null).Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)).Distinct();
        }
    }

    /// <summary>Finds the embedded .xaml of a type or of a project path through the XamlResourceId attributes of an assembly.</summary>
    static class XamlResources
    {
        public sealed class Entry
        {
            public string Xaml;
            public string Path;
            public Type Type;
        }

        public static Entry Find(Type type)
        {
            var attribute = type.Assembly.GetCustomAttributes<XamlResourceIdAttribute>().FirstOrDefault(a => a.Type == type);
            if (attribute != null)
                return Read(type.Assembly, attribute);
            foreach (var name in type.Assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
            {
                var xaml = ReadResource(type.Assembly, name);
                if (xaml.Contains($"Class=\"{type.FullName}\""))
                    return new Entry { Xaml = xaml, Path = name, Type = type };
            }
            return null;
        }

        public static Entry FindByPath(Assembly assembly, string path)
        {
            path = path.Replace('\\', '/').TrimStart('/');
            var attributes = assembly.GetCustomAttributes<XamlResourceIdAttribute>().ToList();
            var attribute = attributes.FirstOrDefault(a => a.Path == path)
                ?? attributes.FirstOrDefault(a => a.Path.EndsWith("/" + path, StringComparison.OrdinalIgnoreCase))
                ?? attributes.FirstOrDefault(a => System.IO.Path.GetFileName(a.Path) == System.IO.Path.GetFileName(path));
            return attribute == null ? null : Read(assembly, attribute);
        }

        static Entry Read(Assembly assembly, XamlResourceIdAttribute attribute)
            => new Entry { Xaml = ReadResource(assembly, attribute.ResourceId), Path = attribute.Path, Type = attribute.Type };

        static string ReadResource(Assembly assembly, string name)
        {
            using (var stream = assembly.GetManifestResourceStream(name) ?? throw new XamlParseException($"No embedded resource {name} in {assembly.GetName().Name}", null))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }

    /// <summary>Turns XAML attribute text into values of the target type, as the Xamarin.Forms type converters do.</summary>
    static class XamlConverter
    {
        public static object ConvertTo(object value, Type type)
        {
            if (value == null || type == typeof(object) || type.IsInstanceOfType(value))
                return value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value is string text)
                return FromString(text, target);
            if (target.IsInstanceOfType(value))
                return value;
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target) && !target.IsEnum)
                return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            var implicitOperator = target.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Concat(value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == target && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            return implicitOperator != null ? implicitOperator.Invoke(null, new[] { value }) : value;
        }

        public static object FromString(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            var value = text.Trim();
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, value.Replace('|', ',').Split('.').Last(), true);
            if (type == typeof(double) && Enum.TryParse(value, out NamedSize namedSize) && !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                return Device.GetNamedSize(namedSize);
            if (type.IsPrimitive || type == typeof(decimal))
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            if (type == typeof(Color))
                return value.StartsWith("#", StringComparison.Ordinal) ? Color.FromHex(value) : NamedMember(typeof(Color), value.Replace("Color.", string.Empty));
            if (type == typeof(Brush) || type == typeof(SolidColorBrush))
                return new SolidColorBrush((Color)FromString(value, typeof(Color)));
            if (type == typeof(Thickness))
            {
                var n = Numbers(value);
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(CornerRadius))
            {
                var n = Numbers(value);
                return n.Length == 1 ? new CornerRadius(n[0]) : new CornerRadius(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(GridLength))
                return GridLengthFrom(value);
            if (type == typeof(RowDefinitionCollection))
            {
                var rows = new RowDefinitionCollection();
                foreach (var part in value.Split(','))
                    rows.Add(new RowDefinition(GridLengthFrom(part.Trim())));
                return rows;
            }
            if (type == typeof(ColumnDefinitionCollection))
            {
                var columns = new ColumnDefinitionCollection();
                foreach (var part in value.Split(','))
                    columns.Add(new ColumnDefinition(GridLengthFrom(part.Trim())));
                return columns;
            }
            if (type == typeof(Point))
            {
                var n = Numbers(value);
                return new Point(n[0], n[1]);
            }
            if (type == typeof(Size))
            {
                var n = Numbers(value);
                return new Size(n[0], n[1]);
            }
            if (type == typeof(Rectangle))
            {
                var n = Numbers(value);
                return new Rectangle(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(TimeSpan))
                return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
            if (type == typeof(DateTime))
                return DateTime.Parse(value, CultureInfo.InvariantCulture);
            if (type == typeof(Uri))
                return new Uri(value, UriKind.RelativeOrAbsolute);
            if (typeof(ImageSource).IsAssignableFrom(type))
                return (ImageSource)value;
            var named = NamedMember(type, value, false);
            if (named != null)
                return named;
            var parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null)
                return parse.Invoke(null, new object[] { value });
            var implicitOperator = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType == typeof(string));
            if (implicitOperator != null)
                return implicitOperator.Invoke(null, new object[] { text });
            var ctor = type.GetConstructor(new[] { typeof(string) });
            if (ctor != null)
                return ctor.Invoke(new object[] { text });
            throw new FormatException($"Cannot convert \"{text}\" into {type}");
        }

        static object NamedMember(Type type, string name, bool required = true)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase;
            var field = type.GetField(name, flags);
            if (field != null && type.IsAssignableFrom(field.FieldType))
                return field.GetValue(null);
            var property = type.GetProperty(name, flags);
            if (property != null && type.IsAssignableFrom(property.PropertyType))
                return property.GetValue(null);
            return required ? throw new FormatException($"{name} is not a {type.Name}") : null;
        }

        static double[] Numbers(string value)
            => value.Split(',').Select(p => double.Parse(p.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();

        static GridLength GridLengthFrom(string value)
        {
            if (string.Equals(value, "Auto", StringComparison.OrdinalIgnoreCase))
                return GridLength.Auto;
            if (value.EndsWith("*", StringComparison.Ordinal))
                return new GridLength(value.Length == 1 ? 1 : double.Parse(value.TrimEnd('*'), NumberStyles.Float, CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture));
        }
    }
}
