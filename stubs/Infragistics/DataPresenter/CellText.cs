// Stand-in for the grid library's display formatting (namespace Infragistics.DataPresenter): the
// text that a cell, a size calculation or the Excel export gives for a value.
using System;
using System.Globalization;
using System.Windows.Data;

namespace Infragistics.DataPresenter
{
    internal static class CellText
    {
        internal static readonly IValueConverter Converter = new TextConverter();

        /// <summary>Text of a value as a cell shows it: dates without a time of day as date only.</summary>
        internal static string Format(object value)
        {
            if (value is DateTime date && date.TimeOfDay == TimeSpan.Zero) return date.ToString("d", CultureInfo.CurrentCulture);
            return Convert.ToString(value, CultureInfo.CurrentCulture) ?? "";
        }

        private class TextConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Format(value);

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
        }
    }
}
