/*
 * Asks the user for the wording that justifies a rent increase and returns it to the caller. The
 * view model preloads the text box with a template chosen by the reason's name, with placeholders
 * in angle brackets or blanks to fill in. OK copies the view model's text into _text before
 * closing. GetMieterhöhungstext returns that field after ShowDialog, so a dialog closed without OK
 * returns null.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.ViewModels;
using WpfElements;

namespace WpfControls.Forms
{
    public partial class DlgMieterhöhungsparameter
    {
        /// <summary>
        /// Stays null unless OK was pressed; callers treat null as a cancel.
        /// </summary>
        private string _text;
        [NotNull]
        private readonly MyViewModel _model;

        /// <summary>
        /// For example, a reason "Mieterhöhung Kapitalkosten" is upper-cased to "MIETERHÖHUNG
        /// KAPITALKOSTEN" and opens with the three-line loan template. After the user edits it and
        /// presses OK, the edited text is returned.
        /// </summary>
        public static string GetMieterhöhungstext(Window owner, [NotNull] string mieterhöhungsgrund)
        {
            var dlg = new DlgMieterhöhungsparameter(mieterhöhungsgrund) { Owner = owner };
            dlg.ShowDialog();
            return dlg._text;
        }

        public DlgMieterhöhungsparameter([NotNull] string mieterhöhungsgrund)
        {
            try
            {
                // The wait cursor spans loading the window and building the template; finally
                // resets it even on an exception.
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                // Runs once the native window handle exists, which the title-bar helper needs.
                SourceInitialized += (sender, args) => { this.HideMinimizeAndMaximizeButtons(); };
                _model = new MyViewModel(mieterhöhungsgrund);
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog's result is whatever the view model's Text holds at this moment.
                _text = _model.Text;
                Close();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Closing here leaves _text null, which the caller reads as a cancel.
        /// </summary>
        private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.Mieterhöhungsparameter);
        }
        /// <summary>
        /// F1 opens the help page for this dialog and marks the key handled.
        /// </summary>
        private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key != Key.F1) return;
            e.Handled = true;
            ShowHelp();
        }


        public class MyViewModel : BaseViewModel
        {
            private string _text1;

            /// <summary>
            /// ToUpper uses the current culture and makes the reason's casing irrelevant, e.g.
            /// "mieterhöhung wegen modernisierung" becomes "MIETERHÖHUNG WEGEN MODERNISIERUNG" and
            /// matches.
            /// </summary>
            public MyViewModel([NotNull] string mieterhöhungsgrund)
            {
                Text = GetText(mieterhöhungsgrund.ToUpper());
            }

            public string Text
            {
                get => _text1;
                set
                {
                    // Plain string equality, so setting the same text again raises no change
                    // notification.
                    if (value == _text1) return;
                    _text1 = value;
                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Expects the upper-cased reason and returns the template that goes with it. The
            /// angle-bracket and underscore parts are placeholders for the user to replace.
            /// </summary>
            private string GetText(string mieterhöhungsgrund)
            {
                switch (mieterhöhungsgrund)
                {
                        // Three lines for loan details, old and new interest rate, and the
                        // resulting cost increase.
                        case "MIETERHÖHUNG KAPITALKOSTEN": return $"<Bezeichnung des Darlehens, Datum des Abschlusses, Bank>" +
                                                                           $"{Environment.NewLine}<Neuer Zinssatz, bisheriger Zinssatz>" +
                                                                           $"{Environment.NewLine}<Belastungssteigerung und Umlageberechnung>";
                        // Three comparable flats, each with address, description and price per
                        // square metre, separated by blank lines.
                        case "MIETERHÖHUNG VERGLEICHSWOHNUNG": return $"<Adresse und Name des Mieters Vergleichswohnung 1>" +
                                                                                  $"{Environment.NewLine}<Beschreibung Wohnung 1>" +
                                                                                  $"{Environment.NewLine}<Quadratmeterpreis Wohnung 1>" +
                                                                                  $"{Environment.NewLine}{Environment.NewLine}<Adresse und Name des Mieters Vergleichswohnung 2>" +
                                                                                  $"{Environment.NewLine}<Beschreibung Wohnung 2>" +
                                                                                  $"{Environment.NewLine}<Quadratmeterpreis Wohnung 2>" +
                                                                                  $"{Environment.NewLine}{Environment.NewLine}<Adresse und Name des Mieters Vergleichswohnung 3>" +
                                                                                  $"{Environment.NewLine}<Beschreibung Wohnung 3>" +
                                                                                  $"{Environment.NewLine}<Quadratmeterpreis Wohnung 3>";
                        // A single paragraph without line breaks, with blanks for the city, date,
                        // category and rent range.
                        case "MIETERHÖHUNG AUF ORTSÜBLICHES NIVEAU": return $"Dies entspricht nicht mehr der ortsüblichen Miete. Zum Nachweis verweise ich auf die neueste Mietdatenbank der Stadt <________> vom <________>. " +
                                                                                   $"Ihre Wohnung ist in die Kategorie <________> einzuordnen. Daraus ergibt sich nach den vorgesehenen Berechnungsschemas " +
                                                                                   $"ein ortsübliches Mietniveau von <________> EUR bis <________> EUR.";
                        case "MIETERHÖHUNG AUFGRUND GUTACHTEN": return $"<Name und Adresse des Gutachters>";
                        // Lists the measures, their effect, the total cost and the per-flat
                        // monthly increase, with blank lines between sections.
                        case "MIETERHÖHUNG WEGEN MODERNISIERUNG": return $"Folgende Maßnahmen wurden durchgeführt:" +
                                                                               $"{Environment.NewLine}<Art der Maßnahme und Kosten>" +
                                                                               $"{Environment.NewLine}{Environment.NewLine}Ich weise Sie noch einmal darauf hin, dass die Baumaßnahme" +
                                                                               $"{Environment.NewLine}<den Gebrauchswert Ihrer Wohnung nachhaltig erhöht.>" +
                                                                               $"{Environment.NewLine}<zu einer Einsparung von Heizenergie führt.>" +
                                                                               $"{Environment.NewLine}<zu einer Einsparung beim Wasserverbrauch führt.>" +
                                                                               $"{Environment.NewLine}{Environment.NewLine}< Die umlagefähigen Gesamtkosten ergeben einen Wert von insgesamt_________ . >" +
                                                                               $"{Environment.NewLine}{Environment.NewLine}Unter Berücksichtigung der Gesamtwohnfläche von ___________ m² führt dies für Ihre Wohnung mit ___________ m² Wohnfläche " +
                                                                               $"zu einer monatlichen Mietanhebung von ___________ EUR.";
                    // Any reason not listed above leaves the text box empty.
                    default:
                        return "";
                }
            }
        }

    }
}
