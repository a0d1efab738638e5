/*
 * Tests the appointment planner. It lists meter calibration deadlines and appointments stored
 * through TermineManager, hides completed entries while ErledigteAusblenden is on, and deletes
 * entries. A second test feeds the important notices from a local file, so that a notice flagged
 * for the calendar shows up as an own appointment.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Lib;
using Lib.Enums;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.ctrlTerminplaner;
using Lib.ViewModels.dlgWichtigeInformationen;
using Xunit;

namespace Tests
{
	public class StammdatenTerminTests
	{
		[Fact]
		public void TerminAnlegenErledigenLöschen()
		{
			TestDatenbank.Öffnen();
			var db = Global.Database;
			var wohnungId = StammdatenVertragTests.NeueWohnung(db, out var gebäudeId);
			// The meter's calibration expiry must appear in the planner as its own entry type,
			// with that date as its due day.
			new ZählerManager(db).Update(new Zähler { GebäudeId = gebäudeId, WohnungId = wohnungId, Bezeichnung = "WW", UmlageschlüsselId = 16, EichfristAblauf = new DateTime(2027, 3, 31) });
			// CtrlTerminplaner
			var vm = StammdatenVertragTests.Bedienen(new TerminplanerViewModel());
			vm.Ini(true);
			var eichfrist = vm.Termine.Single(x => x.Original.Art == TerminArten.Eichfisten).Original;
			Assert.Equal(new DateTime(2027, 3, 31), eichfrist.FälligAm);

			// DlgTermin.MyViewModel.Speichern
			var termin = Termin.GetNewTermin(new DateTime(2026, 5, 4, 10, 0, 0), new DateTime(2026, 5, 4, 11, 0, 0));
			termin.Betreff = "Begehung";
			termin.GebäudeId = gebäudeId;
			// The appointment is saved through a fresh manager and not through the view model; the
			// next line still finds it in vm.Termine without any reload.
			new TermineManager(db).Update(termin.GetItemZumSpeichern());
			var eigener = vm.Termine.Single(x => x.Original.Art == TerminArten.EigeneTermine).Original;
			Assert.Equal("Begehung", eigener.Betreff);
			Assert.Equal(new DateTime(2026, 5, 4, 10, 0, 0), eigener.Von);

			// Marking it done stores ErledigtAm and removes it from the list while completed
			// entries are hidden; turning the filter off brings it back.
			vm.TerminErledigen(eigener);
			Assert.NotNull(new TermineManager(db).Select(eigener.Id).ErledigtAm);
			Assert.DoesNotContain(vm.Termine, x => x.Original.Art == TerminArten.EigeneTermine);
			vm.ErledigteAusblenden = false;
			eigener = vm.Termine.Single(x => x.Original.Art == TerminArten.EigeneTermine).Original;

			vm.Löschen(eigener);
			// The unfiltered Select must be empty, so the calibration entry shown in the planner
			// is not a stored appointment row.
			Assert.Empty(new TermineManager(db).Select());
			vm.Dispose();
		}

		/// <summary>
		/// Leitet den Abruf der wichtigen Informationen (ImportantInformation.json) auf eine lokale Datei um;
		/// nach dem Test fehlt die Datei, der Abruf scheitert dann wie ohne Verbindung.
		/// </summary>
		private class Meldungen : IWebRequestCreate
		{
			/// <summary>
			/// Set by the test before the request is made; Create ignores the requested Uri and
			/// opens this path.
			/// </summary>
			internal static string Datei;
			public WebRequest Create(Uri uri) => WebRequest.Create(Datei);
		}

		[Fact]
		public void WichtigeInformationMitTerminLandetImTerminplaner()
		{
			var pfad = TestDatenbank.Öffnen();
			var faqId = Guid.NewGuid().ToString("N");
			Meldungen.Datei = Path.Combine(Path.GetDirectoryName(pfad), "ImportantInformation.json");
			// One notice whose display window includes today and which has CreateCalenderEvent
			// set; the Guid in FaqId keeps its read markers apart from any other rows.
			File.WriteAllText(Meldungen.Datei, "[{\"FaqId\":\"" + faqId + "\",\"Title\":\"Eigentümerversammlung\",\"DisplayFrom\":\"2000-01-01\",\"DisplayUntil\":\"2100-01-01\","
				+ "\"CreateCalenderEvent\":true,\"CalenderEventFrom\":\"2026-06-01T10:00:00\",\"CalenderEventTo\":\"2026-06-01T11:00:00\"}]");
			// Requests whose address starts with the notices URL go to Meldungen from here on.
			WebRequest.RegisterPrefix(OnlineHelper.GetUrl("ImportantInformation.json", true), new Meldungen());
			// Read markers are written to Global.ZentralDatabase rather than Global.Database, so
			// the finally block deletes the ones this test wrote.
			var gelesen = new FaqReadedManager(Global.ZentralDatabase);
			try
			{
				// DlgWichtigeInformationen: Eintrag wählen, Link öffnen (Hyperlink_Click)
				var vm = StammdatenVertragTests.Bedienen(new WichtigeInformationenViewModel());
				vm.ActiveFaq = vm.FaqEntries.Single();
				vm.SetAktiveItemReaded();
				Assert.Contains(gelesen.Select(), x => x.FaqId == faqId);

				// CtrlTerminplaner
				var planer = StammdatenVertragTests.Bedienen(new TerminplanerViewModel());
				planer.Ini(true);
				var termin = planer.Termine.Single(x => x.Original.Art == TerminArten.EigeneTermine).Original;
				Assert.Equal("Eigentümerversammlung", termin.Betreff);
				Assert.Equal(new DateTime(2026, 6, 1, 10, 0, 0), termin.Von);
				planer.Dispose();
			}
			finally
			{
				File.Delete(Meldungen.Datei);
				// FindAll by this test's faqId leaves all other read markers in place.
				foreach (var eintrag in gelesen.Select().FindAll(x => x.FaqId == faqId))
				{
					eintrag.EditState = EditState.Deleted;
					gelesen.Update(eintrag);
				}
			}
		}
	}
}
