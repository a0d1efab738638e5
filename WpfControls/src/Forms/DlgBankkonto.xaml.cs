/*
 * Creates or edits a bank account through the hosted CtrlBankkonto control. BankkontoAnlegen
 * passes no account id and an optional address id, and BankkontoEditieren passes the account id
 * and no address id. Both go through ShowMe, which opens the dialog modally. The constructor
 * initialises the control with showAll and loads it with those ids. OK saves through the control
 * and closes only when Speichern returns true, and any exception is shown while the window stays
 * open.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaction logic for DlgBankkonto
    /// </summary>
    public partial class DlgBankkonto
    {
        public static void BankkontoAnlegen(Window owner, int? adresseId, bool showAll)
        {
            ShowMe(owner, null, adresseId, showAll);
        }

        public static void BankkontoEditieren(Window owner, int bankkontoId, bool showAll)
        {
            ShowMe(owner, bankkontoId, null, showAll);
        }

        /// <summary>
        /// Exactly one of bankkontoId and adresseId is set by the two public callers; adresseId may
        /// also be null when creating.
        /// </summary>
        static void ShowMe(Window owner, int? bankkontoId, int? adresseId, bool showAll)
        {
            DlgBankkonto dlg = new DlgBankkonto(bankkontoId, adresseId, showAll) { Owner = owner };

            dlg.ShowDialog();
        }

        public DlgBankkonto(int? bankkontoId, int? adresseId, bool showAll)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                InitializeComponent();

                SourceInitialized += (sender, args) => { this.HideMinimizeAndMaximizeButtons(); };

                // Init runs before LoadData, with showAll and false passed to the control.
                CtrlBankkonto.Init(showAll, false);
                CtrlBankkonto.LoadData(bankkontoId, adresseId);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        #region button clicks

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Speichern is called with false; a false result returns early, so the dialog
                // stays open.
                if (!CtrlBankkonto.Speichern(false)) return;
                Close();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion button clicks

        #region help

        void ShowHelp()
        {
            Hilfe.Show(HilfeId.Bankkonto);
        }

        #endregion help

        private void DlgBankkonto_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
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
