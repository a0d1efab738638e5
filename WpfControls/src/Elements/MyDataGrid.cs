using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace WpfControls.Elements
{
    public class MyDataGrid : DataGrid
    {
        protected override void OnAutoGeneratingColumn(DataGridAutoGeneratingColumnEventArgs e)
        {
            // The descriptor is cast directly, so auto-generation here assumes PropertyDescriptor
            // metadata.
            if (!((PropertyDescriptor)e.PropertyDescriptor).IsBrowsable)
                e.Cancel = true;

            var header = GetPropertyDisplayName(e.PropertyDescriptor);
            if (!string.IsNullOrEmpty(header))
                e.Column.Header = header;

            //DateTimePicker erstellen
            if (e.PropertyType == typeof(DateTime) ||
                e.PropertyType == typeof(DateTime?))
            {
                // The replacement column reuses the generated header and the same Binding object.
                // Setting StringFormat on that shared binding makes the new column display values
                // such as 24.12.2023 under a German culture.
                if (e.Column is DataGridTextColumn col)
                {
                    DataGridDateColumn column = new DataGridDateColumn();
                    column.Header = col.Header;
                    column.Binding = col.Binding;
                    col.Binding.StringFormat = "{0:d}";
                    e.Column = column;
                }
            }

            base.OnAutoGeneratingColumn(e);
        }

        private static string GetPropertyDisplayName(object descriptor)
        {
            if (descriptor is PropertyDescriptor pd)
            {
                if (pd.Attributes[typeof(DisplayNameAttribute)] is DisplayNameAttribute attr &&
                    !Equals(attr, DisplayNameAttribute.Default))
                {
                    return attr.DisplayName;
                }
            }

            return null;
        }
    }
}
