/*
 * Inverts a bound Boolean in both directions. The lifted `!` on a nullable bool turns null, or any
 * value that is not a Boolean, into null rather than into a bool.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WpfControls.Converters
{
    [ValueConversion(typeof(Boolean), typeof(Boolean))]
    public class BoolNegativ : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value as Boolean?);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value as Boolean?);
        }
    }
}
