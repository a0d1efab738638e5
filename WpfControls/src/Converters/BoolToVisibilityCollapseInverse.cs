/*
 * Maps a bound bool to Visibility with the usual sense reversed: true hides the element and false
 * shows it. ConvertBack restores the bool from those same two values.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WpfControls.Converters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    class BoolToVisibilityCollapseInverse : IValueConverter
    {
        public Visibility TrueValue { get; set; }
        public Visibility FalseValue { get; set; }

        /// <summary>
        /// Defaults: true becomes Collapsed and false becomes Visible. Both can be reassigned to
        /// other Visibility values.
        /// </summary>
        public BoolToVisibilityCollapseInverse()
        {
            this.TrueValue = Visibility.Collapsed;
            this.FalseValue = Visibility.Visible;
        }

        public object Convert(
            object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and any non-bool value yield null.
            if (!(value is bool))
                return null;

            return (bool)value ? TrueValue : FalseValue;
        }

        public object ConvertBack(
            object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The reverse mapping checks TrueValue first. With the defaults, Collapsed gives false
            // and Visible gives true, while Hidden matches neither and yields null.
            if (System.Object.Equals(value, TrueValue))
                return false;
            if (System.Object.Equals(value, FalseValue))
                return true;

            return null;
        }
    }
}
