/*
 * A DataGrid column for numbers. It shows a right-aligned TextBlock and edits in a SelectTextBox
 * bound to Text, with styles set up the same way as in DataGridDateColumn. While a cell is edited,
 * the column records the text it had on gaining focus. When focus leaves, text that does not parse
 * as a double is replaced by that recorded text. The recorded text lives in one instance field
 * shared by every cell of the column.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WpfControls.Elements
{
    public class DataGridDoubleColumn : DataGridBoundColumn
    {

        private static Style _editingStyle;
        private static Style _style;

        /// <summary>
        /// Text of the editor at its most recent GotFocus. It is shared by all cells of this
        /// column, so it always reflects the last editor that gained focus.
        /// </summary>
        private string _textByGotFocus;

        public DataGridDoubleColumn()
            : base()
        { }

        /// <summary>
        /// Installs the shared default styles as the fallbacks for ElementStyle and
        /// EditingElementStyle of this column type.
        /// </summary>
        static DataGridDoubleColumn()
        {
            DataGridBoundColumn.ElementStyleProperty.OverrideMetadata(typeof(DataGridDoubleColumn),
                new FrameworkPropertyMetadata(DefaultElementStyle));
            DataGridBoundColumn.EditingElementStyleProperty.OverrideMetadata(
                typeof(DataGridDoubleColumn), new FrameworkPropertyMetadata(DefaultEditingElementStyle));
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            TextBlock textBlock = new TextBlock();
            ApplyStyle(false, false, textBlock);
            ApplyBinding(textBlock, TextBlock.TextProperty);
            return textBlock;
        }

        protected override FrameworkElement GenerateEditingElement(System.Windows.Controls.DataGridCell cell, object dataItem)
        {
            var textBox = new SelectTextBox();
            ApplyStyle(true, false, textBox);
            // Binding Text means the value passes through text and the binding's own conversion.
            // Txt_LostFocus is what rejects non-numeric text.
            ApplyBinding(textBox, TextBox.TextProperty);

            return textBox;
        }

        private void ApplyStyle(bool isEditing, bool defaultToElementStyle, FrameworkElement element)
        {
            var style = PickStyle(isEditing, defaultToElementStyle);
            if (style != null)
            {
                element.Style = style;
            }
        }

        private void ApplyBinding(DependencyObject target, DependencyProperty property)
        {
            // With no Binding set, any existing binding on the element is cleared.
            var binding = Binding;
            if (binding != null)
            {
                BindingOperations.SetBinding(target, property, binding);
            }
            else
            {
                BindingOperations.ClearBinding(target, property);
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
        /// Attaches the focus handlers to the editor each time a cell enters edit mode, then defers
        /// to the base implementation for its normal preparation.
        /// </summary>
        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            var b = editingElement as SelectTextBox;
            if (b != null) {
                b.GotFocus += Txt_GotFocus;
                b.LostFocus += Txt_LostFocus;
            }

            return base.PrepareCellForEdit(editingElement, editingEventArgs);
        }

        private void Txt_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is SelectTextBox txtBox)
            {
                _textByGotFocus = txtBox.Text;
            }
        }

        private void Txt_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is SelectTextBox txtBox)
            {
                // TryParse uses the current culture. Under a German culture "12,5" is accepted and
                // kept, while "abc" is rejected and the text reverts to what it was when the
                // editor gained focus.
                if (!double.TryParse(txtBox.Text, out var dValue))
                {
                    txtBox.Text = _textByGotFocus;
                }
            }
        }

        public static Style DefaultEditingElementStyle
        {
            get
            {
                if (_editingStyle == null)
                {

                    // The editing style targets SelectTextBox, so it is suited to the editor built
                    // in GenerateEditingElement.
                    var style = new Style(typeof(SelectTextBox));
                    style.Setters.Add(new Setter(SelectTextBox.HorizontalAlignmentProperty, HorizontalAlignment.Right));
                    style.Setters.Add(new Setter(SelectTextBox.VerticalAlignmentProperty, VerticalAlignment.Center));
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
                    style.Setters.Add(new Setter(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right));
                    style.Setters.Add(new Setter(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center));
                    // Sealed so the single cached instance can be shared by all columns of this
                    // type.
                    style.Seal();
                    _style = style;
                }
                return _style;
            }
        }
    }
}
