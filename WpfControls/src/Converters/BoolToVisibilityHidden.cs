/*
 * Converts a bool to a Visibility for WPF bindings: Visible for true and Hidden for false by
 * default, so a hidden element keeps its layout space. Both results can be set. Non-bool input
 * yields null, and ConvertBack returns true or false only for a Visibility equal to one of the two
 * settings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WpfControls.Converters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibilityHidden : IValueConverter
    {
        public Visibility TrueValue { get; set; }
        public Visibility FalseValue { get; set; }

        public BoolToVisibilityHidden()
        {
            TrueValue = Visibility.Visible;
            FalseValue = Visibility.Hidden;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool)) return null;
            return (bool)value ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Equals(value, TrueValue))
                return true;
            if (Equals(value, FalseValue))
                return false;
            return null;
        }
    }
}
