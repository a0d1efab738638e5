/*
 * Splits a template into literal text and placeholder names enclosed in double braces. For
 * example, "a{{x}}b" yields "a" as text, "x" as a tag and "b" as text. Empty pieces are dropped,
 * and a null or empty input gives an empty list.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Lib.Annotations;

namespace Lib.Helpers
{
	public static class HtmlHelper
	{
		[NotNull]
		public static List<HtmlPart> GetHtmlParts(string html)
		{
			var erg = new List<HtmlPart>();
			if (!string.IsNullOrEmpty(html))
			{
				string[] parts = Regex.Split(html, "{{");
				foreach (string part in parts)
				{
					string[] parts2 = Regex.Split(part, "}}");
					// A piece without a closing }} is kept whole as text.
					if (parts2.Length == 2)
					{
						erg.Add(new HtmlPart { Text = parts2[0], ImTag = true });
						erg.Add(new HtmlPart { Text = parts2[1], ImTag = false });
					}
					else
					{
						erg.Add(new HtmlPart { Text = parts2[0], ImTag = false });
					}
				}
			}
			// alle leere Felder löschen
			erg = erg.FindAll(x => !string.IsNullOrEmpty(x?.Text));
			return erg;
		}

		public class HtmlPart
		{
			public string Text { get; set; }
			public bool ImTag { get; set; }
		}
	}
}
