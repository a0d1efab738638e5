/*
 * Modal dialog for viewing and editing the deposits of one tenant, backed by a KautionenViewModel
 * loaded for mieterId. Rows are added and deleted through the view model, and every close attempt
 * saves first. Printing goes through the embedded print control, whose Drucken event saves,
 * reloads and then builds the deposit account report for the tenant. If saving on close fails, the
 * error is shown and the close is cancelled.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lib.Annotations;
using Lib.DB;
using Lib.ViewModels.dlgKautionen;
using WpfControls.Controls;
using WpfControls.Helpers;
using WpfElements;

namespace WpfControls.Forms
{
    public partial class DlgKautionen : Window
    {
        public static void ShowDialog(Window owner, Database database, int mieterId)
        {
            var dlg = new DlgKautionen(database, mieterId)
            {
                Owner = owner
            };
            dlg.ShowDialog();
        }

        [NotNull]
        private readonly KautionenViewModel _model;

        public DlgKautionen(Database database, int mieterId)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                InitializeComponent();

                SourceInitialized += (sender, args) =>
                {
                    this.HideMinimizeAndMaximizeButtons();
                };

                // The print control raises Drucken when the user prints; Ini sets the report
                // caption and the label of its closing button.
                CtrlDrucken.Drucken += Drucken;
                CtrlDrucken.Ini("Kautionskonto", "Schließen");

                _model = new KautionenViewModel(database, mieterId);
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void Drucken(object sender, EventArgs e)
        {
            // The report receives only the tenant id, so pending edits are saved first and the
            // model is reloaded to match what the report will read.
            _model.SaveData();
            _model.RefreshData();

            CreateReport();
        }

        private void CreateReport()
        {
            try
            {
                new ReportHelper().KautionDoWork(this, CtrlDrucken.Model.Report, _model.MieterId);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void DlgKautionen_OnClosing(object? sender, [NotNull] CancelEventArgs e)
        {
            try
            {
                _model.SaveData();
            }
            catch (Exception ex)
            {
                ShowException(ex);
                // Cancelling the close keeps the window, and the data that could not be saved,
                // open.
                e.Cancel = true;
            }
        }

        private void KautionLöschen_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each delete button carries its row's KautionView in Tag; a click from any other
                // sender or with any other tag does nothing.
                if (sender is Button btn)
                {
                    if (btn.Tag is KautionView kav) _model.KautionLöschen(kav);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnAdd_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.KautionHinzufügen();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void ShowHelp()
        {
            global::WpfControls.Hilfe.Show(Lib.Enums.HilfeId.KautiionVerwalten);
        }

        private void DlgKautionen_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }
    }
}
