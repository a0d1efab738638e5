/*
 * Holds one text line of a service pack's notes for display.
 */
using System;

namespace Lib.Update
{
	[Serializable]
	public class LogEintrag
	{
		public LogEintrag(string bezeichnung)
		{
			Bezeichnung = bezeichnung;
		}

		public string Bezeichnung { get; set; }
	}
}
