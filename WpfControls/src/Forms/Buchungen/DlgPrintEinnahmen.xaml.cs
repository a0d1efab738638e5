/*
 * Shows a modal dialog for printing an income (Einnahmen) report for a building. An optional
 * tenant id and owner id are passed through to PrintEinnahmenViewModel. OK first has the view
 * model set its report file, then reads its options and passes them to
 * ReportHelper.PrintEinnahmen. Errors appear in message boxes, and F1 opens the income help topic.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.ViewModels.frmBuchungen;
using WpfControls.Helpers;
using WpfElements;

namespace WpfControls.Forms.Buchungen
{
    public partial class DlgPrintEinnahmen
    {
        [NotNull]
        private readonly PrintEinnahmenViewModel _model;

        /// <summary>
        /// A null mieterId or eigentümerId is passed on unchanged to the view model.
        /// </summary>
        public static void ShowMe(Window owner, int gebäudeId, int? mieterId, int? eigentümerId)
        {
            Logger.Log($"DlgPrintEinnahmen.ShowMe()");
            var dlg = new DlgPrintEinnahmen(gebäudeId, mieterId, eigentümerId)  { Owner = owner };
            dlg.ShowDialog();
        }

        public DlgPrintEinnahmen(int gebäudeId, int? mieterId, int? eigentümerId)
        {
            InitializeComponent();
            //
            _model = new PrintEinnahmenViewModel(gebäudeId, mieterId, eigentümerId);
            DataContext = _model;
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // This runs before GetOptionen, so the options are read after the view model has
                // set its report file.
                _model.SetReportfile();
                var options = _model.GetOptionen();
                ReportHelper.PrintEinnahmen(this, options);
            }
            catch (Exception ex)
            {
                // Errors from preparing or printing the report are shown with the caption
                // "Drucken".
                ShowException(ex, "Drucken");
            }
            finally
            {
                // The cursor is reset even if printing failed.
                Mouse.OverrideCursor = null;
            }
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.BuchenEinnahmen);
        }

        private void DlgPrintEinnahmen_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Marking F1 as handled keeps the key from being processed further after the help
                // opens.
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
