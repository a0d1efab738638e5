using System;
using System.Collections.Generic;
using System.Linq;
using Lib;
using Lib.Abrechnung;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using Lib.ViewModels.frmGebäude;
using Lib.ViewModels.frmUmlagekonto;
using Lib.ViewModels.frmWirtschaftsplan;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Ein kleines Gebäude, angelegt wie die Formulare es tun: Gebäude mit Perioden, Kontenplan, zwei Wohnungen mit Eigentümern.
	/// </summary>
	public class AbrechnungGebäude
	{
		public Gebäude Gebäude;
		public Bankkonto Girokonto;
		public Wohnung W1, W2;
		public Eigentümer E1, E2;
		public int Jahr = DateTime.Today.Year;

		public AbrechnungGebäude(double fläche1 = 60, double fläche2 = 40, bool heizungSelber = false)
		{
			TestDatenbank.Öffnen();
			var db = Global.Database;
			var gvm = new FrmGebäudeViewModel();
			gvm.LoadData(null);
			gvm.Gebäude.Bezeichnung = "Testhaus";
			gvm.Gebäude.Nummer = "1";
			gvm.Gebäude.HeizkostenabrechnungSelber = heizungSelber;
			gvm.Gebäude.WwAufbereitungIstZentral = false;
			gvm.DataOk();
			gvm.SaveData(db);
			var uvm = new FrmUmlagekontoViewModel { MitCombo = true };
			uvm.LoadData(0, false);
			uvm.SetGebäudeId(gvm.Gebäude.Id);
			uvm.SaveData();
			uvm.Dispose();
			gvm.Dispose();
			Gebäude = new GebäudenManager(db).Select(gvm.Gebäude.Id);
			Girokonto = new Bankkonto { Kontoinhaber = "WEG Testhaus", Iban = "DE89370400440532013000", Institut = "Bank" };
			new BankkontenManager(db).Update(Girokonto);
			new GebäudekontenManager(db).Update(new Gebäudekonto { GebäudeId = Gebäude.Id, BankkontoId = Girokonto.Id, Bezeichnung = "Girokonto", Typ = GebäudekontoTyp.Gebäude, Hauptkonto = true });
			W1 = Wohnung("1", fläche1);
			W2 = Wohnung("2", fläche2);
			E1 = Eigentümer(W1, "Alt");
			E2 = Eigentümer(W2, "Neu");
		}

		public Wohnung Wohnung(string nummer, double fläche)
		{
			var w = Lib.Model.Wohnung.GetNewWohnung();
			w.GebäudeId = Gebäude.Id;
			w.ObjekttypId = 1;
			w.Nummer = nummer;
			w.Bezeichnung = "Wohnung " + nummer;
			new WohnungenManager(Global.Database).InsertNewWohnung(w);
			new WohnungszahlenManager(Global.Database).UpdateOrInsert(new DateTime(2000, 1, 1), fläche, w.Id, WohnungszahlTyp.Wohnfläche);
			new WohnungszahlenManager(Global.Database).UpdateOrInsert(new DateTime(2000, 1, 1), fläche * 10, w.Id, WohnungszahlTyp.Miteigentumsanteil);
			new WohnungszahlenManager(Global.Database).UpdateOrInsert(new DateTime(2000, 1, 1), fläche, w.Id, WohnungszahlTyp.BeheizteFläche);
			return w;
		}

		public Eigentümer Eigentümer(Wohnung w, string name)
		{
			var db = Global.Database;
			var a = Adresse.GetNewAdresse();
			a.Nachname = name;
			new AdressenManager(db).Update(a);
			var e = Lib.Model.Eigentümer.GetDefaultEigentümer();
			e.WohnungId = w.Id;
			e.Von = new DateTime(2000, 1, 1);
			new EigentümerManager(db).InsertKomplett(e);
			new EigentümeradressenManager(db).Update(new EigentümerAdresse { EigentümerId = e.Id, AdresseId = a.Id });
			return e;
		}

		public Mieter Mieter(Wohnung w, string name, DateTime von)
		{
			var db = Global.Database;
			var a = Adresse.GetNewAdresse();
			a.Nachname = name;
			new AdressenManager(db).Update(a);
			var m = Lib.Model.Mieter.GetDefaultMieter();
			m.WohnungId = w.Id;
			m.Von = von;
			new MieterManager(db).InsertKomplett(m);
			new MieteradressenManager(db).Update(new MieterAdresse { MieterId = m.Id, AdresseId = a.Id });
			return m;
		}

		public Buchung Einnahme(Mieter m, EinnahmeArt art, double betrag, DateTime datum)
		{
			var b = new Buchung
			{
				GebäudeId = Gebäude.Id, MieterId = m.Id, Buchungsdatum = datum, Erfassungsdatum = datum,
				Betrag = betrag, Gesamtbetrag = betrag, Buchungstext = "Vorauszahlung", Buchungstyp = Buchungstyp.Einnahme, Einnahmeart = art
			};
			new BuchungenManager(Global.Database).Update(b);
			return b;
		}

		/// <summary>Rücklagenkonto des Gebäudes (Bankkonto mit Gebäudekonto vom Typ Rücklage).</summary>
		public Bankkonto Rücklagekonto()
		{
			var bk = new Bankkonto { Kontoinhaber = "WEG Rücklage", Iban = "DE02120300000000202051", Institut = "Bank" };
			new BankkontenManager(Global.Database).Update(bk);
			new GebäudekontenManager(Global.Database).Update(new Gebäudekonto { GebäudeId = Gebäude.Id, BankkontoId = bk.Id, Bezeichnung = "Rücklage", Typ = GebäudekontoTyp.Rücklage });
			return bk;
		}

		public Buchung Zahlung(Eigentümer e, EinnahmeArt art, double betrag, DateTime datum, Bankkonto bk = null)
		{
			var b = new Buchung
			{
				GebäudeId = Gebäude.Id, EigentümerId = e.Id, BankkontoId = bk?.Id, Buchungsdatum = datum, Erfassungsdatum = datum,
				Betrag = betrag, Gesamtbetrag = betrag, Buchungstext = "Zahlung", Buchungstyp = Buchungstyp.Einnahme, Einnahmeart = art
			};
			new BuchungenManager(Global.Database).Update(b);
			return b;
		}

		public Umlagekonto Konto(string nummer) => new UmlagekontenManager(Global.Database).SelectByGebäude(Gebäude.Id).Single(x => x.Nummer == nummer);

		/// <summary>Heizkostenverteiler mit Anfangsstand 0 und einem Stand zum Jahresende.</summary>
		public void Hkv(Wohnung w, double einheiten)
		{
			var z = new Zähler { GebäudeId = Gebäude.Id, WohnungId = w.Id, UmlageschlüsselId = 6, Bezeichnung = "HKV " + w.Nummer, Umrechnungsfaktor = 1, Art = ZählerArt.verbrauch };
			new ZählerManager(Global.Database).Update(z);
			new ZählerständeManager(Global.Database).Update(new Zählerstand { ZählerId = z.Id, Stichtag = new DateTime(Jahr, 12, 31), Stand = einheiten });
		}

		public Buchung Ausgabe(string kontonummer, double betrag, DateTime datum, double menge = 0, HndType hndType = HndType.Keine, double? hndBetrag = null, Bankkonto bk = null)
		{
			var b = new Buchung
			{
				GebäudeId = Gebäude.Id, UmlagekontoId = Konto(kontonummer).Id, BankkontoId = bk?.Id, Buchungsdatum = datum, Erfassungsdatum = datum,
				Betrag = betrag, Gesamtbetrag = betrag, Menge = menge, Buchungstext = "Test", Buchungstyp = Buchungstyp.Ausgabe,
				HndType = (int)hndType, HndValue = hndBetrag
			};
			new BuchungenManager(Global.Database).Update(b);
			return b;
		}

		public Lib.Reports.DruckOptionen Druckoptionen() => new Lib.Reports.DruckOptionen
		{
			GebäudeId = Gebäude.Id, WohnungIdList = new List<int> { W1.Id, W2.Id }, SortierungUmlagekonten = Global.Konfig.AbrechnungSortierungUmlagekonten
		};

		public Abrechnungsoptionen Optionen(bool einzel = true, ReportType typ = ReportType.Einzelabrechnung)
		{
			var vm = new AbrechnungsoptionenViewModel(Gebäude.Id, typ);
			return new Abrechnungsoptionen(Gebäude.Id, vm.IstNkPeriode, vm.IstBenutzerdefiniertePeriode ? new Periode(vm.Von, vm.Bis) : null, vm.KontenentwicklungDrucken, einzel)
			{
				Abrechnungsperiode = vm.Periode, BankkontenMitNullAusblenden = vm.BankkontenMitNullAusblenden, AufteilungProEigentümer = vm.AufteilungProEigentümer
			};
		}
	}

	public class AbrechnungNebenkostenTests
	{
		[Fact]
		public void Mieterabrechnung_TeiltNachWohnflächeUndMietdauerUndZiehtVorauszahlungenAb()
		{
			var g = new AbrechnungGebäude();
			var m = g.Mieter(g.W1, "Mieter", new DateTime(g.Jahr, 7, 1));
			g.Ausgabe("4000", 1000, new DateTime(g.Jahr, 3, 1));
			g.Einnahme(m, EinnahmeArt.Nebenkosten, 200, new DateTime(g.Jahr, 8, 1));
			var abr = new BwAbrechnung(Global.Database, g.Optionen(false), ReportType.Mieterabrechnung);
			Assert.True(abr.DoWork());
			var master = new Lib.Reports.Mieterabrechnung.MieterabrechnungTask().GetData(g.Druckoptionen(), abr).Single();
			// 1000 € * 60/100 m² * 184/365 Tage = 302,47 €; abzüglich 200 € Vorauszahlung
			Assert.Equal(-102.47, master.Mieter.Nachzahlung, 2);
			Assert.Equal(102.47, master.Slave.Single(x => x.Bezeichnung1 == "Nachzahlung:").Sum11.Value, 2);
		}

		[Fact]
		public void Einzelabrechnung_VerteiltGrundsteuerNachWohnfläche()
		{
			var g = new AbrechnungGebäude();
			g.Ausgabe("4000", 1000, new DateTime(g.Jahr, 3, 1));
			var abr = new BwAbrechnung(Global.Database, g.Optionen(), ReportType.Einzelabrechnung);
			Assert.True(abr.DoWork());
			var data = new Lib.Reports.Einzelabrechnung.EinzelabrechnungTask().GetData(g.Druckoptionen(), abr);
			Assert.Equal(2, data.Count);
			Assert.Equal(600, data[0].Eigentümer.Original.AnteilGesamtAusgaben, 2);
			Assert.Equal(400, data[1].Eigentümer.Original.AnteilGesamtAusgaben, 2);
			Assert.Equal(600, data[0].Slave.Single(x => x.Data?.Bezeichnung?.Contains("Grundsteuer") == true).Data.SummeVerteilt, 2);
		}
	}
}

namespace Tests
{
	public class AbrechnungHeizkostenTests
	{
		[Fact]
		public void Heizkostenabrechnung_SummiertHeizanlageAufHeizkosten()
		{
			var g = new AbrechnungGebäude(heizungSelber: true);
			g.Ausgabe("4500", 1000, new DateTime(g.Jahr, 3, 1), 2000);
			g.Ausgabe("4510", 100, new DateTime(g.Jahr, 5, 1));
			var abr = new HkAbrechnung(Global.Database, g.Optionen());
			Assert.True(abr.DoWork());
			var hk = new Lib.Reports.Heizkosten.HeizkostenTask().GetData(g.Druckoptionen(), abr).Single().Heizung;
			Assert.Equal(2000, hk.Brennstoffverbrauch, 2);
			Assert.Equal(1100, hk.Heizkosten, 2);
			Assert.Equal(0, hk.WwKosten, 2);
		}

		[Fact]
		public void Einzelabrechnung_VerteiltHeizkostenNachVerbrauchUndBeheizterFläche()
		{
			var g = new AbrechnungGebäude(heizungSelber: true);
			g.Hkv(g.W1, 300);
			g.Hkv(g.W2, 100);
			g.Ausgabe("4500", 1000, new DateTime(g.Jahr, 3, 1), 2000);
			var abr = new BwAbrechnung(Global.Database, g.Optionen(), ReportType.Einzelabrechnung);
			Assert.True(abr.DoWork());
			var data = new Lib.Reports.Einzelabrechnung.EinzelabrechnungTask().GetData(g.Druckoptionen(), abr);
			// 70 % nach Verbrauch (300:100), 30 % nach beheizter Fläche (60:40)
			Assert.Equal(700 * 0.75 + 300 * 0.6, data[0].Eigentümer.Original.AnteilGesamtAusgaben, 2);
			Assert.Equal(700 * 0.25 + 300 * 0.4, data[1].Eigentümer.Original.AnteilGesamtAusgaben, 2);
		}
	}
}

namespace Tests
{
	public class AbrechnungHndTests
	{
		[Fact]
		public void HndAusweisEigentümer_VerteiltLohnanteilNachWohnfläche()
		{
			var g = new AbrechnungGebäude();
			g.Ausgabe("4110", 1000, new DateTime(g.Jahr, 4, 1), hndType: HndType.HaushaltsnaheDienstleistungen, hndBetrag: 400);
			g.Ausgabe("4000", 500, new DateTime(g.Jahr, 4, 1));
			var abr = new HndAbrechnung(Global.Database, g.Optionen());
			Assert.True(abr.DoWork());
			var data = new Lib.Reports.AusweisHndEig.AusweisHndEigTask().GetData(g.Druckoptionen(), abr);
			Assert.Equal(2, data.Count);
			Assert.Equal(240, data[0].Slave.Single().HndAbrechnung.Ergebnis1.Value, 2);
			Assert.Equal(160, data[1].Slave.Single().HndAbrechnung.Ergebnis1.Value, 2);
		}
	}
}

namespace Tests
{
	public class AbrechnungRücklagenTests
	{
		[Fact]
		public void Rücklagenübersicht_ZeigtAnfangsbestandEinzahlungenUndEntnahmen()
		{
			var g = new AbrechnungGebäude();
			var bk = g.Rücklagekonto();
			g.Zahlung(g.E1, EinnahmeArt.Rücklage, 5000, new DateTime(g.Jahr - 1, 6, 1), bk);
			g.Zahlung(g.E1, EinnahmeArt.Rücklage, 600, new DateTime(g.Jahr, 2, 1), bk);
			g.Zahlung(g.E2, EinnahmeArt.Rücklage, 400, new DateTime(g.Jahr, 2, 1), bk);
			g.Ausgabe("4950", 300, new DateTime(g.Jahr, 5, 1), bk: bk);
			var abr = new RücklageÜbersicht(Global.Database, g.Optionen());
			Assert.True(abr.DoWork());
			var zeilen = new Lib.Reports.Rücklagenübersicht.RücklagenübersichtTask().GetData(abr).Single().Slave;
			Assert.Equal(5000, zeilen.Single(x => x.Bezeichnung == "Anfangsbestand").Betrag, 2);
			Assert.Equal(1000, zeilen.Single(x => x.Bezeichnung == "Einzahlungen von Eigentümern").Betrag, 2);
			Assert.Equal(300, zeilen.Single(x => x.Bezeichnung == "Instandhaltungsrücklage").Betrag, 2);
		}
	}
}

namespace Tests
{
	public class AbrechnungJahresabschlussTests
	{
		[Fact]
		public void Jahresabschluss_BuchtNachzahlungUndSchaltetPeriodeWeiter()
		{
			var g = new AbrechnungGebäude();
			var m = g.Mieter(g.W1, "Mieter", new DateTime(g.Jahr, 7, 1));
			g.Ausgabe("4000", 1000, new DateTime(g.Jahr, 3, 1));
			g.Einnahme(m, EinnahmeArt.Nebenkosten, 200, new DateTime(g.Jahr, 8, 1));
			var abr = new BwAbrechnung(Global.Database, g.Optionen(false, ReportType.Jahresabschluss), ReportType.Jahresabschluss);
			Assert.True(abr.DoWork());
			new Jahresabschluss(abr).DoWork(true);

			var saldo = new BuchungenManager(Global.Database).SelectByGebäude(g.Gebäude.Id, true).Single(x => x.MieterId == m.Id && x.Beleg == "SALDO");
			Assert.Equal(102.47, saldo.Betrag, 2);
			Assert.Equal(new DateTime(g.Jahr + 1, 1, 1), saldo.Buchungsdatum);
			var gebäude = new GebäudenManager(Global.Database).Select(g.Gebäude.Id);
			Assert.Equal(new DateTime(g.Jahr + 1, 1, 1), gebäude.AbrechnungsperiodeNebenkosten.Von);
		}
	}
}

namespace Tests
{
	public class AbrechnungWirtschaftsplanTests
	{
		/// <summary>Planwerte eingeben und speichern, wie das Wirtschaftsplan-Formular es tut.</summary>
		private static WirtschaftsplanViewModel Planwerte(AbrechnungGebäude g)
		{
			var vm = new WirtschaftsplanViewModel();
			vm.Ini();
			vm.SetGebäudeId(g.Gebäude.Id);
			vm.Umlagekonten.Single(x => x.Original.Nummer == "4000").Original.WpAktJahr = 1200;
			vm.Umlagekonten.Single(x => x.Original.Nummer == "4950").Original.WpAktJahr = 600;
			vm.Rundungstyp = Rundungstyp.NichtRunden;
			vm.SaveData(true);
			return vm;
		}

		[Fact]
		public void Wirtschaftsplan_ListetPlanwerteFürDasFolgejahr()
		{
			var g = new AbrechnungGebäude();
			var vm = Planwerte(g);
			vm.NullwerteAusblenden = true;
			var master = new Lib.Reports.Wirtschaftsplan.WirtschaftsplanTask().GetData(new Lib.Reports.DruckOptionen { GebäudeId = g.Gebäude.Id }, vm.NullwerteAusblenden).Single();
			Assert.Equal(new[] { "4000", "4950" }, master.Slave.Select(x => x.Nummer));
			Assert.Equal(1800, master.Slave.Sum(x => x.WpAktJahr), 2);
			Assert.Equal(new DateTime(g.Jahr + 1, 1, 1), master.Periode.Von);
		}

		[Fact]
		public void Einzelwirtschaftsplan_RechnetMonatlichesHausgeldUndRücklageJeEigentümer()
		{
			var g = new AbrechnungGebäude();
			var vm = Planwerte(g);
			var abr = new Wirtschaftsplan(Global.Database, new Abrechnungsoptionen(g.Gebäude.Id, true, null, false, false));
			Assert.True(abr.DoWork());
			abr.Save();
			vm.DruckGesamt = false;
			var optionen = vm.GetWirtschaftpsplanOptionen();
			optionen.SortierungUmlagekonten = SortierungUmlagekonten.Nummer;
			var data = new Lib.Reports.Einzelwirtschaftsplan.EinzelwirtschaftsplanTask().GetData(abr, optionen);
			// Grundsteuer 1200 € nach Wohnfläche, Rücklage 600 € nach Miteigentumsanteil (60:40), monatlich
			Assert.Equal(60, data[0].HausgeldGerundet, 2);
			Assert.Equal(40, data[1].HausgeldGerundet, 2);
			Assert.Equal(30, data[0].Slave.Single(x => x.Umlagekonto?.Nummer == "4950").ZuZahlen, 2);
		}
	}
}
