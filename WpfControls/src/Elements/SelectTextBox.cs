/*
 * A TextBox that selects all its text whenever it gains keyboard focus or is double-clicked. A
 * first mouse click on an unfocused box only focuses it, so the click does not place the caret and
 * clear the selection. All three handlers are registered with handledEventsToo set, so they run
 * even when other handlers already marked the event handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WpfControls.Elements
{
    public class SelectTextBox : TextBox
    {
        public SelectTextBox()
        {
            // Select all text when control gets keyboard focus...
            AddHandler(PreviewMouseLeftButtonDownEvent,
                new MouseButtonEventHandler(SelectivelyIgnoreMouseButton), true);
            AddHandler(GotKeyboardFocusEvent,
                new RoutedEventHandler(SelectAllText), true);
            AddHandler(MouseDoubleClickEvent,
                new RoutedEventHandler(SelectAllText), true);
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to its enclosing TextBox. If the
        /// original source is not a UIElement, the walk never starts and the click is left alone.
        /// </summary>
        private static void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            // Find the TextBox - must be done before Focus()
            DependencyObject parent = e.OriginalSource as UIElement;
            while (parent != null && !(parent is TextBox))
                parent = VisualTreeHelper.GetParent(parent);

            if (parent != null)
            {
                var textBox = (TextBox)parent;
                if (!textBox.IsKeyboardFocusWithin)
                {
                    // Text box wasn't already focused, so focus it
                    textBox.Focus();
                    // Marking the click handled stops the default caret placement, which would
                    // otherwise undo the SelectAll run by the focus handler.
                    e.Handled = true;
                }
            }
        }

        private static void SelectAllText(object sender, RoutedEventArgs e)
        {
            // Acts only when the event's original source is itself a TextBox.
            if (e.OriginalSource is TextBox tb) tb.SelectAll();
        }
    }
}
