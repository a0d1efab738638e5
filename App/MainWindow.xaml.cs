/*
 * Builds the main window: ribbon groups whose button ids map to actions, a tab area (Bereich)
 * where each mask opens once per title and is then reused, and the life cycle of the database. The
 * constructor registers every group action in _aktionen; Menü_Click, from ribbon buttons or from
 * start pages, looks the id up there and runs the action with an error box around it. After Show,
 * App calls Starten, which hands Programmstart the window handle and the database event handlers.
 * Closing the window and switching databases both go through AlleSchließen, which can save edited
 * masks first, unless _ohneFrage skips all questions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Infragistics.Windows.Ribbon;
using Lib;
using Lib.Abrechnung;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Interfaces;
using Lib.Manager;
using Lib.Model;
using Lib.Update;
using Lib.ViewModels.frmFlat;
using Lib.ViewModels.wohnung;
using WpfControls;
using WpfControls.Controls;
using WpfControls.Controls.Dashboard;
using WpfControls.Controls.Overview;
using WpfControls.Forms;
using WpfControls.Forms.Kontoauszug;
using WpfControls.Forms.Zählersachen;
using WpfControls.Helpers;
using WpfControls.Windows;
using WpfElements;

namespace Start
{
	/// <summary>
	/// Hauptfenster: Menüband, Stammdaten-Explorer und die geöffneten Masken als Reiter; die erste ist
	/// die Startmaske der Konfiguration. Die Masken und Startseiten rufen es über Global.MainWindow.
	/// </summary>
	public partial class MainWindow : IMainMenu, IClickSupport, IStringMenüSupport
	{
		/// <summary>
		/// Maps each ribbon id from the constructor's groups to its action; because the indexer
		/// overwrites, an id registered twice keeps the last action.
		/// </summary>
		private readonly Dictionary<string, Action> _aktionen = new Dictionary<string, Action>();
		/// <summary>
		/// Set by Global_Shutdown before Close; when true, MainWindow_OnClosing asks nothing, saves
		/// no masks and shows no backup reminder.
		/// </summary>
		private bool _ohneFrage;

		public MainWindow()
		{
			InitializeComponent();
			// Only when the configuration keeps the window position is the stored one applied.
			if (Global.Konfig.FensterSpeichern) FensterpositionLaden();
			// Each entry is (id, caption, action). The mask entries pass a factory to Öffne, so a
			// control and its ribbon tab are built only when no tab with that title is open; the
			// control's own Menü_Click gets its ids, and CloseClick leads back to Schließen. The
			// Terminplaner entry shows the Plus dialog instead when the planner is not allowed.
			// The Schließen entry lets an IEditableData mask close itself and removes any other
			// selected content directly.
			Menü.SetRibbon(Gruppe("Start",
				("ShowAdressen", "Adressen", () => Öffne("Adressen", () => { var c = new CtrlAdressen(); c.SetMenü(Tab("Adressen", c.Menü_Click, "Edit", "Delete", "AdressenImportieren", "Schließen")); c.CloseClick += Schließen; return c; })),
				("ShowGebäude", "Gebäude", () => Öffne("Gebäude", () => { var c = new CtrlGebäuden(); c.SetMenü(Tab("Gebäude", c.Menü_Click, "Edit", "Delete", "NewMieter", "NewEigentümer", "GebäudenAktivieren", "Schließen")); c.CloseClick += Schließen; return c; })),
				("Umlagekonten", "Umlagekonten", () => Öffne("Umlagekonten", () => { var c = new CtrlUmlagekonten(); c.SetMenü(Tab("Umlagekonten", c.Menü_Click, "Edit", "Delete", "Schließen")); c.CloseClick += Schließen; return c; })),
				("Bankkonten", "Bankkonten", () => Öffne("Bankkonten", () => { var c = new CtrlBankkonten(); c.SetMenü(Tab("Bankkonten", c.Menü_Click, "Edit", "Delete", "Schließen")); c.CloseClick += Schließen; return c; })),
				("SepaMandate", "SEPA-Mandate", () => Öffne("SEPA-Mandate", () => { var c = new CtrlSepaMandate(); c.SetMenü(Tab("SEPA-Mandate", c.Menü_Click, "Edit", "Delete", "Schließen")); c.CloseClick += Schließen; return c; })),
				("Dokumente", "Dokumente", () => Öffne("Dokumente", () => { var c = new CtrlDokumente(); c.SetMenü(Tab("Dokumente", c.Menü_Click, "NewDokument", "OpenDokument", "Delete", "Schließen")); c.CloseClick += Schließen; return c; })),
				("Vorgänge", "Vorgänge", () => Öffne("Vorgänge", () => { var c = new CtrlVorgänge(); c.SetMenü(Tab("Vorgänge", c.Menü_Click, "Edit", "Delete", "Schließen")); c.CloseClick += Schließen; return c; })),
				("Terminplaner", "Terminplaner", () => { if (Lib.Helpers.TerminplanerHelper.TerminplanerErlaubt()) Öffne("Terminplaner", Terminplaner); else DlgPlusOnly.ShowMe(this, "Terminplaner"); }),
				("Startseite", "Startseite", Startmaske),
				("AdresseSuchen", "Adresse suchen", AdresseSuchen),
				("Schließen", "Schließen", () => { if (Bereich.SelectedContent is IEditableData d) d.Close(); else Schließen(Bereich.SelectedContent, EventArgs.Empty); })));
			// The new-record entries open the mask, or reuse its tab, and call LoadData(null); the
			// owner-change entries start Nutzerwechsel with the building and flat selected in
			// Global.
			Menü.SetRibbon(Gruppe("Neu",
				("NewAdresse", "Adresse", () => AdresseMaske().LoadData(null)),
				("NewGebäude", "Gebäude", () => GebäudeMaske().LoadData(null)),
				("NewWohnung", "Wohnung", () => WohnungMaske().LoadData(null)),
				("NewMieter", "Mieterwechsel", () => Nutzerwechsel(true, Global.GebäudeId, Global.WohnungId, WohnungauswahlTyp.Mieterwechselassistent)),
				("NewEigentümer", "Eigentümerwechsel", () => Nutzerwechsel(false, Global.GebäudeId, Global.WohnungId, WohnungauswahlTyp.Eigentümerwechselassistent)),
				("NewVorgang", "Vorgang", () => VorgangMaske().LoadData(null))));
			// Most accounting entries call Abrechnen with Global.GebäudeId, which may be null and
			// then leaves the choice to the building dialog. Wirtschaftsplan and
			// Abrechnungsperioden need a building from GebäudeWählen and do nothing without one.
			// Zähler and Kostenumlagen open the same control with istZähler true or false.
			Menü.SetRibbon(Gruppe("Buchhaltung",
				("ShowBuchungen", "Buchungen", () => ShowBuchungen(false, Global.GebäudeId)),
				("ShowOffenePosten", "Offene Posten", () => ShowBuchungen(true, Global.GebäudeId)),
				("ShowZahlungsverkehr", "Zahlungsverkehr", () => ShowZahlungsverkehr(Global.GebäudeId, false)),
				("Wirtschaftsplan", "Wirtschaftsplan", () => { var g = GebäudeWählen(); if (g != null) Öffne("Wirtschaftsplan", () => { var c = new CtrlWirtschaftsplan(); c.CloseClick += Schließen; return c; }).SetGebäudeId(g.Value); }),
				("ShowEinzelabrechnung", "Abrechnung", () => { var typ = DlgAbrechnungTypAuswahl.GetAbrechnungstypAuswahl(this); if (typ != null) Abrechnen(typ.Value, Global.GebäudeId); }),
				("Bwa", "BWA", () => Abrechnen(ReportType.BetriebswirtschaftlicheAuswertung, Global.GebäudeId)),
				("Hnd", "Haushaltsnahe Dienstleistungen", () => Abrechnen(ReportType.HaushaltsnaheDienstleistungen, Global.GebäudeId)),
				("Rücklagenübersicht", "Rücklagenübersicht", () => Abrechnen(ReportType.RücklagenÜbersicht, Global.GebäudeId)),
				("Heizkostenaufstellung", "Heizkostenaufstellung", () => Abrechnen(ReportType.HeizkostenAufstellung, Global.GebäudeId)),
				("Heizkostenabrechnung", "Heizkostenabrechnung", () => Abrechnen(ReportType.HeizkostenAbrechnung, Global.GebäudeId)),
				("Vermögensbericht", "Vermögensbericht", () => Abrechnen(ReportType.Vermögensbericht, Global.GebäudeId)),
				("Abrechnungsinformation", "Abrechnungsinformation", () => Abrechnen(ReportType.Abrechnungsinformation, Global.GebäudeId)),
				("Jahresabschluss", "Jahresabschluss", () => Abrechnen(ReportType.Jahresabschluss, Global.GebäudeId)),
				("Abrechnungsperioden", "Abrechnungsperioden", () => { var g = GebäudeWählen(); if (g != null) DlgAbrechnungsperiode.ShowMe(this, g.Value); }),
				("Zähler", "Zähler", () => ZählerStarten(Global.GebäudeId)),
				("Kostenumlagen", "Kostenumlagen", () => Zählern(false, Global.GebäudeId)),
				("Umlageschlüssel", "Zählerschlüssel", () => DlgUmlageschlüsseln.ShowMe(this, false)),
				("KostenumlageSchlüssel", "Kostenumlage-Schlüssel", () => DlgUmlageschlüsseln.ShowMe(this, true)),
				("Mieterhöhung", "Mieterhöhung", Mieterhöhung),
				("OpAusgleich", "OP-Ausgleich", () => DlgOpAusgleichReihefolge.ShowMe(this)),
				("Zahlungsarten", "Zahlungsarten", () => DlgZahlungsarten.ShowMe(this)),
				("Steuerkategorien", "Steuerkategorien", () => DlgSteuerkategorien.ShowMe(this))));
			// Mostly settings dialogs; the two masks opened here as tabs get no ribbon tab of
			// their own.
			Menü.SetRibbon(Gruppe("Extras",
				("Grundeinstellungen", "Grundeinstellungen", () => DlgGrundeinstellungen.ShowMe(this)),
				("Verwalter", "Verwalter", () => DlgVerwalter.ShowMe(this)),
				("Etagen", "Etagen", () => DlgEtagen.ShowMe(this)),
				("DokumentKategorien", "Dokumentkategorien", () => DlgDokumentKategorien.ShowMe(this)),
				("Briefarten", "Briefarten", () => DlgBriefarten.ShowMe(this)),
				("EigeneBriefvorlagen", "Eigene Briefvorlagen", () => Öffne("Eigene Briefvorlagen", () => { var c = new CtrlEigeneSerienbriefe(); c.CloseClick += Schließen; return c; })),
				("Reportsverwaltung", "Reports", () => Öffne("Reports", () => { var c = new CtrlReportsverwaltung(); c.CloseClick += Schließen; return c; })),
				("AdressenNachOutlook", "Adressen nach Outlook", () => DlgSerienbriefe.AdressenNachOutliookExportieren(this)),
				("OutlookImport", "Outlook-Import", () => DlgOutlookImport.ShowMe(this)),
				("DatenschutzEinwilligung", "Datenschutz: Einwilligung", () => DlgAdressenAuswahl.ShowMe(this, AdressenauswahlTyp.Einwilligung)),
				("DatenschutzVerschwiegenheit", "Datenschutz: Verschwiegenheit", () => DlgAdressenAuswahl.ShowMe(this, AdressenauswahlTyp.Verschwiegenheit)),
				("DatenschutzAuskunft", "Datenschutz: Auskunft", () => DlgAdressenAuswahl.ShowMe(this, AdressenauswahlTyp.Auskunft)),
				("DatenschutzLöschen", "Datenschutz: Löschen", () => DlgDatenschutzLöschen.ShowMe(this)),
				("Avv", "Auftragsverarbeitung", () => DlgAvv.AvvOk(this))));
			// Rücksicherung switches only when the restore dialog returns a non-empty path;
			// Beenden calls Close, so the usual closing questions run.
			Menü.SetRibbon(Gruppe("Datei",
				("DatenbankÖffnen", "Datenbank öffnen", DatenbankÖffnen),
				("NewDb", "Mandanten", () => DlgMandantenverwaltung.ShowMe(this)),
				("ImportDb", "Vorjahr übernehmen", () => DlgImportQi.ImportDurchführen(this)),
				("Datensicherung", "Datensicherung", () => DlgBackup.ShowDialog(this)),
				("Rücksicherung", "Rücksicherung", () => { var pfad = DlgUnzip.ShowDialog(this).RestoredDatabase; if (!string.IsNullOrEmpty(pfad)) DatenbankWechseln(pfad); }),
				("Beenden", "Beenden", Close)));
			// Entering a license refreshes the title only after a successful registration;
			// removing it closes the window when the program is then locked.
			Menü.SetRibbon(Gruppe("Hilfe",
				("Hilfe", "Hilfe", Hilfe.ShowHilfeStartseite),
				("Videos", "Videos", () => DlgVideos.ShowMe(this)),
				("WichtigeInformationen", "Wichtige Informationen", () => DlgWichtigeInformationen.ShowMe(this)),
				("NeueVersion", "Neue Version", () => DlgQiNewVersionInfo.InfoAnzeigen(this)),
				("Update", "Update", Update),
				("Umfrage", "Umfrage", () => DlgUmfrage.ShowMe(this)),
				("Remoteunterstützung", "Remoteunterstützung", () => DlgRemoteunterstützung.Weiter(this)),
				("Lizenz", "Lizenz eingeben", () => { if (DlgLizenzeingabe.Registrieren(this)) TitelSetzen(); }),
				("LizenzAufheben", "Lizenz aufheben", () => { if (DlgLizenzAufheben.Deregistrieren(this) && Programmstart.NachLizenzeingabeGesperrt()) Close(); })));
		}

		/// <summary>
		/// Hauptfenster und Fenster-Handle an Global, die Ereignisse der Datenbank, dann die Datenbank.
		/// </summary>
		public void Starten()
		{
			// Passes the window, its Win32 handle (EnsureHandle creates it if it does not exist
			// yet) and five handlers: messages, release before a change, database changed,
			// databases closed, and shutdown.
			Programmstart.Starten(this, new WindowInteropHelper(this).EnsureHandle(), DatabaseFactory_MeldungAusgeben,
				DatabaseFactory_DisposeDbAngefordert, DatabaseFactory_DatabaseChanged, DatabaseFactory_DatabasesClosed, Global_Shutdown);
			// The survey opens at start only when it is enabled and its date is today or earlier.
			if (Global.Konfig.UmfrageAnzeigen && Global.Konfig.UmfrageDatum <= DateTime.Today) DlgUmfrage.ShowMe(this);
		}

		#region Datenbank

		private void DatabaseFactory_MeldungAusgeben(object sender, StringEventArgs e)
		{
			MessageBoxEx.Show(this, e.String, Global.AppSettings.AppName, MessageBoxButton.OK, MessageBoxImage.Information);
		}

		/// <summary>
		/// Vor dem Wechsel der Datenbank werden alle Masken ohne Frage geschlossen, damit keine die
		/// alte Datenbank hält.
		/// </summary>
		private void DatabaseFactory_DisposeDbAngefordert(object sender, EventArgs e)
		{
			// With false, no question is asked and changed data in open masks are not saved.
			AlleSchließen(false);
		}

		private void DatabaseFactory_DatabaseChanged(object sender, EventArgs e)
		{
			// The title shows the new database path, then the configured start mask opens.
			TitelSetzen();
			Startmaske();
		}

		private void TitelSetzen()
		{
			Title = Global.AppSettings.AppName + " - " + DatabaseFactory.DbPath;
		}

		private void DatabaseFactory_DatabasesClosed(object sender, EventArgs e)
		{
			// With no database open, the title holds only the application name.
			Title = Global.AppSettings.AppName;
		}

		/// <summary>
		/// Beenden ohne Fragen, wenn der Auslöser es verlangt (das Update startet sich danach neu).
		/// </summary>
		private void Global_Shutdown(object sender, BoolEventArgs e)
		{
			// _ohneFrage must be set before Close, because Close runs MainWindow_OnClosing at
			// once.
			_ohneFrage = e.Value;
			Close();
		}

		private void DatenbankÖffnen()
		{
			// Only files ending in .hv or .hvd are offered.
			var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "Datenbank (*.hv;*.hvd)|*.hv;*.hvd" };
			if (dialog.ShowDialog(this) == true) DatenbankWechseln(dialog.FileName);
		}

		private void DatenbankWechseln(string pfad)
		{
			// The database changes only if AlleSchließen succeeded, that is, nothing was canceled
			// and every changed mask saved.
			if (AlleSchließen(true)) DatabaseFactory.ChangeDatabase(pfad);
		}

		#endregion

		#region Masken

		/// <summary>
		/// Zeigt eine Maske; ist sie schon offen, wird ihr Reiter gewählt.
		/// </summary>
		private T Öffne<T>(string titel, Func<T> neu) where T : FrameworkElement
		{
			// A tab is reused only when both the content type and the header match, so the same
			// control type under another title gets its own tab.
			var tab = Bereich.Items.OfType<TabItem>().FirstOrDefault(t => t.Content is T && Equals(t.Header, titel));
			if (tab == null)
			{
				// The factory runs only here, so a control is built, and its ribbon tab wired,
				// once per open tab.
				tab = new TabItem { Header = titel, Content = neu() };
				Bereich.Items.Add(tab);
			}

			Bereich.SelectedItem = tab;
			// The cast holds because the found tab's content was checked to be T, and a new tab
			// holds what the factory returned.
			return (T)tab.Content;
		}

		private void Schließen(object sender, EventArgs e)
		{
			// sender is the mask control itself; a sender that is not the content of any tab is
			// ignored.
			var tab = Bereich.Items.OfType<TabItem>().FirstOrDefault(t => t.Content == sender);
			if (tab == null) return;
			// The tab is removed first; afterwards the control is disposed if it implements
			// IDisposable.
			Bereich.Items.Remove(tab);
			(sender as IDisposable)?.Dispose();
		}

		/// <summary>
		/// Schließt alle Masken und Fenster; mit Frage werden geänderte Daten vorher gespeichert oder
		/// das Schließen abgebrochen.
		/// </summary>
		private bool AlleSchließen(bool fragen)
		{
			// Only masks implementing IEditableData that report changed data are collected; ToList
			// fixes the list before anything closes.
			var geändert = Bereich.Items.OfType<TabItem>().Select(t => t.Content).OfType<IEditableData>().Where(d => d.DataChanged()).ToList();
			if (fragen && geändert.Count > 0)
			{
				// The dialog lists the Text of every changed mask, joined by ", "; Abbrechen
				// leaves every window and tab open.
				if (DlgAlleFensterSchliessen.GibEntscheidung(string.Join(", ", geändert.Select(d => d.Text))) == AlleFensterSchliessenOptionen.Abbrechen) return false;
				// All stops at the first save that fails, so later masks are not saved and nothing
				// is closed.
				if (!geändert.All(d => d.SaveData())) return false;
			}

			// Owned windows, such as the Buchungen windows, close before the tabs; both loops copy
			// their collection first, because closing removes items from it.
			foreach (var fenster in OwnedWindows.OfType<Window>().ToList()) fenster.Close();
			foreach (var tab in Bereich.Items.OfType<TabItem>().ToList()) Schließen(tab.Content, EventArgs.Empty);
			return true;
		}

		/// <summary>
		/// Die Startmaske, die die Konfiguration nennt, als erster Reiter.
		/// </summary>
		private void Startmaske()
		{
			// A configured Terminplaner that is not allowed falls back to the Dashboard; the
			// guarded case must stay before the plain Terminplaner case, which it shadows. Any
			// other value opens no tab.
			switch (Global.Konfig.Startmaske)
			{
				case Startmasken.Dashboard:
				case Startmasken.Terminplaner when !Lib.Helpers.TerminplanerHelper.TerminplanerErlaubt():
					Öffne("Dashboard", () => new CtrlDashboard());
					break;
				case Startmasken.Terminplaner:
					Öffne("Terminplaner", Terminplaner);
					break;
				case Startmasken.Aktuelles:
				case Startmasken.Arbeitshilfen:
					var seite = Global.Konfig.Startmaske;
					// Aktuelles and Arbeitshilfen share one browser tab titled "Startseite"; the
					// page is the enum name plus ".htm", e.g. Aktuelles.htm, and the help id
					// follows the same choice.
					Öffne("Startseite", () => new CtrlWebBrowser()).SetHtml(seite + ".htm", seite == Startmasken.Aktuelles ? HilfeId.CockpitAktuelles : HilfeId.CockpitArbeitshilfen);
					break;
			}
		}

		/// <summary>
		/// Builds the planner control with its ribbon tab; Öffne calls it as the factory, both from
		/// the menu and from Startmaske.
		/// </summary>
		private CtrlTerminplaner Terminplaner()
		{
			var c = new CtrlTerminplaner();
			c.SetMenü(Tab("Termine", c.Menü_Click, "NewTermin", "Edit", "Delete", "TermineSettings", "TermineListe", "TermineWoche", "TermineMonat", "Schließen"));
			c.CloseClick += Schließen;
			return c;
		}

		/// <summary>
		/// Each mask getter opens or reuses its tab and returns the control, so callers load a
		/// record into the single instance under that title.
		/// </summary>
		private CtrlAdresse AdresseMaske() => Öffne("Adresse", () =>
		{
			var c = new CtrlAdresse();
			c.SetMenü(Tab("Adresse", c.Menü_Click, "Speichern", "SpeichernUndSchließen", "NewAdresse", "Delete", "Drucken", "Landkarte", "Routenplan", "Anreden2", "Schließen"));
			c.CloseClick += Schließen;
			return c;
		});

		private CtrlGebäude GebäudeMaske() => Öffne("Gebäude", () =>
		{
			var c = new CtrlGebäude();
			c.SetMenü(Tab("Gebäude", c.Menü_Click, "Speichern", "SpeichernUndSchließen", "Delete", "Drucken", "Landkarte", "Routenplan", "BeschlussSammlung", "BrennstoffePflegen", "VerbrauchseinheitenPflegen", "Rollen", "Schließen"));
			c.CloseClick += Schließen;
			return c;
		});

		private CtrlWohnung WohnungMaske() => Öffne("Wohnung", () =>
		{
			var c = new CtrlWohnung();
			c.SetMenü(Tab("Wohnung", c.Menü_Click, "Speichern", "SpeichernUndSchließen", "NeueWohnung", "Delete", "Drucken", "Schließen"));
			c.CloseClick += Schließen;
			return c;
		});

		private CtrlVorgang VorgangMaske() => Öffne("Vorgang", () =>
		{
			var c = new CtrlVorgang();
			c.SetMenu(Tab("Vorgang", c.Menü_Click, "Speichern", "SpeichernUndSchließen", "NewVorgang", "VorgangKopieren", "Delete", "Vorgangsarten", "Aktivitätsarten", "Rollen", "Schließen"));
			c.CloseClick += Schließen;
			return c;
		});

		/// <summary>
		/// Meters and cost allocations use CtrlZählern under different titles, so both can be open
		/// at once; SetGebäude runs on every call, on a reused tab too.
		/// </summary>
		private void Zählern(bool istZähler, int? gebäudeId)
		{
			Öffne(istZähler ? "Zähler" : "Kostenumlagen", () =>
			{
				var c = new CtrlZählern(istZähler);
				// The "Neu" ids end in the Verbrauchsart that CtrlZählern.Menü_Click parses from
				// them; cost allocations get a single "Neu" button.
				var neu = istZähler ? new[] { "NeuHeizung", "NeuWarmwasser", "NeuKaltwasser", "NeuStrom", "NeuWärmezähler", "NeuBenutzerdefiniert" } : new[] { "NeuKostenumlage" };
				c.SetMenü(Tab(istZähler ? "Zähler" : "Kostenumlagen", c.Menü_Click, neu.Concat(new[] { "Edit", "Delete", "Drucken", "Schließen" }).ToArray()));
				c.CloseClick += Schließen;
				return c;
			}).SetGebäude(gebäudeId);
		}

		/// <summary>
		/// Explorer objects open their mask: buildings, flats and addresses by id, while tenants
		/// and owners open their flat on the matching tab. Any other object is ignored.
		/// </summary>
		private void Explorer_OnShowForm(object sender, ObjectEventArgs e)
		{
			try
			{
				switch (e.Object)
				{
					case Gebäude gebäude:
						ShowGebäude(gebäude.Id);
						break;
					case Lib.Model.Wohnung wohnung:
						ShowWohnung(wohnung.Id, WohnungTabs.Wohnung, null);
						break;
					case Eigentümer eigentümer:
						ShowEigentümer(eigentümer);
						break;
					case Mieter mieter:
						ShowMieter(mieter);
						break;
					case Adresse adresse:
						ShowAdresse(adresse.Id);
						break;
				}
			}
			catch (Exception ex)
			{
				Fehler(ex);
			}
		}

		/// <summary>
		/// Nur die Maske des gewählten Reiters zeigt ihr Menü.
		/// </summary>
		private void Bereich_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectionChanged bubbles up from selectors nested inside the masks, so only events
			// raised by Bereich itself switch the menus.
			if (e.Source != Bereich) return;
			foreach (var tab in Bereich.Items.OfType<TabItem>())
				(tab.Content as IClickSupport)?.AktivateMenü(tab == Bereich.SelectedItem);
		}

		private void MainWindow_OnClosing(object sender, CancelEventArgs e)
		{
			try
			{
				// Without a database, or after a forced shutdown, all masks close without a
				// question and nothing is saved.
				if (_ohneFrage || Global.Database == null)
				{
					AlleSchließen(false);
					return;
				}

				if (!AlleSchließen(true))
				{
					// Canceling keeps the window open; the finally block then also leaves the
					// position unsaved.
					e.Cancel = true;
					return;
				}

				// The backup reminder comes only when the system data ask for it, and the backup
				// dialog opens only if the user agrees in the reminder.
				if (new SystemdataManager(Global.Database).SelectById().ShowBackupNotification && DlgDatensicherungerinnerung.Sichern(this))
					DlgBackup.ShowDialog(this);
			}
			catch (Exception ex)
			{
				Fehler(ex);
			}
			finally
			{
				// Runs after errors and early returns too, but only while closing goes on.
				if (!e.Cancel && Global.Konfig.FensterSpeichern) FensterpositionSpeichern();
			}
		}

		/// <summary>
		/// Position und Größe des Fensters aus der Konfiguration; ohne gespeicherte Werte die des Fensters selbst.
		/// </summary>
		private void FensterpositionLaden()
		{
			var konfig = Global.Konfig;
			Left = konfig.FensterLinks;
			Top = konfig.FensterOben;
			Width = konfig.FensterBreite;
			Height = konfig.FensterHöhe;
			// The stored normal bounds are set before the state, so a window that starts maximized
			// restores to them.
			WindowState = konfig.FensterMaximiert ? WindowState.Maximized : WindowState.Normal;
		}

		/// <summary>
		/// Behält die Position und Größe im normalen Zustand, und ob das Fenster maximiert ist.
		/// </summary>
		private void FensterpositionSpeichern()
		{
			var konfig = Global.Konfig;
			// RestoreBounds gives the normal-state rectangle even while the window is maximized or
			// minimized, so a maximized window does not store the size of the screen.
			var bounds = RestoreBounds;
			konfig.FensterLinks = bounds.Left;
			konfig.FensterOben = bounds.Top;
			konfig.FensterBreite = bounds.Width;
			konfig.FensterHöhe = bounds.Height;
			konfig.FensterMaximiert = WindowState == WindowState.Maximized;
		}

		private void MainWindow_OnClosed(object sender, EventArgs e)
		{
			// Runs after the window has closed and all masks are gone, releasing every database.
			DatabaseFactory.DisposeAll();
		}

		#endregion

		#region Menüband

		/// <summary>
		/// Registers each entry's action under its id, then builds the tab with the window's own
		/// Menü_Click as the handler of every button.
		/// </summary>
		private RibbonTabItem Gruppe(string titel, params (string Id, string Text, Action Aktion)[] einträge)
		{
			foreach (var eintrag in einträge) _aktionen[eintrag.Id] = eintrag.Aktion;
			return Tab(titel, Menü_Click, einträge.Select(x => (x.Id, x.Text)).ToArray());
		}

		/// <summary>
		/// Ein Reiter des Menübands; die Ids sind die, nach denen die Masken in Menü_Click fragen.
		/// "Speichern" ist ein MenuTool, alle anderen sind ButtonTools.
		/// </summary>
		private static RibbonTabItem Tab(string titel, RoutedEventHandler click, params string[] ids)
		{
			// Ids double as captions, e.g. "Edit" shows the text "Edit".
			return Tab(titel, click, ids.Select(id => (id, id)).ToArray());
		}

		private static RibbonTabItem Tab(string titel, RoutedEventHandler click, params (string Id, string Text)[] knöpfe)
		{
			var gruppe = new RibbonGroup { Caption = titel };
			foreach (var (id, text) in knöpfe)
			{
				// Both tool types get the same click handler, so a receiver has to read Id from
				// either type.
				if (id == "Speichern")
				{
					var menuTool = new MenuTool { Id = id, Caption = text };
					menuTool.Click += click;
					gruppe.Items.Add(menuTool);
				}
				else
				{
					var buttonTool = new ButtonTool { Id = id, Caption = text };
					buttonTool.Click += click;
					gruppe.Items.Add(buttonTool);
				}
			}

			return new RibbonTabItem { Header = titel, Content = gruppe };
		}

		public void Menü_Click(object sender, RoutedEventArgs e)
		{
			// The id comes from a ButtonTool or, for "Speichern", from a MenuTool; any other
			// sender gives null, which Aktion ignores.
			Aktion((sender as ButtonTool)?.Id ?? (sender as MenuTool)?.Id);
		}

		public void AktivateMenü(bool aktivate)
		{
			// Enables or disables the whole ribbon as IClickSupport requires.
			Menü.IsEnabled = aktivate;
		}

		/// <summary>
		/// Die Aufrufe der Startseiten: ein Menüpunkt, oder "Schriftverkehr" mit dem Namen des Textes.
		/// </summary>
		public void Menü_Click(object sender, StringsEventArgs e)
		{
			try
			{
				// Args[0] names the menu id; only for "Schriftverkehr" is Args[1] read, as the
				// name of the text. Exceptions are logged and shown by Fehler.
				if (e.Args[0] == "Schriftverkehr") Lib.Reports.Serienbrief.CreateAllgemeinenText(e.Args[1]);
				else Aktion(e.Args[0]);
			}
			catch (Exception ex)
			{
				Fehler(ex);
			}
		}

		private void Aktion(string id)
		{
			try
			{
				// A null or unknown id does nothing; exceptions from the action are logged and
				// shown, and the window stays open.
				if (id != null && _aktionen.TryGetValue(id, out var aktion)) aktion();
			}
			catch (Exception ex)
			{
				Fehler(ex);
			}
		}

		private void Fehler(Exception ex)
		{
			// The exception is logged first and then shown with this window as owner.
			Logger.LogException(ex);
			MessageBoxEx.ShowException(this, ex);
		}

		#endregion

		#region IMainMenu

		public void ShowAdresse(int adresseId)
		{
			AdresseMaske().LoadData(adresseId);
		}

		public void ShowVorgang(int vorgangId)
		{
			VorgangMaske().LoadData(vorgangId);
		}

		public void ShowAktivität(int aktivitätId)
		{
			VorgangMaske().ShowAktivität(aktivitätId);
		}

		public void ShowMieter(Mieter mieter)
		{
			// Tenants and owners open on the flat of their contract, on the matching tab and with
			// their id.
			ShowWohnung(mieter.WohnungId, WohnungTabs.Mieter, mieter.Id);
		}

		public void ShowEigentümer(Eigentümer eigentümer)
		{
			ShowWohnung(eigentümer.WohnungId, WohnungTabs.Eigentümer, eigentümer.Id);
		}

		public void ShowBankkonto(int bankkontoId)
		{
			Öffne("Bankverbindung", () =>
			{
				var c = new CtrlBankkonto();
				// Init runs inside the factory, so only once per tab, while LoadData runs on every
				// call.
				c.Init(true, false);
				c.SetMenü(Tab("Bankverbindung", c.Menü_Click, "Speichern", "SpeichernUndSchließen", "NewBankverbindung", "Delete", "Schließen"));
				c.CloseClick += Schließen;
				return c;
			}).LoadData(bankkontoId, null);
		}

		/// <summary>
		/// Die Buchungen in eigenem Fenster, mit den offenen Posten, wenn aktiviereOp.
		/// </summary>
		public void ShowBuchungen(bool aktiviereOp, int? gebäudeId)
		{
			// Bookings open in a separate window owned by this one, so each call makes a new
			// window and AlleSchließen closes them all.
			var fenster = new WinBuchungen(gebäudeId) { Owner = this, Title = "Buchungen" };
			// The window's Content must be a CtrlBuchungen, or the cast throws.
			var buchungen = (CtrlBuchungen)fenster.Content;
			buchungen.SetMenü(Tab("Buchungen", buchungen.Menü_Click, "Drucken", "BankkontoDrucken", "Mahnwesen", "MahnstufeÄndern", "BuchungsvorlagenVerwalten", "Schließen"));
			if (aktiviereOp) buchungen.AktiviereTab(Lib.ViewModels.frmBuchungen.BuchungenTabs.OffenePosten);
			fenster.Show();
		}

		public bool DeleteGebäude(int gebäudeId)
		{
			var manager = new GebäudenManager(Global.Database);
			// The building is read first so the question can name it; nothing is deleted unless
			// the answer is Yes, and the return value tells the caller whether it was.
			var gebäude = manager.Select(gebäudeId, true);
			if (MessageBoxEx.Show(this, "Beim Löschen eines Gebäudes gehen alle zugehörigen Daten wie z. B. Buchungen verloren.\n\nSoll das Gebäude '" + gebäude.BezeichnungMitNummer + "' wirklich gelöscht werden?",
				    "Gebäude löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return false;
			manager.DeleteKomplett(gebäude);
			return true;
		}

		public void ShowGebäude(int gebäudeId)
		{
			GebäudeMaske().LoadData(gebäudeId);
		}

		public void OpenBwa(int gebäudeId)
		{
			Abrechnen(ReportType.BetriebswirtschaftlicheAuswertung, gebäudeId);
		}

		public void ShowWohnung(int wohnungId, WohnungTabs tab, int? nutzerId)
		{
			WohnungMaske().LoadData(wohnungId, tab, nutzerId);
		}

		public void ShowUmlagekonto(int umlagekontoId)
		{
			// The account mask is initialised once in the factory, while LoadData runs on each
			// call, on a reused tab too.
			Öffne("Umlagekonto", () =>
			{
				var c = new CtrlUmlagekonto();
				c.Ini(false);
				c.SetMenü(Tab("Umlagekonto", c.Menü_Click, "Speichern", "SpeichernUndSchließen", "NewUmlagekontoGebäude", "NewUmlagekontoGlobal", "NewUmlagekontoStandard", "UmlagekontoAssistent", "Delete", "Schließen"));
				c.CloseClick += Schließen;
				return c;
			}).LoadData(umlagekontoId, false);
		}

		public void ShowZahlungsverkehr(int? gebäudeId, bool aktivateBanking)
		{
			// The tab is reused, IniOrAktiviereGebäude runs on every call with the given building,
			// and the e-banking tab is chosen only when asked for.
			var zahlungsverkehr = Öffne("Zahlungsverkehr", () => { var c = new CtrlZahlungsverkehr(); c.CloseClick += Schließen; return c; });
			zahlungsverkehr.IniOrAktiviereGebäude(gebäudeId);
			if (aktivateBanking) zahlungsverkehr.AktviereTab(Lib.ViewModels.frmZahlunsverkehr.ZahlungsverkehrTabs.Ebanking);
		}

		/// <summary>
		/// Wohnung wählen, dann das Datum und den neuen Mieter oder Eigentümer; der Wechsel läuft über
		/// das Modell der Mieter- bzw. Eigentümermaske.
		/// </summary>
		public void Nutzerwechsel(bool istMieter, int? gebäudeId, int? wohnungId, WohnungauswahlTyp wohnungauswahlTyp)
		{
			// Each step ends the change without effect when its dialog returns null.
			var wohnung = DlgWohnungAuswahl.SelektiereWohnung(this, gebäudeId, wohnungId, wohnungauswahlTyp);
			if (wohnung == null) return;
			var parameter = DlgVertragWechsel.GetVertragwechselParameter(this, !istMieter, wohnung.Id);
			if (parameter == null) return;
			if (istMieter)
			{
				// The view model lives only for this change; finally disposes it even when the
				// change throws, and the exception then leaves Nutzerwechsel before the flat
				// opens.
				var model = new CtrlMieterViewModel();
				try
				{
					model.SetWohnung(wohnung.Id);
					model.DoMieterWechsel(parameter, wohnung.GebäudeId);
				}
				finally
				{
					model.Dispose();
				}
			}
			else
			{
				var model = new CtrlEigentümerViewModel();
				try
				{
					model.SetWohnung(wohnung.Id);
					model.DoEigentümerWechsel(parameter, wohnung.GebäudeId);
				}
				finally
				{
					model.Dispose();
				}
			}

			// After the change the flat opens on the tenant or owner tab, with no person
			// preselected.
			ShowWohnung(wohnung.Id, istMieter ? WohnungTabs.Mieter : WohnungTabs.Eigentümer, null);
		}

		public void ZählerStarten(int? gebäudeId)
		{
			Zählern(true, gebäudeId);
		}

		#endregion

		#region Abläufe

		private int? GebäudeWählen()
		{
			// The building selected in Global wins; only without one does the dialog ask, and
			// canceling it gives null.
			return Global.GebäudeId ?? DlgGebäudeAuswahl.GetAuswahl(this, Global.Database, ReportType.None)?.GebäudeId;
		}

		/// <summary>
		/// Der Update-Dialog, sobald UpdateHelper die Informationen im Hintergrund gelesen hat.
		/// </summary>
		private void Update()
		{
			// If the update information is not read yet, the dialog opens later from Initialized;
			// its exceptions are caught there, since Aktion's try has already ended by then.
			var helper = new UpdateHelper();
			if (helper.InfoReady) DlgUpdate.ShowDialog(this, helper);
			else helper.Initialized += (s, e) =>
			{
				try
				{
					DlgUpdate.ShowDialog(this, helper);
				}
				catch (Exception ex)
				{
					Fehler(ex);
				}
			};
		}

		private void AdresseSuchen()
		{
			// An empty or canceled input ends the search; the pattern query runs first and the
			// result dialog gets both the text and the matches.
			var text = DlgInputText.EditText(this, "Adresse suchen", "Name oder Teil davon:", "", 50);
			if (string.IsNullOrEmpty(text)) return;
			var adresse = DlgAdressenSuchen.GetAdresse(this, text, new AdressenManager(Global.Database).SelectByPattern(text));
			if (adresse != null) ShowAdresse(adresse.Id);
		}

		private void Mieterhöhung()
		{
			var objekt = DlgWohnungAuswahl.SelektiereObjekt(this, Global.GebäudeId, Global.WohnungId, WohnungauswahlTyp.Mieterhöhungsassistent);
			// Both a building and a flat must be chosen, or the assistant does not open.
			if (objekt.Gebäude == null || objekt.Wohnung == null) return;
			DlgMieterhöhungsassistent.ShowMe(this, new Mieterhöhungsparameter
			{
				GebäudeId = objekt.Gebäude.Id, GebäudeBezeichnung = objekt.Gebäude.BezeichnungMitNummer,
				WohnungId = objekt.Wohnung.Id, WohnungBezeichnung = objekt.Wohnung.BezeichnungMitNummer
			});
		}

		/// <summary>
		/// Gebäude (und Wohnungen) wählen, Optionen, dann rechnen und drucken: die BWA, den Ausweis der
		/// haushaltsnahen Dienstleistungen, die Rücklagenübersicht, die Heizkostenaufstellung, die
		/// Heizkostenabrechnung im Layout der Warmwasserverteilung des Gebäudes, den Vermögensbericht, die
		/// Abrechnungsinformation, oder die Abrechnung mit Personentageliste und Kontrollliste, wenn die
		/// Optionen sie verlangen. Der Jahresabschluss bucht nach Rückfrage die Vorträge und schaltet die
		/// Abrechnungsperiode weiter.
		/// </summary>
		private void Abrechnen(ReportType typ, int? gebäudeId)
		{
			// The building dialog can preset gebäudeId; canceling it, choosing no building or
			// canceling the options ends the run.
			var auswahl = DlgGebäudeAuswahl.GetAuswahl(this, Global.Database, typ, gebäudeId);
			if (auswahl?.GebäudeId == null) return;
			var id = auswahl.GebäudeId.Value;
			var opt = DlgAbrechnungsoptionen.GetAbrechnungsoptionen(this, id, typ);
			if (opt == null) return;
			// The print options carry the building and the chosen flats. The calculation gets a
			// custom Von–Bis period only when one was chosen, otherwise null, and its last
			// argument is true only for the Einzelabrechnung.
			var druckOptionen = Lib.Reports.DruckOptionen.ConvertZuDruckOptionen(opt, id, auswahl.WohnungenIds);
			var reports = new ReportManager(Global.Database);
			var optionen = new Abrechnungsoptionen(id, opt.IstNkPeriode, opt.IstBenutzerdefiniertePeriode ? new Periode(opt.Von, opt.Bis) : null,
				opt.KontenentwicklungDrucken, typ == ReportType.Einzelabrechnung)
			{
				Abrechnungsperiode = opt.Periode, BankkontenMitNullAusblenden = opt.BankkontenMitNullAusblenden, AufteilungProEigentümer = opt.AufteilungProEigentümer
			};
			// Types with their own calculation return inside the switch; every other type, such as
			// the Einzelabrechnung, goes on to the general BwAbrechnung after it.
			switch (typ)
			{
				case ReportType.BetriebswirtschaftlicheAuswertung:
					var bwa = new BwAuswertung(Global.Database, optionen);
					// When Rechnen returns false, nothing is saved or printed.
					if (!Rechnen(bwa)) return;
					bwa.Save();
					ReportHelper.BwaDoWork(this, reports.SelectByName("BWA"), false, druckOptionen, bwa);
					return;
				case ReportType.HaushaltsnaheDienstleistungen:
					var hnd = new HndAbrechnung(Global.Database, optionen);
					if (!Rechnen(hnd)) return;
					hnd.Save();
					// The target group in the options picks the tenant or the owner certificate.
					if (opt.IstZielgruppeMieter) ReportHelper.AusweisHndDoWork(this, reports.SelectByName("Ausweis Haushaltsnahe Dienstleistungen"), false, druckOptionen, hnd);
					else ReportHelper.AusweisHndEigDoWork(this, reports.SelectByName("Eigentümerausweis Haushaltsnahe Dienstleistungen"), false, druckOptionen, hnd);
					return;
				case ReportType.RücklagenÜbersicht:
					var rücklagen = new RücklageÜbersicht(Global.Database, optionen);
					// The reserve overview and the heating cost list are printed after
					// calculating, without a Save call.
					if (Rechnen(rücklagen)) ReportHelper.RücklagenübersichtDoWork(this, reports.SelectByName("Rücklagen-Übersicht"), false, druckOptionen, rücklagen);
					return;
				case ReportType.HeizkostenAufstellung:
					var journal = new HkJournal(Global.Database, optionen);
					if (Rechnen(journal)) ReportHelper.HeizkostenauflistungDoWork(this, reports.SelectByName("Heizkostenauflistung"), false, druckOptionen, journal);
					return;
				case ReportType.HeizkostenAbrechnung:
					var hk = new HkAbrechnung(Global.Database, optionen);
					if (!Rechnen(hk)) return;
					hk.Save();
					// Das Layout folgt der Warmwasserverteilung, in die Updater2019 die frühere Abrechnungsart des Gebäudes übernommen hat
					var layout = hk.Gebäude.WwVerteilungTyp switch
					{
						WwVerteilungDb.WärmezählerGlobal or WwVerteilungDb.WärmezählerProWohnung => "Heizkostenabrechnung nach Warmwasserwärmemengenzähler",
						WwVerteilungDb.WarmwasserBrennwertanlage => "Heizkostenabrechnung nach §9 HKV (Brennwertheizkessel)",
						WwVerteilungDb.WarmwasserFernwärme => "Heizkostenabrechnung nach §9 HKV (Fernwärme ab 2009)",
						WwVerteilungDb.MeterHeizkessel => "Heizkostenabrechnung nach Quadratmeter",
						WwVerteilungDb.MeterBrennwertanlage => "Heizkostenabrechnung m² Brennwertheizkessel (ab 2009)",
						WwVerteilungDb.MeterFernwärme => "Heizkostenabrechnung m² Fernwärme (ab 2009)",
						_ => "Heizkostenabrechnung nach §9 HKV (ab 2009)"
					};
					// Any WwVerteilungDb value not listed falls back to the general §9 layout.
					ReportHelper.HeizabrechnungDoWork(this, reports.SelectByName(layout), false, druckOptionen, hk);
					return;
				case ReportType.Vermögensbericht:
					// The Vermögensbericht has no Rechnen step; its data come straight from the
					// print options.
					ReportHelper.ProcessVermögensbericht(this, reports.SelectByName("Vermögensbericht"), false, druckOptionen, new Lib.Reports.Vermögensbericht.VermögenTask().GetData(druckOptionen));
					return;
				case ReportType.Abrechnungsinformation:
					// Answers the task's questions: missing settlement info opens the info dialog;
					// a missing previous period either opens the period dialog or, on No, sets
					// DruckenOhnePeriode so printing goes on without it. The message names the day
					// before e.Datum, the day the missing period would end.
					EventHandler<AbrechnungsinfoEventArgs> frage = (s, e) =>
					{
						if (e.FrageTyp == FrageTyp.KeineAbrechnungsinfo) DlgAbrechnungsinfos.ShowMe(this, e.GebäudeId, e.Abrechnungsperiode);
						else if (MessageBoxEx.Show(this, "Es gibt keine Abrechnungsperiode, die am " + e.Datum.AddDays(-1).ToShortDateString() + " endet.\n\nSoll sie jetzt angelegt werden? Bei 'Nein' wird die Abrechnungsinformation ohne Vorperiode gedruckt.",
							         "Abrechnungsinformation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) DlgAbrechnungsperioden.ShowMe(this, e.GebäudeId);
						else e.DruckenOhnePeriode = true;
					};
					List<Lib.Reports.Abrechnungsinfo.Master> infos;
					// FrageMessage is static, so finally removes the handler; left attached, it
					// would fire again on later runs.
					Lib.Reports.Abrechnungsinfo.AbrechnungsinfoTask.FrageMessage += frage;
					try
					{
						// The task is disposed as soon as its data are read, before printing
						// starts.
						using (var task = new Lib.Reports.Abrechnungsinfo.AbrechnungsinfoTask()) infos = task.GetData(druckOptionen);
					}
					finally
					{
						Lib.Reports.Abrechnungsinfo.AbrechnungsinfoTask.FrageMessage -= frage;
					}

					ReportHelper.ProcessAbrechungsinformation(this, reports.SelectByName("Abrechnungsinformation"), false, druckOptionen, infos);
					return;
				case ReportType.Jahresabschluss:
					// The closing is calculated with BwAbrechnung but booked only after Yes; No
					// books nothing and prints nothing.
					var abschluss = new BwAbrechnung(Global.Database, optionen, typ);
					if (!Rechnen(abschluss)) return;
					if (MessageBoxEx.Show(this, "Der Jahresabschluss bucht die Salden der Abrechnungsperiode " + abschluss.Periode.Bezeichnung + " als Vorträge und schaltet auf die nächste Abrechnungsperiode weiter.\n\nSoll der Jahresabschluss jetzt gebucht werden?",
						    "Jahresabschluss", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) new Jahresabschluss(abschluss).DoWork(true);
					return;
			}

			// General path: the report is looked up by the description of typ, and the person-day
			// list and the control list print from the same calculation only when the options ask
			// for them.
			var abrechnung = new BwAbrechnung(Global.Database, optionen, typ);
			if (!Rechnen(abrechnung)) return;
			abrechnung.Save();
			ReportHelper.ProcessReport(this, reports.SelectByName(typ.GetDescription()), false, druckOptionen, abrechnung);
			if (opt.PersonentaglisteDrucken) ReportHelper.ProcessReport(this, reports.SelectByName("Personentageliste"), false, druckOptionen, abrechnung);
			if (opt.KontrolllisteDrucken) ReportHelper.ProcessReport(this, reports.SelectByName("Kontrollliste über Guthaben und Nachzahlung"), false, druckOptionen, abrechnung);
		}

		private bool Rechnen(BaseAbrechnung abrechnung)
		{
			// Connects the calculation's questions to message boxes before DoWork runs; the answer
			// goes back as the int of the MessageBoxResult, e.g. Yes is 6 and No is 7.
			abrechnung.FrageMessage += (s, e) => e.IntResult = (int)MessageBoxEx.Show(this, e.Message, "Abrechnung", MessageBoxButton.YesNo, e.Ausrufezeichen ? MessageBoxImage.Exclamation : MessageBoxImage.Question);
			abrechnung.InfoMessage += (s, e) => MessageBoxEx.Show(this, e.Message, "Abrechnung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			return abrechnung.DoWork();
		}

		#endregion
	}
}
