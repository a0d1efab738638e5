/*
 * A modal window that lists addresses for one selection type and prints a letter for the checked
 * entries. It can also stamp today's date on those entries and write them back. The constructor
 * builds an AdressenauswahlViewModel for the given type and binds it as DataContext, and every
 * button handler then works on that model. Printing hands the underlying Adresse objects to
 * ReportHelper. If DruckdatumSetzen is on, it then saves changed addresses through a newly opened
 * database. Closing the window saves and disposes the model, and an error there keeps the window
 * open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using Lib.Annotations;
using WpfControls.Helpers;
using WpfElements;
using Window = System.Windows.Window;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaction logic for DlgAdressenAuswahl.xaml
    /// </summary>
    public partial class DlgAdressenAuswahl : Window
    {
        /// <summary>
        /// The bound view model. It holds the selection state, the report and the print-date flag,
        /// and it is disposed only in the closing handler.
        /// </summary>
        [NotNull] private readonly AdressenauswahlViewModel _model;
        /// <summary>
        /// Kept because Drucken needs it to pick between the two report kinds; the same value also
        /// configures the view model.
        /// </summary>
        private readonly AdressenauswahlTyp _auswahlTyp;

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        public static void ShowMe(System.Windows.Window owner, AdressenauswahlTyp auswahlTyp)
        {
            var wnd = new DlgAdressenAuswahl(auswahlTyp) { Owner = owner };
            wnd.ShowDialog();
        }

        public DlgAdressenAuswahl(AdressenauswahlTyp auswahlTyp)
        {
            try
            {
                // The wait cursor covers XAML loading and model construction; the finally block
                // resets it even when either one throws.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                InitializeComponent();
                // Deferred to SourceInitialized because the window's native handle only exists
                // from that event on.
                SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();

                _auswahlTyp = auswahlTyp;
                _model = new AdressenauswahlViewModel(auswahlTyp, false);
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void DlgAdressenAuswahl_OnClosing(object sender, [NotNull] CancelEventArgs e)
        {
            try
            {
                // SaveData runs before Dispose. If either one throws, the close is cancelled, so
                // the user sees the error and the window stays usable for another attempt.
                _model.SaveData();
                _model.Dispose();
            }
            catch (Exception ex)
            {
                ShowException(ex);
                e.Cancel = true;
            }
        }

        private void BtnSelectAll_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                _model.SelectAll();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnSelectRevert_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                _model.SelectRevert();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void BtnDrucken_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var models = _model.GetSelectedModels();
                // An empty selection becomes an exception, which the outer catch shows as a
                // message box, so Drucken never runs with nothing checked.
                if (models.Count == 0) throw new ApplicationException("Wählen Sie bitte mindestens ein Eintrag!");

                try
                {
                    // The inner finally resets the cursor before the outer catch shows any error
                    // dialog.
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    Drucken();
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void Drucken()
        {
            // The selection is read again here; the view models are kept so Gedruckt can be set on
            // them after printing.
            var models = _model.GetSelectedModels();
            // Original is the Adresse behind each entry; only these are passed to the report and
            // saved.
            var list = models.Select(x => x.Original).ToList();


            if (list.Count > 0)
            {
                // A missing report is turned into an exception named "report", which the caller's
                // catch shows.
                var report = _model.Model.Report ?? throw new NullReferenceException("report");
                var rhlp = new ReportHelper();
                // Only the Auskunft type prints the information-request letter; every
                // other type prints the consent letter.
                if (_auswahlTyp == AdressenauswahlTyp.Auskunft)
                {
                    rhlp.ProcessAuskunft(this, report, false, list);
                }
                else
                {
                    rhlp.ProcessEinwilligung(this, report, false, list);
                }
            }

            if (_model.DruckdatumSetzen)
            {
                foreach (var viewmodel in models)
                {
                    // Every printed entry gets today's date (date only, no time).
                    viewmodel.Gedruckt = DateTime.Today;
                }

                // Only addresses whose EditState is not Unchanged are written; null originals are
                // dropped. For example, 3 printed entries of which 2 now count as changed leads to
                // one update of 2 rows.
                list = list.FindAll(x => x != null && x.EditState != EditState.Unchanged);
                if (list.Count > 0)
                {
                    UpdateAdressen(list);
                }

                // Reset only after the update succeeded. If UpdateAdressen throws, the states stay
                // changed and the next save still sees them.
                foreach (var adresse in list)
                {
                    adresse.EditState = EditState.Unchanged;
                }
            }
        }

        private void UpdateAdressen([NotNull] List<Adresse> list)
        {
            // Each update opens its own connection, and the using block closes it.
            using (var db = DatabaseFactory.CreateDatabase())
            {
                db.Open();
                new AdressenManager(db).Update(list);
            }
        }

        private void BtnClose_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        private void ShowHelp()
        {
            Hilfe.Show(_model.GetHilfeId());
        }

        private void DlgAdressenAuswahl_OnKeyDown(object sender, [Lib.Annotations.NotNull] System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F1)
            {
                // Marked handled so F1 goes no further than this window.
                e.Handled = true;
                ShowHelp();
            }
        }
    }
}
