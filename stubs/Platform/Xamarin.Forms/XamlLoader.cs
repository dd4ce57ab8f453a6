// Stand-in for the Xamarin.Forms package, written for this app: loads the app's embedded XAML at run time,
// where Xamarin.Forms would have compiled it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public enum XamlCompilationOptions { Compile }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { }
    }

    class XamlLoader
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";

        readonly Dictionary<string, object> _names;
        readonly List<object> _ancestors;

        XamlLoader(Dictionary<string, object> names, IEnumerable<object> ancestors)
        {
            _names = names;
            _ancestors = ancestors.ToList();
        }

        public static void Load(object root)
        {
            var type = root.GetType();
            var xaml = type.Assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml"))
                .Select(n => XDocument.Load(type.Assembly.GetManifestResourceStream(n)).Root)
                .FirstOrDefault(e => (string)e.Attribute(X + "Class") == type.FullName)
                ?? throw new InvalidOperationException("No XAML with x:Class " + type.FullName);
            new XamlLoader(new Dictionary<string, object>(), new object[0]).Apply(root, xaml);
        }

        // A DataTemplate's content, created per item with the names and resources of the page that declared it.
        internal static object Create(XElement element, Dictionary<string, object> names, IEnumerable<object> ancestors) =>
            new XamlLoader(names, ancestors).Create(element);

        object Create(XElement element)
        {
            if (element.Name.LocalName == "OnPlatform")
                return null; // the phone is no platform that OnPlatform names
            // Templates share this page's names, so an x:Name inside one is overwritten by each
            // item created, where Xamarin.Forms gives each template instance its own name scope.
            if (element.Name.LocalName == "DataTemplate")
                return new DataTemplate(element.Elements().First(), _names, _ancestors);
            var arguments = element.Element(X + "Arguments")?.Elements().Select(Create).ToArray() ?? new object[0];
            var instance = Activator.CreateInstance(FindType(element.Name.Namespace, element.Name.LocalName), arguments);
            Apply(instance, element);
            return instance;
        }

        void Apply(object target, XElement element)
        {
            _ancestors.Insert(0, target);
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace != X))
                SetProperty(target, attribute.Name, Value(attribute.Value, element));
            // Names are recorded only for x:Reference, and no field of the root is set, where
            // Xamarin.Forms code-behind gets a field for each x:Name.
            if (element.Attribute(X + "Name") is XAttribute name)
                _names[name.Value] = target;
            var content = new List<XElement>();
            foreach (var child in element.Elements().Where(e => e.Name != X + "Arguments"))
            {
                if (child.Name.LocalName.Contains('.'))
                    Attach(target, child.Name.LocalName.Split('.')[1], child.Elements());
                else
                    content.Add(child);
            }
            if (content.Count > 0)
                Attach(target, target.GetType().GetCustomAttribute<ContentPropertyAttribute>(true)?.Name, content);
            _ancestors.RemoveAt(0);
        }

        // Children of a property element, or content: added to a collection, set, or kept by name.
        void Attach(object target, string property, IEnumerable<XElement> elements)
        {
            var children = elements.Select(e => (value: Create(e), key: (string)e.Attribute(X + "Key"))).Where(c => c.value != null).ToList();
            foreach (var child in children)
                if (child.value is Element element && target is Element parent)
                    element.Parent = parent;
            if (property == null && target is IDictionary dictionary)
            {
                foreach (var child in children)
                    dictionary[child.key ?? ((Style)child.value).TargetType] = child.value;
                return;
            }
            var clrProperty = target.GetType().GetProperty(property ?? throw new InvalidOperationException(target.GetType().Name + " has no content property"));
            if (clrProperty?.GetValue(target) is IList list && !clrProperty.PropertyType.IsInstanceOfType(children.FirstOrDefault().value))
                children.ForEach(c => list.Add(c.value));
            else if (children.Count > 0)
                SetProperty(target, property, children.Count == 1 ? children[0].value : children.Select(c => c.value).ToList());
        }

        void SetProperty(object target, XName name, object value)
        {
            var parts = name.LocalName.Split('.');
            if (parts.Length == 2)
            {
                SetAttached(target, name.Namespace == XNamespace.None ? XNamespace.Get(Forms) : name.Namespace, parts[0], parts[1], value);
                return;
            }
            var property = target.GetType().GetProperty(parts[0]);
            if (value is Binding binding && (property == null || !property.PropertyType.IsAssignableFrom(typeof(Binding))))
                ((BindableObject)target).SetBinding(parts[0], binding);
            else if (property != null && property.CanWrite)
                property.SetValue(target, value is string text ? Binding.ConvertText(text, property.PropertyType) : value);
            else if (target is BindableObject bindable)
                bindable.SetValue(parts[0], value);
            else
                throw new InvalidOperationException($"{target.GetType().Name} has no property {parts[0]}");
        }

        // Owner.Prop: through the owner's PropProperty or SetProp, else kept by name.
        void SetAttached(object target, XNamespace ns, string owner, string name, object value)
        {
            var type = FindType(ns, owner, false);
            var property = type?.GetField(name + "Property")?.GetValue(null) as BindableProperty;
            var setter = type?.GetMethod("Set" + name);
            var bindable = (BindableObject)target;
            if (value is Binding binding)
                bindable.SetBinding(property?.PropertyName ?? owner + "." + name, binding);
            else if (setter != null)
                setter.Invoke(null, new[] { target, value is string text ? Binding.ConvertText(text, setter.GetParameters()[1].ParameterType) : value });
            else
                bindable.SetValue(property?.PropertyName ?? owner + "." + name, value);
        }

        object Value(string text, XElement scope)
        {
            if (!text.StartsWith("{"))
                return text;
            int position = 0;
            return MarkupExtension(text, ref position, scope);
        }

        // {Name positional, Key=Value, Key={Nested}, Key='quoted'}
        object MarkupExtension(string text, ref int i, XElement scope)
        {
            int start = ++i;
            while (!" ,}".Contains(text[i]))
                i++;
            var name = text.Substring(start, i - start);
            var positional = new List<object>();
            var named = new List<(string key, object value)>();
            while (text[i] != '}')
            {
                if (text[i] == ',' || text[i] == ' ')
                {
                    i++;
                    continue;
                }
                var token = Token(text, ref i, scope);
                if (text[i] == '=')
                {
                    i++;
                    named.Add(((string)token, Token(text, ref i, scope)));
                }
                else
                    positional.Add(token);
            }
            i++;
            if (name == "StaticResource")
                return FindResource((string)positional[0]);
            if (name == "x:Reference")
                return _names.TryGetValue((string)positional[0], out var reference) ? reference : throw new InvalidOperationException("No x:Name " + positional[0]);
            var prefix = name.Contains(':') ? name.Split(':')[0] : null;
            var local = name.Split(':').Last();
            // The x prefix maps to no CLR namespace here, so x:Static, x:Type and x:Null throw,
            // unlike in Xamarin.Forms.
            var type = FindType(prefix == null ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(prefix), local, false)
                ?? FindType(prefix == null ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(prefix), local + "Extension");
            var instance = Activator.CreateInstance(type);
            if (positional.Count > 0)
                SetProperty(instance, type.GetCustomAttribute<ContentPropertyAttribute>(true).Name, positional[0]);
            foreach (var (key, value) in named)
                SetProperty(instance, key, value);
            // ProvideValue gets a null service provider, where Xamarin.Forms passes one that
            // extensions can query.
            return instance is IMarkupExtension extension ? extension.ProvideValue(null) : instance;
        }

        object Token(string text, ref int i, XElement scope)
        {
            while (text[i] == ' ')
                i++;
            if (text[i] == '{')
                return MarkupExtension(text, ref i, scope);
            if (text[i] == '\'')
            {
                int end = text.IndexOf('\'', i + 1);
                var quoted = text.Substring(i + 1, end - i - 1);
                i = end + 1;
                return quoted;
            }
            int start = i;
            while (!",=}".Contains(text[i]))
                i++;
            return text.Substring(start, i - start).Trim();
        }

        // Up the tree being loaded, then the application.
        object FindResource(string key)
        {
            foreach (var resources in _ancestors.OfType<Element>().Select(e => e.Resources).Append(Application.Current?.Resources))
                if (resources != null && resources.TryGetValue(key, out var value))
                    return value;
            throw new InvalidOperationException("No resource " + key);
        }

        const string Forms = "http://xamarin.com/schemas/2014/forms";

        static Type FindType(XNamespace ns, string name, bool required = true)
        {
            // The assembly part is dropped and all loaded assemblies are searched, so a type in an
            // assembly not yet loaded is not found, where Xamarin.Forms loads the named assembly.
            var clr = ns.NamespaceName == Forms ? "Xamarin.Forms" : ns.NamespaceName.Replace("clr-namespace:", "").Split(';')[0];
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(clr + "." + name)).FirstOrDefault(t => t != null);
            if (type == null && required)
                throw new InvalidOperationException($"No type {clr}.{name}");
            return type;
        }
    }
}

namespace Xamarin.Forms
{
    public class DataTemplate
    {
        readonly System.Xml.Linq.XElement _content;
        readonly Dictionary<string, object> _names;
        readonly IEnumerable<object> _ancestors;

        internal DataTemplate(System.Xml.Linq.XElement content, Dictionary<string, object> names, IEnumerable<object> ancestors)
        {
            _content = content;
            _names = names;
            _ancestors = ancestors.ToList();
        }

        public object CreateContent() => Xaml.XamlLoader.Create(_content, _names, _ancestors);
    }
}
