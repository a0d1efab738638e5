/*
 * A TextBox for decimal input that accepts digits and at most one comma. Typing a second comma
 * does not insert another one; it moves the caret just past the existing comma.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace WpfControls.Elements
{
    public class NumberTextBox : TextBox
    {
        public NumberTextBox()
        {
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (e.Text == ",")
            {
                // For example, in "12,5" the comma is at index 2, so typing "," puts the caret at
                // index 3 and swallows the keystroke. When no comma exists yet, the input is left
                // unhandled and the comma is inserted.
                var idx = this.Text.IndexOf(",", StringComparison.Ordinal);
                if (idx >= 0)
                {
                    this.CaretIndex = idx + 1;
                    e.Handled = true;
                }
            }
            else
            {
                var textBoxText = new Regex("[^0-9]+");
                // Any input chunk containing a non-digit, such as "." or "-", is rejected.
                e.Handled = textBoxText.IsMatch(e.Text);
                base.OnPreviewTextInput(e);
            }
        }
    }
}
