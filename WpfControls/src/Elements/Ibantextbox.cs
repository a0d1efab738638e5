/*
 * Text box that shows its content uppercased, in groups from SplitInParts(4) joined by single
 * spaces and cut by SubstringMax(34), and exposes the same content without spaces as the two-way
 * bindable Value. Typed text, paste, Backspace and Delete are first applied to the raw text. The
 * whole text is then regrouped and the caret is set again. Each text change writes Value through
 * its setter, whose flag stops ValueChanged from reformatting; a Value set from outside reformats
 * Text and puts the caret at its end.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Lib.Extensions;

namespace WpfControls.Elements
{
	public class IbanTextBox : TextBox
	{
		#region Value

		/// <summary>
		/// Identifies the Value dependency property.
		/// </summary>
		public static DependencyProperty ValueProperty =
			DependencyProperty.Register("Value",
				typeof(string), typeof(IbanTextBox),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
					ValueChanged, ValueCallback));

		public IbanTextBox()
		{
			// Preview handlers run before the TextBox's own command handling, so marking paste,
			// Backspace or Delete as handled here replaces the default editing.
			CommandManager.AddPreviewCanExecuteHandler(this, OnPreviewCanExecuteCommands);
			CommandManager.AddPreviewExecutedHandler(this, OnPreviewExecutedCommands);
		}

		/// <summary>
		/// ValueCallback 
		/// </summary>
		private static string ValueCallback(object sender, object value)
		{
			// The effective Value is null until the control is initialized; after that, any value
			// is coerced to its string form.
			if (sender is IbanTextBox ibanTextBox && ibanTextBox.IsInitialized)
			{
				return value?.ToString();
			}
			return null;
		}

		/// <summary>
		/// True only while the Value setter runs, so ValueChanged can skip changes that come from
		/// OnTextChanged.
		/// </summary>
		private bool ValueChangingQuellcode { get; set; }

		/// <summary>
		/// Sets and gets the Value property. 
		/// </summary>
		public string Value
		{
			get => (string)GetValue(ValueProperty);
			set 
			{

				ValueChangingQuellcode = true;
				try
				{
					SetValue(ValueProperty, value);

				}
				finally
				{
					ValueChangingQuellcode = false;
				}

			}
		}


		/// <summary>
		/// OnPreviewExecutedCommands 
		/// </summary>
		private void OnPreviewExecutedCommands(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Command == ApplicationCommands.Paste)
			{
				e.Handled = true;
				// Only string clipboard data is inserted; when there is none, the paste is still
				// marked handled and nothing changes.
				string clipboardText = (string)Clipboard.GetDataObject()?.GetData(DataFormats.StringFormat);
				if (clipboardText != null)
				{
					Replace(clipboardText);
				}
			}
			else if (e.Command == EditingCommands.Backspace)
			{
				e.Handled = true;
				BackspaceExecute(SelectionStart, SelectionLength);
			}
			else if (e.Command == EditingCommands.Delete)
			{
				e.Handled = true;
				DeleteExecute(SelectionStart, SelectionLength);
			}
		}


		/// <summary>
		/// ValueChanged 
		/// </summary>
		private static void ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (Equals(e.NewValue, e.OldValue)) return;

			if (sender is IbanTextBox iban)
			{
				if (!iban.ValueChangingQuellcode)
				{
					iban.ProcessNewValue(e.NewValue);
				}
			}
		}

		private void Replace(string text)
		{
			ProcessTextInput(text);
		}

		/// <summary>
		/// OnPreviewCanExecuteCommands 
		/// </summary>
		private void OnPreviewCanExecuteCommands(object sender, CanExecuteRoutedEventArgs e)
		{
			RoutedUICommand command = e.Command as RoutedUICommand;

			if (command != null)
			{
				if (command.Name == "Space" || command.Name == "ShiftSpace")
				{
					e.CanExecute = false;
					e.Handled = true;
				}
			}
		}


		/// <summary>
		/// On text input.
		/// </summary>
		/// <param name="e">The e.</param>
		protected override void OnTextInput(TextCompositionEventArgs e)
		{
			//Escape wurde gedrückt
			if (e.Text == "\x1b")
			{

				// Escape returns without calling the base handler, so it neither enters text nor
				// is marked handled here.
				return;
			}

			bool handled = ProcessTextInput(e.Text);
			e.Handled = handled;
			base.OnTextInput(e);
		}


		/// <summary>
		/// ProcessNewValue 
		/// </summary>
		private void ProcessNewValue(object newValue)
		{
			string newValueText = newValue == null ? "" : newValue.ToString();

			int textLength = 0;

			string text = string.Empty;
			if (!string.IsNullOrEmpty(newValueText))
			{
				text = GetTextInGruppen(newValueText);
				textLength = text.Length; ;
			}


			Text = text;
			CaretIndex = textLength;

		}

		/// <summary>
		/// ProcessTextInput 
		/// </summary>
		private bool ProcessTextInput(string text)
		{
			if (IsReadOnly) return true;

			int caretIndex = CaretIndex;
			string inputText = Text;

			string textlinks = inputText.Substring(0, SelectionStart);
			string textrechts = inputText.Substring(SelectionStart + SelectionLength);

			inputText = textlinks + text + textrechts;
			// The caret first moves past the inserted raw text; GetNewCaretIndex then shifts it by
			// the change in separator spaces.
			caretIndex += text.Length;
			string text1 = GetTextInGruppen(inputText);

			if (inputText.Length > 0)
			{
				caretIndex = GetNewCaretIndex(inputText, text1, caretIndex);
			}

			Text = text1;
			CaretIndex = caretIndex;

			return true;
		}

		/// <summary>
		/// BackspaceExecute 
		/// </summary>
		private void BackspaceExecute(int startPosition, int selectionLength)
		{

			if (IsReadOnly) return;

			if (selectionLength == 0 && startPosition == 0) return; //nichts zu löschen

			string text = Text;


			if (selectionLength == 0)//nur cursor
			{

				// Without a selection, the character before the caret is removed; it may be a
				// group space, which regrouping can put back.
				string text1 = text.Substring(0, startPosition - 1);
				string text2 = text.Substring(startPosition + selectionLength);
				text = text1 + text2;
			}
			else// mit selektion
			{

				string text1 = text.Substring(0, startPosition);
				string text2 = text.Substring(startPosition + selectionLength);
				text = text1 + text2;
			}

            //neu formatieren
			string result = GetTextInGruppen(text);
			Text = result;

			if (selectionLength == 0)
			{

				// The caret comes straight from the deletion point, with no adjustment for spaces
				// moved by regrouping.
				CaretIndex = startPosition - 1;
			}
			else
			{
				CaretIndex = startPosition;
			}
		}

        private void DeleteExecute(int startPosition, int selectionLength)
        {

            if (IsReadOnly) return;
            // Delete without a selection removes nothing, since the command was already marked
            // handled.
            if (selectionLength == 0) return;

            string eingangstext = Text;
            string textVor = eingangstext.Substring(0, startPosition);
            string textNach = eingangstext.Substring(startPosition + selectionLength);

            eingangstext = textVor + textNach;
            //neu formatieren
            string neuerText = GetTextInGruppen(eingangstext);
            Text = neuerText;
            CaretIndex = textVor.Length;
        }

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			// Value gets the text with every space removed, so bound data never holds the
			// separators.
			Value = Text.Replace(" ", "");
		}

		/// <summary>
		/// GetNewCaretIndex 
		/// </summary>
		private int GetNewCaretIndex(string textAlt, string textNeu, int caretIndex)
		{

			//suche textlänge ohne leerzeichen bis zum curser
			string ersterteil = textAlt.Substring(0, caretIndex);
			string text2 = ersterteil.Replace(" ", "");
			// Counts the spaces before the caret in the text as it was before regrouping. For
			// "AB12 CD" with caret 7, the prefix has 7 characters, 6 without spaces, so one space.
			int leerzeichenVorher = ersterteil.Length - text2.Length;

			//länge text darf neue text nicht überschreiten
			if (textNeu.Length > text2.Length)
			{
				// The regrouped text is cut to the number of non-space characters before the
				// caret. The number of groups in that piece, minus one, counts its spaces, and the
				// caret moves by the difference in spaces.
				textNeu = textNeu.Substring(0, text2.Length);
			}

			var textGruppen = textNeu.SplitInParts(4);
			int BlankAnzahlTextNeu = textGruppen.Count() - 1;
			int leerzeichenNeu = BlankAnzahlTextNeu - leerzeichenVorher;
			if (caretIndex < 0) caretIndex = 0;
			return caretIndex + leerzeichenNeu;
		}

		private string GetTextInGruppen(string text)
		{
			string text1 = text.Replace(" ", "");
			var gruppen = text1.SplitInParts(4);
			string ergebnis = string.Join(" ", gruppen).ToUpper();

			// Existing spaces are stripped first so separators never double up; the limit of 34
			// counts the grouped text, spaces included.
			return ergebnis.SubstringMax(34);
		}
		
		#endregion
	}

}
