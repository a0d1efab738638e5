/*
 * Picks the data for a report and prints or designs it through one shared path. Each public method
 * builds an IList, either from a report task or from data the caller passes in, and hands it to
 * Drucken. Drucken resolves the layout file name, then sends the rows to Word for text templates
 * or to List & Label for everything else. The ProcessReport overloads choose their task by
 * matching the report's Bezeichnung. The Print* shortcuts look a report up by a fixed name and
 * feed it into those overloads. Most DoWork and Process methods use the task's GetTestData when
 * their data argument is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Lib;
using Lib.Abrechnung;
using Lib.Annotations;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using Lib.Optionen;
using Lib.Parameters;
using Lib.Reports.Einnahmenjournal;
using Lib.ViewModels.dlgDatenschutzLöschen;
using Lib.ViewModels.FrmSonderumlagen;
using DruckOptionen = Lib.Reports.DruckOptionen;
using WordHelper = Lib.Reports.Serienbriefe.WordHelper;

namespace WpfControls.Helpers
{
    /// <summary>
    /// Runs the report task that belongs to a report, then hands its data to List &amp; Label (or
    /// Word for text templates). Where a caller passes no data source (report management), the
    /// data saved by the task's last run is used.
    /// </summary>
    public class ReportHelper
    {
        #region Drucken

        /// <summary>
        /// The layout is the report file stored on the report; the data member is the element type
        /// name of the list (Master or Slave).
        /// </summary>
        private static void Drucken([NotNull] Window owner, [NotNull] Report report, bool designMode, [NotNull] IList data, bool archivieren = false)
        {
            // The report name is logged before anything else, so a failure in the file lookup or
            // the print call can still be traced to the report.
            Logger.Log("ReportHelper.Drucken(" + report.Bezeichnung + ")");
            // Only reports linked to a stored report file get a new FileName. Other reports keep
            // the FileName they already carry.
            if (report.ReportfileId.HasValue)
            {
                // If Select returns null, or the record's Bezeichnung is null, the ?? keeps the
                // current FileName, so the name is never replaced with null.
                report.FileName = new ReportfileManager(Global.Database).Select(report.ReportfileId.Value, false)?.Bezeichnung ?? report.FileName;
            }

            // The wait cursor is set only after the file lookup. The finally below clears it on
            // every exit: the Word early return, a List & Label exception and a normal finish.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // The UseWord flag alone decides the engine. Only this branch uses the FileName
                // resolved above.
                if (report.UseWord)
                {
                    // Word merges one row per letter, so it gets the address rows themselves, as
                    // SerienbriefeHelper hands them; only text templates use Word.
                    var zeilen = data.Cast<Lib.Reports.Textvorlagen.Master>().SelectMany(x => x.Slave).ToList();
                    // Every element of data must be a Textvorlagen.Master, because Cast throws for
                    // any other element type. A null FileName is replaced by an empty string
                    // before the full path is built.
                    WordHelper.ProcessReport(report.GetCompleteFilename(Global.ApplicationPath, report.FileName ?? ""), designMode, zeilen);
                    // Returning here skips List & Label entirely. The finally still resets the
                    // cursor.
                    return;
                }

                // The List & Label data member comes from the runtime type of the list, not from
                // the report.
                var type = data.GetType();
                // For example, a List<Lib.Reports.Sepamandate.Slave> gives "Slave" and a
                // List<...Master> gives "Master". Any non-generic IList, such as an array, falls
                // back to "Master".
                string dataMember = type.IsGenericType ? type.GetGenericArguments()[0].Name : "Master";
                // Passes the owner's native window handle, the file name with extension, the
                // design flag, the rows, the archive flag and the data member chosen above. A new
                // ListLabelHelper is created for every call.
                new ListLabelHelper().ProcessReport(new WindowInteropHelper(owner).Handle, report.FilenNameMitExt, designMode, data, archivieren, dataMember);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// The name must match a case label in the ProcessReport switches exactly. A report found
        /// under a name with no matching case still reaches the ApplicationException there.
        /// </summary>
        [NotNull]
        private static Report GetReport(string name) => new ReportManager(Global.Database).SelectByName(name, true);

        #endregion

        #region Reports mit Druckoptionen

        /// <summary>
        /// Apartment lists, allocation accounts and dunning letters, chosen by the report's name.
        /// </summary>
        public static void ProcessReport([NotNull] Window owner, [NotNull] Report report, bool designMode, [NotNull] DruckOptionen optionen)
        {
            IList data;
            // Dispatch is an exact, case-sensitive comparison of Bezeichnung with these literals.
            // A renamed report therefore falls through to the exception.
            switch (report.Bezeichnung)
            {
                case "Wohnungsliste":
                    data = new Lib.Reports.Wohnungsliste.WohnungslisteTask().GetData(optionen);
                    break;
                case "Wohnungskartei":
                    data = new Lib.Reports.Wohnungsliste.WohnungslisteTask().GetKarteiData(optionen);
                    break;
                case "Umlagekonten":
                    // Of all the options, only GebäudeId reaches the allocation-account task.
                    data = new Lib.Reports.Umlagekonten.UmlagekontenTask().GetData(optionen.GebäudeId);
                    break;
                case "Mahnschreiben":
                    data = new Lib.Reports.Mahnschreiben.MahnschreibenTask().GetData(optionen);
                    break;
                case "Mahnschreiben Kontroll-Liste":
                    data = new Lib.Reports.Mahnschreiben.MahnschreibenTask().GetDataUebersicht(optionen);
                    break;
                default:
                    // An unknown name throws before Drucken, so nothing is printed and the cursor
                    // is left alone.
                    throw new ApplicationException(@"Report '" + report.Bezeichnung + @"' ist nicht vorgesehen!");
            }

            // Optionen.Archivieren is forwarded here. The gebäudeId overload below passes no
            // archive flag, so Drucken's default of false applies there.
            Drucken(owner, report, designMode, data, optionen.Archivieren);
        }

        /// <summary>
        /// Tenant and owner lists of a building and the open items list. Without a building the
        /// open items list uses the data of its last run.
        /// </summary>
        public static void ProcessReport([NotNull] Window owner, [NotNull] Report report, bool designMode, int? gebäudeId, bool nurAktuell)
        {
            IList data;
            switch (report.Bezeichnung)
            {
                case "MieterlisteGebäude":
                    data = new Lib.Reports.MieterlisteGeb.MieterlisteGebTask().GetData(gebäudeId, nurAktuell);
                    break;
                case "EigentümerlisteGebäude":
                    data = new Lib.Reports.EigentümerlisteGeb.EigentümerlisteGebTask().GetData(gebäudeId, nurAktuell);
                    break;
                case "OP-Liste":
                    var task = new Lib.Reports.OpListe.OpListeTask();
                    // Without a building, GetTestData is used and nurAktuell is ignored. The two
                    // list reports above pass a null gebäudeId straight to their tasks.
                    data = gebäudeId.HasValue ? task.GetData(gebäudeId.Value, nurAktuell) : task.GetTestData();
                    break;
                default:
                    throw new ApplicationException(@"Report '" + report.Bezeichnung + @"' ist nicht vorgesehen!");
            }

            // This overload has no options object, so archiving stays off.
            Drucken(owner, report, designMode, data);
        }

        /// <summary>
        /// The statements of a calculated billing; without a billing the data of the last run.
        /// </summary>
        public static void ProcessReport([NotNull] Window owner, [NotNull] Report report, bool designMode, [NotNull] DruckOptionen optionen, BwAbrechnung abrechnung)
        {
            IList data;
            switch (report.Bezeichnung)
            {
                case "Gesamt- und Einzelabrechnung":
                    var einzel = new Lib.Reports.Einzelabrechnung.EinzelabrechnungTask();
                    // In this switch, a null abrechnung selects GetTestData in every case. The
                    // options are used only when a billing is present.
                    data = abrechnung == null ? einzel.GetTestData() : einzel.GetData(optionen, abrechnung);
                    break;
                case "Mieterabrechnung":
                    var mieter = new Lib.Reports.Mieterabrechnung.MieterabrechnungTask();
                    data = abrechnung == null ? mieter.GetTestData() : mieter.GetData(optionen, abrechnung);
                    break;
                case "interne Kontrollabrechnung":
                    var gesamt = new Lib.Reports.Gesamtabrechnung.GesamtabrechnungTask();
                    data = abrechnung == null ? gesamt.GetTestData() : gesamt.GetData(optionen, abrechnung);
                    break;
                case "Personentageliste":
                    // The Personentage task gets the billing, possibly null, in its constructor.
                    // Its GetData then takes only the options.
                    var personentage = new Lib.Reports.Personentage.PersonentageTask(abrechnung);
                    data = abrechnung == null ? personentage.GetTestData() : personentage.GetData(optionen);
                    break;
                case "Kontrollliste über Guthaben und Nachzahlung":
                    var kontrolle = new Lib.Reports.KontrolllisteGuthaben.KontrolllisteTask();
                    // The Kontrollliste task reads only the billing; the options are not passed to
                    // it.
                    data = abrechnung == null ? kontrolle.GetTestData() : kontrolle.GetData(abrechnung);
                    break;
                default:
                    throw new ApplicationException(@"Report '" + report.Bezeichnung + @"' ist nicht vorgesehen!");
            }

            // All five billing reports share the archive flag from optionen.
            Drucken(owner, report, designMode, data, optionen.Archivieren);
        }

        public static void PrintMahnschreiben([NotNull] Window owner, [NotNull] DruckOptionen optionen, bool designMode)
        {
            // Goes through the DruckOptionen overload, so the report named here must keep exactly
            // this Bezeichnung to match its case label.
            ProcessReport(owner, GetReport("Mahnschreiben"), designMode, optionen);
        }

        public static void PrintMahnschreibenKontrollliste([NotNull] Window owner, [NotNull] DruckOptionen optionen, bool designMode)
        {
            ProcessReport(owner, GetReport("Mahnschreiben Kontroll-Liste"), designMode, optionen);
        }

        public static void PrintOffeneposten([NotNull] Window owner, int gebäudeId, bool nurFällige)
        {
            // gebäudeId is not nullable here, so the OP-Liste case always takes the GetData
            // branch. nurFällige becomes nurAktuell. The report is always printed, never opened in
            // design mode.
            ProcessReport(owner, GetReport("OP-Liste"), false, gebäudeId, nurFällige);
        }

        #endregion

        #region Stammdaten

        public static void ProcessAdressen([NotNull] Window owner, [NotNull] Report report, bool designMode, int? adresseId)
        {
            // A null adresseId is passed through unchanged to the task.
            Drucken(owner, report, designMode, new Lib.Reports.Adressen.AdressenTask().GetData(adresseId));
        }

        public static void ProcessGebäuden([NotNull] Window owner, [NotNull] Report report, bool designMode, int? gebäudeId)
        {
            Drucken(owner, report, designMode, new Lib.Reports.Gebäuden.GebäudenTask().GetData(gebäudeId));
        }

        public static void ProcessKontoauszug([NotNull] Window owner, [NotNull] Report report, bool designMode, int? bankkontoId, DateTime von, DateTime bis)
        {
            // The date range is handed to the task as given; no check of von against bis happens
            // here.
            Drucken(owner, report, designMode, new Lib.Reports.Kontoauszug.KontoauszugTask().GetData(bankkontoId, von, bis));
        }

        public static void ProcessSepamandate([NotNull] Window owner, [NotNull] Report report, bool designMode, [NotNull] SepamandatDruckOptionen optionen)
        {
            Drucken(owner, report, designMode, new Lib.Reports.Sepamandate.SepamandateTask().GetData(optionen));
        }

        public static void ProcessBlankoMandat([NotNull] Window owner, [NotNull] Report report, [NotNull] List<Lib.Reports.Sepamandate.Slave> slaves)
        {
            // The caller's rows are printed as they are. Being a List<Slave>, they get the data
            // member "Slave" in Drucken.
            Drucken(owner, report, false, slaves);
        }

        /// <summary>
        /// The layout is designed with the sample data; to print, the user picks the addresses.
        /// A cancelled choice prints nothing.
        /// </summary>
        public static void ProcessTextvorlage([NotNull] Window owner, [NotNull] Report report, bool designMode)
        {
            // Design mode never opens the address dialog.
            if (designMode)
            {
                Drucken(owner, report, true, Lib.Reports.Textvorlagen.TextvorlagenTask.GetTestData());
                return;
            }
            // The dialog returns either null or a list with at least one address.
            var adressen = Forms.Serienbriefe.DlgAdressenAuswahl.GetSelektierteAdressen(owner);
            // Because an empty list never comes back, this null check is enough to skip printing
            // after a cancel.
            if (adressen != null)
            {
                Drucken(owner, report, false, new Lib.Reports.Textvorlagen.TextvorlagenTask().GetData(adressen));
            }
        }

        public static void KautionDoWork([NotNull] Window owner, [NotNull] Report report, bool designMode)
        {
            Drucken(owner, report, designMode, new Lib.Reports.Kaution.KautionTask().GetTestData());
        }

        /// <summary>
        /// Unlike the static design overload, this one is an instance method, so it needs a
        /// ReportHelper object. It always prints, using the given tenant's data.
        /// </summary>
        public void KautionDoWork([NotNull] Window owner, [NotNull] Report report, int mieterId)
        {
            Drucken(owner, report, false, new Lib.Reports.Kaution.KautionTask().GetData(mieterId));
        }

        public static void MieterhöhungDoWork([NotNull] Window owner, [NotNull] Report report, bool designMode, List<Mieterhöhung> list = null)
        {
            var task = new Lib.Reports.Mieterhoehung.MieterhöhungTask();
            // Only null selects GetTestData. An empty list still goes to GetData.
            Drucken(owner, report, designMode, list == null ? task.GetTestData() : task.GetData(list));
        }

        #endregion

        #region Datenschutz

        /// <summary>
        /// The three privacy reports are instance methods. Each switches to GetTestData when no
        /// list is passed.
        /// </summary>
        public void ProcessAuskunft([NotNull] Window owner, [NotNull] Report report, bool designMode, List<Adresse> adressen = null)
        {
            var task = new Lib.Reports.Datenschutz.Auskunft.AuskunftTask();
            Drucken(owner, report, designMode, adressen == null ? task.GetTestData() : task.GetData(adressen));
        }

        public void ProcessEinwilligung([NotNull] Window owner, [NotNull] Report report, bool designMode, List<Adresse> adressen = null)
        {
            var task = new Lib.Reports.Datenschutz.Einwilligung.EinwilligungTask();
            Drucken(owner, report, designMode, adressen == null ? task.GetTestData() : task.GetData(adressen));
        }

        /// <summary>
        /// Takes AdresseModel items rather than the Adresse entities used by the two methods above.
        /// </summary>
        public void ProcessKontrolliste([NotNull] Window owner, [NotNull] Report report, bool designMode, List<AdresseModel> adressen = null)
        {
            var task = new Lib.Reports.Datenschutz.Kontrollliste.KontrollisteTask();
            Drucken(owner, report, designMode, adressen == null ? task.GetTestData() : task.GetData(adressen));
        }

        #endregion

        #region Buchungen

        public static void ProcessAusgaben([NotNull] Window owner, [NotNull] Report report, bool designMode, [NotNull] DruckAusgabenParameter parameter)
        {
            // The parameter object is handed to the task as is; this path never archives.
            Drucken(owner, report, designMode, new Lib.Reports.Ausgabenjournal.AusgabenjournalTask().GetData(parameter));
        }

        public static void PrintAusgaben([NotNull] Window owner, [NotNull] DruckAusgabenParameter parameter)
        {
            ProcessAusgaben(owner, GetReport("Ausgabenjournal"), false, parameter);
        }

        public static void ProcessEinnahmen([NotNull] Window owner, [NotNull] Report report, bool designMode)
        {
            Drucken(owner, report, designMode, new EinnahmenjournalTask().GetTestData());
        }

        public static void PrintEinnahmen([NotNull] Window owner, [NotNull] EinnahmenjournalOptionen optionen)
        {
            // Looks up the report by the fixed name "Einnahmenjournal" and prints directly,
            // without a ProcessReport switch.
            Drucken(owner, GetReport("Einnahmenjournal"), false, new EinnahmenjournalTask().GetData(optionen));
        }

        public static void SonderumlageDoWork([NotNull] Window owner, [NotNull] Report report, bool designMode)
        {
            Drucken(owner, report, designMode, new Lib.Reports.Sonderumlage.SonderumlageTask().GetTestData());
        }

        public static void PrintSonderumlagen([NotNull] Window owner, [NotNull] List<SonderumlageViewModel> list, string buchungsziel, Gebäude gebäude)
        {
            // The task builds its rows from the view models, the booking target and the building,
            // which may be null.
            Drucken(owner, GetReport("Sonderumlageliste"), false, new Lib.Reports.Sonderumlage.SonderumlageTask().GetData(list, buchungsziel, gebäude));
        }

        public static void SepaprenotificationDoWork([NotNull] Window owner, [NotNull] Report report, bool designMode, List<SepaPrenotification> list = null)
        {
            var task = new Lib.Reports.SepaPrenotification.SepaPrenotificationTask();
            Drucken(owner, report, designMode, list == null ? task.GetTestData() : task.GetData(list));
        }

        public static void HomebankingDoWork([NotNull] Window owner, [NotNull] Report report, bool designMode, List<Zahlungsverkehr> list = null)
        {
            var task = new Lib.Reports.Homebanking.HomebankingTask();
            Drucken(owner, report, designMode, list == null ? task.GetTestData() : task.GetData(list));
        }

        #endregion

        #region Abrechnungen

        public static void ProcessAbrechungsinformation([NotNull] Window owner, [NotNull] Report report, bool designMode)
        {
            // The using disposes the task once Drucken returns or throws, so the task lives only
            // for this one print.
            using (var task = new Lib.Reports.Abrechnungsinfo.AbrechnungsinfoTask())
            {
                Drucken(owner, report, designMode, task.GetTestData());
            }
        }

        public static void ProcessAbrechungsinformation([NotNull] Window owner, [NotNull] Report report, bool designMode, [NotNull] DruckOptionen optionen, [NotNull] List<Lib.Reports.Abrechnungsinfo.Master> data)
        {
            // The caller's rows are printed unchanged. Only the archive flag is taken from
            // optionen.
            Drucken(owner, report, designMode, data, optionen.Archivieren);
        }

        public static void ProcessVermögensbericht([NotNull] Window owner, [NotNull] Report report, bool designMode)
        {
            Drucken(owner, report, designMode, new Lib.Reports.Vermögensbericht.VermögenTask().GetTestData());
        }

        public static void ProcessVermögensbericht([NotNull] Window owner, [NotNull] Report report, bool designMode, [NotNull] DruckOptionen optionen, [NotNull] List<Lib.Reports.Vermögensbericht.Master> data)
        {
            Drucken(owner, report, designMode, data, optionen.Archivieren);
        }

        public static void ProcessBeschlussSammlung([NotNull] Window owner, [NotNull] Report report, bool designMode, List<Beschluss> beschlusse = null)
        {
            var task = new Lib.Reports.BeschlussSammlung.BeschlussSammlungTask();
            Drucken(owner, report, designMode, beschlusse == null ? task.GetTestData() : task.GetData(beschlusse));
        }

        public static void AusweisHndDoWork([NotNull] Window owner, [NotNull] Report report, bool designMode, [NotNull] DruckOptionen optionen, HndAbrechnung abrechnung = null)
        {
            var task = new Lib.Reports.AusweisHnd.AusweisHndTask();
            // The options are read for the archive flag even when a null billing selects
            // GetTestData.
            Drucken(owner, report, designMode, abrechnung == null ? task.GetTestData() : task.GetData(optionen, abrechnung), optionen.Archivieren);
        }

        public static void AusweisHndEigDoWork([NotNull] Window owner, [NotNull] Report report, bool designMode, [NotNull] DruckOptionen optionen, HndAbrechnung abrechnung = null)
        {
            var task = new Lib.Reports.AusweisHndEig.AusweisHndEigTask();
            Drucken(owner, report, designMode, abrechnung == null ? task.GetTestData() : task.GetData(optionen, abrechnung), optionen.Archivieren);
        }

        public static void HeizkostenauflistungDoWork([NotNull] Window owner, [NotNull] Report report, bool designMode, [NotNull] DruckOptionen optionen, HkJournal journal = null)
        {
            var task = new Lib.Reports.Heizkostenauflistung.HeizkostenauflistungTask();
            // With a journal, its own Database is passed to the task together with the journal.
            Drucken(owner, report, designMode, journal == null ? task.GetTestData() : task.GetData(journal.Database, journal), optionen.Archivieren);
        }

        public static void RücklagenübersichtDoWork([NotNull] Window owner, [NotNull] Report report, bool designMode, [NotNull] DruckOptionen optionen, RücklageÜbersicht abrechnung = null)
        {
            var task = new Lib.Reports.Rücklagenübersicht.RücklagenübersichtTask();
            Drucken(owner, report, designMode, abrechnung == null ? task.GetTestData() : task.GetData(abrechnung), optionen.Archivieren);
        }

        public static void BwaDoWork([NotNull] Window owner, [NotNull] Report report, bool designMode, [NotNull] DruckOptionen optionen, BwAuswertung abrechnung = null)
        {
            var task = new Lib.Reports.Bwa.BwaTask();
            Drucken(owner, report, designMode, abrechnung == null ? task.GetTestData() : task.GetData(optionen, abrechnung), optionen.Archivieren);
        }

        public static void HeizabrechnungDoWork([NotNull] Window owner, [NotNull] Report report, bool designMode, [NotNull] DruckOptionen optionen, HkAbrechnung abrechnung = null)
        {
            var task = new Lib.Reports.Heizkosten.HeizkostenTask();
            // Same pattern as the other billing outputs: GetTestData without a billing, otherwise
            // options plus billing.
            Drucken(owner, report, designMode, abrechnung == null ? task.GetTestData() : task.GetData(optionen, abrechnung), optionen.Archivieren);
        }

        public static void WirtschaftsplanDoWork([NotNull] Window owner, [NotNull] Report report, bool designMode, [NotNull] DruckOptionen optionen, bool nullwerteAusblenden)
        {
            // nullwerteAusblenden goes only to the task. There is no test-data branch, so GetData
            // always runs.
            Drucken(owner, report, designMode, new Lib.Reports.Wirtschaftsplan.WirtschaftsplanTask().GetData(optionen, nullwerteAusblenden), optionen.Archivieren);
        }

        public static void EinzelwirtschaftsplanDoWork([NotNull] Window owner, [NotNull] Report report, bool designMode, [NotNull] DruckOptionen optionenBasis,
            Wirtschaftsplan wirtschaftsplan, [NotNull] WirtschaftpsplanOptionen optionen)
        {
            var task = new Lib.Reports.Einzelwirtschaftsplan.EinzelwirtschaftsplanTask();
            // Archiving comes from optionenBasis. The WirtschaftpsplanOptionen are used only when
            // a plan is given.
            Drucken(owner, report, designMode, wirtschaftsplan == null ? task.GetTestData() : task.GetData(wirtschaftsplan, optionen), optionenBasis.Archivieren);
        }

        #endregion

        #region Zähler

        public static void ProcessZählerdaten([NotNull] Window owner, [NotNull] Report report, bool designMode, VerbrauchOptionen optionen = null)
        {
            var task = new Lib.Reports.Zählerübersicht.ZählerübersichtTask();
            // A null VerbrauchOptionen selects GetTestData; otherwise the options go to the meter
            // overview task.
            Drucken(owner, report, designMode, optionen == null ? task.GetTestData() : task.GetData(optionen));
        }

        public static void ProcessKostenumlagen([NotNull] Window owner, [NotNull] Report report, bool designMode, VerbrauchOptionen optionen = null)
        {
            var task = new Lib.Reports.Zählerübersicht.KostenumlagenTask();
            // Uses the same null rule as the meter overview, with the cost allocation task
            // instead.
            Drucken(owner, report, designMode, optionen == null ? task.GetTestData() : task.GetData(optionen));
        }

        #endregion
    }
}
