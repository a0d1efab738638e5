// Stand-in for the grid library's small shared parts: the expand/collapse toggle of a record
// (Infragistics.Windows.Controls) and the selectable-item contract (Infragistics.Windows.Selection).
using System.Windows.Controls.Primitives;

namespace Infragistics.Windows.Controls
{
    /// <summary>Toggle that opens or closes a record's child records; shows "+" closed, "−" open.</summary>
    public class ExpansionIndicator : ToggleButton
    {
        public ExpansionIndicator()
        {
            Width = 15;
            Height = 15;
            Padding = new System.Windows.Thickness(0);
            Content = "+";
            Checked += (s, e) => Content = "−";
            Unchecked += (s, e) => Content = "+";
        }
    }
}

namespace Infragistics.Windows.Selection
{
    /// <summary>An item that the grid's selection can hold.</summary>
    public interface ISelectableItem
    {
        bool IsSelected { get; }
    }
}
