/*
 * Modal dialog whose view model holds the print options. OK builds DruckOptionen from it, prints
 * the Mahnschreiben report and, if chosen, the control list, then asks the user whether to raise
 * the reminder levels and date. Only on Yes are the matching positions loaded, raised and saved
 * through MahnungenHelper. Settings are saved after that step, and any exception is shown in a
 * message box.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Reports;
using Lib.Tasks;
using Lib.ViewModels.MahnungenDrucken;
using WpfControls.Helpers;
using WpfElements;

namespace WpfControls.Forms.Buchungen
{
    /// <summary>
    /// Interaction logic for DlgPrintMahnungen.xaml
    /// </summary>
    public partial class DlgPrintMahnungen
    {
        [NotNull]
        private readonly MahnungendruckenViewModel _model;

        public static void ShowMe(Window owner, int? gebäudeId) 
        {
            var d = new DlgPrintMahnungen(gebäudeId)
            {
                Owner = owner
            };
            d.ShowDialog();
        }

        public DlgPrintMahnungen(int? gebäudeId)
        {
            InitializeComponent();
            // The buttons are hidden once the native window source exists, through a handler
            // attached before the window is shown.
            SourceInitialized += (sender, args) => WindowExtensions.HideMinimizeAndMaximizeButtons(this);
            _model = new MahnungendruckenViewModel(gebäudeId);
            DataContext = _model;
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                Mahnen();
                // Settings are saved only when printing and the optional update finished without
                // an exception.
                _model.SaveEinstellungen();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Mahnungen drucken");
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void Mahnen()
        {
            DruckOptionen optionen = new DruckOptionen
            {
                MieterDrucken = _model.MieterDrucken,
                EigentümerDrucken = _model.EigentümerDrucken,
                Archivieren = _model.Archivieren,
                GebäudeId = _model.AlleGebäude ? null : (int?)(_model.SelectedGebäude??throw new NullReferenceException("")).Id,
                MahnungenDruckAuswahl = _model.MahnungenDruckAuswahl
            };

            ReportHelper.PrintMahnschreiben(this, optionen, false);

            if (_model.ÜbersichtslisteErstellen)
            {
                ReportHelper.PrintMahnschreibenKontrollliste(this, optionen,false);
            }
            string frage = "Bitte prüfen Sie, ob alle Mahnungen erfolgreich ausgedruckt wurden. Wenn Sie diese Meldung mit \"Ja\" beantworten, werden die Mahnstufen und das Mahndatum für die ausgewählten Positionen heraufgesetzt. Klicken Sie auf \"Nein\", wenn die Mahndaten nicht verändert werden sollen.\n\nSollen die Mahndaten heraufgesetzt werden?";
            // Levels change only after the user confirms the printout, so a failed print can be
            // answered with No and the data left unchanged.
            if (MessageBoxEx.Show(this, frage, "Mahnstufen heraufsetzen", MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                MessageBoxResult.Yes)
            {
                var helper = new MahnungenHelper(Global.Database);
                // Loads with the same GebäudeId, MieterDrucken and EigentümerDrucken values used
                // for printing; MahnungenDruckAuswahl is not passed.
                helper.LoadData(optionen.GebäudeId, optionen.MieterDrucken, optionen.EigentümerDrucken);
                helper.MahnungenAufNächsteStufeSetzen();
                helper.SaveData();
            }
        }
        
        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.MahnErstellung);
        }
        private void DlgPrintMahnungen_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }
        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, caption);
        }
    }
}
