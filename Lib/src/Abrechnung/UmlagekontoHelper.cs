/*
 * Static helpers that prepare cost allocation accounts before a settlement. They map a key's
 * consumption type to a distribution type and attach the key objects referenced by each account's
 * key ids. They fill SaldoAktJahr either from bookings or from plan values, and they sum paid net
 * expenses over groups of accounts. The list methods skip null entries. The filling methods change
 * the accounts passed in and return nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Lib;
using Lib.Annotations;
using Lib.Constants;
using Lib.Enums;
using Lib.Model;
using Lib.Abrechnung.Net;
using Lib.Extensions;
using Umlagekonto = Lib.Model.Umlagekonto;

namespace Lib.Abrechnung
{
	public static class UmlagekontoHelper
	{
		public static Verteilungstyp GetVerteilungstyp(Umlageschlüssel umlageschluessel, bool istHeizkosten)
		{
			var result = Verteilungstyp.Kein;
			// A null key yields Kein, and the other inputs are not looked at.
			if (umlageschluessel != null)
			{
				result = GetVerteilungstyp(umlageschluessel.Verbrauchsart, umlageschluessel.Id, istHeizkosten);
			}
			return result;
		}

		public static Verteilungstyp GetVerteilungstyp(Verbrauchsart verbrauchsart, int schlüsselId, bool istHeizkosten)
		{
			var result = Verteilungstyp.Kein;
			switch (verbrauchsart)
			{
				case Verbrauchsart.Warmwasser:
				case Verbrauchsart.Kaltwasser:
				case Verbrauchsart.Strom:
				case Verbrauchsart.Kostenumlage:
				case Verbrauchsart.Gesamtwasser:
				case Verbrauchsart.Wärmezähler:
				case Verbrauchsart.Benutzerdefiniert:
				case Verbrauchsart.Heizung:
					result = Verteilungstyp.Verbrauch;
					break;
				// A flat-related key becomes Gradtage only for heating costs whose key id is
				// BeheizteFläche or UmbauterRaum. With istHeizkosten false, the same key gives
				// Wohnung.
				case Verbrauchsart.Wohnungsbezogen:
					if (istHeizkosten && (schlüsselId == UmlageschlüsselIds.BeheizteFläche || schlüsselId == UmlageschlüsselIds.UmbauterRaum))
						result = Verteilungstyp.Gradtage;
					else
					    result = Verteilungstyp.Wohnung;
					break;
				case Verbrauchsart.Systemintern:
					result = Verteilungstyp.Personentage;
					break;
			}
			// Any consumption type not named in a case falls through the switch and returns the
			// initial Kein.
			return result;
		}

	    public static void KomplettiereUmlageschlüsseln([NotNull] List<Umlagekonto> umlagekonten, [NotNull] List<Umlageschlüssel> umlageschluesseln)
		{
			foreach (var umlagekonto in umlagekonten.Where(x => x != null))
			{
				KomplettiereUmlageschlüsseln(umlagekonto, umlageschluesseln);
			}
		}

		public static void KomplettiereUmlageschlüsseln([NotNull] Umlagekonto umlagekonto, [NotNull] List<Umlageschlüssel> umlageschluesseln)
		{
			// Find returns the first key with a matching Id, or null when none matches. So an id
			// with no matching key clears any earlier reference.
			umlagekonto.Umlageschlüssel1 = umlageschluesseln.Find(x => x != null && x.Id == umlagekonto.UmlageschlüsselId1);
			umlagekonto.Umlageschlüssel2 = umlageschluesseln.Find(x => x != null && x.Id == umlagekonto.UmlageschlüsselId2);
		}

		public static void BuchungenSummierenHnd([NotNull] List<Umlagekonto> umlagekonten)
		{
			foreach (var umlagekonto in umlagekonten.Where(x => x != null))
			{
				SetBuchungssummenHnd(umlagekonto);
			}
		}

		public static void BuchungenSummierenWirtschaftsplan([NotNull] List<Umlagekonto> umlagekonten)
		{
			foreach (var umlagekonto in umlagekonten.Where(x => x != null))
			{
				// Overwrites any booked balance with the plan value, so afterwards SaldoAktJahr
				// holds plan figures, not booking sums.
				umlagekonto.SaldoAktJahr = umlagekonto.WpAktJahr;
			}
		}

		public static void SetBuchungssummenHnd([NotNull] Umlagekonto umlagekonto)
		{
			// Only bookings with HndType above zero count, and a null HndValue adds 0. With no
			// such bookings the balance becomes 0.
			umlagekonto.SaldoAktJahr = umlagekonto.Buchungen
			 .FindAll(x => x != null && x.HndType > 0)
			 .Sum(x => x.HndValue ?? 0);
		}

		public static double GetSaldo([NotNull] Umlagekonto umlagekonto, bool brutto)
		{
			// Only bookings of type Ausgabe that are payments count. brutto sums Betrag, otherwise
			// Netto is summed.
			var zahlungen = umlagekonto.Buchungen.FindAll(x => x != null && x.Buchungstyp == Buchungstyp.Ausgabe && x.IstZahlung);
			if (!brutto)
			{
				return zahlungen.Sum(b => b.Netto);
			}
			return zahlungen.Sum(b => b.Betrag);
		}

		/// <summary>
		/// These three group sums always use net amounts and give 0 for an empty group.
		/// </summary>
		public static double GetHeizkostenSumme([NotNull] List<Umlagekonto> umlagekonten)
		{
			return umlagekonten
			 .FindAll(u => u != null && u.IstHeizkosten)
			 .Sum(umlagekonto => GetSaldo(umlagekonto, false));
		}

		public static double GetHeizanlageSumme([NotNull] List<Umlagekonto> umlagekonten)
		{
			return umlagekonten
			 .FindAll(u => u != null && u.GehörtZuHeizanlage)
			 .Sum(umlagekonto => GetSaldo(umlagekonto, false));
		}

		public static double GetWwSumme([NotNull] List<Umlagekonto> umlagekonten)
		{
			return umlagekonten
			 .FindAll(u => u != null && u.IstWarmwasseraufbereitung)
			 .Sum(umlagekonto => GetSaldo(umlagekonto, false));
		}
	}
}
