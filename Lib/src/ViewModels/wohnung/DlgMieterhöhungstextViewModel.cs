/*
 * Backs a dialog that edits the rent-increase letter data stored on one Wohnungskosten record. The
 * constructor loads the report named "Mieterhöhung" and its report files. It picks the file whose
 * Bezeichnung matches the record's stored MieterhöhungReport, and it seeds both dates and the text
 * from the record. When the user later selects another file, the report is pointed at that file
 * and saved if its EditState is not Unchanged, and Text is replaced by a fill-in template for that
 * file. UpdateWohnungskosten copies the dialog state back onto the same record instance and saves
 * it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.wohnung
{
    public class DlgMieterhöhungstextViewModel : BaseViewModel
    {
        private readonly Report              _report;
        private readonly Database            _database;
        [NotNull] 
        private          ObservableCollection<ReportFile> _reportFiles;
        [NotNull]
        private ReportFile                   _reportFile;
        private          string              _text;
        private          DateTime            _datumSchreiben;
        private          DateTime            _datumZustimmung;
        [NotNull]
        private readonly Wohnungskosten      _wohnungskosten;

        public DlgMieterhöhungstextViewModel([NotNull] Wohnungskosten wohnungskosten)
        {
            _database = Global.Database;
            _wohnungskosten = wohnungskosten;

            // Construction fails with an ApplicationException when no report with this name is
            // found, so every later use of _report has a report to work on.
            _report = new ReportManager(Global.Database).SelectByName("Mieterhöhung", true);

            if (_report == null)
            {
                throw new ApplicationException("Report mit dem Namen 'Mieterhöhung' existiert nicht");
            }

            // Only the files belonging to the "Mieterhöhung" report are offered for selection.
            List<ReportFile> reportFiles = new ReportfileManager(_database).SelectByReport(_report.Id);
            _reportFiles        = new ObservableCollection<ReportFile>(reportFiles);
            // A record without stored dates opens with both dates set to today, so
            // UpdateWohnungskosten will write today's date back unless the user changes it.
            DatumSchreiben      = wohnungskosten.DatumSchreiben   ?? DateTime.Today;
            DatumZustimmung     = wohnungskosten.DatumZustimmung  ?? DateTime.Today;
            
            // This assigns the field, not the ReportFile property, so ReportFileChanged does not
            // run here. That keeps the report unchanged on opening and stops the stored text set
            // on the next line from being replaced by a template.
            _reportFile     = GetReportFile(wohnungskosten);
            Text            = wohnungskosten.Mieterhöhungstext;
        }

        [NotNull]
        private ReportFile GetReportFile([NotNull]Wohnungskosten wohnungskosten)
        {
            // The stored report name is compared exactly against each file's Bezeichnung; if
            // nothing matches, the first file is used. With an empty file list, the indexer on
            // _reportFiles[0] throws ArgumentOutOfRangeException. The trailing throw only fires
            // when the first entry is itself null.
            return _reportFiles.FirstOrDefault(x => x != null && x.Bezeichnung == wohnungskosten.MieterhöhungReport)
                   ?? _reportFiles[0] 
                   ?? throw new NullReferenceException("_reportFiles[0]");
        }

        /// <summary>
        /// The dates, the text and the chosen file's Bezeichnung are always copied onto the record.
        /// The database update only runs when the record's EditState is not Unchanged, and it is
        /// reset afterwards so a second call does not save again.
        /// </summary>
        public Wohnungskosten UpdateWohnungskosten()
        {
            _wohnungskosten.DatumSchreiben      = DatumSchreiben;
            _wohnungskosten.DatumZustimmung     = DatumZustimmung;
            _wohnungskosten.Mieterhöhungstext   = Text;
            _wohnungskosten.MieterhöhungReport  = ReportFile.Bezeichnung;

            if (_wohnungskosten.EditState != EditState.Unchanged)
            {
                new WohnungskostenManager(_database).Update(_wohnungskosten);
                _wohnungskosten.EditState = EditState.Unchanged;
            }

            return _wohnungskosten;
        }

        [NotNull]
        public ObservableCollection<ReportFile> ReportFiles
        {
            get => _reportFiles;
            set
            {
                if (Equals(value, _reportFiles)) return;
                _reportFiles = value;
                OnPropertyChanged("ReportFiles");
            }
        }

        [NotNull]
        public ReportFile ReportFile
        {
            get => _reportFile;
            set
            {
                // Re-selecting the current file does nothing. A real change notifies the view
                // first and then runs ReportFileChanged; exceptions from that step go to
                // OnException instead of escaping into the binding that set the property.
                if (Equals(value, _reportFile)) return;
                _reportFile = value;
                OnPropertyChanged("ReportFile");
                try
                {
                    ReportFileChanged();
                }
                catch (Exception e)
                {
                    OnException(e);
                }
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                if (value == _text) return;
                _text = value;
                OnPropertyChanged("Text");
            }
        }

        public DateTime DatumSchreiben
        {
            get => _datumSchreiben;
            set
            {
                if (value.Equals(_datumSchreiben)) return;
                _datumSchreiben = value;
                OnPropertyChanged("DatumSchreiben");
            }
        }

        public DateTime DatumZustimmung
        {
            get => _datumZustimmung;
            set
            {
                if (value.Equals(_datumZustimmung)) return;
                _datumZustimmung = value;
                OnPropertyChanged("DatumZustimmung");
            }
        }

        /// <summary>
        /// Writes the chosen file's Id into the report and saves it when the report's EditState is
        /// not Unchanged, so the report's choice of file is stored when the selection changes. Text
        /// is then overwritten by the template, which discards anything the user had typed.
        /// </summary>
        private void ReportFileChanged()
        {
            if (_report != null)
            {
                _report.ReportfileId = ReportFile.Id;

                if (_report.EditState != EditState.Unchanged)
                {
                    new ReportManager(_database).Update(_report);
                    _report.EditState = EditState.Unchanged;
                }

                Text = GetText(ReportFile.Bezeichnung);
            }
        }

        /// <summary>
        /// Returns a fill-in template for a known file Bezeichnung, and an empty string for null or
        /// any other name, so choosing an unknown file clears Text.
        /// </summary>
        private string GetText(string bezeichnung)
        {
            string text = "";

            if (bezeichnung != null)
            {
                // Matching on the upper-cased name makes the lookup case-insensitive: for example,
                // "Mieterhöhung Kapitalkosten" becomes "MIETERHÖHUNG KAPITALKOSTEN" and hits the
                // first case.
                switch (bezeichnung.ToUpper())
                {
                    case "MIETERHÖHUNG KAPITALKOSTEN":
                        text = "<Bezeichnung des Darlehens, Datum des Abschlusses, Bank>\r\n"
                               + "<Neuer Zinssatz, bisheriger Zinssatz>\r\n"
                               + "<Belastungssteigerung und Umlageberechnung>";
                        break;
                    case "MIETERHÖHUNG VERGLEICHSWOHNUNG":
                        text = "<Adresse und Name des Mieters Vergleichswohnung 1>\r\n"
                               + "<Beschreibung Wohnung 1>\r\n"
                               + "<Quadratmeterpreis Wohnung 1>\r\n"
                               + "\r\n"
                               + "<Adresse und Name des Mieters Vergleichswohnung 2>\r\n"
                               + "<Beschreibung Wohnung 2>\r\n"
                               + "<Quadratmeterpreis Wohnung 2>\r\n"
                               + "\r\n"
                               + "<Adresse und Name des Mieters Vergleichswohnung 3>\r\n"
                               + "<Beschreibung Wohnung 3>\r\n"
                               + "<Quadratmeterpreis Wohnung 3>";
                        break;
                    case "MIETERHÖHUNG AUF ORTSÜBLICHES NIVEAU":
                        text = "Dies entspricht nicht mehr der ortsüblichen Miete.\r\n"
                               + " Zum Nachweis verweise ich auf die neueste Mietdatenbank der Stadt <________> vom <________>. \r\n"
                               + "Ihre Wohnung ist in die Kategorie <________> einzuordnen. Daraus ergibt sich nach den vorgesehenen Berechnungsschemas ein ortsübliches Mietniveau von <________> EUR bis <________> EUR.";
                        break;
                    case "MIETERHÖHUNG AUFGRUND GUTACHTEN":
                        text = "<Name und Adresse des Gutachters>";
                        break;
                    case "MIETERHÖHUNG WEGEN MODERNISIERUNG":
                        text = "Folgende Maßnahmen wurden durchgeführt: \r\n"
                               + "<Art der Maßnahme und Kosten>\r\n\r\n"
                               + "Ich weise Sie noch einmal darauf hin, dass die Baumaßnahme\r\n"
                               + "<den Gebrauchswert Ihrer Wohnung nachhaltig erhöht.>\r\n"
                               + "<zu einer Einsparung von Heizenergie führt.>\r\n"
                               + "<zu einer Einsparung beim Wasserverbrauch führt.>\r\n"
                               + "\r\n<Die umlagefähigen Gesamtkosten ergeben einen Wert von insgesamt_________ . >\r\n\r\n"
                               + "Unter Berücksichtigung der Gesamtwohnfläche von ___________ m² führt dies für Ihre Wohnung \r\nmit ___________ m² Wohnfläche zu einer monatlichen Mietanhebung von ___________ EUR.";
                        break;
                }
            }

            return text;
        }
    }
}
