using System;
using System.Windows.Controls;

namespace WpfControls.Elements
{
	public class MyDatePicker : DatePicker
	{
		/// <summary>
		/// Tries to complete a date entered without dots before the validation error is raised.
		/// </summary>
		protected override void OnDateValidationError(DatePickerDateValidationErrorEventArgs e)
		{
			// The expansion is tried only for input without dots. If it still fails to parse, the
			// normal validation error is raised.
			bool ausgeführt = false;
			//nur wenn kein punkt enthalten ist 
			if (!Text.Contains("."))
			{
				string dateTryToText = TryToDate(Text);

				//wenn parsen möglich ist
				if (DateTime.TryParse(dateTryToText, out DateTime newdate))
				{
					ausgeführt = true;//event ist ausgeführt worden
					// Setting Text makes the picker parse the completed date, and no error is
					// raised.
					Text = dateTryToText;//datum wird direkt geändert
				}
			}

			if (!ausgeführt)//wenn die prüfung nicht erfolgreich war wird das event wie normal ausgeführt
			{
				base.OnDateValidationError(e);
			}
		}

		/// <summary>
		/// Examples: "5" becomes "5.&lt;current month&gt;.&lt;current year&gt;", "0512" becomes
		/// "05.12.&lt;current year&gt;" and "051224" becomes "05.12.24". Parsing uses the current
		/// culture.
		/// </summary>
		private static string TryToDate(string pText)
		{
			string enteredText = pText;
			DateTime now = DateTime.Today;

			if (enteredText.Length <= 2) enteredText += $".{now:MM.yyyy}";
			else if (enteredText.Length <= 4) enteredText = $"{enteredText.Substring(0, 2)}.{enteredText.Substring(2)}.{now:yyyy}";
			else enteredText = enteredText.Substring(0, 2) + "." + enteredText.Substring(2, 2) + "." + enteredText.Substring(4);

			return enteredText;
		}
	}
}
