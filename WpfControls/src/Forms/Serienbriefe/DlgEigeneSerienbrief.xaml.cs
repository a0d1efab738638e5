/*
 * Edits a form-letter template in a modal dialog and tells the caller whether to open the saved
 * template next. The view model, built from the database, template and new/edit flag, does the
 * saving, and the buttons only decide what the static ShowMe returns. Plain save and cancel return
 * null, while save-and-open returns the value from Speichern. A failed save shows the error and
 * keeps the dialog open.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib.DB;
using Lib.Model.Serienbirefe;
using Lib.ViewModels.Serienbriefe;

namespace WpfControls.Forms.Serienbriefe
{
    public partial class DlgEigeneSerienbrief
    {
        private readonly DlgEigeneSerienbriefViewModel _model;

        /// <summary>
        /// Read by ShowMe after ShowDialog returns; it is null unless the save-and-open button
        /// succeeded.
        /// </summary>
        private int? _öffnenVorlageMitId;

        public static int? ShowMe(Window owner, Database database, Vorlage vorlage, bool modeNew)
        {
            var dlg = new DlgEigeneSerienbrief(database, vorlage, modeNew) { Owner = owner };
            dlg.ShowDialog();
            return dlg._öffnenVorlageMitId;
        }

        public DlgEigeneSerienbrief(Database database, Vorlage vorlage, bool modeNew)
        {
            InitializeComponent();
            _model = new DlgEigeneSerienbriefViewModel(database, vorlage, modeNew);

            DataContext = _model;
        }

        private void BtnAbbrechen(object sender, RoutedEventArgs e)
        {
            _öffnenVorlageMitId = null;
            Close();
        }

        private void BtnSpeichern(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.Speichern();
                // Saving alone does not ask for the template to be opened, so any value returned
                // by Speichern is discarded here.
                _öffnenVorlageMitId = null;
                Close();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Vorlage speichern");
            }
        }


        private void BtnNeueBriefart(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens a nested modal dialog on the same database; this dialog takes no result
                // from it.
                var dlg = new DlgBriefart(_model.Database) { Owner = this };
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnSpeichernUndVorlageÖffnen(object sender, RoutedEventArgs e)
        {
            try
            {
                // Close only runs if Speichern returned without throwing, so a failed save never
                // leaves an id behind.
                _öffnenVorlageMitId = _model.Speichern();
                Close();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Vorlage speichern");
            }
        }


        private void ShowHelp()
        {
            try
            {
                // The help topic comes from the view model instead of being fixed here.
                Hilfe.Show(_model.GetHilfeId());
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void DlgEigeneSerienbrief_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }


        private void ShowException(Exception ex, string header = "Fehler")
        {
            WpfElements.MessageBoxEx.ShowException(this, ex, header);
        }
    }
}
