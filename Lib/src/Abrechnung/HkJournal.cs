/*
 * Lists the current-year costs of heating-related allocation accounts for one building as
 * TmpHeizkosten rows. The constructor narrows the accounts to heating-plant, heating and hot-water
 * accounts. DoWork checks the period, attaches bookings and recomputes each balance from paid
 * expense bookings. It then applies the stored account balances for the period, validates, and
 * builds Data. Data stays unset when validation fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using BuBuchungstyp = Lib.Enums.Buchungstyp;

namespace Lib.Abrechnung
{
	public class HkJournal : BaseAbrechnung
	{
		public List<TmpHeizkosten> Data;

		public HkJournal([NotNull] Database database, [NotNull] Abrechnungsoptionen optionen)
			: base(database, optionen, ReportType.HeizkostenAufstellung)
		{
			// The property patterns skip null entries, so only non-null heating-related accounts
			// remain for every later step.
			Umlagekonten = Umlagekonten.FindAll(x => x is {GehörtZuHeizanlage: true} or {IstHeizkosten: true} or {IstWarmwasseraufbereitung: true}).ToList();
		}

		public override bool DoWork()
		{
			if (!HkPeriodeOk())
			{
				return false;
			}

			KomplettiereData();

			bool result = DataOk();
			if (result)
			{
				Data = CreateData();
			}

			return result;
		}

		private List<TmpHeizkosten> CreateData()
		{
			List<TmpHeizkosten> result = new();

			foreach (Umlagekonto uk in Umlagekonten)
			{
				// Near-zero balances are left out: a balance of 0.0005 gives no row, while -0.01
				// does.
				if (Math.Abs(uk.SaldoAktJahr) > 0.001)
				{
					var heizkosten = new TmpHeizkosten {GebäudeId = Gebäude.Id, UmlagekontoId = uk.Id, Kosten = uk.SaldoAktJahr, Von = Periode.Von, Bis = Periode.Bis};
					result.Add(heizkosten);
				}
			}

			return result;
		}

		private bool HkPeriodeOk()
		{
			// Same rule as the heating statement: it throws instead of returning false.
			if (Gebäude.DiffAbrZeiträume && PeriodeType == AbrechnungsperiodeType.Nebenkosten)
			{
				throw new ApplicationException("Die Heizkostenabrechnung für das Gebäude " + Gebäude.BezeichnungMitNummer + " wird nicht erstellt, da als Abrechnungsperiode die Nebenkostenperiode gewählt wurde!");
			}

			return true;
		}

		protected override bool KomplettiereData()
		{
			base.KomplettiereData();

			UmlagekontenManager.KomplettiereBuchungen(Umlagekonten, Buchungen);
			// Balances are recomputed before the stored balances are applied, so
			// KomplettiereEndbestände works on the summed values.
			BuchungenSummieren(Umlagekonten);

			var umlagekontobeständeManager = new UmlagekontobeständeManager(Database);
			List<UmlagekontoBestand> umlagekontoBestände = umlagekontobeständeManager.Select();

			UmlagekontenManager.KomplettiereEndbestände(Umlagekonten, umlagekontoBestände, Periode);

			return true;
		}

		/// <summary>
		/// The balance is replaced, not added to: it counts only expense bookings that are payments,
		/// so an account without such bookings gets 0.
		/// </summary>
		private void BuchungenSummieren(List<Umlagekonto> umlagekonten)
		{
			var konten = umlagekonten.Where(x => x != null);

			foreach (Umlagekonto uk in konten)
			{
				uk.SaldoAktJahr = uk.Buchungen.FindAll(x => x != null && x.Buchungstyp == BuBuchungstyp.Ausgabe && x.IstZahlung).Sum(x => x.Betrag);
			}
		}
	}
}
