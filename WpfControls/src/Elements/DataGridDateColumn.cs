/*
 * A DataGrid column that shows a bound value in a TextBlock and edits it in a MyDatePicker bound
 * to SelectedDate. The static constructor overrides the ElementStyle and EditingElementStyle
 * defaults for this type with two lazily built, sealed styles. Those styles are stored in static
 * fields and shared by every instance. Each generated element gets the column's style through
 * PickStyle and the column's Binding through ApplyBinding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WpfControls.Elements
{
    public class DataGridDateColumn : DataGridBoundColumn
    {

        /// <summary>
        /// Static caches for the default styles. They are filled on first access, which happens in
        /// the static constructor.
        /// </summary>
        private static Style _editingStyle;
        private static Style _style;

        public DataGridDateColumn()
            : base()
        { }
        static DataGridDateColumn()
        {
            // Overriding the metadata makes these styles the fallback whenever a column instance
            // does not set its own ElementStyle or EditingElementStyle.
            DataGridBoundColumn.ElementStyleProperty.OverrideMetadata(typeof(DataGridDateColumn),
                new FrameworkPropertyMetadata(DefaultElementStyle));
            DataGridBoundColumn.EditingElementStyleProperty.OverrideMetadata(
                typeof(DataGridDateColumn), new FrameworkPropertyMetadata(DefaultEditingElementStyle));
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            TextBlock textBlock = new TextBlock();
            // With defaultToElementStyle false, the display element only ever gets ElementStyle.
            ApplyStyle(false, false, textBlock);
            ApplyBinding(textBlock, TextBlock.TextProperty);
            return textBlock;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var datePicker = new MyDatePicker();
            ApplyStyle(true, false, datePicker);
            // The editor binds to SelectedDate, so the source value goes through the date picker's
            // selected date rather than through text.
            ApplyBinding(datePicker, DatePicker.SelectedDateProperty);
            return datePicker;
        }

        /// <summary>
        /// Leaves the element's own style in place when no style is resolved.
        /// </summary>
        private void ApplyStyle(bool isEditing, bool defaultToElementStyle, FrameworkElement element)
        {
            var style = PickStyle(isEditing, defaultToElementStyle);
            if (style != null)
            {
                element.Style = style;
            }
        }

        private Style PickStyle(bool isEditing, bool defaultToElementStyle)
        {
            var style = isEditing ? EditingElementStyle : ElementStyle;

            // if we are asked to defaultToElementStyle and there was no EditingElementStyle set, we'll
            // want to use the ElementStyle if there is one
            if (isEditing && defaultToElementStyle && style == null)
            {
                style = ElementStyle;
            }

            return style;
        }

        /// <summary>
        /// A column with no Binding clears any binding on the element, so a recycled element keeps
        /// no stale binding.
        /// </summary>
        private void ApplyBinding(DependencyObject target, DependencyProperty property)
        {
            BindingBase binding = Binding;
            if (binding != null)
            {
                BindingOperations.SetBinding(target, property, binding);
            }
            else
            {
                BindingOperations.ClearBinding(target, property);
            }
        }

        public static Style DefaultEditingElementStyle
        {
            get
            {
                if (_editingStyle == null)
                {

                    var style = new Style(typeof(DatePicker));
                    style.Setters.Add(new Setter(DatePicker.HorizontalAlignmentProperty, HorizontalAlignment.Left));
                    style.Setters.Add(new Setter(DatePicker.VerticalAlignmentProperty, VerticalAlignment.Center));
                    // Sealing makes the style immutable, which lets one instance be shared by all
                    // columns of this type.
                    style.Seal();
                    _editingStyle = style;
                }
                return _editingStyle;
            }
        }

        public static Style DefaultElementStyle
        {
            get
            {
                if (_style == null)
                {

                    var style = new Style(typeof(TextBlock));
                    style.Setters.Add(new Setter(TextBlock.MarginProperty, new Thickness(2, 2, 2, 2)));
                    style.Seal();
                    _style = style;
                }
                return _style;
            }
        }
    }
}
