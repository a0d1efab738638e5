/*
 * Tests the apartment screen with its rent tab and floor area dialog, saving them the way the
 * screen does, together with two cost rules. The first rule is the reserve amount on a date; the
 * second is that a deleted rent row is written only once. The rent and area checks use dates
 * relative to DateTime.Today, so the expected current value is the same on any day the test runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;
using Lib.ViewModels.wohnung;
using Xunit;

namespace Tests
{
	public class StammdatenWohnungTests
	{
		[Fact]
		public void WohnungMitMieteUndWohnflächeBearbeiten()
		{
			TestDatenbank.Öffnen();
			var db = Global.Database;
			var wohnungId = StammdatenVertragTests.NeueWohnung(db, out _);
			// CtrlWohnung.LoadData_
			var wvm = StammdatenVertragTests.Bedienen(new CtrlWohnungViewModel());
			wvm.LoadData(wohnungId);
			// Gebäude-Auswahl: SelectedValue ist Wohnung.GebäudeId
			wvm.Gebäude = wvm.Gebäuden.Single(x => x.Id == wvm.Wohnung.GebäudeId);
			var miete = StammdatenVertragTests.Bedienen(new CtrlKostenViewModel());
			miete.Ini(db, EinnahmeArt.Miete);
			miete.SetWohnungId(wohnungId);

			wvm.Wohnung.Bezeichnung = "Whg 1 OG";
			miete.Add(new Wohnungskosten { GültigAb = new DateTime(2020, 1, 1), Betrag = 500 });
			// Of an old rent, one from a year ago and one starting next year, GetAktuelleKosten
			// must return 520, the latest rent that has already begun.
			miete.Add(new Wohnungskosten { GültigAb = DateTime.Today.AddYears(-1), Betrag = 520 });
			miete.Add(new Wohnungskosten { GültigAb = DateTime.Today.AddYears(1), Betrag = 550 });
			// CtrlWohnung.SaveData_
			db.BeginTransaction();
			wvm.SaveData();
			miete.SaveData();
			db.Commit();

			Assert.Equal("Whg 1 OG", new WohnungenManager(db).Select(wohnungId).Bezeichnung);
			// Called again after the save, before the current rent is read.
			miete.SetWohnungId(wohnungId);
			Assert.Equal(520, miete.GetAktuelleKosten());

			// DlgWohnungszahlen: die Maske zeigt die heute gültige Wohnfläche
			var zahlen = StammdatenVertragTests.Bedienen(new DlgWohnungszahlenViewModel(wohnungId, WohnungszahlTyp.Wohnfläche));
			// Rows 0 and 2 keep the Ab that AddWohnungszahl gives them, and Speichern throws for
			// them; once row 2 is moved ten days ahead it saves, with 80 valid today and 72.5
			// before it.
			zahlen.AddWohnungszahl().Anzahl = 80;
			var alt = zahlen.AddWohnungszahl();
			alt.Ab = new DateTime(2020, 1, 1);
			alt.Anzahl = 72.5;
			zahlen.AddWohnungszahl().Anzahl = 90;
			Assert.Throws<ApplicationException>(() => zahlen.Speichern());
			zahlen.Wohnungszahlen[2].Ab = DateTime.Today.AddDays(10);
			zahlen.Speichern();
			Assert.Equal(80, wvm.Wohnfläche);
			wvm.Dispose();
			miete.Dispose();
			zahlen.Dispose();
		}

		[Fact]
		public void RücklageOhneGebäudekontoZähltNurDenGültigenBetrag()
		{
			var kosten = new List<Wohnungskosten>
			{
				new Wohnungskosten { WohnungId = 1, Typ = EinnahmeArt.Rücklage, GültigAb = new DateTime(2020, 1, 1), Betrag = 50 },
				new Wohnungskosten { WohnungId = 1, Typ = EinnahmeArt.Rücklage, GültigAb = new DateTime(2023, 1, 1), Betrag = 60 }
			};
			// Of 50 from 2020 and 60 from 2023, only the amount valid on 2024-01-01 counts: 60,
			// not the sum of 110.
			Assert.Equal(60, WohnungskostenHelper.GetRücklageKosten(kosten, 1, new DateTime(2024, 1, 1)));
		}

		[Fact]
		public void GelöschteMieteWirdNurEinmalGespeichert()
		{
			TestDatenbank.Öffnen();
			var db = Global.Database;
			var wohnungId = StammdatenVertragTests.NeueWohnung(db, out _);
			var miete = StammdatenVertragTests.Bedienen(new CtrlKostenViewModel());
			miete.Ini(db, EinnahmeArt.Miete);
			miete.SetWohnungId(wohnungId);
			miete.Add(new Wohnungskosten { GültigAb = new DateTime(2020, 1, 1), Betrag = 500 });
			miete.SaveData();
			miete.SetWohnungId(wohnungId);

			// The first SaveData deletes the removed row and clears the changed flag, so the
			// second SaveData must not try to delete it again.
			miete.Kosten = miete.List.Single();
			miete.Remove();
			miete.SaveData();
			Assert.False(miete.DataChanged());
			miete.SaveData();
			Assert.Empty(new WohnungskostenManager(db).SelectByWohnung(wohnungId));
			miete.Dispose();
		}
	}
}
