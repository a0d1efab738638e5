/*
 * Text column whose constructor gives the display TextBlock a margin of 3 on all sides and the
 * editing TextBox a vertical padding of 1.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfControls.Elements
{

	public class MyTextColumn : DataGridTextColumn
	{

		public MyTextColumn()
		{
			ElementStyle = new Style(typeof(TextBlock));
			EditingElementStyle = new Style(typeof(TextBox));

			ElementStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(3)));
			EditingElementStyle.Setters.Add(new Setter(TextBox.PaddingProperty, new Thickness(0, 1, 0, 1)));
		}

	}
}
