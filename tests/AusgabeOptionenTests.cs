/*
 * Checks that settings reach their stores. Basic settings go to Config.xml and to the database's
 * system data, and the survey date is written on first start. The open-items order is saved as a
 * single option row. The first test saves the shared Global.Konfig values and restores them in
 * finally. Speichern does what the dialog's save does: it fetches the option by key or creates it,
 * then writes its string form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lib;
using Lib.Config;
using Lib.Enums;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;
using Lib.ViewModels.dlgOptionen;
using Xunit;

namespace Tests
{
	public class AusgabeOptionenTests
	{
		[Fact]
		public void GrundeinstellungenWerdenInConfigXmlUndDatenbankGespeichert()
		{
			TestDatenbank.Öffnen();
			var k = Global.Konfig;
			// Original values, written back in finally so later tests see the usual configuration.
			var alt = (k.UseWord, k.Startmaske, k.MieterabrechnungZahlungsziel);
			try
			{
				// DlgGrundeinstellungen: ändern, Sicherungspfad wählen, OK
				var vm = new GrundeinstellungenViewModel();
				vm.UseWord = !alt.UseWord;
				vm.Zahlungsziel = 21;
				vm.Startmaske = (int)Startmasken.Aktuelles;
				// The backup path is stored in the database's Systemdata, not in Config.xml, and
				// the last assertion reads it back from there.
				vm.Systemdata.BackupPath = Path.GetTempPath();
				vm.Save();

				// A new ConfigManager reads the file again, so the assertions see what Save wrote
				// rather than values still held in memory.
				var gelesen = new ConfigManager(Path.Combine(Global.ApplicationPath, "Config.xml"));
				Assert.Equal(!alt.UseWord, gelesen.UseWord);
				Assert.Equal(21, gelesen.MieterabrechnungZahlungsziel);
				Assert.Equal(Startmasken.Aktuelles, gelesen.Startmaske);
				Assert.Equal(Path.GetTempPath(), new SystemdataManager(Global.Database).SelectById().BackupPath);
			}
			finally
			{
				k.UseWord = alt.UseWord;
				k.Startmaske = alt.Startmaske;
				k.MieterabrechnungZahlungsziel = alt.MieterabrechnungZahlungsziel;
			}
		}

		[Fact]
		public void UmfrageDatumWirdBeimErstenStartGespeichertUndWirdFällig()
		{
			// A fresh directory under a new GUID gives a Config.xml that does not exist yet, as on
			// a first start.
			var pfad = Path.Combine(Path.GetTempPath(), "hv-tests", Guid.NewGuid().ToString("N"), "Config.xml");
			Directory.CreateDirectory(Path.GetDirectoryName(pfad));
			// MainWindow.Starten beim ersten Start: noch nicht fällig, das erste Datum steht danach in Config.xml
			var k = new ConfigManager(pfad);
			// On first start the survey is not due: either it is switched off or its date still
			// lies ahead.
			Assert.False(k.UmfrageAnzeigen && k.UmfrageDatum <= DateTime.Today);
			// Creating the manager has already written the first survey date into the file.
			Assert.Equal(UmfrageHelper.GetErstesDatum(), new ConfigHelper(pfad).GetValue(nameof(k.UmfrageDatum), DateTime.MinValue));

			// ein gespeichertes Datum, das vorbei ist, macht die Umfrage beim nächsten Start fällig
			k.UmfrageDatum = DateTime.Today.AddDays(-1);
			// Reloading after a past date has been stored makes the survey due.
			k = new ConfigManager(pfad);
			Assert.True(k.UmfrageAnzeigen && k.UmfrageDatum <= DateTime.Today);
		}

		/// <summary>
		/// Wie DlgOpAusgleichReihefolge.MyViewModel.SaveData: Option anlegen oder ändern.
		/// </summary>
		private static void Speichern(OpSortierung sortierung)
		{
			// With false, SelectByKey returns null when no row exists, so the first save creates
			// the option.
			var option = new OptionenManager(Global.Database).SelectByKey("OpSortierung", false) ?? new Option { Key = "OpSortierung" };
			option.Value = sortierung.KonvertToString();
			new OptionenManager(Global.Database).Update(option);
		}

		[Fact]
		public void OpReihenfolgeWirdAlsOptionGespeichertUndGeändert()
		{
			TestDatenbank.Öffnen();
			var arten = new List<EinnahmeArt> { EinnahmeArt.Nebenkosten, EinnahmeArt.Miete, EinnahmeArt.Heizkosten, EinnahmeArt.Garage, EinnahmeArt.Hausgeld, EinnahmeArt.Rücklage };
			Speichern(new OpSortierung(arten) { ErstEinnahmeart = true });
			// Swaps the first two kinds, so Miete comes before Nebenkosten in the second save.
			arten.Reverse(0, 2);
			Speichern(new OpSortierung(arten) { ErstEinnahmeart = true });

			var option = new OptionenManager(Global.Database).SelectByKey("OpSortierung", true);
			// The second save must update the existing row, leaving exactly one row for the key.
			Assert.Equal(1, Convert.ToInt32(Global.Database.GetScalar("SELECT Count(*) FROM Optionen WHERE Key_ = 'OpSortierung'")));
			var ops = new List<OffenePosten>
			{
				new OffenePosten { Einnahmeart = EinnahmeArt.Nebenkosten, FälligAm = new DateTime(2025, 1, 1) },
				new OffenePosten { Einnahmeart = EinnahmeArt.Miete, FälligAm = new DateTime(2025, 2, 1) }
			};
			// With ErstEinnahmeart the kind order comes before the due date, so the Miete item due
			// in February sorts ahead of the Nebenkosten item due in January.
			Assert.Equal(new[] { EinnahmeArt.Miete, EinnahmeArt.Nebenkosten }, OpSortierung.GetFromString(option.Value).GetSortiert(ops).Select(x => x.Einnahmeart).ToArray());
		}
	}
}
