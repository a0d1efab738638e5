/*
 * Converts between a Color and a SolidColorBrush of that color in both directions. Inputs of the
 * wrong type fall back to a new default-constructed brush, or to the default Color, rather than
 * null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace WpfControls.Converters
{
    public class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)

        {

            // A fresh empty brush is returned when the value is not a Color, so the binding always
            // gets a brush.
            var castBrush = new SolidColorBrush();
            Color c;

            if (value is Color val)
            {
                c = val;
                castBrush = new SolidColorBrush(c);
            }

            return castBrush;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)

        {

            // Any value that is not a SolidColorBrush, including null, converts back to
            // default(Color).
            var color = default(Color);

            if (value is SolidColorBrush brush)
            {

                color = brush.Color;

            }



            return color;

        }
    }
}
