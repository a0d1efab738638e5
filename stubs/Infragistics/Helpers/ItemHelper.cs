// Stand-in for the grid library's data helpers (namespace Infragistics.Windows.Helpers): reading
// the properties of the data items that a grid shows.
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Infragistics.Windows.Helpers
{
    internal static class ItemHelper
    {
        /// <summary>The item's properties; items with their own type descriptor (DataRowView) give theirs.</summary>
        internal static PropertyDescriptorCollection GetProperties(object item)
        {
            return item is ICustomTypeDescriptor ? TypeDescriptor.GetProperties(item) : TypeDescriptor.GetProperties(item.GetType());
        }

        /// <summary>A property that holds child items (a list of items, not a string or byte array).</summary>
        internal static bool IsChildList(PropertyDescriptor property)
        {
            var type = property.PropertyType;
            return typeof(IEnumerable).IsAssignableFrom(type) && type != typeof(string) && type != typeof(byte[]);
        }

        internal static object GetValue(object item, string name)
        {
            if (item == null || string.IsNullOrEmpty(name)) return null;
            return GetProperties(item)[name]?.GetValue(item);
        }

        /// <summary>The value that <paramref name="binding"/> gives when its source is <paramref name="item"/>.</summary>
        internal static object Evaluate(BindingBase binding, object item)
        {
            if (item == null || !(binding is Binding b)) return null;
            var holder = new ValueHolder();
            BindingOperations.SetBinding(holder, ValueHolder.ValueProperty, Copy(b, item, BindingMode.OneWay));
            var value = holder.GetValue(ValueHolder.ValueProperty);
            BindingOperations.ClearBinding(holder, ValueHolder.ValueProperty);
            return value;
        }

        /// <summary>The binding <paramref name="b"/> with <paramref name="item"/> as its source.</summary>
        internal static Binding Copy(Binding b, object item, BindingMode mode)
        {
            return new Binding
            {
                Path = b.Path,
                Source = item,
                Mode = mode,
                Converter = b.Converter,
                ConverterParameter = b.ConverterParameter,
                ConverterCulture = b.ConverterCulture ?? CultureInfo.CurrentCulture
            };
        }

        private class ValueHolder : DependencyObject
        {
            internal static readonly DependencyProperty ValueProperty =
                DependencyProperty.Register("Value", typeof(object), typeof(ValueHolder));
        }
    }
}
