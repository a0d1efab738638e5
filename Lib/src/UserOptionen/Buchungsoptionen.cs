/*
 * Stores the display filters for booking lists in Buchungsoptionen.bin through BaseUserOptionen.
 * The initializers make every option true except AlleKontenAnzeigenAusgaben. They also apply to
 * options missing from an older file, because XmlSerializer creates the object through its
 * constructor and overwrites only the elements it finds.
 */
using System;

namespace Lib.UserOptionen
{
	[Serializable]
	public class Buchungsoptionen : BaseUserOptionen<Buchungsoptionen>
	{
		public bool AlleKontenAnzeigenAusgaben { get; set; }

		public bool NurWirtschaftsjahrAusgaben { get; set; } = true;

		public bool NurWirtschaftsjahrEinnahmen { get; set; } = true;

		public bool NurWirtschaftsjahrRückzahlungen { get; set; } = true;

		public bool NurWirtschaftsjahrMahngebühren { get; set; } = true;

		public bool NurWirtschaftsjahrSonderzahlungen { get; set; } = true;

		public bool NurWirtschaftsjahrBank { get; set; } = true;

		public bool StornoAusblendenAusgaben { get; set; } = true;

		public bool StornoAusblendenEinnahmen { get; set; } = true;

		public bool StornoAusblendenRückzahlungen { get; set; } = true;

		public bool StornoAusblendenMahngebühren { get; set; } = true;

		public bool StornoAusblendenSonderzahlungen { get; set; } = true;

		public bool StornoAusblendenBank { get; set; } = true;

		protected override string GetFileName()
		{
			return "Buchungsoptionen";
		}
	}
}
