// Stand-in for the ribbon control library (namespace Infragistics.Windows.Ribbon), each part on the
// nearest WPF control: the ribbon on TabControl, its tabs on TabItem, a group on
// HeaderedItemsControl, a button tool on Button, a menu tool on MenuItem. Tools carry the Id that
// the click handlers switch on.
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Windows.Ribbon
{
    public class XamRibbon : TabControl
    {
        public ItemCollection Tabs => Items;
    }

    public class RibbonTabItem : TabItem
    {
    }

    /// <summary>A captioned group of tools, laid out side by side.</summary>
    public class RibbonGroup : HeaderedItemsControl
    {
        static RibbonGroup()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanelProperty.OverrideMetadata(typeof(RibbonGroup), new FrameworkPropertyMetadata(new ItemsPanelTemplate(panel)));
        }

        public object Caption
        {
            get => Header;
            set => Header = value;
        }
    }

    public class ButtonTool : Button
    {
        public static readonly DependencyProperty IdProperty =
            DependencyProperty.Register("Id", typeof(string), typeof(ButtonTool));

        public string Id
        {
            get => (string)GetValue(IdProperty);
            set => SetValue(IdProperty, value);
        }

        public object Caption
        {
            get => Content;
            set => Content = value;
        }
    }

    public class MenuTool : MenuItem
    {
        public static readonly DependencyProperty IdProperty =
            DependencyProperty.Register("Id", typeof(string), typeof(MenuTool));

        public string Id
        {
            get => (string)GetValue(IdProperty);
            set => SetValue(IdProperty, value);
        }

        public object Caption
        {
            get => Header;
            set => Header = value;
        }
    }
}
