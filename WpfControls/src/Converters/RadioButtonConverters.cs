/*
 * Two radio-button converters. One binds a button's IsChecked to a bool, optionally inverted. The
 * other checks a button when the bound value equals that button's ConverterParameter. In both,
 * only a checked button writes back. Binding.DoNothing on uncheck keeps a group's other buttons
 * from overwriting the value the checked one just set.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WpfControls.Converters
{
    /// <summary>
    /// ConvertBack returns Binding.DoNothing for an unchecked button, so unchecking never writes
    /// back. Only the checked button writes its value.
    /// </summary>
    public class RadioButtonBoolConverter : IValueConverter
    {
        /// <summary>
        /// When true, the button is checked while the bound bool is false. For example, with
        /// Inverse set and a bound value of false, Convert returns true, and checking the button
        /// writes false back.
        /// </summary>
        public bool Inverse { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var boolValue = value != null && (bool)value;
            return Inverse ? !boolValue : boolValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var boolValue = value != null && (bool)value;
            if (!boolValue)
            {
                return Binding.DoNothing;
            }
            return !Inverse;
        }
    }

    public class RadioButtonCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns true when the bound value equals this button's parameter, false otherwise,
            // and null when the bound value is null.
            return value == null ? null : value.Equals(parameter) as bool?;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Checking a button writes its parameter to the source. For example, buttons with
            // parameters A and B write A or B depending on which one is checked.
            return (value != null && value.Equals(true)) ? parameter : Binding.DoNothing;
        }
    }
}
