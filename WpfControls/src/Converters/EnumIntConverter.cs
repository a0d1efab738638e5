/*
 * Converts an enum value to its integer and back. The binding's ConverterParameter must be the
 * enum Type. The value's string form is parsed with Enum.Parse, so both a member name and a
 * numeric string are accepted. For example, a member "Red" defined as 2 converts to 2, and 2
 * converts back to Red.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WpfControls.Converters
{
    public class EnumIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = 0;

            var enums = parameter as Type;

            // A missing Type parameter or a null value gives 0 rather than an exception.
            if (enums != null && value != null)
            {
                result = (int)System.Enum.Parse(enums, value.ToString());
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            System.Enum result = null;

            var enums = parameter as Type;

            // A missing Type parameter or a null value gives null instead of an enum member.
            if (enums != null && value != null)
            {
                result = (System.Enum)System.Enum.Parse(enums, value.ToString());
            }

            return result;
        }
    }
}
