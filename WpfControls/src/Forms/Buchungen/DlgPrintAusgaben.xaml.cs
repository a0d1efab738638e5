/*
 * Shows a modal dialog for printing an expenses (Ausgaben) report for a building and an allocation
 * account. PrintAusgabenViewModel holds the selectable entries. The two buttons select or deselect
 * all of them. OK passes the view model's parameters to ReportHelper.PrintAusgaben. Errors appear
 * in message boxes, and F1 opens the matching help topic.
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
    public partial class DlgPrintAusgaben
    {
        /// <summary>
        /// The view model is assigned once in the constructor and is not null afterwards.
        /// </summary>
        [NotNull]
        private readonly PrintAusgabenViewModel _model;

        public static void ShowMe(Window owner, int gebäudeId, int umlagekontoId)
        {
            Logger.Log($"DlgPrintAusgaben.ShowMe()");
            var dlg = new DlgPrintAusgaben(gebäudeId, umlagekontoId) { Owner = owner };
            dlg.ShowDialog();
        }

        public DlgPrintAusgaben(int gebäudeId, int umlagekontoId)
        {
            InitializeComponent();
            // The minimize and maximize buttons are hidden once the window handle exists.
            SourceInitialized += (sender, args) => WindowExtensions.HideMinimizeAndMaximizeButtons(this);
            //
            _model = new PrintAusgabenViewModel(gebäudeId, umlagekontoId);
            DataContext = _model;
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor lasts while the report is prepared. The finally resets it even
                // when printing throws.
                Mouse.OverrideCursor = Cursors.Wait;
                //
                ReportHelper.PrintAusgaben(this, _model.GetAusgabenParameter());
            }
            catch (Exception ex)
            {
                ShowException(ex, "Drucken");
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            // Unlike the other handlers, closing is not wrapped in a try block.
            this.Close();
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.BuchungenAusgabenDrucken);
        }

        private void DlgPrintAusgaben_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Marking F1 as handled keeps the key from being processed further.
                e.Handled = true;
                ShowHelp();
            }
        }

        private void Btn_AlleAuswählen(object sender, RoutedEventArgs e)
        {
            try
            {
                // Marks every entry in the view model as selected for the report.
                _model.SelectAll();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void Btn_AlleAbwählen(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.DeselectAll();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, caption);
        }
    }
}
