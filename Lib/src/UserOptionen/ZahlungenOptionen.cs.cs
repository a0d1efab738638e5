/*
 * Stores payment options in ZahlungenOptionen.bin through BaseUserOptionen; only
 * SammelbuchungenProKonto defaults to true, and the defaults also fill any option absent from the
 * file.
 */
using System;

namespace Lib.UserOptionen
{
	[Serializable]
	public class ZahlungenOptionen : BaseUserOptionen<ZahlungenOptionen>
	{
		public bool SammelbuchungenProKonto { get; set; } = true;

		public bool ZahlungenBeiErfolgBuchen { get; set; } = false;

		public bool Sammelüberweisung { get; set; } = false;

		public bool Sammellastschrift { get; set; } = false;

		public bool SammellastschriftInEinerPosition { get; set; } = false;

		public bool AuszügeAlleBankkonten { get; set; } = false;

		public bool NurOnlineBankkonten { get; set; } = false;

		protected override string GetFileName()
		{
			return "ZahlungenOptionen";
		}
	}
}
