using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace WpfControls
{
    /// <summary>
    /// Focus and selection helpers for the program's panels and grids.
    /// </summary>
    public static class VisualHelper
    {
        /// <summary>
        /// Activates the window holding the panel and puts the keyboard focus into it.
        /// </summary>
        public static void ActivatePane(UIElement element)
        {
            Window.GetWindow(element)?.Activate();
            if (!element.Focus())
            {
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }
        }

        /// <summary>
        /// Selects the row at the index and scrolls it into view; an index outside the rows does
        /// nothing.
        /// </summary>
        public static void SelectRowByIndex(DataGrid grid, int index)
        {
            if (index < 0 || index >= grid.Items.Count) return;
            grid.SelectedIndex = index;
            grid.ScrollIntoView(grid.SelectedItem);
        }
    }
}
