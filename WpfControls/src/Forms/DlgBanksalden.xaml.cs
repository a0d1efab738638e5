/*
 * Shows the balances for one bank account and lets the user run Übernehmen on the view model.
 * ShowDialog creates the window for a bankkontoId and shows it modally. The constructor creates a
 * BanksaldenViewModel and makes it the DataContext. The view model can switch the wait cursor on
 * and off through its CursorChanged event, which the window maps onto Mouse.OverrideCursor. Errors
 * from Übernehmen are shown under their own header, and the window stays open.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Events;
using Lib.ViewModels.dlgBanksalden;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaction logic for DlgBanksalden
    /// </summary>
    public partial class DlgBanksalden
    {
        [NotNull]
        readonly BanksaldenViewModel _model;

        public static void ShowDialog(Window owner, int bankkontoId)
        {
            DlgBanksalden dlg = new DlgBanksalden(bankkontoId) { Owner = owner };

            dlg.ShowDialog();
        }

        public DlgBanksalden(int bankkontoId)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                InitializeComponent();

                SourceInitialized += (sender, args) =>
                                     {
                                         this.HideMinimizeAndMaximizeButtons();
                                     };

                _model = new BanksaldenViewModel(bankkontoId);
                // Subscribed after the view model is built, so any CursorChanged raised inside its
                // constructor is not received.
                _model.CursorChanged += Model_CursorChanged;

                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void Model_CursorChanged(object sender, [NotNull] BoolEventArgs e)
        {
            // True sets the wait cursor and false clears the override. After each true the model
            // has to send a false, or the cursor stays on wait.
            Mouse.OverrideCursor = e.Value ? Cursors.Wait : null;
        }

        #region button clicks

        private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnÜbernehmen_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window stays open after Übernehmen, whether it succeeds or fails.
                _model.Übernehmen();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Saldo übernehmen");
            }
        }

        #endregion button clicks

        #region help

        void ShowHelp()
        {
            Hilfe.Show(HilfeId.Nichts);
        }

        #endregion help

        private void DlgBanksalden_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key != Key.F1) return;

            e.Handled = true;
            ShowHelp();
        }

        void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }
    }
}
