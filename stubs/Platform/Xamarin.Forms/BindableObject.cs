// Stand-in for the Xamarin.Forms package, written for this app: values kept by property name, bindings read
// through when a value is read, so what the phone shows is always current.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Xamarin.Forms
{
    public class BindableObject
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        readonly Dictionary<string, Binding> _bindings = new Dictionary<string, Binding>();

        public object BindingContext
        {
            get => _values.TryGetValue(nameof(BindingContext), out var context) ? context : (this as Element)?.Parent?.BindingContext;
            set => _values[nameof(BindingContext)] = value;
        }

        public object GetValue(string name) =>
            _bindings.TryGetValue(name, out var binding) ? binding.GetValue(this) : _values.TryGetValue(name, out var value) ? value : null;

        // A bound value is written back to its source unless the binding is one way.
        public void SetValue(string name, object value)
        {
            // Default is treated as two-way for every property, where Xamarin.Forms takes each
            // property's own default mode, mostly one-way.
            if (_bindings.TryGetValue(name, out var binding) && binding.Mode != BindingMode.OneWay)
                binding.SetValue(this, value);
            else
                _values[name] = value;
        }

        public void SetBinding(string name, Binding binding) => _bindings[name] = binding;

        public object GetValue(BindableProperty property) => GetValue(property.PropertyName) ?? property.DefaultValue;
    }

    public class BindableProperty
    {
        public string PropertyName { get; private set; }
        public object DefaultValue { get; private set; }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue) =>
            new BindableProperty { PropertyName = propertyName, DefaultValue = defaultValue };
    }

    public enum BindingMode { Default, OneWay }

    [ContentProperty(nameof(Path))]
    public class Binding
    {
        public string Path { get; set; }
        public BindingMode Mode { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string StringFormat { get; set; }
        public object Source { get; set; }

        string[] Parts => Path == null || Path == "." ? new string[0] : Path.Split('.');

        static object Walk(object source, IEnumerable<string> parts)
        {
            foreach (var part in parts)
                source = source?.GetType().GetProperty(part)?.GetValue(source);
            return source;
        }

        internal object GetValue(BindableObject target)
        {
            var value = Walk(Source ?? target.BindingContext, Parts);
            if (Converter != null)
                value = Converter.Convert(value, typeof(object), ConverterParameter, CultureInfo.CurrentCulture);
            return StringFormat == null ? value : string.Format(StringFormat, value);
        }

        // Text is converted to the source's type; the source is left alone when it doesn't convert.
        internal void SetValue(BindableObject target, object value)
        {
            var owner = Walk(Source ?? target.BindingContext, Parts.Take(Parts.Length - 1));
            var property = owner?.GetType().GetProperty(Parts.Last());
            if (property == null)
                return;
            if (Converter != null)
                value = Converter.ConvertBack(value, property.PropertyType, ConverterParameter, CultureInfo.CurrentCulture);
            try
            {
                property.SetValue(owner, value is string text ? ConvertText(text, property.PropertyType) : value);
            }
            catch (FormatException) { }
            catch (OverflowException) { }
        }

        internal static object ConvertText(string text, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (underlying != null && text == "")
                return null;
            underlying = underlying ?? type;
            return underlying.IsEnum ? Enum.Parse(underlying, text) : Convert.ChangeType(text, underlying, CultureInfo.InvariantCulture);
        }
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}
