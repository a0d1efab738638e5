/*
 * A TextBox that rejects typed input containing anything other than the ASCII digits 0–9.
 * Filtering happens in the preview phase, so rejected text never reaches the box.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace WpfControls.Elements
{
    public class IntegerTextBox : TextBox
    {
        public IntegerTextBox()
        {

        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            var textBoxText = new Regex("[^0-9]+");
            // The regex matches any non-digit run. For example, typing "5" passes while "-" or ","
            // is swallowed.
            e.Handled = textBoxText.IsMatch(e.Text);
            base.OnPreviewTextInput(e);
        }
    }
}
