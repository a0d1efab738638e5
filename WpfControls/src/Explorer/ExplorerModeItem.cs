using System.Windows.Controls;
using System.Windows.Data;

namespace WpfControls.Explorer
{
    /// <summary>
    /// One node of an explorer tree: shows the Bezeichnung of the item it is bound to.
    /// </summary>
    public class ExplorerModeItem : UserControl
    {
        public ExplorerModeItem()
        {
            var text = new TextBlock();
            text.SetBinding(TextBlock.TextProperty, new Binding("Bezeichnung"));
            Content = text;
        }
    }
}
