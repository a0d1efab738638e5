/*
 * ComboBox with a MaxLength dependency property. Each time the box gets focus, the value is copied
 * onto the TextBox found as its only automation child, which limits typed text in the editable
 * part.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace WpfControls.Elements
{
	public class MaxLengthComboBox : ComboBox
	{
		public static DependencyProperty MaxLengthProperty;

		static MaxLengthComboBox()
		{
			Type ownerType = typeof(MaxLengthComboBox);

			MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), ownerType);
		}

		protected override void OnGotFocus(RoutedEventArgs e)
		{
			base.OnGotFocus(e);
			var comboboxPeer = new ComboBoxAutomationPeer(this);
			List<AutomationPeer> childPeers = comboboxPeer.GetChildren();
			// When the peer has no children, more than one child, or a single child that is not a
			// text box, no limit is applied.
			if (childPeers != null && childPeers.Count == 1 && childPeers[0] is TextBoxAutomationPeer)
			{
				((TextBox)((TextBoxAutomationPeer)childPeers[0]).Owner).MaxLength = MaxLength;
			}
		}

		public int MaxLength
		{
			get => (int)GetValue(MaxLengthProperty);
			set => SetValue(MaxLengthProperty, value);
		}
	}

}
