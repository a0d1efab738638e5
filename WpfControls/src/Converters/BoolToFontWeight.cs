/*
 * Maps a bound bool to one of two configurable font weights and maps those two weights back to
 * bool. Any other input gives null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WpfControls.Converters
{
    [ValueConversion(typeof(bool), typeof(FontWeight))]
    public class BoolToFontWeight : IValueConverter
    {
        public FontWeight TrueValue { get; set; }
        public FontWeight FalseValue { get; set; }

        /// <summary>
        /// The defaults make true render bold and false render normal. Either property can be
        /// overridden where the converter is declared.
        /// </summary>
        public BoolToFontWeight()
        {
            TrueValue = FontWeights.Bold;
            FalseValue = FontWeights.Normal;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and any non-bool value yield null instead of a weight.
            if (!(value is bool))
                return null;

            return (bool)value ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the two configured weights convert back. TrueValue is tested first, so if both
            // properties hold the same weight the result is true. Any other weight yields null.
            if (Equals(value, TrueValue))
                return true;
            if (System.Object.Equals(value, FalseValue))
                return false;

            return null;
        }
    }
}
